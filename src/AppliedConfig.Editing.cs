using System.Collections.Generic;

namespace Splash
{
    /// <summary>
    /// The parts of AppliedConfig which the settings editor uses
    /// </summary>
    public partial class AppliedConfig
    {
        public AppliedConfig()
        { }

        /// <summary>Applies the configs given, the first taking priority (null ones are ignored)</summary>
        public AppliedConfig(IEnumerable<Config> configs)
        {
            foreach (Config config in configs)
                AddConfigAtEnd(config);
        }

        public Config.AccessMethods AccessMethod => ReadEnum(Config.Access_Method, Config.AccessMethods.Both);

        /// <summary>All the folders of shapes defined by the settings, whether displayed or not</summary>
        public List<Config.ShapeFolder> GetAllShapesInFolders() => GetAllShapesInFolders(false);

        /// <summary>Whether the area can be shown as a callout (a locked down area above or beside the page): the palettes can</summary>
        public static bool AreaSupportsCallout(string key) => key.StartsWith(Config.PREFIX_SHOWPALETTE);
    }
}
