namespace Splash
{
    /// <summary>
    /// The main window, as the rest of the program sees it
    /// </summary>
    public partial interface IMainEditor
    {
        /// <summary>The view in which the current page is edited</summary>
        EditableView MainView { get; }

        /// <summary>Shows the page (by index) of the current document</summary>
        void DisplayPage(int index);

        /// <summary>Called after a transaction is undone or redone, to update anything outside the document which it affected</summary>
        void IndirectEffectsUndoRedo(Transaction transaction, bool undo);
    }
}
