/*
 * Lets the user pick one image from the files in the program's and the shared data's Images
 * folders, and returns its bytes. The constructor scans whichever of those folders exist for known
 * image extensions, ordered by file name. It makes a 64×64 thumbnail of each and lists the
 * readable ones with the full path in the item's Tag; unreadable files are logged and skipped.
 * Display reads the whole chosen file into a memory stream after the dialog closes.
 */
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace Splash
{
    /// <summary>
    /// Chooses one of the images of the library: the images in the Images folders of the program and of the shared data
    /// </summary>
    internal class frmImageLibrary : FormX
    {
        /// <summary>
        /// Compared with the lower-cased extension, so .PNG or .Jpg match too.
        /// </summary>
        private static readonly string[] EXTENSIONS = { ".png", ".jpg", ".jpeg", ".gif", ".bmp", ".emf", ".wmf" };

        internal readonly ListView lstImages = new ListView { Name = "lstImages", MultiSelect = false, HideSelection = false, Width = 480, Height = 320 };
        internal readonly Button btnOK = new Button { Text = "[OK]", DialogResult = DialogResult.OK, Name = "btnOK" };
        private readonly ImageList m_Images = new ImageList { ImageSize = new Size(64, 64), ColorDepth = ColorDepth.Depth32Bit };

        /// <summary>The folders which hold the library</summary>
        internal static string[] Folders => new[] { Path.Combine(Globals.Root.InternalFolder, "Images"), Path.Combine(Globals.Root.SharedFolder, "Images") };

        public frmImageLibrary()
        {
            Text = Strings.Item("Verb_ImportImageLibrary");
            StartPosition = FormStartPosition.CenterParent;
            lstImages.LargeImageList = m_Images;
            TableLayoutPanel table = DialogLayout.Create(this, btnOK);
            DialogLayout.AddRow(table, "", lstImages);
            Strings.Translate(this);
            // Missing folders are skipped; sorting uses the file name alone, so files from both
            // folders are interleaved.
            foreach (string file in Folders.Where(Directory.Exists).SelectMany(folder => Directory.GetFiles(folder)).Where(file => EXTENSIONS.Contains(Path.GetExtension(file).ToLower())).OrderBy(Path.GetFileName))
            {
                try
                {
                    // The thumbnail is a new bitmap, so the source image can be disposed and the
                    // file released at once.
                    using (Image image = Image.FromFile(file))
                        m_Images.Images.Add(new Bitmap(image, m_Images.ImageSize));
                }
                catch (System.Exception ex)
                {
                    PlatformUtilities.LogSubError("Image library cannot read " + file + ": " + ex.Message);
                    // Skipping the list item keeps each item's image index in step with the image
                    // list.
                    continue;
                }
                // The index is that of the thumbnail just added, Count − 1, e.g. 0 for the first
                // readable file.
                lstImages.Items.Add(new ListViewItem(Path.GetFileNameWithoutExtension(file), m_Images.Images.Count - 1) { Tag = file });
            }
            // Double-clicking sets OK, which closes the modal dialog as btnOK would.
            lstImages.DoubleClick += (s, e) => DialogResult = DialogResult.OK;
        }

        internal string Chosen => lstImages.SelectedItems.Count == 0 ? null : (string)lstImages.SelectedItems[0].Tag;

        /// <summary>The contents of the image chosen; null if cancelled</summary>
        public static Stream Display()
        {
            using (frmImageLibrary form = new frmImageLibrary())
            {
                // Confirming with nothing selected also gives null.
                if (!form.ShowModalX() || form.Chosen == null)
                    return null;
                return new MemoryStream(File.ReadAllBytes(form.Chosen));
            }
        }
    }
}
