namespace Splash
{
    public partial class AppliedConfig
    {
        /// <summary>True if the user works with a pointer only (rather than the keyboard)</summary>
        public bool Pointer_User => ReadInteger(Config.Access_Method, (int)Config.AccessMethods.Both) == (int)Config.AccessMethods.Pointer;
    }
}
