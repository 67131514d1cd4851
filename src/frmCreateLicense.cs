/*
 * Presents a dialog that builds a licence from a name, signing key letter, level, product,
 * optional expiry and feature flag, then stores it on the licence server and shows and copies the
 * resulting text. The constructor loads the saved language and product list. A timer that starts
 * enabled then asks the server which key letters are allowed, and FillKeys lists the local private
 * keys that match. Selecting a key rebuilds the level list through KeyChanged, and any edit clears
 * the shown licence. Create validates the inputs, encodes the licence and submits it, calling
 * itself again with overwrite when the server reports a duplicate.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Web;
using System.Windows.Forms;

using System.IO;

using System.Collections.Generic;

namespace Splash
{
    public sealed class frmCreateLicense : System.Windows.Forms.Form
    {
        /// <summary>
        /// Software version divided by 100 and truncated, never below 1; for example 250 gives 2,
        /// while 50 gives 0 and is raised to 1. It is written into each licence as a byte.
        /// </summary>
        static readonly int CREATEVERSION = Math.Max((int)(SoftwareVersion.Version / 100.0F), 1);
        private System.Windows.Forms.Button btnClose;
        private System.Windows.Forms.TextBox txtLicense;
        private System.Windows.Forms.TextBox txtName;
        private System.Windows.Forms.Label Label1;
        private System.Windows.Forms.ComboBox cmbKey;
        private System.Windows.Forms.CheckBox chkExpires;
        private System.Windows.Forms.DateTimePicker dtExpires;
        private System.Windows.Forms.ComboBox cmbLevel;
        private System.Windows.Forms.Button btnCreate;
        private System.Windows.Forms.Label lblVersion;
        private System.Windows.Forms.Timer tmrInitialise;
        private System.Windows.Forms.Label lblServer;
        private System.Windows.Forms.Label Label5;
        private System.Windows.Forms.ComboBox cmbLanguage;
        private System.Windows.Forms.Label Label6;
        private System.Windows.Forms.TextBox txtContact;
        private System.Windows.Forms.Label Label7;
        private System.Windows.Forms.CheckBox chkInclusive;
        private System.Windows.Forms.ComboBox cmbProduct;

        private System.ComponentModel.Container components;

        [System.Diagnostics.DebuggerNonUserCode()]
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }
        //NOTE: The following procedure is required by the Windows Form Designer
        //It can be modified using the Windows Form Designer.  
        //Do not modify it using the code editor.
        [System.Diagnostics.DebuggerStepThrough()]
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            btnClose = new System.Windows.Forms.Button();
            btnClose.Click += new System.EventHandler(btnClose_Click);
            txtLicense = new System.Windows.Forms.TextBox();
            txtName = new System.Windows.Forms.TextBox();
            txtName.TextChanged += new System.EventHandler(cmbKey_SelectedIndexChanged);
            Label1 = new System.Windows.Forms.Label();
            cmbKey = new System.Windows.Forms.ComboBox();
            cmbKey.SelectedIndexChanged += new System.EventHandler(cmbKey_SelectedIndexChanged);
            cmbKey.SelectedIndexChanged += new System.EventHandler(KeyChanged);
            chkExpires = new System.Windows.Forms.CheckBox();
            chkExpires.CheckedChanged += new System.EventHandler(chkExpires_CheckedChanged);
            dtExpires = new System.Windows.Forms.DateTimePicker();
            dtExpires.ValueChanged += new System.EventHandler(cmbKey_SelectedIndexChanged);
            cmbLevel = new System.Windows.Forms.ComboBox();
            cmbLevel.SelectedIndexChanged += new System.EventHandler(cmbKey_SelectedIndexChanged);
            btnCreate = new System.Windows.Forms.Button();
            btnCreate.Click += new System.EventHandler(btnCreate_Click);
            lblVersion = new System.Windows.Forms.Label();
            lblServer = new System.Windows.Forms.Label();
            tmrInitialise = new System.Windows.Forms.Timer(components);
            tmrInitialise.Tick += new System.EventHandler(tmrInitialise_Tick);
            Label5 = new System.Windows.Forms.Label();
            cmbLanguage = new System.Windows.Forms.ComboBox();
            Label6 = new System.Windows.Forms.Label();
            txtContact = new System.Windows.Forms.TextBox();
            Label7 = new System.Windows.Forms.Label();
            chkInclusive = new System.Windows.Forms.CheckBox();
            cmbProduct = new System.Windows.Forms.ComboBox();

            System.Windows.Forms.Label Label2;
            System.Windows.Forms.Label Label3;
            System.Windows.Forms.Label lblBottomMessage;
            System.Windows.Forms.Label Label4;
            Label2 = new System.Windows.Forms.Label();
            Label3 = new System.Windows.Forms.Label();
            lblBottomMessage = new System.Windows.Forms.Label();
            Label4 = new System.Windows.Forms.Label();
            this.SuspendLayout();
            //
            //Label2
            //
            Label2.Location = new System.Drawing.Point(72, 40);
            Label2.Name = "Label2";
            Label2.Size = new System.Drawing.Size(60, 13);
            Label2.TabIndex = 4;
            Label2.Text = "Key to use:";
            Label2.TextAlign = System.Drawing.ContentAlignment.TopRight;
            //
            //Label3
            //
            Label3.Location = new System.Drawing.Point(96, 104);
            Label3.Name = "Label3";
            Label3.Size = new System.Drawing.Size(36, 13);
            Label3.TabIndex = 8;
            Label3.Text = "Level:";
            //
            //lblBottomMessage
            //
            lblBottomMessage.Location = new System.Drawing.Point(16, 480);
            lblBottomMessage.Name = "lblBottomMessage";
            lblBottomMessage.Size = new System.Drawing.Size(240, 32);
            lblBottomMessage.TabIndex = 11;
            lblBottomMessage.Text = "(The license is automatically copied to the clipboard when you click the Create button)";
            //
            //Label4
            //
            Label4.AutoSize = true;
            Label4.Location = new System.Drawing.Point(80, 136);
            Label4.Name = "Label4";
            Label4.Size = new System.Drawing.Size(47, 13);
            Label4.TabIndex = 23;
            Label4.Text = "Product:";
            //
            //btnClose
            //
            btnClose.DialogResult = System.Windows.Forms.DialogResult.OK;
            btnClose.Location = new System.Drawing.Point(264, 480);
            btnClose.Name = "btnClose";
            btnClose.Size = new System.Drawing.Size(128, 32);
            btnClose.TabIndex = 0;
            btnClose.Text = "Close";
            btnClose.UseVisualStyleBackColor = true;
            //
            //txtLicense
            //
            txtLicense.BackColor = System.Drawing.Color.WhiteSmoke;
            txtLicense.Location = new System.Drawing.Point(16, 336);
            txtLicense.Multiline = true;
            txtLicense.Name = "txtLicense";
            txtLicense.ReadOnly = true;
            txtLicense.Size = new System.Drawing.Size(376, 104);
            txtLicense.TabIndex = 1;
            //
            //txtName
            //
            txtName.Location = new System.Drawing.Point(136, 8);
            txtName.Name = "txtName";
            txtName.Size = new System.Drawing.Size(264, 20);
            txtName.TabIndex = 2;
            //
            //Label1
            //
            Label1.Location = new System.Drawing.Point(0, 8);
            Label1.Name = "Label1";
            Label1.Size = new System.Drawing.Size(140, 16);
            Label1.TabIndex = 3;
            Label1.Text = "Name (appears in licence):";
            Label1.TextAlign = System.Drawing.ContentAlignment.TopRight;
            //
            //cmbKey
            //
            cmbKey.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            cmbKey.FormattingEnabled = true;
            cmbKey.Location = new System.Drawing.Point(136, 40);
            cmbKey.Name = "cmbKey";
            cmbKey.Size = new System.Drawing.Size(64, 21);
            cmbKey.TabIndex = 5;
            //
            //chkExpires
            //
            chkExpires.AutoSize = true;
            chkExpires.Location = new System.Drawing.Point(136, 72);
            chkExpires.Name = "chkExpires";
            chkExpires.Size = new System.Drawing.Size(60, 17);
            chkExpires.TabIndex = 6;
            chkExpires.Text = "Expires";
            chkExpires.UseVisualStyleBackColor = true;
            //
            //dtExpires
            //
            dtExpires.Enabled = false;
            dtExpires.Location = new System.Drawing.Point(208, 72);
            dtExpires.Name = "dtExpires";
            dtExpires.Size = new System.Drawing.Size(144, 20);
            dtExpires.TabIndex = 7;
            //
            //cmbLevel
            //
            cmbLevel.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            cmbLevel.FormattingEnabled = true;
            cmbLevel.Items.AddRange(new object[] {
                "Demo",
                "User",
                "PowerUser",
                "Distributor"
            });
            cmbLevel.Location = new System.Drawing.Point(136, 104);
            cmbLevel.Name = "cmbLevel";
            cmbLevel.Size = new System.Drawing.Size(121, 21);
            cmbLevel.TabIndex = 9;
            //
            //btnCreate
            //
            btnCreate.Location = new System.Drawing.Point(16, 304);
            btnCreate.Name = "btnCreate";
            btnCreate.Size = new System.Drawing.Size(75, 23);
            btnCreate.TabIndex = 10;
            btnCreate.Text = "Create:";
            btnCreate.UseVisualStyleBackColor = true;
            //
            //lblVersion
            //
            lblVersion.Location = new System.Drawing.Point(112, 304);
            lblVersion.Name = "lblVersion";
            lblVersion.Size = new System.Drawing.Size(192, 24);
            lblVersion.TabIndex = 12;
            lblVersion.Text = "License will be created for version: ";
            //
            //lblServer
            //
            lblServer.BackColor = System.Drawing.Color.Bisque;
            lblServer.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            lblServer.Location = new System.Drawing.Point(16, 448);
            lblServer.Name = "lblServer";
            lblServer.Size = new System.Drawing.Size(376, 23);
            lblServer.TabIndex = 13;
            lblServer.Text = "Contacting server...";
            lblServer.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            //
            //tmrInitialise
            //
            tmrInitialise.Enabled = true;
            //
            //Label5
            //
            Label5.Location = new System.Drawing.Point(32, 240);
            Label5.Name = "Label5";
            Label5.Size = new System.Drawing.Size(100, 23);
            Label5.TabIndex = 14;
            Label5.Text = "Language:";
            Label5.TextAlign = System.Drawing.ContentAlignment.TopRight;
            //
            //cmbLanguage
            //
            cmbLanguage.FormattingEnabled = true;
            cmbLanguage.Items.AddRange(new object[] {
                "en",
                "sv"
            });
            cmbLanguage.Location = new System.Drawing.Point(136, 240);
            cmbLanguage.Name = "cmbLanguage";
            cmbLanguage.Size = new System.Drawing.Size(88, 21);
            cmbLanguage.TabIndex = 15;
            //
            //Label6
            //
            Label6.Location = new System.Drawing.Point(8, 272);
            Label6.Name = "Label6";
            Label6.Size = new System.Drawing.Size(124, 23);
            Label6.TabIndex = 16;
            Label6.Text = "Contact email (optional):";
            Label6.TextAlign = System.Drawing.ContentAlignment.TopRight;
            //
            //txtContact
            //
            txtContact.Location = new System.Drawing.Point(136, 272);
            txtContact.Name = "txtContact";
            txtContact.Size = new System.Drawing.Size(240, 20);
            txtContact.TabIndex = 17;
            //
            //Label7
            //
            Label7.AutoSize = true;
            Label7.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Italic, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            Label7.Location = new System.Drawing.Point(16, 216);
            Label7.Name = "Label7";
            Label7.Size = new System.Drawing.Size(261, 13);
            Label7.TabIndex = 18;
            Label7.Text = "Other info stored on server (not encoded into licence):";
            //
            //chkInclusive
            //
            chkInclusive.AutoSize = true;
            chkInclusive.Checked = true;
            chkInclusive.CheckState = System.Windows.Forms.CheckState.Checked;
            chkInclusive.Location = new System.Drawing.Point(24, 184);
            chkInclusive.Name = "chkInclusive";
            chkInclusive.Size = new System.Drawing.Size(147, 17);
            chkInclusive.TabIndex = 20;
            chkInclusive.Text = "Includes Inclusive images";
            chkInclusive.UseVisualStyleBackColor = true;
            //
            //cmbProduct
            //
            cmbProduct.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            cmbProduct.FormattingEnabled = true;
            cmbProduct.Location = new System.Drawing.Point(136, 136);
            cmbProduct.Name = "cmbProduct";
            cmbProduct.Size = new System.Drawing.Size(192, 21);
            cmbProduct.TabIndex = 24;
            //
            //frmCreateLicense
            //
            this.AutoScaleDimensions = new System.Drawing.SizeF(6.0F, 13.0F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = btnClose;
            this.ClientSize = new System.Drawing.Size(413, 526);
            this.Controls.Add(cmbProduct);
            this.Controls.Add(Label4);
            this.Controls.Add(chkInclusive);
            this.Controls.Add(Label7);
            this.Controls.Add(txtContact);
            this.Controls.Add(Label6);
            this.Controls.Add(cmbLanguage);
            this.Controls.Add(Label5);
            this.Controls.Add(lblServer);
            this.Controls.Add(lblVersion);
            this.Controls.Add(lblBottomMessage);
            this.Controls.Add(btnCreate);
            this.Controls.Add(cmbLevel);
            this.Controls.Add(Label3);
            this.Controls.Add(dtExpires);
            this.Controls.Add(chkExpires);
            this.Controls.Add(cmbKey);
            this.Controls.Add(Label2);
            this.Controls.Add(txtName);
            this.Controls.Add(txtLicense);
            this.Controls.Add(btnClose);
            this.Controls.Add(Label1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frmCreateLicense";
            this.ShowInTaskbar = false;
            this.Text = "Create license";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        /// <summary>
        /// Set only by CreateInline; when true, a successful store sets DialogResult to OK so the
        /// dialog closes and hands back the licence text.
        /// </summary>
        private bool m_Inline;


        public frmCreateLicense()
        {
            InitializeComponent();

            // Runs after InitializeComponent, so the caller gets the exception from construction
            // and no dialog is shown.
            if ((Licence.CurrentApplication != null) && Licence.CurrentApplication.Name.ToLower() == "consortium")
            {
                throw new UserException("The generic 'consortium' licence cannot be used to create licenses.  A named licence is required", false);
            }

            try
            {
                // A blank or unreadable saved setting falls back to "en".
                cmbLanguage.Text = Globals.Root.CurrentConfig.ReadString("Create_License_Language");

                if (String.IsNullOrEmpty(cmbLanguage.Text) == true)
                {
                    cmbLanguage.Text = "en";
                }
            }
            catch (Exception)
            {
                cmbLanguage.Text = "en";
            }

            // Default expiry is 30 days ahead; it is used only if chkExpires is checked.
            dtExpires.Value = DateTime.Now.AddDays(30);
            lblVersion.Text += CREATEVERSION;

            var items = new List<LicenceItem>();
            foreach (var product in new []{ LicenceBlock.Products.SplashInfantJunior , LicenceBlock.Products.SplashSenior , LicenceBlock.Products.SplashCombined  })
            {
                items.Add(new LicenceItem(product, ""));
            }

            cmbProduct.ValueMember = "Value";
            cmbProduct.DisplayMember = "Text";
            cmbProduct.DataSource = items;
            cmbProduct.SelectedIndex = 0;
            // Overrides the index set above so the combined product is the initial choice.
            cmbProduct.SelectedValue = LicenceBlock.Products.SplashCombined;
        }

        public static void Display()
        {
            var frmCreate = new frmCreateLicense();
            frmCreate.ShowDialog();


            // Checked after the dialog closes, so the warning appears once the user has finished.
            if (Server.TechURL.ToLower().Contains("localhost"))
            {
                MessageBox.Show("Warning - using localhost as server");
            }
        } //Display

        /// <summary>
        /// Returns the created licence text, or "" if the dialog ends with anything but OK; the
        /// Close handler sets Cancel.
        /// </summary>
        internal static string CreateInline(string name, string email, LicenceBlock.Products product, LicenceBlock.FeatureFlags flags)
        {
            var frmCreate = new frmCreateLicense();
            frmCreate.m_Inline = true;

            frmCreate.txtName.Text = name;
            frmCreate.txtContact.Text = email;
            // True when the Inclusive bit is set in flags.
            frmCreate.chkInclusive.Checked = (flags & LicenceBlock.FeatureFlags.Inclusive) > 0;
            frmCreate.cmbProduct.SelectedValue = product;
            frmCreate.btnClose.Text = "Cancel";

            if (frmCreate.ShowDialog() != DialogResult.OK)
            {
                return "";
            }

            return frmCreate.txtLicense.Text;
        }

        /// <summary>
        /// allowedKeys is the string the server returned. A file qualifies only when its name ends
        /// in ".private" and its base name is one character found in allowedKeys (case-sensitive),
        /// so "a.private" with "ab" adds "A".
        /// </summary>
        private void FillKeys(string allowedKeys)
        {
            //Find which private keys we have available in the shared folder
            foreach (string sFile in Directory.GetFiles(Globals.Root.SharedFolder))
            {
                string file = sFile;
                file = Path.GetFileName(file);

                if (file.EndsWith(".private"))
                {
                    file = Path.GetFileNameWithoutExtension(file);

                    if (file.Length == 1 && allowedKeys.Contains(file))
                    {
                        cmbKey.Items.Add(file.ToUpper());
                    }
                }
            }

            if (cmbKey.Items.Count == 0)
            {
                MessageBox.Show("Cannot create licences, no private keys available.  To create a licence a private key matching one of the public keys embedded in the software is required.  Contact Morgan to obtain one of these.  They must be stored in the folder: " + Globals.Root.SharedFolder);
                // Closes the form when no key matches, because Create needs a key letter in
                // cmbKey.Text.
                this.Close(); return;
            }

            // Raises SelectedIndexChanged, which runs KeyChanged to fill the levels for this key.
            cmbKey.SelectedIndex = 0;
        }

        /// <summary>
        /// Same order as the cmbLevel items, so an index maps to a name here and to a Levels value
        /// in Create.
        /// </summary>
        static string[] LevelNames = new string[] { "Demo", "User", "PowerUser", "Distributor" };

        public void chkExpires_CheckedChanged(System.Object sender, System.EventArgs e)
        {
            dtExpires.Enabled = chkExpires.Checked;
            // Clearing the output stops a licence built with old settings being read as current;
            // the other inputs do the same through cmbKey_SelectedIndexChanged.
            txtLicense.Text = "";
        }

        public void btnCreate_Click(System.Object sender, System.EventArgs e)
        {
            Create(false);
        }

        /// <summary>
        /// overwrite is passed to the server to allow replacing an existing licence with the same
        /// name.
        /// </summary>
        private void Create(bool overwrite)
        {
            //Bit of validation

            if (String.IsNullOrEmpty(txtName.Text) == true)
            {
                MessageBox.Show("A name must be provided");
                return;
            }

            if ((txtName.Text.Contains('#') == true) || txtName.Text.Contains('\r') == true || txtName.Text.Contains(' ') == true || txtName.Text.Contains('|') == true || txtName.Text.Contains('/') == true)
            {
                MessageBox.Show("The name cannot contain #|/ spaces or new lines");
                return;
            }

            // Rejects any text that URL encoding would change, so "en gb" (encoded as "en+gb")
            // fails while "sv" passes.
            if (String.IsNullOrEmpty(cmbLanguage.Text) == true || cmbLanguage.Text != HttpUtility.UrlEncode(cmbLanguage.Text))
            {
                MessageBox.Show("The language cannot be blank or contain any strange characters");
                return;
            }

            if (cmbLanguage.Text.Length > 5)
            {
                MessageBox.Show("Language not a valid code");
                return;
            }

            // Repeats the key's level limit that KeyChanged already applies to the list.
            if (cmbLevel.SelectedIndex > (int)LicenceBlock.MaximumLevel(cmbKey.Text[0]))
            {
                MessageBox.Show("License cannot be created: the Level exceeds the maximum permitted for this key");
                return;
            }

            var licence = Licence.CreateNew(txtName.Text, cmbKey.Text[0]);

            if (chkExpires.Checked == true)
            {
                licence.Data.ExpiryDate = dtExpires.Value;
            }

            // The level index is cast straight to Levels, relying on the item order above.
            licence.Data.Level = (LicenceBlock.Levels)cmbLevel.SelectedIndex;
            licence.Data.Version = (byte)CREATEVERSION;
            licence.Data.Product = (LicenceBlock.Products)cmbProduct.SelectedValue;
            licence.Data.SetFeatureFlag(chkInclusive.Checked, LicenceBlock.FeatureFlags.Inclusive);
            licence.Data.SetFeatureFlag(true, LicenceBlock.FeatureFlags.UnusedOn);

            string textLicence = licence.GetText(true);

            lblServer.BackColor = Color.Bisque;
            lblServer.Text = "Submitting to server...";
            // Forces a repaint now, because the blocking server call below would otherwise hold
            // the old text on screen.
            lblServer.Refresh();

            using (var service = Server.LicenceService())
            {
                // The licence text is prefixed with "New Licence:" and encrypted before it is sent
                // with the contact, application name and language.
                string result = service.Store(txtContact.Text, Licence.CurrentApplication.Name, cmbLanguage.Text, Licence.Encryption.Encrypt("New Licence:" + textLicence), overwrite);

                lblServer.BackColor = Color.White;

                if (result == "OK")
                {
                    txtLicense.Text = textLicence;
                    Clipboard.SetText(txtLicense.Text);
                    lblServer.Text = "Licence created";

                    if (m_Inline == true)
                    {
                        DialogResult = System.Windows.Forms.DialogResult.OK;
                    }
                }
                else if (result == "Licence exists")
                {
                    lblServer.Text = "Licence exists";

                    if (PlatformUtilities.QuestionBox("A licence with this name already exists on the server.  Overwrite it?  (Please only select Yes if you are sure this licence replaces the old one)", MessageBoxButtons.YesNo) == DialogResult.Yes)
                    {
                        // The second call repeats validation and builds a fresh licence from the
                        // current fields.
                        Create(true);
                    }
                }
                else
                {
                    MessageBox.Show(result);
                    lblServer.Text = "Failed";
                }
            }
        }

        /// <summary>
        /// Shared handler for the name, key, expiry date and level controls; any change invalidates
        /// the shown licence.
        /// </summary>
        public void cmbKey_SelectedIndexChanged(System.Object sender, System.EventArgs e)
        {
            txtLicense.Text = "";
        }

        public void KeyChanged(System.Object sender, System.EventArgs e)
        {
            // A key whose text is not one character yields maxLevel 0, so only "Demo" is offered.
            cmbLevel.Items.Clear();

            int maxLevel = 0;

            if (cmbKey.Text.Length == 1)
            {
                maxLevel = (int)LicenceBlock.MaximumLevel(cmbKey.Text[0]);
            }

            for (int i = 0; i <= maxLevel; i++)
            {
                cmbLevel.Items.Add(LevelNames[i]);
            }

            // Picks "User" when the key permits it, else "Demo"; a key with maximum 3 lists four
            // levels and selects User.
            cmbLevel.SelectedIndex = Math.Min(1, maxLevel);
        }

        public void tmrInitialise_Tick(System.Object sender, System.EventArgs e)
        {
            // The timer starts enabled, so it is disabled first so this setup runs only once after
            // the form appears.
            tmrInitialise.Enabled = false;
            Cursor.Current = Cursors.WaitCursor;

            try
            {
                using (var service = Server.LicenceService())
                {
                    // The server's reply lists the allowed key letters; any failure shows its
                    // message and closes the form.
                    FillKeys(service.Initialise());
                }

                Cursor.Current = Cursors.Default;
                lblServer.BackColor = Color.White;
                lblServer.Text = "Ready...";
            }
            catch (Exception ex)
            {
                Cursor.Current = Cursors.Default;
                MessageBox.Show(ex.Message);
                this.Close();
            }
        }

        public void btnClose_Click(System.Object sender, System.EventArgs e)
        {
            // The language is saved only when it differs from the stored value, which avoids
            // rewriting the config on every close.
            if (cmbLanguage.Text != Globals.Root.CurrentConfig.ReadString("Create_License_Language"))
            {
                Config.SystemConfig.Write("Create_License_Language", cmbLanguage.Text);
                Globals.Root.SaveSystemConfig();
            }

            DialogResult = System.Windows.Forms.DialogResult.Cancel;
        }
    }
}
