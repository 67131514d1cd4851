namespace Splash
{
    public partial class StartUserFile
    {
        /// <summary>Points the item at another file (e.g. when the document it opens is saved under a new name)</summary>
        public void ChangeFile(string file)
        {
            File = file;
        }
    }
}
