namespace Splash
{
    public partial class AppliedConfig
    {
        /// <summary>True if the user works with the keyboard only (rather than a pointer)</summary>
        public bool Keyboard_User => ReadInteger(Config.Access_Method, (int)Config.AccessMethods.Both) == (int)Config.AccessMethods.Keyboard;
    }
}
