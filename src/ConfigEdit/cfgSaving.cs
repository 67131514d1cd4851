/*
 * Edits the save-related settings of the current config: where work is saved, whether shadow
 * worksheets are kept and what happens on closing. OnDisplay loads the stored values into the
 * controls inside FillingWhile, so the change handlers, which return early while Filling, do not
 * write them straight back. After loading, each handler writes its own key
 * ("Save_ShadowWorksheet", "Save_To" with a "Folder:" or "Menu:" prefix, or "Save_Discard") as
 * soon as the user changes a control, then calls ReflectSave to re-enable or hide dependent
 * controls. CheckSaveSettings validates the finished choices when the config is saved.
 */
using System;
using System.Linq;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using System.Security.Principal;


namespace Splash.ConfigEdit
{
    class cfgSaving : MainConfigPage
    {
#region " ◄ FIELDS ►"

        [DebuggerNonUserCode()] protected override void Dispose(bool disposing)
        {
            try { if ((disposing && components != null)) { components.Dispose(); } }
            finally { base.Dispose(disposing); }
        }

        /// <summary>
        /// Lays out a 4-column, 14-row table: the heading spans every column, radio buttons sit in
        /// column 1, the read-only path boxes in column 2 and the "..." buttons in column 3. The
        /// path boxes can only be changed through those buttons.
        /// </summary>
        [DebuggerStepThrough()] private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            Label a;
            pnlSave = new TableLayoutPanel();
            this.lnkSaveTeacher = new System.Windows.Forms.LinkLabel();
            this.chkSaveShadowWorksheet = new Splash.WinForms.CheckBoxX();
            this.lnkDeleteShadow = new System.Windows.Forms.LinkLabel();
            this.chkSaveSimplified = new Splash.WinForms.CheckBoxX();
            this.lblSaveToHeading = new System.Windows.Forms.Label();
            this.rdoSaveWindows = new Splash.WinForms.RadioButtonX();
            this.rdoSaveFolder = new Splash.WinForms.RadioButtonX();
            this.rdoSaveMenu = new Splash.WinForms.RadioButtonX();
            this.txtSaveFolder = new System.Windows.Forms.TextBox();
            this.txtSaveMenu = new System.Windows.Forms.TextBox();
            this.btnSaveFolder = new System.Windows.Forms.Button();
            this.btnSaveMenu = new System.Windows.Forms.Button();
            this.lblClosingQuestion = new System.Windows.Forms.Label();
            this.cmbClosing = new System.Windows.Forms.ComboBox();
            this.lblSaveFilenameNote = new System.Windows.Forms.Label();
            this.dlgFolder = new System.Windows.Forms.FolderBrowserDialog();
            this.stylist1 = new Stylist(components);
            a = new Label();
            this.pnlSave.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.stylist1)).BeginInit();
            SuspendLayout();
            a.AutoSize = true;
            a.BackColor = Color.FromArgb(210, 250, 225);
            pnlSave.SetColumnSpan(a, 4);
            a.Dock = DockStyle.Top;
            a.Font = new Font("Microsoft Sans Serif", 12.0F);
            a.ForeColor = Color.Black;
            a.Location = new Point(3, 0);
            a.Name = "Label54";
            a.Size = new Size(484, 20);
            stylist1.SetStyle(a, (Stylist.Styles)(Stylist.Styles.Heading));
            a.TabIndex = 1;
            a.Text = "[Config_Save]";
            //
            //pnlSave
            //
            this.pnlSave.ColumnCount = 4;
            this.pnlSave.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 32F));
            this.pnlSave.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.pnlSave.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.pnlSave.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 34F));
            this.pnlSave.Controls.Add(a, 0, 0);
            this.pnlSave.Controls.Add(this.lnkSaveTeacher, 1, 1);
            this.pnlSave.Controls.Add(this.chkSaveShadowWorksheet, 1, 2);
            this.pnlSave.Controls.Add(this.lnkDeleteShadow, 1, 3);
            this.pnlSave.Controls.Add(this.chkSaveSimplified, 1, 4);
            this.pnlSave.Controls.Add(this.lblSaveToHeading, 1, 5);
            this.pnlSave.Controls.Add(this.rdoSaveWindows, 1, 6);
            this.pnlSave.Controls.Add(this.rdoSaveFolder, 1, 7);
            this.pnlSave.Controls.Add(this.rdoSaveMenu, 1, 8);
            this.pnlSave.Controls.Add(this.txtSaveFolder, 2, 7);
            this.pnlSave.Controls.Add(this.txtSaveMenu, 2, 8);
            this.pnlSave.Controls.Add(this.btnSaveFolder, 3, 7);
            this.pnlSave.Controls.Add(this.btnSaveMenu, 3, 8);
            this.pnlSave.Controls.Add(this.lblClosingQuestion, 1, 10);
            this.pnlSave.Controls.Add(this.cmbClosing, 1, 11);
            this.pnlSave.Controls.Add(this.lblSaveFilenameNote, 1, 9);
            this.pnlSave.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pnlSave.Location = new System.Drawing.Point(0, 0);
            this.pnlSave.Name = "pnlSave";
            this.pnlSave.RowCount = 14;
            this.pnlSave.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.pnlSave.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.pnlSave.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.pnlSave.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.pnlSave.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.pnlSave.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.pnlSave.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.pnlSave.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.pnlSave.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.pnlSave.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.pnlSave.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.pnlSave.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.pnlSave.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 20F));
            this.pnlSave.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 20F));
            this.pnlSave.Size = new System.Drawing.Size(490, 493);
            this.pnlSave.TabIndex = 69;
            //
            //lnkSaveTeacher
            //
            this.lnkSaveTeacher.AutoSize = true;
            this.pnlSave.SetColumnSpan(this.lnkSaveTeacher, 3);
            this.lnkSaveTeacher.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lnkSaveTeacher.Location = new System.Drawing.Point(35, 20);
            this.lnkSaveTeacher.Name = "lnkSaveTeacher";
            this.lnkSaveTeacher.Size = new System.Drawing.Size(452, 13);
            this.lnkSaveTeacher.TabIndex = 3;
            this.lnkSaveTeacher.TabStop = true;
            this.lnkSaveTeacher.Text = "[Config_Save_Teacher]";
            this.lnkSaveTeacher.Visible = false;
            this.lnkSaveTeacher.LinkClicked += new LinkLabelLinkClickedEventHandler(lnkSaveTeacher_LinkClicked);
            //
            //chkSaveShadowWorksheet
            //
            this.chkSaveShadowWorksheet.AutoSize = true;
            this.pnlSave.SetColumnSpan(this.chkSaveShadowWorksheet, 3);
            this.chkSaveShadowWorksheet.Dock = System.Windows.Forms.DockStyle.Fill;
            this.chkSaveShadowWorksheet.Location = new System.Drawing.Point(35, 36);
            this.chkSaveShadowWorksheet.Name = "chkSaveShadowWorksheet";
            this.chkSaveShadowWorksheet.Size = new System.Drawing.Size(452, 17);
            this.chkSaveShadowWorksheet.TabIndex = 4;
            this.chkSaveShadowWorksheet.Text = "[Config_Save_ShadowWorksheet]";
            this.chkSaveShadowWorksheet.UseVisualStyleBackColor = true;
            this.chkSaveShadowWorksheet.CheckedChanged += new System.EventHandler(chkSaveShadowWorksheet_CheckedChanged);
            //
            //lnkDeleteShadow
            //
            this.lnkDeleteShadow.AutoSize = true;
            this.pnlSave.SetColumnSpan(this.lnkDeleteShadow, 3);
            this.lnkDeleteShadow.Location = new System.Drawing.Point(35, 56);
            this.lnkDeleteShadow.Name = "lnkDeleteShadow";
            this.lnkDeleteShadow.Size = new System.Drawing.Size(150, 13);
            this.lnkDeleteShadow.TabIndex = 5;
            this.lnkDeleteShadow.TabStop = true;
            this.lnkDeleteShadow.Text = "[Config_Save_ShadowDelete]";
            this.lnkDeleteShadow.Visible = false;
            this.lnkDeleteShadow.LinkClicked += new LinkLabelLinkClickedEventHandler(lnkDeleteShadow_LinkClicked);
            //
            //chkSaveSimplified
            //
            this.chkSaveSimplified.AutoSize = true;
            this.pnlSave.SetColumnSpan(this.chkSaveSimplified, 3);
            this.chkSaveSimplified.Dock = System.Windows.Forms.DockStyle.Fill;
            this.chkSaveSimplified.Location = new System.Drawing.Point(35, 85);
            this.chkSaveSimplified.Margin = new System.Windows.Forms.Padding(3, 16, 3, 3);
            this.chkSaveSimplified.Name = "chkSaveSimplified";
            this.chkSaveSimplified.Size = new System.Drawing.Size(452, 17);
            this.chkSaveSimplified.TabIndex = 6;
            this.chkSaveSimplified.Text = "[Config_Save_Simple]";
            this.chkSaveSimplified.UseVisualStyleBackColor = true;
            //
            //lblSaveToHeading
            //
            this.lblSaveToHeading.AutoSize = true;
            this.pnlSave.SetColumnSpan(this.lblSaveToHeading, 3);
            this.lblSaveToHeading.Location = new System.Drawing.Point(35, 105);
            this.lblSaveToHeading.Name = "lblSaveToHeading";
            this.lblSaveToHeading.Size = new System.Drawing.Size(118, 13);
            this.lblSaveToHeading.TabIndex = 7;
            this.lblSaveToHeading.Text = "[Config_Save_SaveTo]";
            //
            //rdoSaveWindows
            //
            this.rdoSaveWindows.AutoSize = true;
            this.rdoSaveWindows.CheckAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.rdoSaveWindows.Dock = System.Windows.Forms.DockStyle.Fill;
            this.rdoSaveWindows.Location = new System.Drawing.Point(35, 121);
            this.rdoSaveWindows.Name = "rdoSaveWindows";
            this.rdoSaveWindows.Size = new System.Drawing.Size(206, 17);
            this.rdoSaveWindows.TabIndex = 8;
            this.rdoSaveWindows.TabStop = true;
            this.rdoSaveWindows.Text = "[Config_Save_Windows]";
            this.rdoSaveWindows.TextAlign = System.Drawing.ContentAlignment.TopRight;
            this.rdoSaveWindows.UseVisualStyleBackColor = true;
            this.rdoSaveWindows.CheckedChanged += new System.EventHandler(rdoSaveWindows_CheckedChanged);
            //
            //rdoSaveFolder
            //
            this.rdoSaveFolder.AutoSize = true;
            this.rdoSaveFolder.CheckAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.rdoSaveFolder.Dock = System.Windows.Forms.DockStyle.Fill;
            this.rdoSaveFolder.Location = new System.Drawing.Point(35, 144);
            this.rdoSaveFolder.Name = "rdoSaveFolder";
            this.rdoSaveFolder.Size = new System.Drawing.Size(206, 23);
            this.rdoSaveFolder.TabIndex = 9;
            this.rdoSaveFolder.TabStop = true;
            this.rdoSaveFolder.Text = "[Config_Save_Folder]";
            this.rdoSaveFolder.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.rdoSaveFolder.UseVisualStyleBackColor = true;
            this.rdoSaveFolder.CheckedChanged += new System.EventHandler(rdoSaveFolder_CheckedChanged);
            //
            //rdoSaveMenu
            //
            this.rdoSaveMenu.AutoSize = true;
            this.rdoSaveMenu.CheckAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.rdoSaveMenu.Dock = System.Windows.Forms.DockStyle.Fill;
            this.rdoSaveMenu.Location = new System.Drawing.Point(35, 173);
            this.rdoSaveMenu.Name = "rdoSaveMenu";
            this.rdoSaveMenu.Size = new System.Drawing.Size(206, 23);
            this.rdoSaveMenu.TabIndex = 10;
            this.rdoSaveMenu.TabStop = true;
            this.rdoSaveMenu.Text = "[Config_Save_Menu]";
            this.rdoSaveMenu.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.rdoSaveMenu.UseVisualStyleBackColor = true;
            this.rdoSaveMenu.CheckedChanged += new System.EventHandler(rdoSaveMenuCheckedChanged);
            //
            //txtSaveFolder
            //
            this.txtSaveFolder.Cursor = System.Windows.Forms.Cursors.Hand;
            this.txtSaveFolder.Dock = System.Windows.Forms.DockStyle.Fill;
            this.txtSaveFolder.Location = new System.Drawing.Point(247, 144);
            this.txtSaveFolder.Name = "txtSaveFolder";
            this.txtSaveFolder.ReadOnly = true;
            this.txtSaveFolder.Size = new System.Drawing.Size(206, 20);
            this.txtSaveFolder.TabIndex = 11;
            //
            //txtSaveMenu
            //
            this.txtSaveMenu.Cursor = System.Windows.Forms.Cursors.Hand;
            this.txtSaveMenu.Dock = System.Windows.Forms.DockStyle.Fill;
            this.txtSaveMenu.Location = new System.Drawing.Point(247, 173);
            this.txtSaveMenu.Name = "txtSaveMenu";
            this.txtSaveMenu.ReadOnly = true;
            this.txtSaveMenu.Size = new System.Drawing.Size(206, 20);
            this.txtSaveMenu.TabIndex = 12;
            //
            //btnSaveFolder
            //
            this.btnSaveFolder.Dock = System.Windows.Forms.DockStyle.Fill;
            this.btnSaveFolder.Location = new System.Drawing.Point(457, 142);
            this.btnSaveFolder.Margin = new System.Windows.Forms.Padding(1);
            this.btnSaveFolder.Name = "btnSaveFolder";
            this.btnSaveFolder.Size = new System.Drawing.Size(32, 27);
            this.btnSaveFolder.TabIndex = 13;
            this.btnSaveFolder.Text = "...";
            this.btnSaveFolder.UseVisualStyleBackColor = true;
            this.btnSaveFolder.Click += new System.EventHandler(btnSaveFolder_Click);
            //
            //btnSaveMenu
            //
            this.btnSaveMenu.Dock = System.Windows.Forms.DockStyle.Fill;
            this.btnSaveMenu.Location = new System.Drawing.Point(457, 171);
            this.btnSaveMenu.Margin = new System.Windows.Forms.Padding(1);
            this.btnSaveMenu.Name = "btnSaveMenu";
            this.btnSaveMenu.Size = new System.Drawing.Size(32, 27);
            this.btnSaveMenu.TabIndex = 14;
            this.btnSaveMenu.Text = "...";
            this.btnSaveMenu.UseVisualStyleBackColor = true;
            this.btnSaveMenu.Click += new System.EventHandler(btnSaveMenu_Click);
            //
            //lblClosingQuestion
            //
            this.lblClosingQuestion.AutoSize = true;
            this.pnlSave.SetColumnSpan(this.lblClosingQuestion, 3);
            this.lblClosingQuestion.Location = new System.Drawing.Point(35, 220);
            this.lblClosingQuestion.Margin = new System.Windows.Forms.Padding(3, 8, 3, 0);
            this.lblClosingQuestion.Name = "lblClosingQuestion";
            this.lblClosingQuestion.Size = new System.Drawing.Size(114, 13);
            this.lblClosingQuestion.TabIndex = 15;
            this.lblClosingQuestion.Text = "[Config_Save_Closing]";
            //
            //cmbClosing
            //
            this.pnlSave.SetColumnSpan(this.cmbClosing, 2);
            this.cmbClosing.Dock = System.Windows.Forms.DockStyle.Fill;
            this.cmbClosing.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbClosing.FormattingEnabled = true;
            this.cmbClosing.Location = new System.Drawing.Point(35, 236);
            this.cmbClosing.Name = "cmbClosing";
            this.cmbClosing.Size = new System.Drawing.Size(418, 21);
            this.cmbClosing.TabIndex = 16;
            this.cmbClosing.SelectedIndexChanged += new System.EventHandler(cmbClosing_SelectedIndexChanged);
            //
            //lblSaveFilenameNote
            //
            this.lblSaveFilenameNote.AutoSize = true;
            this.pnlSave.SetColumnSpan(this.lblSaveFilenameNote, 2);
            this.lblSaveFilenameNote.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lblSaveFilenameNote.Location = new System.Drawing.Point(35, 199);
            this.lblSaveFilenameNote.Name = "lblSaveFilenameNote";
            this.lblSaveFilenameNote.Size = new System.Drawing.Size(418, 13);
            this.lblSaveFilenameNote.TabIndex = 17;
            this.lblSaveFilenameNote.Text = "[Config_Save_FilenameNote]";
            //
            //cfgSaving
            //
            this.Controls.Add(this.pnlSave);
            this.Name = "cfgSaving";
            this.Size = new System.Drawing.Size(490, 493);
            stylist1.SetStyle(this, (Stylist.Styles)(Stylist.Styles.AutoForm));
            this.pnlSave.ResumeLayout(false);
            this.pnlSave.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.stylist1)).EndInit();
            ResumeLayout(false);
        }

        /// <summary>
        /// Read from Context on every access rather than cached, so the page always edits whichever
        /// config MainSet currently holds.
        /// </summary>
        private Config m_Config { get { return Context.MainSet.Config; } }

        private TableLayoutPanel pnlSave;
        private LinkLabel lnkSaveTeacher;
        private Splash.WinForms.CheckBoxX chkSaveShadowWorksheet;
        private LinkLabel lnkDeleteShadow;
        private Splash.WinForms.CheckBoxX chkSaveSimplified;
        private Label lblSaveToHeading;
        private Splash.WinForms.RadioButtonX rdoSaveWindows;
        private Splash.WinForms.RadioButtonX rdoSaveFolder;
        private Splash.WinForms.RadioButtonX rdoSaveMenu;
        private TextBox txtSaveFolder;
        private TextBox txtSaveMenu;
        private Button btnSaveFolder;
        private Button btnSaveMenu;
        private Label lblClosingQuestion;
        private ComboBox cmbClosing;
        private Label lblSaveFilenameNote;
        private FolderBrowserDialog dlgFolder;
        private Stylist stylist1;
        private System.ComponentModel.IContainer components;

#endregion

#region " ◄ EVENTS ►"



        public cfgSaving()
        {
            InitializeComponent();
            // The only handler on this checkbox, and it writes nothing to config; its keys are
            // cleared later in CheckSaveSettings when it is left unchecked.
            this.chkSaveSimplified.CheckedChanged += (object s, EventArgs e) => ReflectSave();
        }
#endregion

#region " ◄ METHODS: Display ►"

        /// <summary>
        /// 3 tasks: Catch Current Values, Reflect them as defaults, and Disable what is not valid
        /// </summary>
        public override void OnDisplay()
        {
            base.OnDisplay();
            FillingWhile(() =>
            {
                // The teacher link is shown only to Users.Teacher, while the two checkboxes can be
                // edited only by Users.User.
                lnkSaveTeacher.Visible = (Context.User == Users.Teacher);
                chkSaveShadowWorksheet.Enabled = (Context.User == Users.User);
                chkSaveSimplified.Enabled = (Context.User == Users.User);
                chkSaveShadowWorksheet.Checked = m_Config.ReadBooleanEx("Save_ShadowWorksheet");
                // The delete link is shown only when the user's shadow folder exists and holds at
                // least one file.
                lnkDeleteShadow.Visible = (Context.User == Users.User && Directory.Exists(Globals.Root.CurrentUserShadowWorksheetPath()) && Directory.GetFiles(Globals.Root.CurrentUserShadowWorksheetPath(), "*.*").Any());
                if (cmbClosing.Items.Count == 0)
                {
                    // Do Once Only
                    cmbClosing.Items.Add(Strings.Item("Config_Save_Closing_Default"));
                    cmbClosing.Items.Add(Strings.Item("Config_Save_Closing_Save"));
                    cmbClosing.Items.Add(Strings.Item("Config_Save_Closing_Discard"));
                }
                // Simplified saving counts as on if either a non-Windows target or a non-Ask
                // discard option is stored. The non-short-circuit | means both reads always run.
                chkSaveSimplified.Checked = (m_Config.SaveOption != Config.SaveOptions.Windows | m_Config.ReadEnum("Save_Discard", Config.DiscardOptions.Ask) != Config.DiscardOptions.Ask);
                // The combo index is stored and compared as a DiscardOptions value, so the order
                // of the three items added above must match that enum. A missing key gives index
                // 0, the first item.
                cmbClosing.SelectedIndex = m_Config.ReadInteger("Save_Discard", 0);
                switch (m_Config.SaveOption)
                {
                    case Config.SaveOptions.Windows:
                        {
                            rdoSaveWindows.Checked = true;
                            break;
                        }

                    case Config.SaveOptions.AutoMenu:
                        {
                            rdoSaveMenu.Checked = true;
                            // Tag keeps the full path that is written back to "Save_To", while
                            // Text shows only its last segment; for example "C:\Work\Class7" shows
                            // as "Class7".
                            txtSaveMenu.Tag = m_Config.SaveAutoPath;
                            txtSaveMenu.Text = Path.GetFileName((string)(txtSaveMenu.Tag));
                            break;
                        }

                    case Config.SaveOptions.AutoFolder:
                        {
                            rdoSaveFolder.Checked = true;
                            txtSaveFolder.Tag = m_Config.SaveAutoPath;
                            txtSaveFolder.Text = Path.GetFileName((string)(txtSaveFolder.Tag));
                            break;
                        }

                    default:
                        {
                            PlatformUtilities.LogSubError("m_Config.SaveOption");
                            break;
                        }
                }
            });
            // Must run after FillingWhile, because ReflectSave does nothing while Filling is set.
            ReflectSave();
        }


#endregion

#region " ◄ EVENTS ►"

        public void lnkSaveTeacher_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            // Passes Users.User to the owning form's SetUserTeacher.
            Form.SetUserTeacher(Users.User);
        }



        public void chkSaveShadowWorksheet_CheckedChanged(object sender, EventArgs e)
        {
            if (Filling)
                return;
            if (chkSaveShadowWorksheet.Checked)
            {
                // Writes "True". Unchecking removes the key instead of writing "False", so an
                // absent key means off when ReadBooleanEx reads it back in OnDisplay.
                m_Config.Write("Save_ShadowWorksheet", chkSaveShadowWorksheet.Checked.ToString());
            }
            else
            {
                m_Config.RemoveValue("Save_ShadowWorksheet");
            }

            ReflectSave();
        }


        public void lnkDeleteShadow_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            if (MessageBox.Show(Strings.Item("Config_Save_ShadowConfirm"), "Splash3", MessageBoxButtons.OKCancel) != DialogResult.OK)
                return;
            try
            {
                // Only files directly in the folder are removed. If one deletion throws, the loop
                // stops, files already deleted stay gone and the link stays visible.
                foreach (string f in Directory.GetFiles(Globals.Root.CurrentUserShadowWorksheetPath(), "*.*"))
                    // Get CurrUser Dir Files

                    File.Delete(f);
                // Delete File

                Profile.CurrentUserProfile.Start.Iterate(s => (s as StartResource)?.ShadowFileChanged());
                // Take Shadow Away from Anything that uses it.


                PlatformUtilities.Message(Strings.Item("Config_Save_Deleted"));
                lnkDeleteShadow.Visible = false;
            }
            catch (Exception x)
            {
                MessageBox.Show(x.Message);
            }
        }







        /// <summary>
        /// Enables the save-target and closing controls only while simplified saving is checked. A
        /// path box is enabled only when its own radio button is also selected. The filename note
        /// shows for the folder and menu targets.
        /// </summary>
        public void ReflectSave()
        {
            if (Filling)
                return;
            rdoSaveFolder.Enabled = chkSaveSimplified.Checked;
            rdoSaveMenu.Enabled = chkSaveSimplified.Checked;
            rdoSaveWindows.Enabled = chkSaveSimplified.Checked;
            txtSaveFolder.Enabled = (chkSaveSimplified.Checked & rdoSaveFolder.Checked);
            txtSaveMenu.Enabled = (chkSaveSimplified.Checked & rdoSaveMenu.Checked);
            cmbClosing.Enabled = chkSaveSimplified.Checked;
            lblSaveToHeading.Enabled = chkSaveSimplified.Checked;
            lblClosingQuestion.Enabled = chkSaveSimplified.Checked;
            lblSaveFilenameNote.Visible = chkSaveSimplified.Checked && !rdoSaveWindows.Checked;
            SetMarginAndTip(chkSaveShadowWorksheet, "Save_ShadowWorksheet");
            SetMarginAndTip(rdoSaveWindows, "Save_To");
        }


        public void btnSaveFolder_Click(object sender, EventArgs e)
        {
            // The button is ignored unless its radio button is selected, so a path is never
            // written under the wrong target.
            if (!rdoSaveFolder.Checked)
                return;
            if (dlgFolder.ShowDialog() != DialogResult.OK)
                return;
            txtSaveFolder.Tag = dlgFolder.SelectedPath;
            // Writes the key immediately, so choosing a folder takes effect even before the page
            // is closed.
            m_Config.Write("Save_To", "Folder:" + dlgFolder.SelectedPath);
            txtSaveFolder.Text = Path.GetFileName(dlgFolder.SelectedPath);
        }


        public void btnSaveMenu_Click(object sender, EventArgs e)
        {
            if (!rdoSaveMenu.Checked)
                return;
            // A null result means no folder was chosen, and the previous value is kept.
            string f = frmChooseMenuFolder.Display(frmChooseMenuFolder.Modes.SelectFolder);
            if (f == null)
                return;
            txtSaveMenu.Tag = f;
            m_Config.Write("Save_To", "Menu:" + f);
            txtSaveMenu.Text = Path.GetFileName(f);
        }


        public void rdoSaveWindows_CheckedChanged(object sender, EventArgs e)
        {
            if (Filling)
                return;
            if (rdoSaveWindows.Checked)
            {
                // The Windows target is stored as the absence of "Save_To". Unselecting this
                // button writes nothing, because the newly selected button's own handler writes
                // the key.
                m_Config.RemoveValue("Save_To");
            }

            ReflectSave();
        }


        public void rdoSaveMenuCheckedChanged(object sender, EventArgs e)
        {
            if (Filling)
                return;
            if (rdoSaveMenu.Checked)
            {
                // If no menu folder has been chosen yet, Tag is null and this writes just "Menu:";
                // CheckSaveSettings then rejects the empty path box.
                m_Config.Write("Save_To", "Menu:" + txtSaveMenu.Tag);
            }

            ReflectSave();
        }


        public void rdoSaveFolder_CheckedChanged(object sender, EventArgs e)
        {
            if (Filling)
                return;
            if (rdoSaveFolder.Checked)
            {
                // Same as the menu case: with no folder chosen, Tag is null and this writes just
                // "Folder:".
                m_Config.Write("Save_To", "Folder:" + txtSaveFolder.Tag);
            }

            ReflectSave();
        }


        public void cmbClosing_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (Filling)
                return;
            m_Config.Write("Save_Discard", cmbClosing.SelectedIndex);
            ReflectSave();
        }


#endregion




        public override bool CheckSaveSettings()
        {
            // The checks apply only in user or auto contexts for non-teachers; every other context
            // passes at once. Returning false keeps the config from being accepted.
            if (!(Context.IsUserOrAuto && Context.User != Users.Teacher))
                return true;
            if (!chkSaveSimplified.Checked)
            {
                // no save options Checked - all change restrictions disallowed
                m_Config.RemoveValue("Save_To");
                m_Config.RemoveValue("Save_Discard");
                return true;
            }

            // Choosing to save on closing while the target is Windows asks for confirmation.
            // Answering No moves the form to the Save section and rejects the save.
            if (cmbClosing.SelectedIndex == (int)Config.DiscardOptions.Save && rdoSaveWindows.Checked && PlatformUtilities.QuestionBox(Strings.Item("Config_Save_AutoSaveNoLocation"), MessageBoxButtons.YesNo) == DialogResult.No)
            {
                Form.Section = frmEditConfig.Sections.Save;
                return false;
            }

            // Tests the visible Text rather than Tag. The Text is empty until a location has been
            // picked through the "..." button or loaded from config.
            if ((rdoSaveFolder.Checked && string.IsNullOrEmpty(txtSaveFolder.Text)) | (rdoSaveMenu.Checked && string.IsNullOrEmpty(txtSaveMenu.Text)))
            {
                PlatformUtilities.Message(Strings.Item("Config_Save_LocationNotSet"));
                return false;
            }

            return true;
        }

        private protected override void DoMarginReset(string key)
        {
            base.DoMarginReset(key);
            // Reloads every control from config so that the page shows the values left after the
            // base reset.
            OnDisplay();
        }
    }
}
