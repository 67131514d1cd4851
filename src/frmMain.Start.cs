namespace Splash
{
    public partial class frmMain
    {
        /// <summary>The page of the start page from which the document m_SequenceDocument was opened</summary>
        private StartPage m_SequencePage;
        private Document m_SequenceDocument;

        public void DoStartVerb()
        {
            frmStart.Display();
        }

        public bool IsDocumentSequence => m_SequencePage != null && m_SequenceDocument == Globals.Root.CurrentDocument && Globals.Root.CurrentConfig.ReadBoolean(Config.Exam_Mode, false);

        public StartPage SequencePage => m_SequencePage;

        /// <summary>Records that the current document was opened from the page of the start page</summary>
        internal void OpenedFromStartPage(StartPage page)
        {
            m_SequencePage = page;
            m_SequenceDocument = Globals.Root.CurrentDocument;
        }

        /// <summary>Shows a new document, beside the current one (if several documents may be open and the current one is not empty) or in its place</summary>
        /// <returns>False if the user would not discard the current document</returns>
        internal bool DisplayNewDocument(Document document)
        {
            if (Globals.Root.CurrentConfig.ReadBoolean(Config.Multiple_Documents, false) && Globals.Root.CurrentDocument != null && !Globals.Root.CurrentDocument.IsEmpty)
                Globals.Root.AddNewDocument(document);
            else
            {
                if (!CheckDiscardCurrent(false))
                    return false;
                Globals.Root.CurrentDocument = document;
            }
            return true;
        }
    }
}
