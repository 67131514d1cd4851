using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace Splash
{
    /// <summary>
    /// The main window: the view of the current page, with the toolbar above, the palettes beside it and the prompts below
    /// </summary>
    public partial class frmMain : Form, IMainEditor
    {
        private readonly EditableView m_View;
        /// <summary>The toolbar of verbs</summary>
        internal readonly ToolStrip Toolbar;
        /// <summary>The area where the palettes are docked</summary>
        internal readonly Panel PaletteArea;
        /// <summary>The prompts and the information line, below the page</summary>
        internal readonly Panel InfoArea;
        private readonly FlowLayoutPanel pnlPrompts;
        private readonly Label lblInfo;

        public frmMain()
        {
            Text = RootApplication.AppName;
            Size = new Size(1024, 768);
            StartPosition = FormStartPosition.CenterScreen;
            KeyPreview = true;

            m_View = new EditableView { Dock = DockStyle.Fill, Name = "pnlView" };
            PaletteArea = new Panel { Dock = DockStyle.Left, Width = 160, Name = "pnlPalettes" };
            Toolbar = new ToolStrip { Dock = DockStyle.Top, Name = "tbMain", GripStyle = ToolStripGripStyle.Hidden };
            InfoArea = new Panel { Dock = DockStyle.Bottom, Height = 64, Name = "pnlInfo" };
            pnlPrompts = new FlowLayoutPanel { Dock = DockStyle.Fill, Name = "pnlPrompts", FlowDirection = FlowDirection.TopDown, WrapContents = true };
            lblInfo = new Label { Dock = DockStyle.Bottom, Height = 20, Name = "lblInfo", TextAlign = ContentAlignment.MiddleLeft };
            InfoArea.Controls.Add(pnlPrompts);
            InfoArea.Controls.Add(lblInfo);
            Controls.Add(m_View);
            Controls.Add(PaletteArea);
            Controls.Add(InfoArea);
            Controls.Add(Toolbar);

            m_View.PromptsChanged += View_PromptsChanged;
            m_View.UnhandledKey = DoKeyAction;
            m_View.MouseUp += View_MouseUp;

            Globals.Listen(Globals.Notifications.CurrentDocumentChanged, DisplayCurrentPage);
            Globals.Listen(Globals.Notifications.CurrentPageChanged, DisplayCurrentPage);
            Globals.Listen(Globals.Notifications.SettingsChanged, SettingsChanged);
            Globals.Listen(Globals.Notifications.SettingsReloaded, SettingsChanged);
            foreach (Globals.Notifications notification in ApplicabilityNotifications)
                Globals.Listen(notification, UpdateToolbarApplicability);
            Globals.Listen(Globals.Notifications.SelectionChanged, TextFlowReflectSelection);
            InitialisePalettes();
        }

        public EditableView MainView => m_View;

        /// <summary>Shows the current page of the current document</summary>
        private void DisplayCurrentPage()
        {
            Document document = Globals.Root.CurrentDocument;
            m_View.DisplayPage(document?.Page(Globals.Root.CurrentPageIndex), document);
            if (document != null)
                Profile.CurrentUserProfile.RememberPage(document, Globals.Root.CurrentPageIndex); // shown again when the file is next opened
            SetWindowTitle();
            UpdateToolbarApplicability();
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
            m_View.ForceUpdateGrabSpots();
            Globals.Notify(Globals.Notifications.VerbApplicabilityChanged);
            ReflectPalettes(); // such as the protection of the document
        }

        /// <summary>Shows the name of the document in the title</summary>
        public void SetWindowTitle()
        {
            Document document = Globals.Root.CurrentDocument;
            string name = document == null ? "" : !string.IsNullOrEmpty(document.Filename) ? System.IO.Path.GetFileNameWithoutExtension(document.Filename) : document.DisplayName;
            Text = string.IsNullOrEmpty(name) ? RootApplication.AppName : name + " - " + RootApplication.AppName;
        }

        /// <summary>Rebuilds the parts of the window which the settings determine</summary>
        private void SettingsChanged()
        {
            FillToolbar();
            ShowPromptAreas();
        }

        #region Instructions, keys typed, text flow
        private bool m_Instructions;

        /// <summary>Whether the instructions of the document are shown (only when there are any: see InstructionsAvailable)</summary>
        public bool Instructions
        {
            get { return m_Instructions && InstructionsAvailable; }
            set { m_Instructions = value; }
        }

        /// <summary>Documents hold no instructions, so there are never any to show</summary>
        public bool InstructionsAvailable => false;

        /// <summary>Types the character into the view, as if its key were pressed</summary>
        public void SimulateKey(char ch)
        {
            m_View.SimulateKey(ch);
        }

        /// <summary>Shows the order in which the user moves between typing shapes while any selected shape is one of them in a protected document</summary>
        public void TextFlowReflectSelection()
        {
            Page page = m_View.CurrentPage;
            m_View.ShowTextFlow = page != null && m_View.CurrentDocument?.ProtectionEnabled == true && page.SelectedShapes.Any(shape => page.UserTextShapes.Contains(shape));
        }

        /// <summary>Sets whether the transformation tools move the shapes or copies of them</summary>
        public void SetCopyMoveMode(bool copy)
        {
            Transformation.CopyMode = copy;
            UpdateToolbarApplicability();
        }
        #endregion

        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            m_View.Focus();
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            Globals.UnListen(Globals.Notifications.CurrentDocumentChanged, DisplayCurrentPage);
            Globals.UnListen(Globals.Notifications.CurrentPageChanged, DisplayCurrentPage);
            Globals.UnListen(Globals.Notifications.SettingsChanged, SettingsChanged);
            Globals.UnListen(Globals.Notifications.SettingsReloaded, SettingsChanged);
            foreach (Globals.Notifications notification in ApplicabilityNotifications)
                Globals.UnListen(notification, UpdateToolbarApplicability);
            Globals.UnListen(Globals.Notifications.SelectionChanged, TextFlowReflectSelection);
            base.OnFormClosed(e);
        }
    }
}
