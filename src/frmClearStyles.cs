/*
 * Offers to clear the initial line style stored in the open document and the one in the user's own
 * settings, then applies the ticked choices. Each box starts ticked and enabled only when that
 * style exists. Apply records the document change in the caller's transaction, flags the user
 * settings as changed, and announces that verb applicability may differ.
 */
using System.Windows.Forms;

namespace Splash
{
    /// <summary>
    /// Removes the default styles (applied to new shapes) stored in the document and/or in the user's settings
    /// </summary>
    internal class frmClearStyles : FormX
    {
        internal readonly CheckBox chkDocument = new CheckBox { Text = "[ClearStyles_Document]", Name = "chkDocument", AutoSize = true };
        internal readonly CheckBox chkUser = new CheckBox { Text = "[ClearStyles_User]", Name = "chkUser", AutoSize = true };
        internal readonly Button btnOK = new Button { Text = "[OK]", DialogResult = DialogResult.OK, Name = "btnOK" };

        public frmClearStyles(Document document)
        {
            Text = Strings.Item("Verb_ClearDefaultStyles");
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            TableLayoutPanel table = DialogLayout.Create(this, btnOK);
            DialogLayout.AddRow(table, "", chkDocument);
            DialogLayout.AddRow(table, "", chkUser);
            Strings.Translate(this);
            // A box with nothing to clear is both unticked and disabled, so Apply leaves that
            // style alone.
            chkDocument.Enabled = chkDocument.Checked = document.InitialLineStyle != null;
            chkUser.Enabled = chkUser.Checked = Config.UserUser.Document?.InitialLineStyle != null;
        }

        internal void Apply(Document document, Transaction transaction)
        {
            if (chkDocument.Checked)
            {
                // Edit is called before the change so the transaction holds the document's prior
                // state; only the document change is registered with the transaction.
                transaction.Edit(document);
                document.InitialLineStyle = null;
            }
            // The settings document is checked again for null here because it may be absent;
            // Changed flags the user settings as modified.
            if (chkUser.Checked && Config.UserUser.Document != null)
            {
                Config.UserUser.Document.InitialLineStyle = null;
                Config.UserUser.Changed = true;
            }
            Globals.Notify(Globals.Notifications.VerbApplicabilityChanged);
        }

        public static void Display(Document document, Transaction transaction)
        {
            using (frmClearStyles form = new frmClearStyles(document))
                if (form.ShowModalX())
                    form.Apply(document, transaction);
        }
    }
}
