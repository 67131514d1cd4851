using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using Splash.Functions;

namespace Splash
{
    /// <summary>
    /// The settings which apply at the moment: a list of Config objects, searched in order (the first which has a value for
    /// a key gives that value), e.g. document, activity, user, system
    /// </summary>
    public partial class AppliedConfig
    {
        private readonly List<Config> m_Configs = new List<Config>();

        public IEnumerable<Config> Configs => m_Configs;

        /// <summary>Adds a config with the lowest priority (null is ignored)</summary>
        public void AddConfigAtEnd(Config config)
        {
            if (config != null)
                m_Configs.Add(config);
            DiscardCache();
        }

        /// <summary>Adds a config with the highest priority (null is ignored)</summary>
        public void AddConfigWithPriority(Config config)
        {
            if (config != null)
                m_Configs.Insert(0, config);
            DiscardCache();
        }

        /// <summary>Forgets anything calculated from the settings (after they change)</summary>
        public void DiscardCache()
        {
            m_ShapeFolders = null;
        }

        #region Reading values
        /// <summary>The config which defines the key (null if none does)</summary>
        public Config KeyDefinedBy(string key) => m_Configs.FirstOrDefault(config => config.HasValue(key));

        public bool HasValue(string key) => KeyDefinedBy(key) != null;

        public string ReadString(string key) => KeyDefinedBy(key)?.ReadString(key);

        public bool ReadBoolean(string key, bool defaultValue)
        {
            Config config = KeyDefinedBy(key);
            return config == null ? defaultValue : config.ReadBoolean(key) ?? defaultValue;
        }

        public bool? ReadBooleanAsNullable(string key) => KeyDefinedBy(key)?.ReadBoolean(key);

        public int ReadInteger(string key, int defaultValue = 0)
        {
            Config config = KeyDefinedBy(key);
            return config == null ? defaultValue : config.ReadInteger(key, defaultValue);
        }

        public float ReadSingle(string key, float defaultValue = 0)
        {
            Config config = KeyDefinedBy(key);
            return config == null ? defaultValue : config.ReadSingle(key);
        }

        public T ReadEnum<T>(string key, T defaultValue = default(T)) where T : struct, IConvertible
        {
            Config config = KeyDefinedBy(key);
            return config == null ? defaultValue : config.ReadEnum(key, defaultValue);
        }

        public SizeF ReadSize(string key, SizeF defaultValue)
        {
            Config config = KeyDefinedBy(key);
            if (config == null)
                return defaultValue;
            SizeF size = config.ReadSize(key);
            return size.IsEmpty ? defaultValue : size;
        }
        #endregion

        #region Showing areas of the user interface
        /// <summary>The text stored for a show state</summary>
        public static string PersistShowValueAs(Config.ShowStates state) => ((int)state).ToString(CultureInfo.InvariantCulture);

        /// <summary>Reads a stored show state (older settings store true/false)</summary>
        public static Config.ShowStates ParseShowValue(string value)
        {
            if (string.IsNullOrEmpty(value))
                return Config.ShowStates._NotDefined;
            if (bool.TryParse(value, out bool shown))
                return shown ? Config.ShowStates.Show : Config.ShowStates.Hide;
            if (int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out int state))
                return (Config.ShowStates)state;
            return Config.ShowStates._NotDefined;
        }

        public static string ShowValueName(Config.ShowStates state, bool translate)
        {
            string key = "Config_Show_" + state.ToString().TrimStart('_');
            return translate ? Strings.Item(key) : key;
        }

        private static readonly HashSet<string> g_OnDemandKeys = new HashSet<string>();

        /// <summary>Records which show keys support ShowOnDemand: the palettes, which the user can open when wanted</summary>
        public static void FillOnDemandShowKeys()
        {
            g_OnDemandKeys.Clear();
            foreach (PalettePurpose purpose in PalettePurpose.PossiblePurposes)
            {
                string key = Config.ShowPaletteKey(purpose);
                if (key != "ignore")
                    g_OnDemandKeys.Add(key);
            }
        }

        public static bool SupportsOnDemand(string key) => g_OnDemandKeys.Contains(key);

        /// <summary>Whether the area of the user interface is shown by default (when no setting says): every area, the palettes included</summary>
        public static bool AreaDefaultShown(string key) => true;

        /// <summary>How the area identified by the key is shown</summary>
        /// <param name="useDefault">If true the default is given when no config sets the key; otherwise _NotDefined</param>
        /// <param name="allowOnDemand">If false ShowOnDemand is given as Hide</param>
        public Config.ShowStates ShowAreaEx(string key, bool useDefault, bool allowOnDemand)
        {
            Config.ShowStates state = ParseShowValue(ReadString(key));
            if (state == Config.ShowStates._NotDefined && useDefault)
                state = AreaDefaultShown(key) ? Config.ShowStates.Show : Config.ShowStates.Hide;
            if (state == Config.ShowStates.ShowOnDemand && !(allowOnDemand && SupportsOnDemand(key)))
                state = Config.ShowStates.Hide;
            return state;
        }

        /// <summary>True if the area is shown (in any way)</summary>
        public bool ShowAreaSimple(string key)
        {
            Config.ShowStates state = ShowAreaEx(key, true, false);
            return state != Config.ShowStates.Hide && state != Config.ShowStates._NotDefined;
        }

        public Config.ShowStates ShowPaletteEx(Palette palette) => ShowAreaEx(Config.ShowPaletteKey(palette.PalettePurpose), true, true);

        /// <summary>Makes sure that a palette exists for each purpose which has a show key</summary>
        public void CreatePaletteLists()
        {
            foreach (PalettePurpose purpose in PalettePurpose.PossiblePurposes)
                if (!purpose.IsNone && !Palette.List.ContainsKey(purpose.ToString()))
                    Palette.List.Add(purpose.ToString(), new Palette(purpose));
        }
        #endregion

        #region Shapes and keys
        /// <summary>True if the shape is available to the user</summary>
        public bool ShapeEnabled(Shape.Shapes shape) => ReadBoolean(Config.ShapeEnableKey(shape), true);

        private List<Config.ShapeFolder> m_ShapeFolders;

        /// <summary>The folders of shapes defined by the settings (each folder once, the first config's version)</summary>
        public List<Config.ShapeFolder> GetAllShapesInFolders(bool onlyDisplayed)
        {
            if (m_ShapeFolders == null)
            {
                m_ShapeFolders = new List<Config.ShapeFolder>();
                foreach (Config config in m_Configs)
                    foreach (Config.ShapeFolder folder in config.ShapeFolders)
                        if (m_ShapeFolders.All(existing => !existing.ID.Equals(folder.ID)))
                            m_ShapeFolders.Add(folder);
            }
            if (!onlyDisplayed)
                return m_ShapeFolders;
            return m_ShapeFolders.Where(folder => ReadBoolean(Config.FolderDisplayedKey(folder), true)).ToList();
        }

        /// <summary>The text stored as the value of a key setting for the action</summary>
        public static string KeyValueFor(Functions.Action action)
        {
            if (action is Verb verb)
                return "Verb_" + (int)verb.Code;
            return (int)action.Change + "_" + action.PersistValueText;
        }

        /// <summary>The first key assigned to the action (Keys.None if none)</summary>
        public Keys GetFirstKeyForAction(Functions.Action action)
        {
            if (action == null)
                return Keys.None;
            string value = KeyValueFor(action);
            foreach (Config config in m_Configs)
                foreach (string key in config.Keys)
                    if (key.StartsWith("Key_") && config.ReadString(key) == value)
                        return Config.DecodeKeyKey(key);
            return Keys.None;
        }
        #endregion
    }
}
