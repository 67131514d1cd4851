namespace Splash
{
    /// <summary>
    /// Adds buttons to a custom palette being edited.  No kind of ButtonShape exists in this program (see WindowsRoot.DisplayFrmButton), so the user is told
    /// that there are no buttons to add
    /// </summary>
    internal static class frmAddButtons
    {
        public static void Display(Page page)
        {
            PlatformUtilities.Message(Strings.Item("AddButtons_None"));
        }
    }
}
