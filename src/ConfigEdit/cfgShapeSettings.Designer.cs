namespace Splash.ConfigEdit
{
	partial class cfgShapeSettings : MainConfigPage
	{

		//Form overrides dispose to clean up the component list.
		[System.Diagnostics.DebuggerNonUserCode()]
		protected override void Dispose(bool disposing)
		{
			try
			{
				if (disposing && components != null)
				{
					components.Dispose();
				}
			}
			finally
			{
				base.Dispose(disposing);
			}
		}

		//Required by the Windows Form Designer
		private System.ComponentModel.IContainer components;

		private System.Windows.Forms.TableLayoutPanel pnlShapes;
		private Splash.ConfigEdit.ThreeCheck chkHundredGridZero;
		private Splash.ConfigEdit.ThreeCheck chkNumberGridSingle;
		private System.Windows.Forms.FlowLayoutPanel pnlRadiusStep;
		private System.Windows.Forms.NumericUpDown nudRadiusStep;
		private System.Windows.Forms.Label lblRadiusStepNote;
		private Splash.ConfigEdit.ThreeCheck chkDecimalBetween;
		private Splash.ConfigEdit.ThreeCheck chkNumberGridMoveMouse;
		private Splash.ConfigEdit.ThreeCheck chkSplatterShapeOnly;
		private Splash.ConfigEdit.ThreeCheck chkTransformCopy;
		private System.Windows.Forms.PictureBox infoDecimalBetween;
		private Splash.ConfigEdit.ThreeCheck chkNumberLineSound;
		private System.Windows.Forms.Label Label2;
		private System.Windows.Forms.RadioButton rdoRuler1;
		private System.Windows.Forms.RadioButton rdoRuler2;
		private System.Windows.Forms.RadioButton rdoRuler5;
		private System.Windows.Forms.RadioButton rdoRuler10;
		private Splash.ConfigEdit.ThreeCheck chkTallyGrid;
		private Splash.Stylist stylist1;
		private System.Windows.Forms.FlowLayoutPanel flowRulerTicks;
		private Splash.ConfigEdit.ThreeCheck chkPieProtractor;
		private Splash.ConfigEdit.ThreeCheck chkGeodreieckMeasure;
		private Splash.ConfigEdit.ThreeCheck chkGeodreieckTargetPlace;
		private Splash.ConfigEdit.ThreeCheck chkNumberBlockUseAutoColour;

		//NOTE: The following procedure is required by the Windows Form Designer
		//It can be modified using the Windows Form Designer.  
		//Do not modify it using the code editor.
		[System.Diagnostics.DebuggerStepThrough()]
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.flowRulerTicks = new System.Windows.Forms.FlowLayoutPanel();
			this.rdoRuler1 = new System.Windows.Forms.RadioButton();
			this.rdoRuler2 = new System.Windows.Forms.RadioButton();
			this.rdoRuler5 = new System.Windows.Forms.RadioButton();
			this.rdoRuler10 = new System.Windows.Forms.RadioButton();
			this.pnlShapes = new System.Windows.Forms.TableLayoutPanel();
			this.chkTallyGrid = new Splash.ConfigEdit.ThreeCheck();
			this.Label2 = new System.Windows.Forms.Label();
			this.chkHundredGridZero = new Splash.ConfigEdit.ThreeCheck();
			this.chkNumberGridSingle = new Splash.ConfigEdit.ThreeCheck();
			this.pnlRadiusStep = new System.Windows.Forms.FlowLayoutPanel();
			this.nudRadiusStep = new System.Windows.Forms.NumericUpDown();
			this.lblRadiusStepNote = new System.Windows.Forms.Label();
			this.chkDecimalBetween = new Splash.ConfigEdit.ThreeCheck();
			this.chkNumberGridMoveMouse = new Splash.ConfigEdit.ThreeCheck();
			this.chkSplatterShapeOnly = new Splash.ConfigEdit.ThreeCheck();
			this.chkTransformCopy = new Splash.ConfigEdit.ThreeCheck();
			this.infoDecimalBetween = new System.Windows.Forms.PictureBox();
			this.chkNumberLineSound = new Splash.ConfigEdit.ThreeCheck();
			this.chkPieProtractor = new Splash.ConfigEdit.ThreeCheck();
			this.chkGeodreieckMeasure = new Splash.ConfigEdit.ThreeCheck();
			this.chkGeodreieckTargetPlace = new Splash.ConfigEdit.ThreeCheck();
			this.stylist1 = new Splash.Stylist(this.components);
			this.chkNumberBlockUseAutoColour = new Splash.ConfigEdit.ThreeCheck();
			System.Windows.Forms.Label Label10 = new System.Windows.Forms.Label();
			System.Windows.Forms.Label Label41 = new System.Windows.Forms.Label();
			System.Windows.Forms.Label Label42 = new System.Windows.Forms.Label();
			System.Windows.Forms.Label Label1 = new System.Windows.Forms.Label();
			var Label3 = new System.Windows.Forms.Label();
			this.flowRulerTicks.SuspendLayout();
			this.pnlShapes.SuspendLayout();
			this.pnlRadiusStep.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)this.nudRadiusStep).BeginInit();
			((System.ComponentModel.ISupportInitialize)this.infoDecimalBetween).BeginInit();
			((System.ComponentModel.ISupportInitialize)this.stylist1).BeginInit();
			this.SuspendLayout();
			// 
			// Label9
			//
			Label10.AutoSize = true;
			Label10.BackColor = System.Drawing.Color.FromArgb(210, 250, 225);
			this.pnlShapes.SetColumnSpan(Label10, 3);
			Label10.Dock = System.Windows.Forms.DockStyle.Top;
			Label10.Font = new System.Drawing.Font("Microsoft Sans Serif", 12.0F);
			Label10.ForeColor = System.Drawing.Color.Black;
			Label10.Location = new System.Drawing.Point(3, 0);
			Label10.Name = "Label9";
			Label10.Size = new System.Drawing.Size(738, 20);
			this.stylist1.SetStyle(Label10, Stylist.Styles.Heading);
			Label10.TabIndex = 1;
			Label10.Text = "[Config_ShapesTitle]";
			// 
			// Label41
			//
			Label41.Anchor = System.Windows.Forms.AnchorStyles.Left;
			Label41.AutoSize = true;
			Label41.Location = new System.Drawing.Point(3, 6);
			Label41.Name = "Label41";
			Label41.Size = new System.Drawing.Size(110, 13);
			Label41.TabIndex = 7;
			Label41.Text = "[Config_Radius_Step]";
			// 
			// Label42
			//
			Label42.Anchor = System.Windows.Forms.AnchorStyles.Left;
			Label42.AutoSize = true;
			Label42.Location = new System.Drawing.Point(187, 6);
			Label42.Name = "Label42";
			Label42.Size = new System.Drawing.Size(29, 13);
			Label42.TabIndex = 9;
			Label42.Text = "[mm]";
			// 
			// Label1
			//
			Label1.Anchor = System.Windows.Forms.AnchorStyles.Left;
			Label1.AutoSize = true;
			Label1.Location = new System.Drawing.Point(3, 5);
			Label1.Name = "Label1";
			Label1.Size = new System.Drawing.Size(100, 13);
			Label1.TabIndex = 16;
			Label1.Text = "[Config_RulerTicks]";
			// 
			// Label3
			//
			Label3.Anchor = System.Windows.Forms.AnchorStyles.Left;
			Label3.AutoSize = true;
			Label3.Location = new System.Drawing.Point(263, 5);
			Label3.Name = "Label3";
			Label3.Size = new System.Drawing.Size(29, 13);
			Label3.TabIndex = 21;
			Label3.Text = "[mm]";
			// 
			// flowRulerTicks
			//
			this.flowRulerTicks.AutoSize = true;
			this.flowRulerTicks.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
			this.pnlShapes.SetColumnSpan(this.flowRulerTicks, 2);
			this.flowRulerTicks.Controls.Add(Label1);
			this.flowRulerTicks.Controls.Add(this.rdoRuler1);
			this.flowRulerTicks.Controls.Add(this.rdoRuler2);
			this.flowRulerTicks.Controls.Add(this.rdoRuler5);
			this.flowRulerTicks.Controls.Add(this.rdoRuler10);
			this.flowRulerTicks.Controls.Add(Label3);
			this.flowRulerTicks.Dock = System.Windows.Forms.DockStyle.Fill;
			this.flowRulerTicks.Location = new System.Drawing.Point(30, 339);
			this.flowRulerTicks.Margin = new System.Windows.Forms.Padding(0);
			this.flowRulerTicks.Name = "flowRulerTicks";
			this.flowRulerTicks.Size = new System.Drawing.Size(714, 23);
			this.flowRulerTicks.TabIndex = 18;
			// 
			// rdoRuler1
			//
			this.rdoRuler1.AutoSize = true;
			this.rdoRuler1.Location = new System.Drawing.Point(109, 3);
			this.rdoRuler1.Name = "rdoRuler1";
			this.rdoRuler1.Size = new System.Drawing.Size(31, 17);
			this.rdoRuler1.TabIndex = 17;
			this.rdoRuler1.TabStop = true;
			this.rdoRuler1.Tag = "1";
			this.rdoRuler1.Text = "1";
			this.rdoRuler1.UseVisualStyleBackColor = true;
			// 
			// rdoRuler2
			//
			this.rdoRuler2.AutoSize = true;
			this.rdoRuler2.Location = new System.Drawing.Point(146, 3);
			this.rdoRuler2.Name = "rdoRuler2";
			this.rdoRuler2.Size = new System.Drawing.Size(31, 17);
			this.rdoRuler2.TabIndex = 18;
			this.rdoRuler2.TabStop = true;
			this.rdoRuler2.Tag = "2";
			this.rdoRuler2.Text = "2";
			this.rdoRuler2.UseVisualStyleBackColor = true;
			// 
			// rdoRuler5
			//
			this.rdoRuler5.AutoSize = true;
			this.rdoRuler5.Location = new System.Drawing.Point(183, 3);
			this.rdoRuler5.Name = "rdoRuler5";
			this.rdoRuler5.Size = new System.Drawing.Size(31, 17);
			this.rdoRuler5.TabIndex = 19;
			this.rdoRuler5.TabStop = true;
			this.rdoRuler5.Tag = "5";
			this.rdoRuler5.Text = "5";
			this.rdoRuler5.UseVisualStyleBackColor = true;
			// 
			// rdoRuler10
			//
			this.rdoRuler10.AutoSize = true;
			this.rdoRuler10.Location = new System.Drawing.Point(220, 3);
			this.rdoRuler10.Name = "rdoRuler10";
			this.rdoRuler10.Size = new System.Drawing.Size(37, 17);
			this.rdoRuler10.TabIndex = 20;
			this.rdoRuler10.TabStop = true;
			this.rdoRuler10.Tag = "10";
			this.rdoRuler10.Text = "10";
			this.rdoRuler10.UseVisualStyleBackColor = true;
			// 
			// pnlShapes
			//
			this.pnlShapes.ColumnCount = 3;
			this.pnlShapes.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
			this.pnlShapes.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50));
			this.pnlShapes.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50));
			this.pnlShapes.Controls.Add(this.chkTallyGrid, 1, 11);
			this.pnlShapes.Controls.Add(this.Label2, 1, 14);
			this.pnlShapes.Controls.Add(this.chkHundredGridZero, 1, 6);
			this.pnlShapes.Controls.Add(Label10, 0, 0);
			this.pnlShapes.Controls.Add(this.chkNumberGridSingle, 1, 1);
			this.pnlShapes.Controls.Add(this.pnlRadiusStep, 1, 4);
			this.pnlShapes.Controls.Add(this.lblRadiusStepNote, 1, 5);
			this.pnlShapes.Controls.Add(this.chkDecimalBetween, 1, 2);
			this.pnlShapes.Controls.Add(this.chkNumberGridMoveMouse, 1, 3);
			this.pnlShapes.Controls.Add(this.chkSplatterShapeOnly, 1, 9);
			this.pnlShapes.Controls.Add(this.chkTransformCopy, 1, 10);
			this.pnlShapes.Controls.Add(this.infoDecimalBetween, 0, 2);
			this.pnlShapes.Controls.Add(this.chkNumberLineSound, 1, 8);
			this.pnlShapes.Controls.Add(this.flowRulerTicks, 1, 13);
			this.pnlShapes.Controls.Add(this.chkPieProtractor, 1, 12);
			this.pnlShapes.Controls.Add(this.chkGeodreieckMeasure, 1, 17);
			this.pnlShapes.Controls.Add(this.chkGeodreieckTargetPlace, 1, 18);
			this.pnlShapes.Controls.Add(this.chkNumberBlockUseAutoColour, 1, 16);
			this.pnlShapes.Dock = System.Windows.Forms.DockStyle.Fill;
			this.pnlShapes.Location = new System.Drawing.Point(0, 0);
			this.pnlShapes.Name = "pnlShapes";
			this.pnlShapes.RowCount = 20;
			this.pnlShapes.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.pnlShapes.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.pnlShapes.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.pnlShapes.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.pnlShapes.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.pnlShapes.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.pnlShapes.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.pnlShapes.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.pnlShapes.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.pnlShapes.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.pnlShapes.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.pnlShapes.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.pnlShapes.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.pnlShapes.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.pnlShapes.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 20f));
			this.pnlShapes.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.pnlShapes.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.pnlShapes.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.pnlShapes.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 20f));
			this.pnlShapes.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 20f));
			this.pnlShapes.Size = new System.Drawing.Size(744, 483);
			this.pnlShapes.TabIndex = 54;
			// 
			// chkTallyGrid
			//
			this.pnlShapes.SetColumnSpan(this.chkTallyGrid, 2);
			this.chkTallyGrid.Cursor = System.Windows.Forms.Cursors.Hand;
			this.chkTallyGrid.Dock = System.Windows.Forms.DockStyle.Fill;
			this.chkTallyGrid.Location = new System.Drawing.Point(33, 282);
			this.chkTallyGrid.Name = "chkTallyGrid";
			this.chkTallyGrid.Size = new System.Drawing.Size(708, 24);
			this.chkTallyGrid.TabIndex = 19;
			this.chkTallyGrid.Text = "[Config_TallyAlwaysGrid]";
			// 
			// Label2
			//
			this.Label2.AutoSize = true;
			this.pnlShapes.SetColumnSpan(this.Label2, 2);
			this.Label2.Dock = System.Windows.Forms.DockStyle.Fill;
			this.Label2.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
			this.Label2.Location = new System.Drawing.Point(33, 362);
			this.Label2.Name = "Label2";
			this.Label2.Size = new System.Drawing.Size(708, 20);
			this.Label2.TabIndex = 17;
			this.Label2.Text = "[Config_RulerTicks_Note]";
			// 
			// chkHundredGridZero
			//
			this.pnlShapes.SetColumnSpan(this.chkHundredGridZero, 2);
			this.chkHundredGridZero.Cursor = System.Windows.Forms.Cursors.Hand;
			this.chkHundredGridZero.Dock = System.Windows.Forms.DockStyle.Top;
			this.chkHundredGridZero.Location = new System.Drawing.Point(33, 162);
			this.chkHundredGridZero.Name = "chkHundredGridZero";
			this.chkHundredGridZero.Size = new System.Drawing.Size(708, 24);
			this.chkHundredGridZero.TabIndex = 3;
			this.chkHundredGridZero.Text = "[Config_HundredGrid_Zero]";
			// 
			// chkNumberGridSingle
			//
			this.pnlShapes.SetColumnSpan(this.chkNumberGridSingle, 2);
			this.chkNumberGridSingle.Cursor = System.Windows.Forms.Cursors.Hand;
			this.chkNumberGridSingle.Dock = System.Windows.Forms.DockStyle.Top;
			this.chkNumberGridSingle.Location = new System.Drawing.Point(33, 23);
			this.chkNumberGridSingle.Name = "chkNumberGridSingle";
			this.chkNumberGridSingle.Size = new System.Drawing.Size(708, 24);
			this.chkNumberGridSingle.TabIndex = 2;
			this.chkNumberGridSingle.Text = "[Config_NumberGridSingle]";
			// 
			// pnlRadiusStep
			//
			this.pnlShapes.SetColumnSpan(this.pnlRadiusStep, 2);
			this.pnlRadiusStep.Controls.Add(Label41);
			this.pnlRadiusStep.Controls.Add(this.nudRadiusStep);
			this.pnlRadiusStep.Controls.Add(Label42);
			this.pnlRadiusStep.Dock = System.Windows.Forms.DockStyle.Fill;
			this.pnlRadiusStep.Location = new System.Drawing.Point(33, 113);
			this.pnlRadiusStep.Name = "pnlRadiusStep";
			this.pnlRadiusStep.Size = new System.Drawing.Size(708, 30);
			this.pnlRadiusStep.TabIndex = 8;
			// 
			// nudRadiusStep
			//
			this.nudRadiusStep.Anchor = System.Windows.Forms.AnchorStyles.Left;
			this.nudRadiusStep.DecimalPlaces = 1;
			this.nudRadiusStep.Increment = new decimal(new int[] {
			1,
			0,
			0,
			65536
		});
			this.nudRadiusStep.Location = new System.Drawing.Point(119, 3);
			this.nudRadiusStep.Maximum = new decimal(new int[] {
			10,
			0,
			0,
			0
		});
			this.nudRadiusStep.Minimum = new decimal(new int[] {
			5,
			0,
			0,
			65536
		});
			this.nudRadiusStep.Name = "nudRadiusStep";
			this.nudRadiusStep.Size = new System.Drawing.Size(62, 20);
			this.nudRadiusStep.TabIndex = 8;
			this.nudRadiusStep.Value = new decimal(new int[] {
			5,
			0,
			0,
			65536
		});
			this.nudRadiusStep.ValueChanged += nudRadiusStep_ValueChanged;
			// 
			// lblRadiusStepNote
			//
			this.lblRadiusStepNote.AutoSize = true;
			this.pnlShapes.SetColumnSpan(this.lblRadiusStepNote, 2);
			this.lblRadiusStepNote.Dock = System.Windows.Forms.DockStyle.Fill;
			this.lblRadiusStepNote.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
			this.lblRadiusStepNote.Location = new System.Drawing.Point(33, 146);
			this.lblRadiusStepNote.Name = "lblRadiusStepNote";
			this.lblRadiusStepNote.Size = new System.Drawing.Size(708, 13);
			this.lblRadiusStepNote.TabIndex = 9;
			this.lblRadiusStepNote.Text = "[Config_Radius_Step_Note]";
			// 
			// chkDecimalBetween
			//
			this.pnlShapes.SetColumnSpan(this.chkDecimalBetween, 2);
			this.chkDecimalBetween.Cursor = System.Windows.Forms.Cursors.Hand;
			this.chkDecimalBetween.Dock = System.Windows.Forms.DockStyle.Fill;
			this.chkDecimalBetween.Location = new System.Drawing.Point(33, 53);
			this.chkDecimalBetween.Name = "chkDecimalBetween";
			this.chkDecimalBetween.Size = new System.Drawing.Size(708, 24);
			this.chkDecimalBetween.TabIndex = 10;
			this.chkDecimalBetween.Text = "[Config_Decimal_Between]";
			// 
			// chkNumberGridMoveMouse
			//
			this.pnlShapes.SetColumnSpan(this.chkNumberGridMoveMouse, 2);
			this.chkNumberGridMoveMouse.Cursor = System.Windows.Forms.Cursors.Hand;
			this.chkNumberGridMoveMouse.Dock = System.Windows.Forms.DockStyle.Fill;
			this.chkNumberGridMoveMouse.Location = new System.Drawing.Point(33, 83);
			this.chkNumberGridMoveMouse.Name = "chkNumberGridMoveMouse";
			this.chkNumberGridMoveMouse.Size = new System.Drawing.Size(708, 24);
			this.chkNumberGridMoveMouse.TabIndex = 11;
			this.chkNumberGridMoveMouse.Text = "[Config_NumberGrid_MouseMove]";
			// 
			// chkSplatterShapeOnly
			//
			this.pnlShapes.SetColumnSpan(this.chkSplatterShapeOnly, 2);
			this.chkSplatterShapeOnly.Cursor = System.Windows.Forms.Cursors.Hand;
			this.chkSplatterShapeOnly.Dock = System.Windows.Forms.DockStyle.Fill;
			this.chkSplatterShapeOnly.Location = new System.Drawing.Point(33, 222);
			this.chkSplatterShapeOnly.Name = "chkSplatterShapeOnly";
			this.chkSplatterShapeOnly.Size = new System.Drawing.Size(708, 24);
			this.chkSplatterShapeOnly.TabIndex = 12;
			this.chkSplatterShapeOnly.Text = "[Config_Splatter_ShapeOnly]";
			// 
			// chkTransformCopy
			//
			this.pnlShapes.SetColumnSpan(this.chkTransformCopy, 2);
			this.chkTransformCopy.Cursor = System.Windows.Forms.Cursors.Hand;
			this.chkTransformCopy.Dock = System.Windows.Forms.DockStyle.Fill;
			this.chkTransformCopy.Location = new System.Drawing.Point(33, 252);
			this.chkTransformCopy.Name = "chkTransformCopy";
			this.chkTransformCopy.Size = new System.Drawing.Size(708, 24);
			this.chkTransformCopy.TabIndex = 13;
			this.chkTransformCopy.Text = "[Config_TransformStartsCopy]";
			// 
			// infoDecimalBetween
			//
			this.infoDecimalBetween.Image = Resources.AM.info_24;
			this.infoDecimalBetween.Location = new System.Drawing.Point(3, 53);
			this.infoDecimalBetween.Name = "infoDecimalBetween";
			this.infoDecimalBetween.Size = new System.Drawing.Size(24, 24);
			this.infoDecimalBetween.TabIndex = 14;
			this.infoDecimalBetween.TabStop = false;
			this.infoDecimalBetween.Visible = false;
			// 
			// chkNumberLineSound
			//
			this.pnlShapes.SetColumnSpan(this.chkNumberLineSound, 2);
			this.chkNumberLineSound.Cursor = System.Windows.Forms.Cursors.Hand;
			this.chkNumberLineSound.Dock = System.Windows.Forms.DockStyle.Fill;
			this.chkNumberLineSound.Location = new System.Drawing.Point(33, 192);
			this.chkNumberLineSound.Name = "chkNumberLineSound";
			this.chkNumberLineSound.Size = new System.Drawing.Size(708, 24);
			this.chkNumberLineSound.TabIndex = 15;
			this.chkNumberLineSound.Text = "[Config_NumberLineSound]";
			// 
			// chkPieProtractor
			//
			this.pnlShapes.SetColumnSpan(this.chkPieProtractor, 2);
			this.chkPieProtractor.Cursor = System.Windows.Forms.Cursors.Hand;
			this.chkPieProtractor.Dock = System.Windows.Forms.DockStyle.Fill;
			this.chkPieProtractor.Location = new System.Drawing.Point(33, 312);
			this.chkPieProtractor.Name = "chkPieProtractor";
			this.chkPieProtractor.Size = new System.Drawing.Size(708, 24);
			this.chkPieProtractor.TabIndex = 20;
			this.chkPieProtractor.Text = "[Config_PieProtractor]";
			// 
			// chkGeodreieckMeasure
			//
			this.pnlShapes.SetColumnSpan(this.chkGeodreieckMeasure, 2);
			this.chkGeodreieckMeasure.Cursor = System.Windows.Forms.Cursors.Hand;
			this.chkGeodreieckMeasure.Dock = System.Windows.Forms.DockStyle.Fill;
			this.chkGeodreieckMeasure.Location = new System.Drawing.Point(33, 415);
			this.chkGeodreieckMeasure.Name = "chkGeodreieckMeasure";
			this.chkGeodreieckMeasure.Size = new System.Drawing.Size(708, 24);
			this.chkGeodreieckMeasure.TabIndex = 22;
			this.chkGeodreieckMeasure.Text = "Show measurement with compass protractor / geodriehoek";
			// 
			// chkGeodreieckTargetPlace
			//
			this.pnlShapes.SetColumnSpan(this.chkGeodreieckTargetPlace, 2);
			this.chkGeodreieckTargetPlace.Cursor = System.Windows.Forms.Cursors.Hand;
			this.chkGeodreieckTargetPlace.Dock = System.Windows.Forms.DockStyle.Fill;
			this.chkGeodreieckTargetPlace.Location = new System.Drawing.Point(33, 445);
			this.chkGeodreieckTargetPlace.Name = "chkGeodreieckTargetPlace";
			this.chkGeodreieckTargetPlace.Size = new System.Drawing.Size(708, 24);
			this.chkGeodreieckTargetPlace.TabIndex = 23;
			this.chkGeodreieckTargetPlace.Text = "Compass protractor / geodriehoek can snap to lines off its origin";
			// 
			// chkNumberBlockUseAutoColour
			//
			this.pnlShapes.SetColumnSpan(this.chkNumberBlockUseAutoColour, 2);
			this.chkNumberBlockUseAutoColour.Cursor = System.Windows.Forms.Cursors.Hand;
			this.chkNumberBlockUseAutoColour.Dock = System.Windows.Forms.DockStyle.Fill;
			this.chkNumberBlockUseAutoColour.Location = new System.Drawing.Point(33, 385);
			this.chkNumberBlockUseAutoColour.Name = "chkNumberBlockUseAutoColour";
			this.chkNumberBlockUseAutoColour.Size = new System.Drawing.Size(708, 24);
			this.chkNumberBlockUseAutoColour.TabIndex = 24;
			this.chkNumberBlockUseAutoColour.Text = "[Config_NumberBlock_UseAutoColour]";
			// 
			// cfgShapeSettings
			//
			this.Controls.Add(this.pnlShapes);
			this.Name = "cfgShapeSettings";
			this.Size = new System.Drawing.Size(744, 483);
			this.stylist1.SetStyle(this, Stylist.Styles.AutoForm);
			this.flowRulerTicks.ResumeLayout(false);
			this.flowRulerTicks.PerformLayout();
			this.pnlShapes.ResumeLayout(false);
			this.pnlShapes.PerformLayout();
			this.pnlRadiusStep.ResumeLayout(false);
			this.pnlRadiusStep.PerformLayout();
			((System.ComponentModel.ISupportInitialize)this.nudRadiusStep).EndInit();
			((System.ComponentModel.ISupportInitialize)this.infoDecimalBetween).EndInit();
			((System.ComponentModel.ISupportInitialize)this.stylist1).EndInit();
			this.ResumeLayout(false);
		}
	}

}
