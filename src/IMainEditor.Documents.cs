namespace Splash
{
    public partial interface IMainEditor
    {
        /// <summary>Before a document is closed: saves or discards its changes as the settings say, or as the user answers; false if the user cancels (or saving fails)</summary>
        bool CheckDiscard(Document document);

        /// <summary>As CheckDiscard for the current document, which is about to be replaced by another</summary>
        /// <param name="closing">True if the document is closing; false if another document is replacing it</param>
        bool CheckDiscardCurrent(bool closing);

        /// <summary>Shows the name of the current document in the title</summary>
        void SetWindowTitle();
    }
}
