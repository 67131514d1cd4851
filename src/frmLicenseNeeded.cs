/*
 * Asks for licence text, checks it, and on success stores it in the system settings, saves them
 * and logs the installation before closing with OK. The OK button has no DialogResult of its own.
 * An invalid licence therefore leaves the dialog open with the licence's error message shown.
 * Cancel closes the dialog through its DialogResult.
 */
using System.Drawing;
using System.Windows.Forms;

namespace Splash
{
    /// <summary>
    /// Shown at start when there is no valid licence: the user pastes the text of a licence, which is checked; a valid one is
    /// installed in the system settings.  Cancel ends the program
    /// </summary>
    internal class frmLicenseNeeded : FormX
    {
        internal readonly TextBox txtLicence = new TextBox { Multiline = true, Location = new Point(12, 40), Size = new Size(460, 90), Name = "txtLicence", ScrollBars = ScrollBars.Vertical };
        internal readonly Label lblError = new Label { Location = new Point(12, 136), Size = new Size(460, 40), ForeColor = Color.Red, Name = "lblError" };
        /// <summary>
        /// Unlike btnCancel this has no DialogResult, so the dialog closes with OK only after
        /// btnOK_Click accepts the licence.
        /// </summary>
        internal readonly Button btnOK = new Button { Text = "[OK]", Location = new Point(300, 184), Name = "btnOK" };
        internal readonly Button btnCancel = new Button { Text = "[Cancel]", DialogResult = DialogResult.Cancel, Location = new Point(390, 184), Name = "btnCancel" };

        public frmLicenseNeeded()
        {
            Text = "[License_Needed]";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = MinimizeBox = false;
            StartPosition = FormStartPosition.CenterScreen;
            ClientSize = new Size(484, 220);
            Controls.AddRange(new Control[] { new Label { Text = "[License_Needed_Prompt]", Location = new Point(12, 12), AutoSize = true }, txtLicence, lblError, btnOK, btnCancel });
            AcceptButton = btnOK;
            CancelButton = btnCancel;
            btnOK.Click += btnOK_Click;
            InitialiseX();
        }

        private void btnOK_Click(object sender, System.EventArgs e)
        {
            Licence licence = new Licence(txtLicence.Text, false);
            if (!licence.Valid)
            {
                lblError.Text = licence.ErrorMessage;
                return;
            }
            // The licence is stored and SetAgeAndLicence runs before the system settings are
            // saved, so what is saved includes both.
            Config.SystemConfig.SetLicence(licence);
            Config.SystemConfig.SetAgeAndLicence();
            Globals.Root.SaveSystemConfig();
            Globals.Root.LogPermanent.WriteLine("Licence installed: " + licence.Name);
            // Setting DialogResult closes the modal form.
            DialogResult = DialogResult.OK;
        }
    }
}
