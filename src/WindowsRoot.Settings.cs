namespace Splash
{
    public partial class WindowsRoot
    {
        static WindowsRoot()
        {
            Globals.Listen(Globals.Notifications.SettingsChanged, ApplySettings);
            Globals.Listen(Globals.Notifications.SettingsReloaded, ApplySettings);
        }

        /// <summary>Applies the settings of the current user and document again (after any of them changes, or is read again when changed outside the program)</summary>
        private static void ApplySettings()
        {
            RootApplication root = Globals.Root;
            if (root?.CurrentConfig == null)
                return; // not started yet
            AppliedConfig config = root.GenerateAppliedConfig(root.User, root.CurrentDocument);
            config.AddConfigAtEnd(Config.SystemConfig);
            root.CurrentConfig = config;
            root.ShapeFolders = root.CurrentConfig.GetAllShapesInFolders(true);
        }
    }
}
