using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Splash
{
    /// <summary>
    /// The activities: each is identified by an ID, which documents record (Document.ActivityID), and has a settings document
    /// which adjusts the program for it (stored as Activities/[ID].amvcfg in the config folder, with defaults in the internal folder)
    /// </summary>
    public static partial class Activities
    {
        #region IDs of the standard activities
        public static readonly Guid InfantPixelPaintingID = new Guid("5d1f2a10-3c0e-4b8e-9a61-01b2c3d4e501");
        public static readonly Guid InfantDrawingID = new Guid("5d1f2a10-3c0e-4b8e-9a61-01b2c3d4e502");
        public static readonly Guid InfantNumbersID = new Guid("5d1f2a10-3c0e-4b8e-9a61-01b2c3d4e503");
        public static readonly Guid InfantJuniorDrawingShapesID = new Guid("5d1f2a10-3c0e-4b8e-9a61-01b2c3d4e504");
        public static readonly Guid NumberBlocksID = new Guid("5d1f2a10-3c0e-4b8e-9a61-01b2c3d4e505");
        public static readonly Guid JuniorNumbersID = new Guid("5d1f2a10-3c0e-4b8e-9a61-01b2c3d4e506");
        public static readonly Guid JuniorGraphingID = new Guid("5d1f2a10-3c0e-4b8e-9a61-01b2c3d4e507");
        public static readonly Guid JuniorGeometricID = new Guid("5d1f2a10-3c0e-4b8e-9a61-01b2c3d4e508");
        public static readonly Guid SimpleEquationsID = new Guid("5d1f2a10-3c0e-4b8e-9a61-01b2c3d4e509");
        public static readonly Guid SeniorGraphingID = new Guid("5d1f2a10-3c0e-4b8e-9a61-01b2c3d4e50a");
        public static readonly Guid SeniorGeometricID = new Guid("5d1f2a10-3c0e-4b8e-9a61-01b2c3d4e50b");
        public static readonly Guid ChemistryID = new Guid("5d1f2a10-3c0e-4b8e-9a61-01b2c3d4e50c");
        public static readonly Guid ElectricalID = new Guid("5d1f2a10-3c0e-4b8e-9a61-01b2c3d4e50d");
        public static readonly Guid StandardEquationsID = new Guid("5d1f2a10-3c0e-4b8e-9a61-01b2c3d4e50e");
        public static readonly Guid SeniorNumbersID = new Guid("5d1f2a10-3c0e-4b8e-9a61-01b2c3d4e50f");
        public static readonly Guid JigsawID = new Guid("5d1f2a10-3c0e-4b8e-9a61-01b2c3d4e510");
        /// <summary>The activity of documents which are custom palettes</summary>
        public static readonly Guid PaletteID = new Guid("5d1f2a10-3c0e-4b8e-9a61-01b2c3d4e511");
        /// <summary>The activity containing all of the program's facilities</summary>
        public static readonly Guid SplashComplete = new Guid("5d1f2a10-3c0e-4b8e-9a61-01b2c3d4e512");
        #endregion

        private static readonly Dictionary<Guid, Document> g_Loaded = new Dictionary<Guid, Document>();

        public static string ActivityConfigFolder => Path.Combine(Globals.Root.ConfigFolder, "Activities");

        private static string InternalActivityFolder => Path.Combine(Globals.Root.InternalFolder, "Activities");

        /// <summary>The activity of the current document</summary>
        public static Guid CurrentActivityID => Globals.Root.CurrentDocument?.ActivityID ?? Guid.Empty;

        /// <summary>The settings document of the activity (by default the current one); null for no activity</summary>
        public static Document GetActivitySettings(Guid? activityID = null)
        {
            Guid id = activityID ?? CurrentActivityID;
            if (id.Equals(Guid.Empty))
                return null;
            return Item(id);
        }

        /// <summary>The settings document of the activity, loading it (or creating an empty one) if needed</summary>
        public static Document Item(Guid id)
        {
            if (id.Equals(Guid.Empty))
                return null;
            if (!g_Loaded.TryGetValue(id, out Document document))
            {
                document = Load(id);
                g_Loaded.Add(id, document);
            }
            return document;
        }

        /// <summary>Reads the settings of the activity, from the config folder or else the internal folder; an empty one if neither has it</summary>
        private static Document Load(Guid id)
        {
            string file = id + Config.EXTENSION;
            foreach (string folder in new[] { ActivityConfigFolder, InternalActivityFolder })
            {
                string path = Path.Combine(folder, file);
                if (!File.Exists(path))
                    continue;
                try
                {
                    Config config = Config.FromFile(path, Config.Levels.ActivityUserMode);
                    config.Document.ActivityID = id;
                    return config.Document;
                }
                catch (Exception ex) when (!Globals.Root.IsDebug)
                {
                    Globals.Root.LogPermanent.WriteLine("Failed to load activity " + path + ": " + ex.Message);
                }
            }
            Document empty = new Document(true) { ActivityID = id };
            empty.GetCreateUserSettings().AutoCreated = true;
            empty.ID = id;
            return empty;
        }

        /// <summary>True if the activity has settings (if onlyReal, settings which were not created automatically because there were none)</summary>
        public static bool Exists(Guid id, bool onlyReal)
        {
            Document document = Item(id);
            if (document == null)
                return false;
            return !onlyReal || !(document.UserSettings?.AutoCreated ?? true);
        }

        /// <summary>The settings of the loaded activity which were read from the file (lower case); null if none</summary>
        public static Config FromSourceFile(string file)
        {
            return g_Loaded.Values.Select(document => document.UserSettings).FirstOrDefault(config => config?.SourceFile != null && config.SourceFile.ToLower() == file);
        }

        /// <summary>Forgets the loaded settings of the activity, so that they are read again when next needed</summary>
        public static void Unload(Guid id)
        {
            g_Loaded.Remove(id);
            AllActivitiesLoaded = false;
        }

        public static void AddActivity(Document document)
        {
            g_Loaded[document.ID] = document;
        }

        public static IEnumerable<Document> All => g_Loaded.Values;

        public static bool AllActivitiesLoaded { get; private set; }

        /// <summary>Loads the settings of every activity which has a settings file</summary>
        public static void EnsureAllActivitiesLoaded()
        {
            if (AllActivitiesLoaded)
                return;
            foreach (string folder in new[] { ActivityConfigFolder, InternalActivityFolder })
            {
                if (!Directory.Exists(folder))
                    continue;
                foreach (string file in Directory.GetFiles(folder, "*" + Config.EXTENSION))
                    if (Guid.TryParse(Path.GetFileNameWithoutExtension(file), out Guid id))
                        Item(id);
            }
            Item(JigsawID); // made by Jigsaw.StartCreate, so offered whether or not it has settings
            AllActivitiesLoaded = true;
        }

        /// <summary>The name of the activity shown to the user</summary>
        public static string GetActivityText(Guid id)
        {
            Document document = Item(id);
            if (!string.IsNullOrEmpty(document?.Name))
                return Strings.Translate(document.Name);
            return Strings.Item("Activity_" + id);
        }
    }
}
