/*
 * Lets the user pick a fill image from those the document already shares, leaving out lightweight
 * ones, or load a new one from a file. Each list item keeps its SharedImage in its Tag, with a
 * 48-pixel thumbnail in the shared image list. PickTexture shows the form centred or beside a
 * given screen area and returns the selected image on OK.
 */
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace Splash
{
    /// <summary>
    /// Chooses an image with which shapes are filled: one already used in the document, or one from a file
    /// </summary>
    internal class frmTexture : FormX
    {
        internal readonly ListView lstTextures = new ListView { Name = "lstTextures", MultiSelect = false, HideSelection = false, Width = 320, Height = 200 };
        internal readonly Button btnBrowse = new Button { Text = "[Texture_Browse]", Name = "btnBrowse", AutoSize = true };
        internal readonly Button btnOK = new Button { Text = "[OK]", DialogResult = DialogResult.OK, Name = "btnOK" };
        private readonly ImageList m_Images = new ImageList { ImageSize = new Size(48, 48), ColorDepth = ColorDepth.Depth32Bit };

        public frmTexture(Document document)
        {
            Text = Strings.Item("Verb_Texture");
            FormBorderStyle = FormBorderStyle.FixedDialog;
            lstTextures.LargeImageList = m_Images;
            TableLayoutPanel table = DialogLayout.Create(this, btnOK);
            DialogLayout.AddRow(table, "", lstTextures);
            DialogLayout.AddRow(table, "", btnBrowse);
            Strings.Translate(this);
            // Lightweight shared images are not offered.
            foreach (SharedImage image in document.SharedImages.Where(image => !image.IsLightweight))
                AddTexture(image);
            btnBrowse.Click += (s, e) =>
            {
                // An empty or null result means the file dialog was cancelled, and nothing is
                // added.
                string file = FileDialog.ShowOpen(FileDialog.Context.Image, Functions.ImportImage.FILTER, "");
                if (!string.IsNullOrEmpty(file))
                    AddTexture(new SharedImage(new MemoryImage(Image.FromFile(file)))).Selected = true;
            };
            // A double-click closes the form with OK, so the item clicked becomes the choice.
            lstTextures.DoubleClick += (s, e) => DialogResult = DialogResult.OK;
        }

        internal ListViewItem AddTexture(SharedImage image)
        {
            // The thumbnail's index is the image list's count minus one right after it is added.
            m_Images.Images.Add(image.GetNetImage(48));
            return lstTextures.Items.Add(new ListViewItem("", m_Images.Images.Count - 1) { Tag = image });
        }

        /// <summary>
        /// Null when nothing is selected, so OK with no selection also gives null.
        /// </summary>
        internal SharedImage Chosen => lstTextures.SelectedItems.Count == 0 ? null : (SharedImage)lstTextures.SelectedItems[0].Tag;

        /// <summary>The texture chosen (to be added to the document); null if cancelled</summary>
        /// <param name="beside">The area (on the screen) beside which the form is shown; empty if none</param>
        public static SharedImage PickTexture(Document document, Rectangle beside)
        {
            using (frmTexture form = new frmTexture(document))
            {
                // An empty rectangle centres the form on its parent; otherwise it is placed next
                // to that area.
                if (beside.IsEmpty)
                    form.StartPosition = FormStartPosition.CenterParent;
                else
                    GUIUtilities.PositionNewFormBeside(form, beside);
                return form.ShowModalX() ? form.Chosen : null;
            }
        }
    }
}
