namespace Splash
{
    public partial class Document
    {
        /// <summary>True if the worksheet cannot be done without a keyboard (as its information states)</summary>
        public bool RequiresKeyboard => (Info.UserFlag & DocumentInfo.DocumentStatus.RequiresKeyboard) > 0;

        /// <summary>True if the worksheet cannot be done without a mouse (as its information states)</summary>
        public bool RequiresMouse => (Info.UserFlag & DocumentInfo.DocumentStatus.RequiresMouse) > 0;
    }
}
