/*
 * Lets the user pick one of four access methods from an image list and stores the choice in the
 * current configuration context. It also shows buttons that open the matching detail sections of
 * the editor. The constructor fills the list in the order of METHODS, so a list index and an array
 * index name the same method. OnLevelChanged reloads the selection when the level changes, the
 * list events write the choice or refresh the info text, and OnDisplay decides whether to show the
 * warning link.
 */
using static Splash.GUIUtilities;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;

namespace Splash.ConfigEdit
{
	internal class cfgAccessibility : MainConfigPage
	{
		private TableLayoutPanel pnlAccess;
		private Label lblKeyboardUser;
		private LinkLabel lnkWarn;
		private IContainer components;
		private Stylist stylist1;
		private SelectionPanel pnlMethod;
		private Label lblMethodInfo;
		private Button btnPointerPage;
		private Button btnKeyboardPage;
		private Button btnVI;
		private Button btnEyegazePage;
		private FlowLayoutPanel flowAccessButtons;

		/// <summary>
		/// List items are added in this order and SelectedIndex is mapped back through it, so
		/// reordering changes which value each item writes.
		/// </summary>
		private static Config.AccessMethods[] METHODS = new Config.AccessMethods[]
		{
			Config.AccessMethods.Pointer,
			Config.AccessMethods.Keyboard,
			Config.AccessMethods.Both,
			Config.AccessMethods.Eyegaze,
		};

		[DebuggerNonUserCode]
		protected override void Dispose(bool disposing)
		{
			try
			{
				if (disposing && components != null)
					components.Dispose();
			}
			finally
			{
				base.Dispose(disposing);
			}
		}

		private void InitializeComponent()
		{
			this.components = new Container();
			this.pnlAccess = new TableLayoutPanel();
			this.btnVI = new Button();
			this.lblKeyboardUser = new Label();
			this.lnkWarn = new LinkLabel();
			this.pnlMethod = new SelectionPanel();
			this.lblMethodInfo = new Label();
			this.btnPointerPage = new Button();
			this.btnKeyboardPage = new Button();
			this.btnEyegazePage = new Button();
			this.stylist1 = new Stylist(this.components);
			this.flowAccessButtons = new FlowLayoutPanel();
			Label lblHeading = new Label();
			Label lblMethod = new Label();
			this.pnlAccess.SuspendLayout();
			((ISupportInitialize)this.stylist1).BeginInit();
			this.flowAccessButtons.SuspendLayout();
			this.SuspendLayout();
			// 
			// lblHeading
			// 
			lblHeading.AutoSize = true;
			lblHeading.BackColor = Color.FromArgb(210, 250, 225);
			this.pnlAccess.SetColumnSpan(lblHeading, 3);
			lblHeading.Dock = DockStyle.Top;
			lblHeading.Font = new Font("Microsoft Sans Serif", 12f);
			lblHeading.ForeColor = Color.Black;
			lblHeading.Location = new Point(3, 0);
			lblHeading.Name = "Label37";
			lblHeading.Size = new Size(486, 20);
			this.stylist1.SetStyle(lblHeading, Stylist.Styles.Heading);
			lblHeading.TabIndex = 1;
			lblHeading.Text = "[Config_Access]";
			// 
			// lblMethod
			// 
			lblMethod.AutoSize = true;
			this.pnlAccess.SetColumnSpan(lblMethod, 2);
			lblMethod.Dock = DockStyle.Fill;
			lblMethod.Location = new Point(35, 33);
			lblMethod.Name = "Label1";
			lblMethod.Size = new Size(454, 13);
			lblMethod.TabIndex = 23;
			lblMethod.Text = "[Config_Access_Method]";
			lblMethod.TextAlign = ContentAlignment.MiddleLeft;
			// 
			// pnlAccess
			// 
			this.pnlAccess.ColumnCount = 3;
			this.pnlAccess.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 32f));
			this.pnlAccess.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 40f));
			this.pnlAccess.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 60f));
			this.pnlAccess.Controls.Add(this.btnVI, 1, 9);
			this.pnlAccess.Controls.Add(lblMethod, 1, 3);
			this.pnlAccess.Controls.Add(lblHeading, 0, 0);
			this.pnlAccess.Controls.Add(this.lblKeyboardUser, 1, 8);
			this.pnlAccess.Controls.Add(this.lnkWarn, 0, 1);
			this.pnlAccess.Controls.Add(this.pnlMethod, 1, 4);
			this.pnlAccess.Controls.Add(this.lblMethodInfo, 2, 4);
			this.pnlAccess.Controls.Add(this.flowAccessButtons, 2, 5);
			this.pnlAccess.Dock = DockStyle.Fill;
			this.pnlAccess.Location = new Point(0, 0);
			this.pnlAccess.Name = "pnlAccess";
			this.pnlAccess.RowCount = 19;
			this.pnlAccess.RowStyles.Add(new RowStyle());
			this.pnlAccess.RowStyles.Add(new RowStyle());
			this.pnlAccess.RowStyles.Add(new RowStyle());
			this.pnlAccess.RowStyles.Add(new RowStyle());
			this.pnlAccess.RowStyles.Add(new RowStyle());
			this.pnlAccess.RowStyles.Add(new RowStyle());
			this.pnlAccess.RowStyles.Add(new RowStyle());
			this.pnlAccess.RowStyles.Add(new RowStyle());
			this.pnlAccess.RowStyles.Add(new RowStyle());
			this.pnlAccess.RowStyles.Add(new RowStyle());
			this.pnlAccess.RowStyles.Add(new RowStyle());
			this.pnlAccess.RowStyles.Add(new RowStyle());
			this.pnlAccess.RowStyles.Add(new RowStyle());
			this.pnlAccess.RowStyles.Add(new RowStyle());
			this.pnlAccess.RowStyles.Add(new RowStyle());
			this.pnlAccess.RowStyles.Add(new RowStyle());
			this.pnlAccess.RowStyles.Add(new RowStyle());
			this.pnlAccess.RowStyles.Add(new RowStyle(SizeType.Absolute, 20f));
			this.pnlAccess.RowStyles.Add(new RowStyle(SizeType.Absolute, 20f));
			this.pnlAccess.Size = new Size(492, 583);
			this.pnlAccess.TabIndex = 61;
			this.pnlAccess.Tag = " ";
			// 
			// btnVI
			// 
			this.btnVI.AutoSize = true;
			this.btnVI.AutoSizeMode = AutoSizeMode.GrowAndShrink;
			this.pnlAccess.SetColumnSpan(this.btnVI, 2);
			this.btnVI.Image = Resources.AM.OrangeRightArrow;
			this.btnVI.ImageAlign = ContentAlignment.MiddleRight;
			this.btnVI.Location = new Point(35, 288);
			this.btnVI.Name = "btnVI";
			this.btnVI.Size = new Size(168, 38);
			this.btnVI.TabIndex = 30;
			this.btnVI.Text = "[Config_Access_VI_Link]";
			this.btnVI.TextImageRelation = TextImageRelation.TextBeforeImage;
			this.btnVI.UseVisualStyleBackColor = true;
			this.btnVI.Click += new EventHandler(this.btnVI_Click);
			// 
			// lblKeyboardUser
			// 
			this.lblKeyboardUser.AutoSize = true;
			this.pnlAccess.SetColumnSpan(this.lblKeyboardUser, 2);
			this.lblKeyboardUser.Dock = DockStyle.Top;
			this.lblKeyboardUser.Location = new Point(35, 272);
			this.lblKeyboardUser.Name = "lblKeyboardUser";
			this.lblKeyboardUser.Size = new Size(454, 13);
			this.lblKeyboardUser.TabIndex = 3;
			this.lblKeyboardUser.Text = "[Config_KeyboardUser2]";
			// 
			// lnkWarn
			// 
			this.lnkWarn.AutoSize = true;
			this.lnkWarn.BackColor = Color.LightGoldenrodYellow;
			this.pnlAccess.SetColumnSpan(this.lnkWarn, 3);
			this.lnkWarn.Dock = DockStyle.Fill;
			this.lnkWarn.ForeColor = Color.Red;
			this.lnkWarn.Location = new Point(3, 20);
			this.lnkWarn.Name = "lnkWarn";
			this.lnkWarn.Size = new Size(486, 13);
			this.stylist1.SetStyle(this.lnkWarn, Stylist.Styles.Warning);
			this.lnkWarn.TabIndex = 19;
			this.lnkWarn.TabStop = true;
			this.lnkWarn.Text = "[Config_Access_Teacher]";
			this.lnkWarn.Visible = false;
			this.lnkWarn.LinkClicked += new LinkLabelLinkClickedEventHandler(this.lnkWarn_LinkClicked);
			// 
			// pnlMethod
			// 
			this.pnlMethod.AutoScroll = true;
			this.pnlMethod.Dock = DockStyle.Fill;
			this.pnlMethod.Location = new Point(35, 49);
			this.pnlMethod.MinimumItemHeight = 12;
			this.pnlMethod.MinimumSize = new Size(0, 220);
			this.pnlMethod.Name = "pnlMethod";
			this.pnlMethod.Padding = new Padding(3);
			this.pnlAccess.SetRowSpan(this.pnlMethod, 4);
			this.pnlMethod.Size = new Size(178, 220);
			this.pnlMethod.TabIndex = 26;
			this.pnlMethod.SelectedIndexChanged += new EventHandler(this.pnlMethod_SelectedIndexChanged);
			this.pnlMethod.UserSelected += new EventHandler(this.pnlMethod_UserSelected);
			// 
			// lblMethodInfo
			// 
			this.lblMethodInfo.AutoSize = true;
			this.lblMethodInfo.Dock = DockStyle.Fill;
			this.lblMethodInfo.Location = new Point(219, 46);
			this.lblMethodInfo.Name = "lblMethodInfo";
			this.lblMethodInfo.Size = new Size(270, 13);
			this.lblMethodInfo.TabIndex = 27;
			// 
			// btnPointerPage
			// 
			this.btnPointerPage.AutoSize = true;
			this.btnPointerPage.AutoSizeMode = AutoSizeMode.GrowAndShrink;
			this.btnPointerPage.Image = Resources.AM.OrangeRightArrow;
			this.btnPointerPage.ImageAlign = ContentAlignment.MiddleRight;
			this.btnPointerPage.Location = new Point(3, 3);
			this.btnPointerPage.Name = "btnPointerPage";
			this.btnPointerPage.Size = new Size(165, 38);
			this.btnPointerPage.TabIndex = 28;
			this.btnPointerPage.Text = "[Config_Access_Pointer]";
			this.btnPointerPage.TextImageRelation = TextImageRelation.TextBeforeImage;
			this.btnPointerPage.UseVisualStyleBackColor = true;
			this.btnPointerPage.Click += new EventHandler(this.btnPointerPage_Click);
			// 
			// btnKeyboardPage
			// 
			this.btnKeyboardPage.AutoSize = true;
			this.btnKeyboardPage.AutoSizeMode = AutoSizeMode.GrowAndShrink;
			this.btnKeyboardPage.Image = Resources.AM.OrangeRightArrow;
			this.btnKeyboardPage.ImageAlign = ContentAlignment.MiddleRight;
			this.btnKeyboardPage.Location = new Point(3, 47);
			this.btnKeyboardPage.Name = "btnKeyboardPage";
			this.btnKeyboardPage.Size = new Size(177, 38);
			this.btnKeyboardPage.TabIndex = 29;
			this.btnKeyboardPage.Text = "[Config_Access_Keyboard]";
			this.btnKeyboardPage.TextImageRelation = TextImageRelation.TextBeforeImage;
			this.btnKeyboardPage.UseVisualStyleBackColor = true;
			this.btnKeyboardPage.Click += new EventHandler(this.btnKeyboardPage_Click);
			// 
			// btnEyegazePage
			// 
			this.btnEyegazePage.AutoSize = true;
			this.btnEyegazePage.AutoSizeMode = AutoSizeMode.GrowAndShrink;
			this.btnEyegazePage.Image = Resources.AM.OrangeRightArrow;
			this.btnEyegazePage.ImageAlign = ContentAlignment.MiddleRight;
			this.btnEyegazePage.Location = new Point(3, 91);
			this.btnEyegazePage.Name = "btnEyegazePage";
			this.btnEyegazePage.Size = new Size(173, 38);
			this.btnEyegazePage.TabIndex = 31;
			this.btnEyegazePage.Text = "[Config_Access_Eyegaze]";
			this.btnEyegazePage.TextImageRelation = TextImageRelation.TextBeforeImage;
			this.btnEyegazePage.UseVisualStyleBackColor = true;
			this.btnEyegazePage.Click += new EventHandler(this.btnEyegazePage_Click);
			// 
			// flowAccessButtons
			// 
			this.flowAccessButtons.AutoSize = true;
			this.flowAccessButtons.AutoSizeMode = AutoSizeMode.GrowAndShrink;
			this.flowAccessButtons.Controls.Add(this.btnPointerPage);
			this.flowAccessButtons.Controls.Add(this.btnKeyboardPage);
			this.flowAccessButtons.Controls.Add(this.btnEyegazePage);
			this.flowAccessButtons.Dock = DockStyle.Fill;
			this.flowAccessButtons.Location = new Point(216, 59);
			this.flowAccessButtons.Margin = new Padding(0);
			this.flowAccessButtons.Name = "flowAccessButtons";
			this.flowAccessButtons.Size = new Size(276, 132);
			this.flowAccessButtons.TabIndex = 32;
			// 
			// cfgAccessibility
			// 
			this.Controls.Add(this.pnlAccess);
			this.Name = "cfgAccessibility";
			this.Size = new Size(492, 583);
			this.stylist1.SetStyle(this, Stylist.Styles.AutoForm);
			this.pnlAccess.ResumeLayout(false);
			this.pnlAccess.PerformLayout();
			((ISupportInitialize)this.stylist1).EndInit();
			this.flowAccessButtons.ResumeLayout(false);
			this.flowAccessButtons.PerformLayout();
			this.ResumeLayout(false);
		}

		public cfgAccessibility() : base()
		{
			InitializeComponent();
			pnlMethod.SuspendLayout();
			foreach (Config.AccessMethods method in METHODS)
				pnlMethod.AddWithImage(Strings.Item("Config_Access_Method_" + method.ToString()), (Bitmap)RM.GetObject("Access_" + method.ToString()));
			pnlMethod.ResumeLayout();
		}

		public override void OnLevelChanged()
		{
			base.OnLevelChanged();
			FillingWhile(() =>
			{
				Config.AccessMethods method;
				if (Context.IsUserOrAuto && Context.User == Users.User)
				{
					// When a user context has no stored method, Both is written first, so the read
					// below returns Both rather than the fallback 0.
					if (!Context.HasValue("Access_Method"))
						Context.Write("Access_Method", ((int)Config.AccessMethods.Both).ToString());
					method = (Config.AccessMethods)Context.ReadInteger("Access_Method", 0);
				}
				else
				{
					// Other contexts show the applied method, and the list is disabled below so it
					// cannot be changed.
					method = m_Applied.AccessMethod;
				}
				// A method missing from METHODS gives -1, which the index handler treats as no
				// selection and clears the info text.
				pnlMethod.SelectedIndex = Array.IndexOf(METHODS, method);
				pnlMethod.Enabled = Context.IsUserOrAuto;
			});
		}

		public override void OnDisplay()
		{
			base.OnDisplay();
			lnkWarn.Visible = true;
			// The warning appears for non-user levels or when editing as Teacher; clicking it
			// switches to User and the user level.
			if (!Context.IsUserOrAuto)
				lnkWarn.Text = Strings.Item("Config_Access_LevelWarn");
			else if (Context.User == Users.Teacher)
				lnkWarn.Text = Strings.Item("Config_Access_Teacher");
			else
				lnkWarn.Visible = false;
			Strings.AutoLink(lnkWarn);
		}

		public void lnkWarn_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
		{
			if (Context.User != Users.User)
				Form.SetUserTeacher(Users.User);
			if (Context.Level != Config.Levels.User)
				Form.SetLevel(Config.Levels.User);
		}

		private void pnlMethod_UserSelected(object sender, EventArgs e)
		{
			Context.Write("Access_Method", (int)this.SelectedMethod);
			WrittenToCurrent("Access_Method");
			m_Applied.DiscardCache();
			// Choosing pointer-only access also removes the Separate_Cursors value from this
			// context.
			if (this.SelectedMethod == Config.AccessMethods.Pointer)
				Context.RemoveValue("Separate_Cursors", false);
			Config.DecacheUserShim();
			Form.SetLevel(Context.Level);
		}

		/// <summary>
		/// Valid only while an item is selected; index -1 would fall outside METHODS.
		/// </summary>
		private Config.AccessMethods SelectedMethod { get { return METHODS[pnlMethod.SelectedIndex]; } }

		private void pnlMethod_SelectedIndexChanged(object sender, EventArgs e)
		{
			if (pnlMethod.SelectedIndex < 0)
			{
				lblMethodInfo.Text = "";
				return;
			}
			lblMethodInfo.Text = Strings.Item("Config_Access_Info_" + this.SelectedMethod.ToString());
			// Both shows only the keyboard button, while Eyegaze shows both the pointer and
			// eyegaze buttons.
			btnKeyboardPage.Visible = (this.SelectedMethod == Config.AccessMethods.Keyboard || this.SelectedMethod == Config.AccessMethods.Both);
			btnPointerPage.Visible = (this.SelectedMethod == Config.AccessMethods.Pointer || this.SelectedMethod == 0 || this.SelectedMethod == Config.AccessMethods.Eyegaze);
			btnEyegazePage.Visible = (this.SelectedMethod == Config.AccessMethods.Eyegaze);
		}

		private void btnPointerPage_Click(object sender, EventArgs e)
		{
			Form.Section = frmEditConfig.Sections.AccessPointer;
		}

		private void btnKeyboardPage_Click(object sender, EventArgs e)
		{
			Form.Section = frmEditConfig.Sections.AccessKeyboard;
		}

		private void btnVI_Click(object sender, EventArgs e)
		{
			Form.Section = frmEditConfig.Sections.AccessVI;
		}

		private void btnEyegazePage_Click(object sender, EventArgs e)
		{
			Form.Section = frmEditConfig.Sections.AccessEyegaze;
		}
	}
}
