/*
 * Browses the current user's start menu one page at a time: the list shows the items of the page
 * in Current, with Up returning to its parent. Opening a folder item navigates to it. Opening an
 * activity, user file or resource creates or opens a document in the main editor, then closes this
 * form with OK. Double-clicking a recent file does the same for that file. Folders can be added
 * only to the user's own pages, and the start menu is saved after each addition. Choosing another
 * user reloads the menu and recent files for that user.
 */
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace Splash
{
    /// <summary>
    /// The start page of the current user (the Start verb): the items of one page of the user's start menu at a time
    /// (activities, folders, files and resources), the recent files, the choice of user and the creation of folders
    /// </summary>
    internal class frmStart : FormX
    {
        private const int ICONSIZE = 64;

        /// <summary>
        /// Each item's Tag holds its StartItem, which the activation handler reads back.
        /// </summary>
        internal readonly ListView lstItems = new ListView { Name = "lstItems", Dock = DockStyle.Fill, MultiSelect = false };
        internal readonly ListBox lstRecent = new ListBox { Name = "lstRecent", Dock = DockStyle.Fill };
        internal readonly Button btnUp = new Button { Name = "btnUp", Text = "[Start_Up]", AutoSize = true };
        internal readonly Button btnUsers = new Button { Name = "btnUsers", Text = "[Start_Users]", AutoSize = true };
        internal readonly TextBox txtFolder = new TextBox { Name = "txtFolder", Width = 200 };
        internal readonly Button btnNewFolder = new Button { Name = "btnNewFolder", Text = "[Start_NewFolder]", AutoSize = true };
        private readonly PictureBox pctUser = new PictureBox { Width = ICONSIZE, Height = ICONSIZE, SizeMode = PictureBoxSizeMode.Zoom, Cursor = Cursors.Hand };
        private readonly Label lblLocation = new Label { AutoSize = true, Font = new Font("Microsoft Sans Serif", 14F), Padding = new Padding(0, 20, 0, 0) };

        /// <summary>The page shown</summary>
        internal StartPage Current { get; private set; }

        public frmStart()
        {
            Text = Strings.Item("Verb_Start");
            Size = new Size(900, 600);
            StartPosition = FormStartPosition.CenterScreen;
            MinimizeBox = false;
            ShowInTaskbar = false;
            lstItems.LargeImageList = new ImageList { ImageSize = new Size(ICONSIZE, ICONSIZE), ColorDepth = ColorDepth.Depth32Bit };

            FlowLayoutPanel top = new FlowLayoutPanel { Dock = DockStyle.Top, AutoSize = true };
            top.Controls.AddRange(new Control[] { pctUser, lblLocation, btnUp });
            Panel recent = new Panel { Dock = DockStyle.Right, Width = 220, Padding = new Padding(4) };
            recent.Controls.Add(lstRecent);
            recent.Controls.Add(new Label { Text = "[Start_Recent]", Dock = DockStyle.Top });
            Button close = new Button { Text = "[Close]", DialogResult = DialogResult.Cancel, AutoSize = true };
            FlowLayoutPanel bottom = new FlowLayoutPanel { Dock = DockStyle.Bottom, AutoSize = true };
            bottom.Controls.AddRange(new Control[] { txtFolder, btnNewFolder, btnUsers, close });
            // The list is added first, so it is docked last and fills the space left by the top,
            // bottom and right panels.
            Controls.Add(lstItems);
            Controls.Add(recent);
            Controls.Add(top);
            Controls.Add(bottom);
            CancelButton = close;
            Strings.Translate(this);

            // ItemActivate fires for the selected item, and MultiSelect is off, so
            // SelectedItems[0] is the item activated.
            lstItems.ItemActivate += (s, e) => OpenItem((StartItem)lstItems.SelectedItems[0].Tag);
            lstRecent.DoubleClick += (s, e) => OpenRecent();
            // Up is enabled only when Current has a parent (see ShowPage), so the parent here is
            // not null.
            btnUp.Click += (s, e) => ShowPage(Current.Parent);
            btnNewFolder.Click += (s, e) => CreateFolder();
            txtFolder.TextChanged += (s, e) => btnNewFolder.Enabled = CanCreateFolder;
            btnUsers.Click += (s, e) => ChooseUser();
            pctUser.Click += (s, e) => ChooseUser();

            ShowUser();
        }

        /// <summary>Shows the start page; closed once the user opens something from it</summary>
        public static void Display()
        {
            using (frmStart form = new frmStart())
                form.ShowModalX();
        }

        /// <summary>Shows the root page of the current user's start menu (made from the standard one for their age, if they have none yet)</summary>
        private void ShowUser()
        {
            Profile profile = Profile.CurrentUserProfile;
            // A user without a start menu gets the default page for their user index, stored on
            // the profile so it is reused later.
            if (profile.Start == null)
                profile.Start = (StartRoot)StartRoot.GetDefaultUserPage(Profile.UserIndex);
            lstRecent.Items.Clear();
            // The recent files are listed in the reverse of their stored order.
            foreach (string file in Enumerable.Reverse(profile.DisplayedRecentFiles))
                lstRecent.Items.Add(file);
            ShowPage(profile.Start);
        }

        internal void ShowPage(StartPage page)
        {
            // Resource folders fill their item list before it is read.
            Current = page;
            (page as StartResourceFolder)?.Populate();
            lstItems.Items.Clear();
            // The image list is rebuilt with the items, so each item's image index is the image
            // list's count minus one just after its image is added.
            lstItems.LargeImageList.Images.Clear();
            foreach (StartItem item in page.Items)
            {
                lstItems.LargeImageList.Images.Add(ItemImage(item));
                lstItems.Items.Add(new ListViewItem(item.Text, lstItems.LargeImageList.Images.Count - 1) { Tag = item });
            }
            lblLocation.Text = page.OpenText;
            // A page without its own image shows the user's icon instead.
            pctUser.Image = page.GetOpenImage() ?? Globals.Root.GetUserIcon(ICONSIZE);
            btnUp.Enabled = page.Parent != null;
            btnNewFolder.Enabled = CanCreateFolder;
        }

        /// <summary>
        /// Activities get one icon, user files and resources another, and every other type gets the
        /// folder icon.
        /// </summary>
        private static Image ItemImage(StartItem item)
        {
            switch (item.Type)
            {
                case StartItem.Types.Activity:
                    return Resources.AM.Start_Create_Standard;
                case StartItem.Types.UserFile:
                case StartItem.Types.Resource:
                    return Resources.AM.Start_Create_FromFile;
                default:
                    return Resources.AM.folder;
            }
        }

        /// <summary>Opens the item: shows the page if it is a folder, else opens the document and closes this</summary>
        internal void OpenItem(StartItem item)
        {
            if (item is StartPage page)
            {
                // Folder items navigate within the form instead of closing it.
                ShowPage(page);
                return;
            }
            bool opened;
            try
            {
                opened = Open(item);
            }
            catch (UserException ex)
            {
                // A UserException is shown to the user and the form stays open.
                PlatformUtilities.Message(ex.Message);
                return;
            }
            if (!opened)
                return;
            // The editor is told which page the item came from before the form closes with OK.
            Globals.WindowsRoot.WindowsEditor.OpenedFromStartPage(item.Parent);
            DialogResult = DialogResult.OK;
        }

        private static bool Open(StartItem item)
        {
            frmMain editor = Globals.WindowsRoot.WindowsEditor;
            switch (item)
            {
                // An activity starts a new, unsaved document with that activity's ID and its
                // default grid and snap.
                case StartActivity activity:
                    Document document = new Document(false) { ActivityID = activity.ActivityID };
                    document.SetDefaultGridAndSnapFromActivity();
                    return editor.DisplayNewDocument(document);
                case StartUserFile userFile:
                    // A user file without its own path gets the path that
                    // Globals.Root.StartItemPath gives for it.
                    string file = string.IsNullOrEmpty(userFile.File) ? Globals.Root.StartItemPath(userFile) : userFile.File;
                    if (userFile.Representation != StartItem.Representations.Button_New)
                        return Globals.WindowsRoot.OpenFile(file, true, false);
                    // a new document, starting as a copy of the file
                    Document copy = Document.FromFile(file);
                    // The copy's file name is cleared, so it is no longer tied to the file it was
                    // read from.
                    copy.Filename = "";
                    return editor.DisplayNewDocument(copy);
                case StartResource resource:
                    Document resourceDocument = resource.OpenDocument();
                    // A resource that yields no document counts as not opened.
                    return resourceDocument != null && editor.DisplayNewDocument(resourceDocument);
            }
            // Any other item type opens nothing.
            return false;
        }

        private void OpenRecent()
        {
            // The form closes only if the file was opened.
            if (lstRecent.SelectedItem != null && Globals.WindowsRoot.OpenFile((string)lstRecent.SelectedItem, true, false))
                DialogResult = DialogResult.OK;
        }

        /// <summary>True if a folder of the name typed can be made in the page shown (the user's own pages only)</summary>
        private bool CanCreateFolder => (Current is StartRoot || Current is StartCustomFolder) && txtFolder.Text.Trim().Length > 0;

        /// <summary>Adds a folder of the name typed to the page shown, and saves the user's start menu</summary>
        private void CreateFolder()
        {
            // The name is trimmed, matching the check in CanCreateFolder.
            Current.Items.Add(new StartCustomFolder(Current) { Text = txtFolder.Text.Trim() });
            Profile.SaveUserConfigs();
            // Clearing the box raises TextChanged, which disables the New Folder button until
            // another name is typed.
            txtFolder.Text = "";
            ShowPage(Current);
        }

        private void ChooseUser()
        {
            // The menu and recent files are reloaded only when frmUsers.Display returns true.
            if (frmUsers.Display())
                ShowUser();
        }
    }
}
