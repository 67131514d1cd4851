/*
 * Asks whether changed documents should be saved before they are closed or replaced, following the
 * user's discard setting. CheckDiscard returns true when the document may go: it is unchanged,
 * discarding is configured, the user answered No, or saving left it unchanged. False means the
 * document is kept. OnFormClosing runs this check for every open document except DiscardChecked
 * and cancels the close at the first false.
 */
using System.Windows.Forms;
using Splash.Functions;

namespace Splash
{
    public partial class frmMain
    {
        public bool CheckDiscard(Document document) => CheckDiscard(document, true);

        public bool CheckDiscardCurrent(bool closing) => CheckDiscard(Globals.Root.CurrentDocument, closing);

        /// <summary>The document which Quit has already asked about, so that closing does not ask again</summary>
        internal Document DiscardChecked;

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            // each open changed document is asked about; Cancel keeps the program open
            for (int index = 0; index < Globals.Root.DocumentsCount; index++)
                if (Globals.Root.Documents(index) != DiscardChecked && !CheckDiscard(Globals.Root.Documents(index)))
                {
                    // DiscardChecked is cleared so that a later close asks about that document
                    // again.
                    e.Cancel = true;
                    DiscardChecked = null;
                    return;
                }
            base.OnFormClosing(e);
        }

        private bool CheckDiscard(Document document, bool closing)
        {
            if (document == null || !document.Changed)
                return true;
            // Options other than Discard and Ask skip this switch and go straight to the save
            // below without asking.
            switch (Globals.Root.CurrentConfig.ReadEnum(Config.Save_Discard, Config.DiscardOptions.Ask))
            {
                case Config.DiscardOptions.Discard:
                    return true;
                case Config.DiscardOptions.Ask:
                    // The name shown is the document's file name without folder or extension.
                    string name = System.IO.Path.GetFileNameWithoutExtension(document.FilenameWithExtension(".splash"));
                    switch (PlatformUtilities.QuestionBox(Strings.Item(closing ? "Discard_Close" : "Discard_Replace", name), MessageBoxButtons.YesNoCancel))
                    {
                        case DialogResult.Yes:
                            break;
                        case DialogResult.No:
                            return true;
                        default:
                            // Cancel, or dismissing the box, keeps the document.
                            return false;
                    }
                    break;
            }
            // the document is saved as the Save verb would, which works on the current document
            if (document != Globals.Root.CurrentDocument)
                Globals.Root.SelectDocumentAtIndex(Globals.WindowsRoot.IndexOfDocument(document));
            SaveDocument.Save(MainView);
            // If the document is still marked changed after saving, false is returned so it is
            // kept.
            return !document.Changed;
        }
    }
}
