/*
 * Shows the current user's start-menu tree in a modal dialog and returns the chosen folder as a
 * path, with a file name appended in FolderAndFilename mode. The constructor builds the layout and
 * makes sure the profile has a start root, creating the default one if there is none. It then
 * fills the tree recursively from that root. The closing handler refuses OK until the choice is
 * complete and captures Result while the form is still open. Display returns that captured string,
 * or null when the dialog is not confirmed.
 */
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace Splash
{
    /// <summary>
    /// Chooses a folder of the user's start menu (and, in FolderAndFilename mode, the name of a file to put in it)
    /// </summary>
    internal class frmChooseMenuFolder : FormX
    {
        public enum Modes
        {
            SelectFolder,
            FolderAndFilename
        }

        /// <summary>
        /// HideSelection is false so the chosen folder stays highlighted while the name box has the
        /// focus.
        /// </summary>
        internal readonly TreeView tvFolders = new TreeView { Name = "tvFolders", Width = 280, Height = 240, HideSelection = false };
        internal readonly TextBox txtName = new TextBox { Name = "txtName", Width = 280 };
        internal readonly Button btnOK = new Button { Text = "[OK]", DialogResult = DialogResult.OK, Name = "btnOK" };
        private readonly Modes m_Mode;
        private string m_Result;

        public frmChooseMenuFolder(Modes mode)
        {
            m_Mode = mode;
            // The title key includes the mode name, e.g. ChooseMenuFolder_SelectFolder or
            // ChooseMenuFolder_FolderAndFilename.
            Text = Strings.Item("ChooseMenuFolder_" + mode);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            TableLayoutPanel table = DialogLayout.Create(this, btnOK);
            DialogLayout.AddRow(table, "[ChooseMenuFolder_Folder]", tvFolders);
            // The name row is added only in this mode; in SelectFolder mode txtName is never
            // shown, and both the closing check and Result ignore it.
            if (mode == Modes.FolderAndFilename)
                DialogLayout.AddRow(table, "[ChooseMenuFolder_Name]", txtName);
            Strings.Translate(this);
            Profile profile = Profile.CurrentUserProfile;
            // A user without a start root is given the default page for their index, stored on the
            // profile; if root is still null the tree stays empty and OK cannot close the dialog.
            if (profile.Start == null)
                profile.Start = (StartRoot)StartRoot.GetDefaultUserPage(Profile.UserIndex);
            StartPage root = profile.Start;
            if (root != null)
            {
                tvFolders.Nodes.Add(CreateNode(root));
                tvFolders.ExpandAll();
                tvFolders.SelectedNode = tvFolders.Nodes[0];
            }
            FormClosing += (s, e) =>
            {
                // OK is refused while no node is selected or, in FolderAndFilename mode, while the
                // name is blank or whitespace; Cancel closes regardless and leaves m_Result null.
                if (DialogResult == DialogResult.OK && (tvFolders.SelectedNode == null || mode == Modes.FolderAndFilename && string.IsNullOrWhiteSpace(txtName.Text)))
                    e.Cancel = true;
                else if (DialogResult == DialogResult.OK)
                    m_Result = Result; // taken while open: under Mono the tree's selection is reset once the dialog has closed
            };
        }

        /// <summary>
        /// Builds the tree depth-first with each node tagged with its page; only items that are
        /// StartPage but not StartResourceFolder become nodes, so resource folders and their
        /// contents are left out.
        /// </summary>
        private static TreeNode CreateNode(StartPage page)
        {
            TreeNode node = new TreeNode(page.Text) { Tag = page };
            foreach (StartPage child in page.Items.OfType<StartPage>().Where(child => !(child is StartResourceFolder)))
                node.Nodes.Add(CreateNode(child));
            return node;
        }

        /// <summary>The path of the folder (beginning with the root), and the name if required, as read by Profile.FindStartItemFromPath</summary>
        internal string Result
        {
            get
            {
                // Read only after the closing check has made sure a node is selected. FullPath
                // joins node texts with the tree's PathSeparator, and these are re-joined with the
                // platform separator, e.g. root "Start" and child "Maths" give Start\Maths on
                // Windows.
                string path = string.Join(Path.DirectorySeparatorChar.ToString(), tvFolders.SelectedNode.FullPath.Split(new[] { tvFolders.PathSeparator }, System.StringSplitOptions.None));
                // The trimmed name becomes the last segment, e.g. Start\Maths\Quiz.
                return m_Mode == Modes.FolderAndFilename ? path + Path.DirectorySeparatorChar + txtName.Text.Trim() : path;
            }
        }

        /// <summary>The path chosen; null if cancelled</summary>
        public static string Display(Modes mode)
        {
            // The path comes from m_Result, which the closing handler filled before the form was
            // disposed, not from Result.
            using (frmChooseMenuFolder form = new frmChooseMenuFolder(mode))
                return form.ShowModalX() ? form.m_Result : null;
        }
    }
}
