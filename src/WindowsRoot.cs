using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace Splash
{
    /// <summary>
    /// The application with its Windows user interface: it sets up the folders and logs, starts the shared part of the
    /// application (settings, licence, users) and creates the main window
    /// </summary>
    public partial class WindowsRoot : RootApplication
    {
        private frmMain m_Editor;

        public override IMainEditor Editor => m_Editor;

        /// <summary>The main window</summary>
        public frmMain WindowsEditor => m_Editor;

        /// <summary>
        /// Starts the application: the folders, logs, settings, licence check and users, then the main window with a blank
        /// document.  The data is kept under the root folder (by default the user's local application data)
        /// </summary>
        /// <param name="licences">Licences to install (replacing any in the settings); null to use those already installed</param>
        internal void Start(string root, Dictionary<LicenceBlock.Products, Licence> licences)
        {
            Globals.Root = this;
            EXEFolder = AppDomain.CurrentDomain.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar);
            InternalFolder = Path.Combine(EXEFolder, "Internal");
            if (string.IsNullOrEmpty(root))
                root = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), AppName);
            SharedFolder = root;
            bool sharedCreated = !Directory.Exists(SharedFolder);
            ConfigFolder = Path.Combine(SharedFolder, "Config");
            AutoSaveCurrentFolder = Path.Combine(SharedFolder, "AutoSave");
            AutoSaveExamFolder = Path.Combine(SharedFolder, "AutoSaveExam");
            foreach (string folder in new[] { SharedFolder, ConfigFolder, Path.Combine(ConfigFolder, "Activities"), AutoSaveCurrentFolder, AutoSaveExamFolder })
                PlatformUtilities.EnsureFolder(folder);
            Log = new FileLogger(Path.Combine(SharedFolder, "log.txt"), false);
            LogPermanent = new FileLogger(Path.Combine(SharedFolder, "permanent.txt"), true);
            CleanAutoSaveFolder(AutoSaveCurrentFolder);
            CleanAutoSaveFolder(AutoSaveExamFolder);
            CleanUpdate();
            Speech = new Speech();

            ConstructShared(sharedCreated, licences);

            User = Users.User;
            ShapeFolders = CurrentConfig.GetAllShapesInFolders(true);
            EnsureEditorCreated();
            m_Documents.Clear();
            AddNewDocument(new Document(false));
            m_Editor.DisplayPage(0);
        }

        public override void EnsureEditorCreated()
        {
            if (m_Editor == null)
                m_Editor = new frmMain();
        }

        /// <summary>Closes the main window, which ends the application; Quit has already asked about the current document</summary>
        public void CloseApplication()
        {
            if (m_Editor != null)
                m_Editor.DiscardChecked = CurrentDocument;
            m_Editor?.Close();
        }

        protected override void CloseDocument(Document document)
        {
            if (document == null)
                return;
            foreach (Transaction transaction in document.UndoTransactions)
                foreach (Datum datum in transaction.Deleted)
                    (datum as Shape)?.Dispose();
        }

        public override void StoreNewTransaction(Transaction transaction, bool autoRefresh = false)
        {
            if (transaction == null || transaction.Empty || transaction.Cancelled)
                return;
            Document document = CurrentDocument;
            if (document == null)
                return;
            // shapes linked to those changed respond within the same change (a stack takes back its deleted copies)
            List<Shape> changed = transaction.Edited.Concat(transaction.Created).Concat(transaction.Deleted).OfType<Shape>().ToList();
            foreach (Shape linked in document.Pages.SelectMany(page => page.Shapes).Where(shape => changed.Any(shape.HasLinkTo)).ToList())
                linked.AffectedByLinkedChanges(transaction);
            document.UndoTransactions.Add(transaction);
            document.RedoTransactions.Clear();
            if (!transaction.DocumentNotChanged)
                document.Changed = true;
            if (transaction.Edited.Any(datum => datum is Config))
                Globals.Notify(Globals.Notifications.SettingsChanged);
            // a shape left Moved (as after OK in its settings dialog) is complete again, and drawn as such
            foreach (Shape shape in transaction.Edited.OfType<Shape>().Where(shape => shape.Status == Shape.StatusValues.Moved))
            {
                shape.Status = Shape.StatusValues.Complete;
                autoRefresh = true;
            }
            if (autoRefresh)
                m_Editor?.MainView.InvalidateAll(InvalidationBuffer.All);
            Globals.Notify(Globals.Notifications.VerbApplicabilityChanged);
        }

        protected override FormX CreateShapeProperties(Shape shape, Transaction transaction)
        {
            switch (shape)
            {
                case Axis axis:
                    return new frmAxis(axis);
                case ShapeStack stack:
                    return new frmShapeStack(stack);
                case NumberLineBase line:
                    return new frmNumberLine(line);
            }
            throw new ArgumentException("No properties form for " + shape.ShapeCode);
        }

        /// <summary>No kind of ButtonShape exists in this program, so there is never a button to edit</summary>
        public override bool DisplayFrmButton(ButtonStyle backgroundStyle, ButtonShape button, Transaction transaction) => false;

        public override ButtonStyle GetStyleForNewButton(Page page) => ButtonStyle.UserDefaults[0];

        /// <summary>Asks whether the new page should have the paper and background of the original; applies them if so</summary>
        public override bool AskNewPageBackground(Page originalPage, Page newPage, Transaction transaction)
        {
            if (PlatformUtilities.QuestionBox("[Page_Copy_Background]", MessageBoxButtons.YesNo) != DialogResult.Yes)
                return false;
            transaction.Edit(newPage);
            newPage.Paper = Paper.CreateNew(originalPage.Paper.PaperType, originalPage.Paper);
            newPage.BackgroundColour = originalPage.BackgroundColour;
            newPage.BackgroundImage = originalPage.BackgroundImage;
            return true;
        }

        /// <summary>Lets the user edit the text; null if cancelled</summary>
        public override string DisplayReviseText(string text, bool instructions)
        {
            string revised = PlatformUtilities.InputBox(Strings.Item(instructions ? "Revise_Instructions" : "Revise_Text"), text);
            return string.IsNullOrEmpty(revised) ? null : revised;
        }

        public override void DisplayJigsawOptions(Image image, Action<Jigsaw.CreateOptions> callback)
        {
            using (frmJigsawOptions form = new frmJigsawOptions(image))
                callback(form.ShowModalX() ? form.Options : new Jigsaw.CreateOptions { Success = false });
        }

        public override void RestoreFocus()
        {
            m_Editor?.MainView.Focus();
        }
    }
}
