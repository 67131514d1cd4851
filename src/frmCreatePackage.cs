/*
 * Dialog that builds a resource package. The user picks a source folder, an output .splix file and
 * package settings, and Create fills a WorksheetList that scans the folder into that file. Picking
 * an existing output file reads its header and adopts its ID, licence, flags, version, type and
 * language; picking a new file after that generates a fresh ID again. Create is enabled only once
 * a name, a source and an output are set. A separate static routine writes an HTML report
 * comparing file names and write times across several folders.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Text;
using System.Windows.Forms;

namespace Splash
{
    public class frmCreatePackage : Form
    {
        /// <summary>
        /// Package ID written by Create; a new GUID unless it was read from an existing output
        /// file's header.
        /// </summary>
        private Guid m_idCreate;
        /// <summary>
        /// False when m_idCreate came from an existing file, so choosing a new file afterwards
        /// knows to generate a new ID.
        /// </summary>
        private bool m_IDIsNew = true;
        /// <summary>
        /// Checkboxes whose Tag holds a hexadecimal feature flag; filled in Load, so Load must run
        /// before LicenceFlagsDisplayed is used.
        /// </summary>
        private CheckBox[] m_Flags;

        #region " Windows Form Designer generated code "

        public frmCreatePackage()
        {
            InitializeComponent();
        }

        // Form overrides dispose to clean up the component list.
        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing)
                {
                    components?.Dispose();
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }

        // Required by the Windows Form Designer
        private IContainer components;

        private void InitializeComponent()
        {
            System.Windows.Forms.Label Label1;
            System.Windows.Forms.Label Label2;
            System.Windows.Forms.Label Label3;
            System.Windows.Forms.Label Label5;
            System.Windows.Forms.Label Label6;
            System.Windows.Forms.Label Label7;
            System.Windows.Forms.Label Label9;
            var resources = new ComponentResourceManager(typeof(frmCreatePackage));
            this.btnCreate = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.txtSource = new System.Windows.Forms.TextBox();
            this.btnSourceBrowse = new System.Windows.Forms.Button();
            this.txtOutput = new System.Windows.Forms.TextBox();
            this.btnOutputBrowse = new System.Windows.Forms.Button();
            this.dlgFolder = new System.Windows.Forms.FolderBrowserDialog();
            this.dlgSave = new System.Windows.Forms.SaveFileDialog();
            this.Label4 = new System.Windows.Forms.Label();
            this.txtName = new System.Windows.Forms.TextBox();
            this.cmbLanguage = new System.Windows.Forms.ComboBox();
            this.txtID = new System.Windows.Forms.TextBox();
            this.Label8 = new System.Windows.Forms.Label();
            this.cmbLicence = new System.Windows.Forms.ComboBox();
            this.chkInclusive = new System.Windows.Forms.CheckBox();
            this.Label10 = new System.Windows.Forms.Label();
            this.txtVersion = new System.Windows.Forms.TextBox();
            this.Label11 = new System.Windows.Forms.Label();
            this.Label12 = new System.Windows.Forms.Label();
            this.rdoWorksheets = new System.Windows.Forms.RadioButton();
            this.rdoImages = new System.Windows.Forms.RadioButton();
            this.chkChangeIDsExternal = new System.Windows.Forms.CheckBox();
            this.chkIncludeName = new System.Windows.Forms.CheckBox();
            Label1 = new System.Windows.Forms.Label();
            Label2 = new System.Windows.Forms.Label();
            Label3 = new System.Windows.Forms.Label();
            Label5 = new System.Windows.Forms.Label();
            Label6 = new System.Windows.Forms.Label();
            Label7 = new System.Windows.Forms.Label();
            Label9 = new System.Windows.Forms.Label();
            SuspendLayout();
            // 
            // Label1
            // 
            Label1.Image = Resources.AM.folder;
            Label1.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            Label1.Location = new System.Drawing.Point(16, 8);
            Label1.Name = "Label1";
            Label1.Size = new System.Drawing.Size(232, 32);
            Label1.TabIndex = 2;
            Label1.Text = "Folder containing resources:";
            Label1.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // Label2
            // 
            Label2.Image = Resources.AM.Verb_SaveAsWorksheet;
            Label2.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            Label2.Location = new System.Drawing.Point(16, 72);
            Label2.Name = "Label2";
            Label2.Size = new System.Drawing.Size(120, 32);
            Label2.TabIndex = 5;
            Label2.Text = "File to save:";
            Label2.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // Label3
            // 
            Label3.Location = new System.Drawing.Point(16, 136);
            Label3.Name = "Label3";
            Label3.Size = new System.Drawing.Size(544, 56);
            Label3.TabIndex = 8;
            Label3.Text = resources.GetString("Label3.Text");
            // 
            // Label5
            // 
            Label5.Location = new System.Drawing.Point(16, 256);
            Label5.Name = "Label5";
            Label5.Size = new System.Drawing.Size(80, 24);
            Label5.TabIndex = 10;
            Label5.Text = "Name:";
            Label5.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // Label6
            // 
            Label6.Location = new System.Drawing.Point(16, 336);
            Label6.Name = "Label6";
            Label6.Size = new System.Drawing.Size(80, 24);
            Label6.TabIndex = 12;
            Label6.Text = "Language:";
            Label6.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // Label7
            // 
            Label7.Location = new System.Drawing.Point(16, 416);
            Label7.Name = "Label7";
            Label7.Size = new System.Drawing.Size(80, 24);
            Label7.TabIndex = 14;
            Label7.Text = "Unique ID:";
            Label7.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // Label9
            // 
            Label9.Location = new System.Drawing.Point(8, 504);
            Label9.Name = "Label9";
            Label9.Size = new System.Drawing.Size(208, 24);
            Label9.TabIndex = 20;
            Label9.Text = "With flags:";
            Label9.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // btnCreate
            // 
            this.btnCreate.Enabled = false;
            this.btnCreate.Location = new System.Drawing.Point(304, 536);
            this.btnCreate.Name = "btnCreate";
            this.btnCreate.Size = new System.Drawing.Size(139, 32);
            this.btnCreate.TabIndex = 0;
            this.btnCreate.Text = "Create package";
            this.btnCreate.UseVisualStyleBackColor = true;
            this.btnCreate.Click += new System.EventHandler(btnCreate_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(464, 536);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(104, 32);
            this.btnCancel.TabIndex = 1;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            // 
            // txtSource
            // 
            this.txtSource.Location = new System.Drawing.Point(16, 40);
            this.txtSource.Name = "txtSource";
            this.txtSource.ReadOnly = true;
            this.txtSource.Size = new System.Drawing.Size(472, 23);
            this.txtSource.TabIndex = 3;
            // 
            // btnSourceBrowse
            // 
            this.btnSourceBrowse.Location = new System.Drawing.Point(496, 40);
            this.btnSourceBrowse.Name = "btnSourceBrowse";
            this.btnSourceBrowse.Size = new System.Drawing.Size(75, 23);
            this.btnSourceBrowse.TabIndex = 4;
            this.btnSourceBrowse.Text = "Browse";
            this.btnSourceBrowse.UseVisualStyleBackColor = true;
            this.btnSourceBrowse.Click += new System.EventHandler(btnSourceBrowse_Click);
            // 
            // txtOutput
            // 
            this.txtOutput.Location = new System.Drawing.Point(16, 104);
            this.txtOutput.Name = "txtOutput";
            this.txtOutput.ReadOnly = true;
            this.txtOutput.Size = new System.Drawing.Size(472, 23);
            this.txtOutput.TabIndex = 6;
            // 
            // btnOutputBrowse
            // 
            this.btnOutputBrowse.Location = new System.Drawing.Point(496, 104);
            this.btnOutputBrowse.Name = "btnOutputBrowse";
            this.btnOutputBrowse.Size = new System.Drawing.Size(75, 23);
            this.btnOutputBrowse.TabIndex = 7;
            this.btnOutputBrowse.Text = "Browse";
            this.btnOutputBrowse.UseVisualStyleBackColor = true;
            this.btnOutputBrowse.Click += new System.EventHandler(btnOutputBrowse_Click);
            // 
            // dlgFolder
            // 
            this.dlgFolder.ShowNewFolderButton = false;
            // 
            // dlgSave
            // 
            this.dlgSave.Filter = "*.splix|*.splix";
            this.dlgSave.OverwritePrompt = false;
            // 
            // Label4
            // 
            this.Label4.Location = new System.Drawing.Point(16, 200);
            this.Label4.Name = "Label4";
            this.Label4.Size = new System.Drawing.Size(544, 64);
            this.Label4.TabIndex = 9;
            this.Label4.Text = resources.GetString("Label4.Text");
            // 
            // txtName
            // 
            this.txtName.Location = new System.Drawing.Point(104, 256);
            this.txtName.Name = "txtName";
            this.txtName.Size = new System.Drawing.Size(464, 23);
            this.txtName.TabIndex = 11;
            this.txtName.TextChanged += new System.EventHandler(txtName_TextChanged);
            // 
            // cmbLanguage
            // 
            this.cmbLanguage.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbLanguage.FormattingEnabled = true;
            this.cmbLanguage.Items.AddRange(new object[] {
            "any",
            "en",
            "sv",
            "nl",
            "de",
            "fr"});
            this.cmbLanguage.Location = new System.Drawing.Point(104, 336);
            this.cmbLanguage.Name = "cmbLanguage";
            this.cmbLanguage.Size = new System.Drawing.Size(96, 24);
            this.cmbLanguage.TabIndex = 13;
            // 
            // txtID
            // 
            this.txtID.Location = new System.Drawing.Point(104, 416);
            this.txtID.Name = "txtID";
            this.txtID.ReadOnly = true;
            this.txtID.Size = new System.Drawing.Size(352, 23);
            this.txtID.TabIndex = 15;
            // 
            // Label8
            // 
            this.Label8.Location = new System.Drawing.Point(8, 472);
            this.Label8.Name = "Label8";
            this.Label8.Size = new System.Drawing.Size(208, 24);
            this.Label8.TabIndex = 16;
            this.Label8.Text = "Requires licence for product:";
            this.Label8.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // cmbLicence
            // 
            this.cmbLicence.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbLicence.FormattingEnabled = true;
            this.cmbLicence.Location = new System.Drawing.Point(224, 472);
            this.cmbLicence.Name = "cmbLicence";
            this.cmbLicence.Size = new System.Drawing.Size(232, 24);
            this.cmbLicence.TabIndex = 19;
            // 
            // chkInclusive
            // 
            this.chkInclusive.AutoSize = true;
            this.chkInclusive.Location = new System.Drawing.Point(224, 504);
            this.chkInclusive.Name = "chkInclusive";
            this.chkInclusive.Size = new System.Drawing.Size(130, 21);
            this.chkInclusive.TabIndex = 21;
            this.chkInclusive.Tag = "10000";
            this.chkInclusive.Text = "Inclusive images";
            this.chkInclusive.UseVisualStyleBackColor = true;
            // 
            // Label10
            // 
            this.Label10.Location = new System.Drawing.Point(0, 368);
            this.Label10.Name = "Label10";
            this.Label10.Size = new System.Drawing.Size(96, 24);
            this.Label10.TabIndex = 22;
            this.Label10.Text = "Version:";
            this.Label10.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // txtVersion
            // 
            this.txtVersion.Location = new System.Drawing.Point(104, 368);
            this.txtVersion.Name = "txtVersion";
            this.txtVersion.Size = new System.Drawing.Size(144, 23);
            this.txtVersion.TabIndex = 23;
            this.txtVersion.Text = "1.00.0";
            // 
            // Label11
            // 
            this.Label11.Location = new System.Drawing.Point(256, 368);
            this.Label11.Name = "Label11";
            this.Label11.Size = new System.Drawing.Size(320, 40);
            this.Label11.TabIndex = 24;
            this.Label11.Text = "Must be in form nN.NN.N  (where N is required digit, n is optional)";
            // 
            // Label12
            // 
            this.Label12.Location = new System.Drawing.Point(16, 312);
            this.Label12.Name = "Label12";
            this.Label12.Size = new System.Drawing.Size(77, 24);
            this.Label12.TabIndex = 25;
            this.Label12.Text = "Contains:";
            this.Label12.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // rdoWorksheets
            // 
            this.rdoWorksheets.AutoSize = true;
            this.rdoWorksheets.Checked = true;
            this.rdoWorksheets.Location = new System.Drawing.Point(104, 312);
            this.rdoWorksheets.Name = "rdoWorksheets";
            this.rdoWorksheets.Size = new System.Drawing.Size(101, 21);
            this.rdoWorksheets.TabIndex = 26;
            this.rdoWorksheets.TabStop = true;
            this.rdoWorksheets.Text = "Worksheets";
            this.rdoWorksheets.UseVisualStyleBackColor = true;
            // 
            // rdoImages
            // 
            this.rdoImages.AutoSize = true;
            this.rdoImages.Location = new System.Drawing.Point(216, 312);
            this.rdoImages.Name = "rdoImages";
            this.rdoImages.Size = new System.Drawing.Size(107, 21);
            this.rdoImages.TabIndex = 27;
            this.rdoImages.Text = "Image library";
            this.rdoImages.UseVisualStyleBackColor = true;
            // 
            // chkChangeIDsExternal
            // 
            this.chkChangeIDsExternal.AutoSize = true;
            this.chkChangeIDsExternal.Enabled = false;
            this.chkChangeIDsExternal.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.5F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.chkChangeIDsExternal.Location = new System.Drawing.Point(104, 440);
            this.chkChangeIDsExternal.Name = "chkChangeIDsExternal";
            this.chkChangeIDsExternal.Size = new System.Drawing.Size(331, 19);
            this.chkChangeIDsExternal.TabIndex = 28;
            this.chkChangeIDsExternal.Text = "Change document IDs with clash with OTHER packages";
            this.chkChangeIDsExternal.UseVisualStyleBackColor = true;
            // 
            // chkIncludeName
            // 
            this.chkIncludeName.AutoSize = true;
            this.chkIncludeName.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.5F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.chkIncludeName.Location = new System.Drawing.Point(106, 279);
            this.chkIncludeName.Name = "chkIncludeName";
            this.chkIncludeName.Size = new System.Drawing.Size(371, 19);
            this.chkIncludeName.TabIndex = 30;
            this.chkIncludeName.Text = "Include this as top level folder when resources displayed to user";
            this.chkIncludeName.UseVisualStyleBackColor = true;
            // 
            // frmCreatePackage
            // 
            this.AcceptButton = this.btnCreate;
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(583, 577);
            this.Controls.Add(this.chkIncludeName);
            this.Controls.Add(this.chkChangeIDsExternal);
            this.Controls.Add(this.rdoImages);
            this.Controls.Add(this.rdoWorksheets);
            this.Controls.Add(this.Label12);
            this.Controls.Add(this.Label11);
            this.Controls.Add(this.txtVersion);
            this.Controls.Add(this.Label10);
            this.Controls.Add(this.chkInclusive);
            this.Controls.Add(Label9);
            this.Controls.Add(this.cmbLicence);
            this.Controls.Add(this.Label8);
            this.Controls.Add(this.txtID);
            this.Controls.Add(Label7);
            this.Controls.Add(this.cmbLanguage);
            this.Controls.Add(Label6);
            this.Controls.Add(this.txtName);
            this.Controls.Add(Label5);
            this.Controls.Add(this.Label4);
            this.Controls.Add(Label3);
            this.Controls.Add(this.btnOutputBrowse);
            this.Controls.Add(this.txtOutput);
            this.Controls.Add(Label2);
            this.Controls.Add(this.btnSourceBrowse);
            this.Controls.Add(this.txtSource);
            this.Controls.Add(Label1);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnCreate);
            this.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Margin = new System.Windows.Forms.Padding(4);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frmCreatePackage";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Create resource package";
            this.Load += new System.EventHandler(frmCreatePackage_Load);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        #region " Event handlers "

        /// <summary>
        /// Any exception here skips the remaining setup steps without a message, leaving later
        /// controls at their designer defaults.
        /// </summary>
        public void frmCreatePackage_Load(object sender, EventArgs e)
        {
            try
            {
                Strings.Translate(this);
                GUIUtilities.UIFixes(this);
                cmbLanguage.SelectedIndex = 0;
                CreateRandomID();
                dlgSave.InitialDirectory = Path.Combine(Globals.Root.SharedFolder, "packages");

                // Only NotRequired, SplashCombined and SplashInfantJunior get explicit text; the
                // other items fall back to LicenceItem's product-name default.
                List<LicenceItem> lst = new List<LicenceItem> { new LicenceItem(LicenceBlock.Products.NotRequired, "None required") };
                lst.Add(new LicenceItem(LicenceBlock.Products.SplashCombined, "Any Splash"));
                lst.Add(new LicenceItem(LicenceBlock.Products.SplashInfantJunior, "Infant OR Junior"));
                lst.Add(new LicenceItem(LicenceBlock.Products.SplashInfant));
                lst.Add(new LicenceItem(LicenceBlock.Products.SplashJunior));
                lst.Add(new LicenceItem(LicenceBlock.Products.SplashSenior));

                // Binding through Value makes SelectedValue a LicenceBlock.Products, which Create
                // casts back and the output browse handler assigns from a file header.
                cmbLicence.ValueMember = "Value";
                cmbLicence.DisplayMember = "Text";
                cmbLicence.DataSource = lst;
                cmbLicence.SelectedIndex = 0;  //notrequired
                cmbLicence.SelectedValue = LicenceBlock.Products.NotRequired;

                // There is only one flag box: its Tag "10000" is parsed as hex, giving 0x10000.
                m_Flags = new CheckBox[] { chkInclusive };
                // Replaces the index 0 choice made above with the current UI language.
                cmbLanguage.Text = Strings.Language2;
            }
            catch (Exception) { }
        }

        private void CreateRandomID()
        {
            m_idCreate = Guid.NewGuid();
			txtID.Text = m_idCreate.ToString();
            m_IDIsNew = true;
        }

        /// <summary>
        /// Create needs a name, a source folder and an output file; rdoWorksheets starts checked,
        /// so the radio test normally passes.
        /// </summary>
        private void EnableOK()
        {
            btnCreate.Enabled = !string.IsNullOrEmpty(txtName.Text) &&
                !string.IsNullOrEmpty(txtSource.Text) &&
                !string.IsNullOrEmpty(txtOutput.Text) &&
                (rdoImages.Checked || rdoWorksheets.Checked);
        }

        public void txtName_TextChanged(object sender, EventArgs e)
        {
            EnableOK();
        }

        public void btnSourceBrowse_Click(object sender, EventArgs e)
        {
            if (dlgFolder.ShowDialog() != DialogResult.OK) return;

            txtSource.Text = dlgFolder.SelectedPath;
            // The name defaults to the folder's last segment only when it is empty;
            // GetFileNameWithoutExtension also drops a dot suffix, so C:\res\maths.v2 gives maths.
            if (string.IsNullOrEmpty(txtName.Text)) txtName.Text = Path.GetFileNameWithoutExtension(txtSource.Text);

            EnableOK();
        }
        public void btnOutputBrowse_Click(object sender, EventArgs e)
        {
            // OverwritePrompt is off, so an existing file is returned directly and treated as a
            // package to rebuild.
            if (dlgSave.ShowDialog() != DialogResult.OK) return;

            txtOutput.Text = dlgSave.FileName;
            if (File.Exists(txtOutput.Text))
            {
                try
                {
                    // The header's ID is reused so the rebuilt package keeps its identity, and its
                    // stored settings replace the form's.
                    WorksheetList WL = WorksheetList.LoadHeader(txtOutput.Text);
                    m_idCreate = WL.ID;
                    txtID.Text = m_idCreate.ToString();
                    m_IDIsNew = false;

                    cmbLicence.SelectedValue = WL.LicenceProduct;
                    LicenceFlagsDisplayed = WL.LicenceFlags;
                    txtVersion.Text = SoftwareVersion.VersionStringFromNumber(WL.Version);
                    if (WL.ResourceType == WorksheetList.ResourceTypes.Worksheet)
                    {
                        rdoWorksheets.Checked = true;
                    }
                    else
                    {
                        rdoImages.Checked = true;
                    }
                    cmbLanguage.Text = WL.Language;
                }
                catch (Exception)
                {
                    txtOutput.Text = "";
                    MessageBox.Show("Could not read data from existing file.  Please select a different file, or create a new file");
                    CreateRandomID();
                }
            }
            else
            {
                // Regenerates only when the current ID was adopted from a file, so switching
                // between new files keeps one GUID.
                if (!m_IDIsNew) CreateRandomID();
            }

            EnableOK();
        }

        public void btnCreate_Click(object sender, EventArgs e)
        {
            // Accepts one or two digits, a dot, two digits, a dot and one digit: 1.00.0 and
            // 12.34.5 pass, while 1.0.0 and 1.00.10 fail.
            if (!System.Text.RegularExpressions.Regex.IsMatch(txtVersion.Text, "^\\d?\\d\\.\\d\\d\\.\\d$", System.Text.RegularExpressions.RegexOptions.Singleline))
            {
                MessageBox.Show("Version number is not in correct format");
                return;
            }

            try
            {
                // The cast needs cmbLicence to have been bound by Load; any failure here or in
                // ScanFolder is shown in full by the catch below, and the dialog stays open.
                WorksheetList WL = new WorksheetList
                {
                    Name = txtName.Text,
                    Language = cmbLanguage.Text,
                    ID = m_idCreate,
                    LicenceProduct = (LicenceBlock.Products)cmbLicence.SelectedValue,
                    LicenceFlags = LicenceFlagsDisplayed,
                    Version = SoftwareVersion.VersionNumberFromString(txtVersion.Text)
                };
                if (rdoWorksheets.Checked)
                {
                    WL.ResourceType = WorksheetList.ResourceTypes.Worksheet;
                }
                else
                {
                    // The Image library option is stored as the Stamps resource type.
                    WL.ResourceType = WorksheetList.ResourceTypes.Stamps;
                }

                // Only the three single-stage products give an age range; every other choice
                // passes an empty string.
                string age = "";
                switch (WL.LicenceProduct)
                {
                    case LicenceBlock.Products.SplashInfant: age = "4-7"; break;
                    case LicenceBlock.Products.SplashJunior: age = "7-11"; break;
                    case LicenceBlock.Products.SplashSenior: age = "11-18"; break;
                }
                WL.ScanFolder(txtSource.Text, txtOutput.Text, chkChangeIDsExternal.Checked, chkIncludeName.Checked, age);

                // ExternalIDClash is a static flag, read after ScanFolder has run.
                if (WorksheetList.ExternalIDClash)
                {
                    MessageBox.Show("Resources package and index files created.\r\nWARNING - The IDs of some of the documents in this package clash with other standard packages");
                }
                else
                {
                    MessageBox.Show("Resources package and index files created");
                }
                // Setting DialogResult on a modal form closes it and returns OK to the caller.
                DialogResult = DialogResult.OK;
            }
            catch (Exception exMain)
            {
                MessageBox.Show(exMain.ToString());
            }

        }
        #endregion


        #region " Utilities "
        private LicenceBlock.FeatureFlags LicenceFlagsDisplayed
        {
            get
            {
                // The getter ORs the Tag values of the checked boxes; with chkInclusive checked it
                // returns 0x10000, otherwise 0.
                LicenceBlock.FeatureFlags Flags = 0;

                foreach (CheckBox Check in m_Flags)
                {
                    if (Check.Checked)
                    {
                        var Flag = (LicenceBlock.FeatureFlags)int.Parse((string)Check.Tag, System.Globalization.NumberStyles.HexNumber);
                        Flags |= Flag;
                    }
                }

                return Flags;
            }
            // The setter checks a box when its bit overlaps value: 0x10001 checks chkInclusive,
            // while 0x1 clears it.
            set
            {
                foreach (CheckBox Check in m_Flags)
                {
                    var Flag = (LicenceBlock.FeatureFlags)int.Parse((string)Check.Tag, System.Globalization.NumberStyles.HexNumber);
                    if (((int)value & (int)Flag) > 0)
                    {
                        Check.Checked = true;
                    }
                    else
                    {
                        Check.Checked = false;
                    }
                }
            }
        }

        #endregion


        /// <summary>
        /// For each folder, collects lowercased file names with their first-found subpath and write
        /// time, takes the union of names and writes an HTML table: red X where a folder lacks the
        /// file, cyan where its copy is older than the newest, and light green for the newest, with
        /// ties all green.
        /// </summary>
        public static void CompareSourceFolders(string[] mainFolders)
        {
            var resources = new Dictionary<string, SourceFile>[mainFolders.Length];
            for (int i = 0; i < mainFolders.Length; i++)
            {
                var folder = mainFolders[i];
                resources[i] = new Dictionary<string, SourceFile>();

                IterateSourceFolder(folder, "", resources[i]);
            }

            //find unique files
            var files = new List<string>();
            // The list keeps first-seen order: names from the first folder, then new names from
            // later folders.
            for (int i = 0; i < mainFolders.Length; i++)
            {
                foreach (var File in resources[i].Keys)
                {
                    if (!files.Contains(File)) files.Add(File);
                }
            }

            StringBuilder Str = new StringBuilder();
            Str.Append("<table><tr><th>File</th>");
            for (int i = 0; i < mainFolders.Length; i++)
            {
                Str.Append("<th>").Append(mainFolders[i]).Append("</th>");
            }
            Str.AppendLine("</tr>");

            foreach (var file in files)
            {
                //find file with newest time
                var newest = DateTime.MinValue;
                // Newest write time of this name across every folder that has it; starting from
                // DateTime.MinValue lets any real time replace it.
                foreach (var res in resources)
                {
                    if (res.ContainsKey(file) && res[file].WriteTime > newest) newest = res[file].WriteTime;
                }

                Str.Append("<tr>").Append("<td>").Append(file).Append("</td>");
                for (int i = 0; i < mainFolders.Length; i++)
                {
                    Str.Append("<td style='background-color:");

                    SourceFile resource = null;
                    if (resources[i].ContainsKey(file)) resource = resources[i][file];

                    if (resource == null)
                    {
                        Str.Append("red;'>X");
                    }
                    else if (resource.WriteTime < newest)
                    {
                        Str.Append("cyan;'>").Append(resource.SubPath);
                    }
                    else
                    {
                        Str.Append("lightgreen;'>").Append(resource.SubPath);
                    }
                    Str.Append("</td>");
                }
                Str.AppendLine("</tr>");
            }
            Str.AppendLine("</table>");
            // The report goes to d:\temp when that folder exists, otherwise to the system temp
            // path, replacing any earlier report.
            var reportFolder = Directory.Exists(@"d:\temp") ? @"d:\temp" : Path.GetTempPath();
            File.WriteAllText(Path.Combine(reportFolder, "resource_compare.htm"), Str.ToString());
        }

        /// <summary>
        /// Where a name was first found within one root, and when that file was last written.
        /// </summary>
        private class SourceFile
        {
            public string SubPath;
            public DateTime WriteTime;
        }

        /// <summary>
        /// Files in a folder are added before its subfolders are visited, and a name already
        /// present is skipped, so within one root the first occurrence wins and later duplicates
        /// are ignored.
        /// </summary>
        private static void IterateSourceFolder(string aMainFolder, string subPath, Dictionary<string, SourceFile> found)
        {
            var Folder = Path.Combine(aMainFolder, subPath);

            //add files
            foreach (var fle in Directory.GetFiles(Folder))
            {
                // Keys are lowercased so names that differ only in case match across folders; the
                // stored SubPath uses the lowercased name too.
                var filename = Path.GetFileName(fle).ToLower();
                var right = Path.Combine(subPath, filename);
                if (!found.ContainsKey(filename)) found.Add(filename, new SourceFile() { SubPath = right, WriteTime = Utilities.FileWriteTime(fle) });
            }

            //recurse folders
            foreach (var fle in Directory.GetDirectories(Folder))
            {
                IterateSourceFolder(aMainFolder, Path.Combine(subPath, Path.GetFileName(fle)), found);
            }
        }

        private TextBox txtSource;
        private Button btnSourceBrowse;
        private Button btnOutputBrowse;
        private TextBox txtOutput;
        private Button btnCancel;
        private Button btnCreate;
        private FolderBrowserDialog dlgFolder;
        private Label Label4;
        private TextBox txtName;
        private ComboBox cmbLanguage;
        private TextBox txtID;
        private Label Label8;
        private SaveFileDialog dlgSave;
        private CheckBox chkInclusive;
        private ComboBox cmbLicence;
        internal TextBox txtVersion;
        private Label Label11;
        private Label Label10;
        internal Label Label12;
        private RadioButton rdoWorksheets;
        private RadioButton rdoImages;
        private CheckBox chkChangeIDsExternal;
        private CheckBox chkIncludeName;
    }
}
