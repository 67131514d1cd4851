/*
 * Display settings page for the configuration editor. InitializeComponent lays out a three-column
 * table of three-state checkboxes, a units combo, a scale spinner, a colour picker and two
 * button-style links. OnLevelChanged loads every control from the current config level and sets
 * which ones are visible. The event handlers write user edits back through Context. Button styles
 * are always read and reset on the User level config, and OnDisplay shows a margin icon when
 * either style differs from its default.
 */
#pragma warning disable IDE1006 // Naming Styles

namespace Splash.ConfigEdit
{
	using System;
	using System.Drawing;
	using System.Windows.Forms;



	internal class cfgDisplay
		: MainConfigPage
	{

		private TableLayoutPanel pnlDisplay;
		private ThreeCheck chkTooltips;
		private ThreeCheck chkDisplayCentres;
		private ConfigCombo cmbUnits;
		private ThreeCheck chkProtractorLargeText;
		private ThreeCheck chkKeyShortcuts;
		private ThreeCheck chkSelectionBounds;
		private ThreeCheck chkDisplayOrigin;
		private ThreeCheck chkEllipseFoci;
		private FlowLayoutPanel pnlButtonStyle;
		internal System.Windows.Forms.Label Label7;
		private LinkLabel lnkButtonStyleAction;
		private LinkLabel lnkButtonStyleSelection;
		private FlowLayoutPanel pnlMeasureIndicator;
		private ColourPicker colMeasureIndicator;
		private Label lblMeasureIndicator;
		private Label lblScaleFactor;
		private NumericUpDown nudScaleFactor;
		private System.ComponentModel.IContainer components;
		private Stylist stylist1;
		private ThreeCheck chkShowArcFocus;

		/// <summary>
		/// Disposes the designer container, which holds stylist1, and always lets the base class
		/// finish disposing even if that throws.
		/// </summary>
		[System.Diagnostics.DebuggerNonUserCode()]
		protected override void Dispose(bool disposing)
		{
			try
			{
				if (disposing && this.components != null)
				{
					this.components.Dispose();
				}
			}
			finally
			{
				base.Dispose(disposing);
			}
		}

		[System.Diagnostics.DebuggerStepThrough()]
		private void InitializeComponent()
		{
			components = new System.ComponentModel.Container();
			pnlDisplay = new TableLayoutPanel();
			chkShowArcFocus = new ThreeCheck();
			System.Windows.Forms.Label Label8 = new Label();
			chkTooltips = new ThreeCheck();
			chkDisplayCentres = new ThreeCheck();
			cmbUnits = new ConfigCombo();
			System.Windows.Forms.Label Label23 = new Label();
			chkProtractorLargeText = new ThreeCheck();
			chkKeyShortcuts = new ThreeCheck();
			System.Windows.Forms.Label Label43 = new Label();
			chkSelectionBounds = new ThreeCheck();
			chkDisplayOrigin = new ThreeCheck();
			chkEllipseFoci = new ThreeCheck();
			pnlButtonStyle = new FlowLayoutPanel();
			Label7 = new Label();
			lnkButtonStyleAction = new LinkLabel();
			lnkButtonStyleSelection = new LinkLabel();
			pnlMeasureIndicator = new FlowLayoutPanel();
			colMeasureIndicator = new ColourPicker();
			lblMeasureIndicator = new Label();
			lblScaleFactor = new Label();
			nudScaleFactor = new NumericUpDown();
			stylist1 = new Stylist(components);
			pnlDisplay.SuspendLayout();
			pnlButtonStyle.SuspendLayout();
			pnlMeasureIndicator.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)nudScaleFactor).BeginInit();
			((System.ComponentModel.ISupportInitialize)stylist1).BeginInit();
			SuspendLayout();
			//
			//Label8
			//
			Label8.AutoSize = true;
			Label8.BackColor = Color.FromArgb(210, 250, 225);
			pnlDisplay.SetColumnSpan(Label8, 3);
			Label8.Dock = DockStyle.Top;
			Label8.Font = new Font("Microsoft Sans Serif", 12.0f);
			Label8.ForeColor = Color.Black;
			Label8.Location = new Point(3, 0);
			Label8.Name = "Label8";
			Label8.Size = new Size(557, 20);
			stylist1.SetStyle(Label8, Stylist.Styles.Heading);
			Label8.TabIndex = 0;
			Label8.Text = "[Config_Display]";
			//
			//Label23
			//
			Label23.AutoSize = true;
			Label23.Dock = DockStyle.Top;
			Label23.Location = new Point(35, 110);
			Label23.Margin = new Padding(3, 0, 3, 4);
			Label23.Name = "Label23";
			Label23.Size = new Size(259, 13);
			Label23.TabIndex = 5;
			Label23.Text = "[Config_Units]";
			Label23.TextAlign = ContentAlignment.TopRight;
			//
			//Label43
			//
			Label43.AutoSize = true;
			pnlDisplay.SetColumnSpan(Label43, 2);
			Label43.Dock = DockStyle.Fill;
			Label43.Font = new Font("Microsoft Sans Serif", 8.25f, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
			Label43.Location = new Point(35, 253);
			Label43.Name = "Label43";
			Label43.Size = new Size(525, 13);
			Label43.TabIndex = 16;
			Label43.Text = "[Config_Key_Shortcuts_Note]";
			//
			//pnlDisplay
			//
			pnlDisplay.AutoScroll = true;
			pnlDisplay.ColumnCount = 3;
			pnlDisplay.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 32.0f));
			pnlDisplay.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50.0f));
			pnlDisplay.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50.0f));
			pnlDisplay.Controls.Add(chkShowArcFocus, 1, 20);
			pnlDisplay.Controls.Add(chkTooltips, 1, 8);
			pnlDisplay.Controls.Add(Label8, 0, 0);
			pnlDisplay.Controls.Add(chkDisplayCentres, 1, 1);
			pnlDisplay.Controls.Add(cmbUnits, 2, 4);
			pnlDisplay.Controls.Add(Label23, 1, 4);
			pnlDisplay.Controls.Add(chkProtractorLargeText, 1, 7);
			pnlDisplay.Controls.Add(chkKeyShortcuts, 1, 10);
			pnlDisplay.Controls.Add(Label43, 1, 11);
			pnlDisplay.Controls.Add(chkSelectionBounds, 1, 3);
			pnlDisplay.Controls.Add(chkDisplayOrigin, 1, 15);
			pnlDisplay.Controls.Add(chkEllipseFoci, 1, 2);
			pnlDisplay.Controls.Add(pnlButtonStyle, 1, 18);
			pnlDisplay.Controls.Add(pnlMeasureIndicator, 1, 19);
			pnlDisplay.Controls.Add(lblScaleFactor, 1, 5);
			pnlDisplay.Controls.Add(nudScaleFactor, 2, 5);
			pnlDisplay.Dock = DockStyle.Fill;
			pnlDisplay.Location = new Point(0, 0);
			pnlDisplay.Margin = new Padding(0);
			pnlDisplay.Name = "pnlDisplay";
			pnlDisplay.RowCount = 22;
			pnlDisplay.RowStyles.Add(new RowStyle());
			pnlDisplay.RowStyles.Add(new RowStyle());
			pnlDisplay.RowStyles.Add(new RowStyle());
			pnlDisplay.RowStyles.Add(new RowStyle());
			pnlDisplay.RowStyles.Add(new RowStyle());
			pnlDisplay.RowStyles.Add(new RowStyle());
			pnlDisplay.RowStyles.Add(new RowStyle());
			pnlDisplay.RowStyles.Add(new RowStyle());
			pnlDisplay.RowStyles.Add(new RowStyle());
			pnlDisplay.RowStyles.Add(new RowStyle());
			pnlDisplay.RowStyles.Add(new RowStyle());
			pnlDisplay.RowStyles.Add(new RowStyle());
			pnlDisplay.RowStyles.Add(new RowStyle());
			pnlDisplay.RowStyles.Add(new RowStyle());
			pnlDisplay.RowStyles.Add(new RowStyle());
			pnlDisplay.RowStyles.Add(new RowStyle());
			pnlDisplay.RowStyles.Add(new RowStyle());
			pnlDisplay.RowStyles.Add(new RowStyle());
			pnlDisplay.RowStyles.Add(new RowStyle());
			pnlDisplay.RowStyles.Add(new RowStyle());
			pnlDisplay.RowStyles.Add(new RowStyle());
			pnlDisplay.RowStyles.Add(new RowStyle(SizeType.Absolute, 20.0f));
			pnlDisplay.Size = new Size(563, 554);
			pnlDisplay.TabIndex = 53;
			//
			//chkShowArcFocus
			//
			pnlDisplay.SetColumnSpan(chkShowArcFocus, 2);
			chkShowArcFocus.Cursor = Cursors.Hand;
			chkShowArcFocus.Dock = DockStyle.Top;
			chkShowArcFocus.Location = new Point(35, 342);
			chkShowArcFocus.Name = "chkShowArcFocus";
			chkShowArcFocus.Size = new Size(525, 24);
			chkShowArcFocus.TabIndex = 34;
			chkShowArcFocus.Tag = "";
			chkShowArcFocus.Text = "[Config_Show_Arc_Focus]";
			//
			//chkTooltips
			//
			pnlDisplay.SetColumnSpan(chkTooltips, 2);
			chkTooltips.Cursor = Cursors.Hand;
			chkTooltips.Dock = DockStyle.Top;
			chkTooltips.Location = new Point(35, 196);
			chkTooltips.Name = "chkTooltips";
			chkTooltips.Size = new Size(525, 24);
			chkTooltips.TabIndex = 13;
			chkTooltips.Tag = "";
			chkTooltips.Text = "[Config_Tooltips]";
			//
			//chkDisplayCentres
			//
			pnlDisplay.SetColumnSpan(chkDisplayCentres, 2);
			chkDisplayCentres.Cursor = Cursors.Hand;
			chkDisplayCentres.Dock = DockStyle.Top;
			chkDisplayCentres.Location = new Point(35, 23);
			chkDisplayCentres.Name = "chkDisplayCentres";
			chkDisplayCentres.Size = new Size(525, 24);
			chkDisplayCentres.TabIndex = 1;
			chkDisplayCentres.Tag = "";
			chkDisplayCentres.Text = "[Config_ShowCentres]";
			chkDisplayCentres.StateChanged += chkDisplayCentres_StateChanged;
			//
			//cmbUnits
			//
			cmbUnits.Dock = DockStyle.Fill;
			cmbUnits.Location = new Point(300, 113);
			cmbUnits.Name = "cmbUnits";
			cmbUnits.Size = new Size(260, 21);
			cmbUnits.TabIndex = 4;
			//
			//chkProtractorLargeText
			//
			pnlDisplay.SetColumnSpan(chkProtractorLargeText, 2);
			chkProtractorLargeText.Cursor = Cursors.Hand;
			chkProtractorLargeText.Dock = DockStyle.Top;
			chkProtractorLargeText.Location = new Point(35, 166);
			chkProtractorLargeText.Name = "chkProtractorLargeText";
			chkProtractorLargeText.Size = new Size(525, 24);
			chkProtractorLargeText.TabIndex = 8;
			chkProtractorLargeText.Tag = "";
			chkProtractorLargeText.Text = "[Config_Measure_Large_Text]";
			//
			//chkKeyShortcuts
			//
			pnlDisplay.SetColumnSpan(chkKeyShortcuts, 2);
			chkKeyShortcuts.Cursor = Cursors.Hand;
			chkKeyShortcuts.Dock = DockStyle.Fill;
			chkKeyShortcuts.Location = new Point(35, 226);
			chkKeyShortcuts.Name = "chkKeyShortcuts";
			chkKeyShortcuts.Size = new Size(525, 24);
			chkKeyShortcuts.TabIndex = 15;
			chkKeyShortcuts.Tag = "";
			chkKeyShortcuts.Text = "[Config_Key_Shortcuts]";
			//
			//chkSelectionBounds
			//
			pnlDisplay.SetColumnSpan(chkSelectionBounds, 2);
			chkSelectionBounds.Cursor = Cursors.Hand;
			chkSelectionBounds.Dock = DockStyle.Fill;
			chkSelectionBounds.Location = new Point(35, 83);
			chkSelectionBounds.Name = "chkSelectionBounds";
			chkSelectionBounds.Size = new Size(525, 24);
			chkSelectionBounds.TabIndex = 23;
			chkSelectionBounds.Tag = "";
			chkSelectionBounds.Text = "[Menu_SelectionBounds]";
			//
			//chkDisplayOrigin
			//
			pnlDisplay.SetColumnSpan(chkDisplayOrigin, 2);
			chkDisplayOrigin.Cursor = Cursors.Hand;
			chkDisplayOrigin.Dock = DockStyle.Fill;
			chkDisplayOrigin.Location = new Point(35, 269);
			chkDisplayOrigin.Name = "chkDisplayOrigin";
			chkDisplayOrigin.Size = new Size(525, 24);
			chkDisplayOrigin.TabIndex = 24;
			chkDisplayOrigin.Tag = "";
			chkDisplayOrigin.Text = "[Config_Display_Origin]";
			//
			//chkEllipseFoci
			//
			pnlDisplay.SetColumnSpan(chkEllipseFoci, 2);
			chkEllipseFoci.Cursor = Cursors.Hand;
			chkEllipseFoci.Dock = DockStyle.Fill;
			chkEllipseFoci.Location = new Point(35, 53);
			chkEllipseFoci.Name = "chkEllipseFoci";
			chkEllipseFoci.Size = new Size(525, 24);
			chkEllipseFoci.TabIndex = 26;
			chkEllipseFoci.Tag = "";
			chkEllipseFoci.Text = "[Config_EllipseFoci]";
			chkEllipseFoci.Visible = false;
			//
			//pnlButtonStyle
			//
			pnlButtonStyle.AutoSize = true;
			pnlDisplay.SetColumnSpan(pnlButtonStyle, 2);
			pnlButtonStyle.Controls.Add(Label7);
			pnlButtonStyle.Controls.Add(lnkButtonStyleAction);
			pnlButtonStyle.Controls.Add(lnkButtonStyleSelection);
			pnlButtonStyle.Dock = DockStyle.Fill;
			pnlButtonStyle.Location = new Point(32, 296);
			pnlButtonStyle.Margin = new Padding(0);
			pnlButtonStyle.Name = "pnlButtonStyle";
			pnlButtonStyle.Size = new Size(531, 13);
			pnlButtonStyle.TabIndex = 28;
			//
			//Label7
			//
			Label7.AutoSize = true;
			Label7.Location = new Point(3, 0);
			Label7.Name = "Label7";
			Label7.Size = new Size(103, 13);
			Label7.TabIndex = 28;
			Label7.Text = "[Config_ButtonStyle]";
			//
			//lnkButtonStyleAction
			//
			lnkButtonStyleAction.AutoSize = true;
			lnkButtonStyleAction.Location = new Point(112, 0);
			lnkButtonStyleAction.Name = "lnkButtonStyleAction";
			lnkButtonStyleAction.Size = new Size(139, 13);
			lnkButtonStyleAction.TabIndex = 27;
			lnkButtonStyleAction.TabStop = true;
			lnkButtonStyleAction.Text = "[Config_ButtonStyle_Action]";
			lnkButtonStyleAction.LinkClicked += lnkButtonStyleAction_LinkClicked;
			//
			//lnkButtonStyleSelection
			//
			lnkButtonStyleSelection.AutoSize = true;
			lnkButtonStyleSelection.Location = new Point(257, 0);
			lnkButtonStyleSelection.Name = "lnkButtonStyleSelection";
			lnkButtonStyleSelection.Size = new Size(153, 13);
			lnkButtonStyleSelection.TabIndex = 29;
			lnkButtonStyleSelection.TabStop = true;
			lnkButtonStyleSelection.Text = "[Config_ButtonStyle_Selection]";
			lnkButtonStyleSelection.LinkClicked += lnkButtonStyleSelection_LinkClicked;
			//
			//pnlMeasureIndicator
			//
			pnlDisplay.SetColumnSpan(pnlMeasureIndicator, 2);
			pnlMeasureIndicator.Controls.Add(colMeasureIndicator);
			pnlMeasureIndicator.Controls.Add(lblMeasureIndicator);
			pnlMeasureIndicator.Dock = DockStyle.Top;
			pnlMeasureIndicator.Location = new Point(32, 309);
			pnlMeasureIndicator.Margin = new Padding(0);
			pnlMeasureIndicator.MinimumSize = new Size(50, 30);
			pnlMeasureIndicator.Name = "pnlMeasureIndicator";
			pnlMeasureIndicator.Size = new Size(531, 30);
			pnlMeasureIndicator.TabIndex = 31;
			//
			//colMeasureIndicator
			//
			colMeasureIndicator.Anchor = AnchorStyles.Left;
			colMeasureIndicator.Location = new Point(3, 3);
			colMeasureIndicator.Name = "colMeasureIndicator";
			colMeasureIndicator.Size = new Size(53, 23);
			colMeasureIndicator.TabIndex = 0;
			colMeasureIndicator.UserChanged += colMeasureIndicator_UserChangedColour;
			//
			//lblMeasureIndicator
			//
			lblMeasureIndicator.AutoSize = true;
			lblMeasureIndicator.Location = new Point(62, 0);
			lblMeasureIndicator.Name = "lblMeasureIndicator";
			lblMeasureIndicator.Size = new Size(161, 13);
			lblMeasureIndicator.TabIndex = 1;
			lblMeasureIndicator.Text = "[Config_MeasureIndicatorColour]";
			//
			//lblScaleFactor
			//
			lblScaleFactor.AutoSize = true;
			lblScaleFactor.Dock = DockStyle.Fill;
			lblScaleFactor.Location = new Point(35, 137);
			lblScaleFactor.Name = "lblScaleFactor";
			lblScaleFactor.Size = new Size(259, 26);
			lblScaleFactor.TabIndex = 32;
			lblScaleFactor.Text = "[Config_Scale_Factor]";
			lblScaleFactor.TextAlign = ContentAlignment.TopRight;
			//
			//nudScaleFactor
			//
			nudScaleFactor.Location = new Point(300, 140);
			nudScaleFactor.Maximum = new decimal(new int[] { 1000, 0, 0, 0 });
			nudScaleFactor.Minimum = new decimal(new int[] { 10, 0, 0, 0 });
			nudScaleFactor.Name = "nudScaleFactor";
			nudScaleFactor.Size = new Size(120, 20);
			nudScaleFactor.TabIndex = 33;
			nudScaleFactor.Value = new decimal(new int[] { 100, 0, 0, 0 });
			nudScaleFactor.ValueChanged += nudScaleFactor_ValueChanged;
			//
			//cfgDisplay
			//
			Controls.Add(pnlDisplay);
			Name = "cfgDisplay";
			Size = new Size(563, 554);
			stylist1.SetStyle(this, Stylist.Styles.AutoForm);
			pnlDisplay.ResumeLayout(false);
			pnlDisplay.PerformLayout();
			pnlButtonStyle.ResumeLayout(false);
			pnlButtonStyle.PerformLayout();
			pnlMeasureIndicator.ResumeLayout(false);
			pnlMeasureIndicator.PerformLayout();
			((System.ComponentModel.ISupportInitialize)nudScaleFactor).EndInit();
			((System.ComponentModel.ISupportInitialize)stylist1).EndInit();
			ResumeLayout(false);

		}

		public cfgDisplay()
		{
			InitializeComponent();

			// Each combo item pairs a display key with the integer value of its Measures.Units
			// member, which is what FillConfigCombo reads and stores under "Units".
			cmbUnits.AddItem("mm", System.Convert.ToInt32(Measures.Units.mm));
			cmbUnits.AddItem("cm", System.Convert.ToInt32(Measures.Units.cm));
			cmbUnits.AddItem("inch", System.Convert.ToInt32(Measures.Units.inch));
			cmbUnits.AddItem("GridSquare_Name", System.Convert.ToInt32(Measures.Units.GridSquare));

			// The margin control beside the action link is the reset button for both button
			// styles.
			var pic = CreateMarginControl(lnkButtonStyleAction, pnlButtonStyle, false);
			pic.Click += buttonStyleReset_Click;
		}

		public override void OnLevelChanged()
		{
			base.OnLevelChanged();

			// nudScaleFactor_ValueChanged returns early while Filling is true, so setting the
			// spinner during loading does not write Measure_Scale back.
			FillingWhile(() =>
			{
				FillThreeCheck(chkDisplayCentres, "Display_Centres", autoEvent: true);
				FillThreeCheck(chkEllipseFoci, "Ellipse_Foci", autoEvent: true);
				FillThreeCheck(chkSelectionBounds, "Selection_Bounds", autoEvent: true);
				FillThreeCheck(chkProtractorLargeText, "Measure_Large_Text", autoEvent: true);
				FillThreeCheck(chkTooltips, "Tooltips", autoEvent: true);
				FillThreeCheck(chkKeyShortcuts, "KeyShortcuts", autoEvent: true);
				FillConfigCombo(cmbUnits, "Units", (int)Measures.Units.mm, true);
				FillThreeCheck(chkDisplayOrigin, "Display_Origin", autoEvent: true);
				FillThreeCheck(chkShowArcFocus, "Show_Arc_Focus", autoEvent: true);

				// Ellipse foci only make sense when centres are shown;
				// chkDisplayCentres_StateChanged keeps this in step after loading.
				chkEllipseFoci.Visible = chkDisplayCentres.EffectiveState;
				pnlMeasureIndicator.Visible = Context.IsUserOrAuto;
				colMeasureIndicator.CurrentColour = Color.FromArgb(m_Applied.ReadInteger("Measure_Indicator_Colour", Color.Red.ToArgb()));

				// Measure_Scale is stored as a fraction and shown as a percent: 1.0 shows as 100
				// and 0.25 as 25. The spinner's 10 to 1000 range covers stored values from 0.1 to
				// 10.
				nudScaleFactor.Value = (decimal) (m_Applied.ReadSingle("Measure_Scale", 1.0f) * 100.0f);
				SetMarginAndTip(nudScaleFactor, "Measure_Scale", false, false);
				SetMarginAndTip(pnlMeasureIndicator, "Measure_Indicator_Colour", false, false);

				//Only show these if they are advanced or not the default value
				nudScaleFactor.Visible =
					lblScaleFactor.Visible = Context.Level == Config.Levels.DocumentBoth && (frmEditConfig.Advanced || nudScaleFactor.Value != 100);

				// The button-style row is shown only in a user or auto context, for users other
				// than Teacher, and only in advanced mode.
				pnlButtonStyle.Visible = (Context.IsUserOrAuto && Context.User != Users.Teacher && frmEditConfig.Advanced);
			});
		}

		public override void OnDisplay()
		{
			base.OnDisplay();
			// Index 0 is the action style and index 1 the selection style, matching the indexes
			// the two link handlers pass.
			var bs = Context.GetCurrentConfig(Config.Levels.User, false).ButtonStyle;
			if (bs[0].IsUserDefault == false || bs[1].IsUserDefault == false)
			{
				UpdateMarginControl(lnkButtonStyleAction, pnlButtonStyle, MarginIcons.Modified, Strings.Item("Config_Modified_Tip"), Resources.AM.Verb_Undo);
			}
			else
			{
				UpdateMarginControl(lnkButtonStyleAction, pnlButtonStyle, MarginIcons.None);
			}
		}

		public void chkDisplayCentres_StateChanged(object sender, System.EventArgs e)
		{
			chkEllipseFoci.Visible = chkDisplayCentres.EffectiveState;
		}

		public void lnkButtonStyleAction_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
		{
			// The change is recorded only when the dialog returns OK, so cancelling leaves the
			// config unmarked.
			if (frmUserButtonStyle.Display(Context.MainSet.Config, 0) == DialogResult.OK)
			{
				Context.WrittenTo(Context.MainSet.Config);
			}
		}

		public void lnkButtonStyleSelection_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
		{
			if (frmUserButtonStyle.Display(Context.MainSet.Config, 1) == DialogResult.OK)
			{
				Context.WrittenTo(Context.MainSet.Config);
			}
		}

		/// <summary>
		/// Returns both styles to their own defaults, then clears the modified icon that OnDisplay
		/// would otherwise show.
		/// </summary>
		private void buttonStyleReset_Click(object sender, System.EventArgs e)
		{
			var cfg = Context.GetCurrentConfig(Config.Levels.User, false);
			cfg.ButtonStyle[0].RenderType = ButtonStyle.RenderTypes.Use_ActionDefault;
			cfg.ButtonStyle[1].RenderType = ButtonStyle.RenderTypes.Use_SelectionDefault;
			Context.WrittenTo(cfg);
			UpdateMarginControl(lnkButtonStyleAction, pnlButtonStyle, MarginIcons.None);
		}

		private void colMeasureIndicator_UserChangedColour(object sender, System.EventArgs e)
		{
			// The colour is stored as an ARGB integer; OnLevelChanged falls back to red when the
			// key is absent.
			Context.Write("Measure_Indicator_Colour", colMeasureIndicator.CurrentColour.ToArgb());
			WrittenToCurrent("Measure_Indicator_Colour");
		}

		private void nudScaleFactor_ValueChanged(object sender, System.EventArgs e)
		{
			if (Filling) return;

			// Converts the percent back to a fraction, for example 150 becomes 1.5.
			Context.Write("Measure_Scale", (float) nudScaleFactor.Value / 100.0f);
			WrittenToCurrent("Measure_Scale");
		}
	}
}
