namespace Splash
{
    public partial class WindowsRoot
    {
        static WindowsRoot()
        {
            Globals.Listen(Globals.Notifications.SettingsChanged, ApplySettings);
        }

        /// <summary>Applies the settings of the current user and document again (after any of them changes)</summary>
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
