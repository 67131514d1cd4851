/*
 * Asks twice for a new document password and stores its hash on the document as one transaction. A
 * FormClosing handler keeps the form open on OK while the two entries differ. An empty password is
 * stored as an empty string instead of a hash.
 */
using System.Drawing;
using System.Windows.Forms;

namespace Splash
{
    /// <summary>
    /// Sets the password of a document (which is stored hashed); an empty password removes it
    /// </summary>
    internal class frmSetPassword : FormX
    {
        private readonly TextBox txtPassword = new TextBox { UseSystemPasswordChar = true, Name = "txtPassword", Location = new Point(160, 12), Width = 160 };
        private readonly TextBox txtConfirm = new TextBox { UseSystemPasswordChar = true, Name = "txtConfirm", Location = new Point(160, 42), Width = 160 };
        private readonly Label lblError = new Label { AutoSize = true, ForeColor = Color.Red, Location = new Point(12, 74) };

        public frmSetPassword()
        {
            Text = "[Protect_Password]";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = MinimizeBox = false;
            ShowInTaskbar = false;
            ClientSize = new Size(340, 140);
            Button btnOK = new Button { Text = "[OK]", DialogResult = DialogResult.OK, Location = new Point(160, 102), Name = "btnOK" };
            Button btnCancel = new Button { Text = "[Cancel]", DialogResult = DialogResult.Cancel, Location = new Point(250, 102) };
            Controls.AddRange(new Control[] { new Label { Text = "[Password_New]", AutoSize = true, Location = new Point(12, 15) }, txtPassword,
                new Label { Text = "[Password_Confirm]", AutoSize = true, Location = new Point(12, 45) }, txtConfirm, lblError, btnOK, btnCancel });
            AcceptButton = btnOK;
            CancelButton = btnCancel;
            // Validation is done while closing: OK with differing entries shows the error and
            // cancels the close; Cancel or a match lets the form close.
            FormClosing += (s, e) =>
            {
                // Only an OK close is checked, so Cancel always closes even if the entries differ.
                if (DialogResult == DialogResult.OK && txtPassword.Text != txtConfirm.Text)
                {
                    lblError.Text = Strings.Item("Password_Mismatch");
                    e.Cancel = true;
                }
            };
            InitialiseX();
        }

        /// <summary>Asks for the new password of the document, and sets it (as an undoable change) unless the user cancels</summary>
        public static void Display(Document document, IWin32Window owner)
        {
            using (frmSetPassword form = new frmSetPassword())
            {
                if (form.ShowDialog(owner) != DialogResult.OK)
                    return;
                // Nothing is changed until the user confirms; the transaction is created here, and
                // the document is registered with it before Password is set.
                Transaction transaction = new Transaction();
                transaction.Edit(document);
                // An empty entry is stored as an empty string, not hashed.
                document.Password = form.txtPassword.Text == "" ? "" : Document.HashPassword(form.txtPassword.Text);
                // The finished transaction is handed to the application root.
                Globals.Root.StoreNewTransaction(transaction);
            }
        }
    }
}
