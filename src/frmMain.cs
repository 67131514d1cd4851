using System;
using System.Drawing;
using System.Windows.Forms;

namespace Splash
{
    /// <summary>
    /// The main window: the view of the current page, with the toolbar above and the palettes beside it
    /// </summary>
    public partial class frmMain : Form, IMainEditor
    {
        private readonly EditableView m_View;
        /// <summary>The toolbar of verbs</summary>
        internal readonly ToolStrip Toolbar;
        /// <summary>The area where the palettes are docked</summary>
        internal readonly Panel PaletteArea;

        public frmMain()
        {
            Text = RootApplication.AppName;
            Size = new Size(1024, 768);
            StartPosition = FormStartPosition.CenterScreen;
            KeyPreview = true;

            m_View = new EditableView { Dock = DockStyle.Fill, Name = "pnlView" };
            PaletteArea = new Panel { Dock = DockStyle.Left, Width = 160, Name = "pnlPalettes" };
            Toolbar = new ToolStrip { Dock = DockStyle.Top, Name = "tbMain", GripStyle = ToolStripGripStyle.Hidden };
            Controls.Add(m_View);
            Controls.Add(PaletteArea);
            Controls.Add(Toolbar);

            Globals.Listen(Globals.Notifications.CurrentDocumentChanged, DisplayCurrentPage);
            Globals.Listen(Globals.Notifications.CurrentPageChanged, DisplayCurrentPage);
            InitialisePalettes();
        }

        public EditableView MainView => m_View;

        /// <summary>Shows the current page of the current document</summary>
        private void DisplayCurrentPage()
        {
            Document document = Globals.Root.CurrentDocument;
            m_View.DisplayPage(document?.Page(Globals.Root.CurrentPageIndex), document);
            SetWindowTitle();
        }

        public void DisplayPage(int index)
        {
            Document document = Globals.Root.CurrentDocument;
            if (document == null || index < 0 || index >= document.Count)
                return;
            if (Globals.Root.CurrentPageIndex != index)
                Globals.Root.CurrentPageIndex = index;
            else
                DisplayCurrentPage();
        }

        public void IndirectEffectsUndoRedo(Transaction transaction, bool undo)
        {
            if (Globals.Root.CurrentPageIndex >= Globals.Root.CurrentDocument.Count)
                DisplayPage(Globals.Root.CurrentDocument.Count - 1);
            else if (transaction.IsPageSizeChange)
                DisplayCurrentPage();
            Globals.Notify(Globals.Notifications.VerbApplicabilityChanged);
        }

        /// <summary>Shows the name of the document in the title</summary>
        public void SetWindowTitle()
        {
            Document document = Globals.Root.CurrentDocument;
            string name = document == null ? "" : !string.IsNullOrEmpty(document.Filename) ? System.IO.Path.GetFileNameWithoutExtension(document.Filename) : document.DisplayName;
            Text = string.IsNullOrEmpty(name) ? RootApplication.AppName : name + " - " + RootApplication.AppName;
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            Globals.UnListen(Globals.Notifications.CurrentDocumentChanged, DisplayCurrentPage);
            Globals.UnListen(Globals.Notifications.CurrentPageChanged, DisplayCurrentPage);
            base.OnFormClosed(e);
        }
    }
}
