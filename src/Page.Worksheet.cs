namespace Splash
{
    public partial class Page
    {
        /// <summary>True if the pupil answers on this page of a worksheet by typing (set by the worksheet wizard)</summary>
        public bool TypedAnswers;
    }
}
