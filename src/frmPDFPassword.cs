using System.Drawing;
using System.Windows.Forms;

namespace Splash
{
    /// <summary>
    /// Asks for a password: the one which opens a PDF file, or (prefix Teacher) the document's, to switch to the teacher
    /// </summary>
    internal class frmPDFPassword : FormX
    {
        private readonly TextBox txtPassword = new TextBox { UseSystemPasswordChar = true, Name = "txtPassword", Location = new Point(12, 40), Width = 300 };

        public frmPDFPassword(bool wrong, string prefix = "PDF")
        {
            Text = "[" + prefix + "_Password]";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = MinimizeBox = false;
            ShowInTaskbar = false;
            ClientSize = new Size(324, 110);
            Button btnOK = new Button { Text = "[OK]", DialogResult = DialogResult.OK, Location = new Point(146, 74), Name = "btnOK" };
            Button btnCancel = new Button { Text = "[Cancel]", DialogResult = DialogResult.Cancel, Location = new Point(236, 74), Name = "btnCancel" };
            Controls.AddRange(new Control[] { new Label { Text = wrong ? "[Password_Wrong]" : "[" + prefix + "_Password_Prompt]", AutoSize = true, Location = new Point(12, 12) }, txtPassword, btnOK, btnCancel });
            AcceptButton = btnOK;
            CancelButton = btnCancel;
            InitialiseX();
        }

        /// <summary>The password typed, or null if the user cancels</summary>
        /// <param name="wrong">True if the password given before was refused</param>
        public static string Ask(IWin32Window owner, bool wrong, string prefix = "PDF")
        {
            using (frmPDFPassword form = new frmPDFPassword(wrong, prefix))
                return form.ShowDialog(owner) == DialogResult.OK ? form.txtPassword.Text : null;
        }
    }
}
