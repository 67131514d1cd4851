namespace Splash
{
    public partial interface IMainEditor
    {

        /// <summary>Whether the instructions of the document are shown</summary>
        bool Instructions { get; set; }

        /// <summary>True if there are instructions which can be shown</summary>
        bool InstructionsAvailable { get; }

        /// <summary>Types the character into the page, as if its key were pressed</summary>
        void SimulateKey(char ch);

        /// <summary>Offers the activities, from which the user can start a new document</summary>
        void ShowActivitySelector();
    }
}
