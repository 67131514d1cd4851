using System.Collections.Generic;
using System.Linq;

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

        /// <summary>All the folders of shapes defined by the settings, whether displayed or not, and the general folder first, each listing the tools which these settings put in it</summary>
        public List<Config.ShapeFolder> GetAllShapesInFolders()
        {
            List<Config.ShapeFolder> folders = GetAllShapesInFolders(false);
            List<Config.ShapeFolder> list = new List<Config.ShapeFolder>();
            foreach (Config.ShapeFolder folder in new[] { Config.ShapeFolder.Null }.Concat(folders))
                list.Add(new Config.ShapeFolder(folder.Name) { ID = folder.ID, Shapes = ToolsInFolder(folder.ID, folders) });
            return list;
        }

        /// <summary>Whether the area can be shown as a callout (a locked down area above or beside the page): the palettes can</summary>
        public static bool AreaSupportsCallout(string key) => key.StartsWith(Config.PREFIX_SHOWPALETTE);
    }
}
