namespace Splash
{
    public partial interface IMainEditor
    {
        /// <summary>Shows the start page, from which the user opens activities, folders and files (the Start verb)</summary>
        void DoStartVerb();

        /// <summary>True if the current document is one of a sequence: the documents of a page of the start page, worked through in exam mode</summary>
        bool IsDocumentSequence { get; }

        /// <summary>The page of the start page whose documents form the sequence (see IsDocumentSequence)</summary>
        StartPage SequencePage { get; }
    }
}
