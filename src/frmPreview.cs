/*
 * Shows the thumbnail of a document's first page in a fixed dialog that sizes itself to the image
 * and is titled with the file name without its extension.
 */
using System.Windows.Forms;

namespace Splash
{
    /// <summary>
    /// Shows the preview image of a document: the thumbnail of its first page
    /// </summary>
    internal class frmPreview : FormX
    {
        internal readonly PictureBox picPreview = new PictureBox { Name = "picPreview", SizeMode = PictureBoxSizeMode.AutoSize };
        internal readonly Button btnClose = new Button { Text = "[Close]", DialogResult = DialogResult.Cancel, Name = "btnClose", Dock = DockStyle.Bottom };

        public frmPreview(Document document)
        {
            Text = System.IO.Path.GetFileNameWithoutExtension(document.Filename);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            MinimizeBox = MaximizeBox = false;
            ShowInTaskbar = false;
            AutoSize = true;
            AutoSizeMode = AutoSizeMode.GrowAndShrink;
            // Only page 0 is used.
            picPreview.Image = document.Page(0).Thumbnail.GetNetImage();
            Controls.Add(picPreview);
            Controls.Add(btnClose);
            // Setting CancelButton makes Escape close the dialog as well as the Close button.
            CancelButton = btnClose;
            InitialiseX();
        }

        public static void Display(Document document)
        {
            // The dialog is shown with no owner passed.
            using (frmPreview form = new frmPreview(document))
                form.ShowDialog();
        }
    }
}
