/*
 * Keeps the state for reading and writing config values at one chosen level, or at _Auto, for one
 * user, document, activity and optional transaction. SetLevel or SetLevelAndUser must run before
 * any read or write, because Sets[MAINSET] stays null until then. With MAINSET empty, SetForKey
 * falls through to its default case and throws. Each key is routed by SetForKey to a lazily built
 * ConfigSet. A ConfigSet holds the chain of configs for every level plus views of the levels
 * before and after its own. Reads at _Auto let the earlier levels win over the set's own config.
 * Writes call Transaction.Edit, then write, then WrittenTo, which records the changed configs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using System.Windows.Forms;
using System.Diagnostics;
using System.Speech.Synthesis;

namespace Splash.ConfigEdit
{
    /// <summary>
    /// Keeps track as the many contexts used in setting/using config files
    /// </summary>
    internal class EditContext
    {
        /// <summary>
        /// May be null; GetCurrentConfig and SetForKey both allow for a missing document.
        /// </summary>
        internal readonly Document Document;

        // Optional, but will need to create a transaction to properly Edit a document
        internal Transaction Transaction;

        // The level for which the interaction occurs
        // this may be Auto
        internal Config.Levels Level;

        /// <summary>
        /// True if interactions are limited because there is no current document, only a default one
        /// </summary>
        public bool UserOnly;

        /// <summary>
        /// Changing this alone does not rebuild cached sets; SetLevelAndUser changes it and
        /// discards them together.
        /// </summary>
        internal Users User { get; private set; }

        // The activity could differ from what the activity manager is currently using if editing a saved document
        internal Guid ActivityID;

        /// <summary>
        /// Built by SetLevel from the main set's Configs list, so it is null until SetLevel has
        /// run.
        /// </summary>
        internal AppliedConfig Applied;

        /// <summary>
        /// Create a new context.
        /// </summary>
        public EditContext(Document document, Transaction transaction, Users? user = null)
        {
            // Falls back to the globally logged-on user when no user is given.
            User = user ?? Globals.Root.User;
            Document = document;
            Transaction = transaction;
            Changed = new HashSet<Config>();
            // Taken from the current activity at construction; later changes to the current
            // activity are not picked up.
            ActivityID = Activities.CurrentActivityID;
        }

        /// <summary>
        /// At _Auto the key's set's SubsequentWithout is returned instead: only the later levels,
        /// without the set's own or earlier configs. If the key has no set, the shared empty
        /// applied config is returned.
        /// </summary>
        internal AppliedConfig ExcludingApplied(string key)
        {
            if (Level == Config.Levels._Auto) return SetForKey(key)?.SubsequentWithout ?? EmptyApplied;
            return SetForKey(key)?.ExcludingApplied ?? EmptyApplied;
        }

        internal AppliedConfig PreviousApplied(string key)
        {
            // At _Auto, nothing counts as an earlier level.
            if (Level == Config.Levels._Auto) return EmptyApplied;
            return SetForKey(key)?.PreviousApplied ?? EmptyApplied;
        }

        internal AppliedConfig SubsequentApplied(string key)
        {
            return SetForKey(key)?.SubsequentApplied ?? EmptyApplied;
        }
        internal AppliedConfig SubsequentAppliedWithout(string key)
        {
            return SetForKey(key)?.SubsequentWithout ?? EmptyApplied;
        }

        /// <summary>
        /// Should not include "autocreated" configs.
        /// Checking for null will thus not do anything
        /// </summary>
        public IEnumerable<AppliedConfig> GetAllAppliedConfigs()
        {
            // Entries of Sets are only created on demand, so unused slots are null and are
            // skipped.
            foreach (var set in Sets) if (set != null)
                {
                    yield return set.ExcludingApplied;
                    yield return set.SubsequentApplied;
                    yield return set.PreviousApplied;
                }
            // Yielded even if null, i.e. when SetLevel has not run.
            yield return Applied;
        }

        /// <summary>
        /// Tracks the current level and keeps a version of context appropriate to each key
        /// </summary>
        private ConfigSet[] Sets = new ConfigSet[_NUMBERSETS];
        public ConfigSet MainSet => Sets[MAINSET];

        /// <summary>
        /// Every config written to through WrittenTo or WrittenToCurrent; a set, so repeated writes
        /// to one config add it once.
        /// </summary>
        internal HashSet<Config> Changed;

        #region "Reads"

        public bool IsUserOrAuto { get { return Level == Config.Levels._Auto || Level == Config.Levels.User; } }

        /// <summary>
        /// Returns null when the key has no set or its set has no config. At _Auto a value found in
        /// the earlier levels takes precedence over the set's own config.
        /// </summary>
        public bool? ReadBoolean(string key)
        {
            var set = SetForKey(key);
            if (Level == Config.Levels._Auto)
            {
                var ret = set?.PreviousApplied?.ReadBooleanAsNullable(key);
                if (!ret.HasValue) return set?.Config?.ReadBoolean(key);
                else return ret;
            } else
            {
                return set?.Config?.ReadBoolean(key);
            }

        }
        /// <summary>
        /// Same precedence as ReadBoolean. defaultValue is returned when there is no set, or the
        /// chosen config is null.
        /// </summary>
        public int ReadInteger(string key, int defaultValue = 0)
        {
            var set = SetForKey(key);
            if (set == null) return defaultValue;
            if (Level == Config.Levels._Auto)
            {
                if (!set.PreviousApplied.HasValue(key)) return set.Config?.ReadInteger(key, defaultValue) ?? defaultValue;
                else return set.PreviousApplied.ReadInteger(key, defaultValue);
            } else
            {
                return set.Config?.ReadInteger(key, defaultValue) ?? defaultValue;
            }
        }
        public string ReadString(string key)
        {
            var set = SetForKey(key);
            if (set == null) return null;
            if (Level == Config.Levels._Auto)
            {
                if (!set.PreviousApplied.HasValue(key)) return set.Config?.ReadString(key);
                else return set.PreviousApplied.ReadString(key);
            }
            else
            {
                return set.Config?.ReadString(key);
            }
        }
        /// <summary>
        /// Same precedence as ReadInteger. T is constrained to value types implementing
        /// IConvertible, meant for enums.
        /// </summary>
        public T ReadEnum<T>(string key, T defaultValue = default(T))
            where T : struct, IConvertible
        {
            var set = SetForKey(key);
            if (set == null) return defaultValue;
            if (Level == Config.Levels._Auto)
            {
                if (!set.PreviousApplied.HasValue(key)) return set.Config?.ReadEnum<T>(key, defaultValue) ?? defaultValue;
                else return set.PreviousApplied.ReadEnum<T>(key, defaultValue);
            }
            else
            {
                return set.Config?.ReadEnum<T>(key, defaultValue) ?? defaultValue;
            }

        }

        public bool HasValue(string key)
        {
            if (Level == Config.Levels._Auto)
            {
                // Parses as (earlier levels have it) ? true : (own config has it), so this is true
                // if either has the key.
                return SetForKey(key)?.PreviousApplied.HasValue(key) ?? false ? true : SetForKey(key)?.Config?.HasValue(key) ?? false;
            }
            else
            {
                return SetForKey(key)?.Config?.HasValue(key) ?? false;
            }
        }

        #endregion

        #region "Write"

        /// <summary>
        /// All cached sets are discarded, because each ConfigSet was built for the previous user.
        /// </summary>
        internal void SetLevelAndUser(Config.Levels newLevel, Users newUser)
        {
            User = newUser;
            Sets = new ConfigSet[_NUMBERSETS];
            SetLevel(newLevel);
        }

        /// <summary>
        /// Only the main set is rebuilt here. Sets for other indices built under the old level stay
        /// cached.
        /// </summary>
        internal void SetLevel(Config.Levels newLevel)
        {
            Level = newLevel;
            if (newLevel != Config.Levels._Auto) Sets[MAINSET] = new ConfigSet(newLevel, this);
            else
            {
                // Creates the user's per-activity config if it does not exist yet, so it is
                // present when later keys route to the user-activity set.
                GetCurrentConfig(Config.Levels.UsersActivity, true);
                // At _Auto, keys without special routing are stored at the User level.
                Sets[MAINSET] = new ConfigSet(Config.Levels.User, this);
            }
            
            // Applied reflects the main set's full chain, including placeholder configs for empty
            // levels.
            Applied = new AppliedConfig(Sets[MAINSET].Configs);
            Transaction?.Edit(Sets[MAINSET].Config);
        }

        /// <summary>
        /// Maps a level to the config currently in effect for this user, document and activity, or
        /// null. A teacher gets null for ActivityUserMode and UsersActivity. DocumentUser is null
        /// unless the user is Users.User. createAsNeeded matters only for UsersActivity.
        /// </summary>
        internal Config GetCurrentConfig(Config.Levels level, bool createAsNeeded)
        {
            switch (level)
            {
                case Config.Levels.System: return Config.SystemConfig;
                case Config.Levels.ActivityUserMode: return User == Users.Teacher? null: Globals.Root.GetCurrentConfig(level, Document, Users.Undefined);
                case Config.Levels.AccessShim: return Globals.Root.GetCurrentConfig(level, Document, Users.Undefined);
                case Config.Levels.ActivityBoth: return Globals.Root.GetCurrentConfig(level, Document, Users.Undefined);
                case Config.Levels.DocumentUser: return User != Users.User ? null : Document?.UserSettings;
                case Config.Levels.DocumentBoth: return Document?.BothSettings;
                // User-only levels use the shared user config; other levels use the config for
                // this context's User.
                case Config.Levels.User: return Config.LevelIsUserOnly(Level) ? Config.UserUser : Config.User(User);
                // The per-activity config lives inside UserUser, keyed by the activity ID's string
                // form.
                case Config.Levels.UsersActivity: return User == Users.Teacher ? null : Config.UserUser.SpecificFor(ActivityID.ToString(), createAsNeeded);
            }
            return null;
        }

        /// <summary>
        /// Compares with == against each level's current config, without creating any. Returns
        /// _Unknown when no level in the range matches.
        /// </summary>
        internal Config.Levels LevelFromConfig(Config config)
        {
            for (Config.Levels lvl = Config.Levels.DocumentUser; lvl <= Config.Levels.AccessShim; lvl++)
                if (GetCurrentConfig(lvl, false) == config) return lvl;
            return Config.Levels._Unknown;
        }

        /// <summary>
        /// Document levels clear DocumentNotChanged, so Transaction must be non-null there.
        /// </summary>
        internal void WrittenToCurrent()
        {
            Changed.Add(MainSet.Config);
            MainSet.Config.Changed = true;
            if (Level == Config.Levels.DocumentBoth || Level == Config.Levels.DocumentUser) Transaction.DocumentNotChanged = false;
            // A write at UsersActivity also marks UserUser, because the per-activity config is
            // stored within it.
            if (Level == Config.Levels.UsersActivity) Changed.Add(Config.UserUser);
        }
        /// <summary>
        /// Like WrittenToCurrent but for any config, finding its level by search. Unlike
        /// WrittenToCurrent it does not set the config's Changed flag.
        /// </summary>
        internal void WrittenTo(Config config)
        {
            Changed.Add(config);
            var level = LevelFromConfig(config);
            if (level == Config.Levels.DocumentBoth || level == Config.Levels.DocumentUser) Transaction.DocumentNotChanged = false;
            if (level == Config.Levels.UsersActivity) Changed.Add(Config.UserUser);
        }


        public void Write(string key, bool value)
        {
            Write(key, value.ToString());
        }
        public void Write(string key, int value)
        {
            Write(key, value.ToString());
        }
        public void Write(string key, float value)
        {
            // Invariant culture keeps the decimal point fixed: 1.5 is stored as "1.5" even under a
            // locale using commas.
            Write(key, Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture));
        }

        public void Write(string key, string value)
        {
            // Null is rejected; RemoveValue or WriteOptionalBoolean express absence instead.
            if (value == null) throw new ArgumentNullException();

            // If teacher wants to set something at Auto, then need to change higher-level without disturbing teacher
            // This is to avoid some rarely-disturbing experiences where a Teacher will want to update something that
            //     is set for the whole sytem at Auto
            string teacherNew = null;
            AppliedConfig teacherApplied = null;
            // A teacher at _Auto first captures the value a normal user would currently see, using
            // the current document.
            if (User == Users.Teacher && Level == Config.Levels._Auto)
            {
                teacherApplied = Globals.Root.GenerateAppliedConfig(Users.User, Globals.Root.CurrentDocument);
                teacherNew = teacherApplied.ReadString(key);
            }

            var set = SetForKey(key);
            // At _Auto, earlier levels win on reads, so the key is removed from them first;
            // otherwise the new value would be hidden.
            if (Level == Config.Levels._Auto) ClearHigher(key);
            // Edit is called before the write, and Transaction must be non-null here.
            Transaction.Edit(set.Config);
            set.Config.Write(key, value);
            WrittenTo(set.Config);

            // The same applied object is read again after the write. If its value differs from the
            // captured one, the old value is written into the ActivityUserMode config so the
            // user's view is unchanged.
            if (User == Users.Teacher && Level == Config.Levels._Auto)
            {
                var newActivityApplied = teacherApplied.ReadString(key);
                if (newActivityApplied != teacherNew)
                {
                    if (teacherNew != null)
                    {
                        var different = Globals.Root.GetCurrentConfig(Config.Levels.ActivityUserMode, Document, Users.Undefined);
                        // A null transaction skips Edit but still writes.
                        Transaction?.Edit(different);
                        different.Write(key, teacherNew);
                    }
                    else PlatformUtilities.LogSubError("Could not update for user writing " + key + " to teacher-auto since existing value==null.  User setting will have changed");
                }
            }
        }

        public void WriteOptionalBoolean(string key, bool? value)
        {
            // Null means "unset", so the key is removed rather than written.
            if (!value.HasValue) RemoveValue(key);
            else Write(key, value.Value);
        }

        /// <summary>
        /// Silently does nothing when the key is null or no config backs its set. alwaysClearHigher
        /// also strips the key from earlier levels outside _Auto.
        /// </summary>
        public void RemoveValue(string key, bool alwaysClearHigher = false)
        {
            var set = SetForKey(key);
            if (key == null || set?.Config == null) return;
            Transaction.Edit(set.Config);
            set.Config.RemoveValue(key);
            WrittenTo(set.Config);

            if (Level == Config.Levels._Auto | alwaysClearHigher) ClearHigher(key);

        }

        /// <summary>
        /// Removes the key from every earlier-level config of its set that has it, recording each
        /// as changed. The key's set must exist.
        /// </summary>
        public void ClearHigher(string key)
        {
            var set = SetForKey(key);
            foreach (var config in set.PreviousApplied.Configs)
                if (config.HasValue(key))
                    {
                        Transaction.Edit(config);
                        config.RemoveValue(key);
                        WrittenTo(config);
                    }
        }

        /// <summary>
        /// Chooses which set holds a key. A few named keys are always routed to the user or
        /// document-user set. Prefix routing applies only at _Auto.
        /// </summary>
        public ConfigSet SetForKey(string key)
        {
            int index = MAINSET;

            // Certain keys are unavoidably handled at different levels
            if (key == "Show_Menu" || key == "Access_Method" || key == "Start_Document" || key == "Start_Type") 
                index = USERSET;
            else if (key == "Toolbar_OnlyExplicit" || key == "Shapes_DefaultOff")
                index = DOCUSERSET;
            else if (key=="Splatter_ShapeOnly")
                index = DOCUSERSET;
            else if (Level == Config.Levels._Auto && key != null)
            {
                // Shape_Folder_ is tested before Shape_, so "Shape_Folder_3" goes to the
                // user-activity set. "Shape_Circle" goes to the document-user set only when the
                // document-user config has Shapes_DefaultOff true.
                if (key.StartsWith("Shape_Folder_") || key.StartsWith("Folder_"))
                    index = USERACTSET;
                else if (key.StartsWith("Shape_") || key.StartsWith("PaletteShape_"))
                    index = GetCurrentConfig(Config.Levels.DocumentUser, false)?.ReadBoolean("Shapes_DefaultOff") ?? false ? DOCUSERSET : USERACTSET;
                else if (key.StartsWith("Show_Palette_"))
                    index = USERACTSET;
                else if (key == "Paper")
                    index = USERACTSET;
            }

            // At auto, for user - hidden setting to clean up
            if (Level==Config.Levels._Auto && User==Users.User && index == MAINSET)
            {
                // At _Auto, for a normal user, a plain key already set at either activity level is
                // moved to the user's own activity set, so the write takes effect over those
                // values.
                if ((GetCurrentConfig(Config.Levels.ActivityBoth, false)?.HasValue(key) ?? false) || 
                    (GetCurrentConfig(Config.Levels.ActivityUserMode, false)?.HasValue(key) ?? false))
                    index = USERACTSET;
            }

            // A teacher never writes the user-activity set; the activity-wide set is used instead.
            if (index == USERACTSET && User == Users.Teacher) index = ACTIVITYBOTHSET;

            if (Sets[index] == null)
            {
                switch (index)
                {
                    case USERSET: 
                        Sets[USERSET] = new ConfigSet(Config.Levels.User, this);
                        break;
                    case USERACTSET:
                        // When the main level already is this one, the main set is reused and
                        // nothing is cached.
                        if (Level == Config.Levels.UsersActivity) return Sets[MAINSET];
                        Sets[USERACTSET] = new ConfigSet(Config.Levels.UsersActivity, this);
                        break;
                    case DOCUSERSET:
                        if (Level == Config.Levels.DocumentUser) return Sets[MAINSET];
                        // With no document there is no document-user set, and callers receive
                        // null.
                        if (Document == null) return null;
                        Sets[DOCUSERSET] = new ConfigSet(Config.Levels.DocumentUser, this);
                        break;
                    case ACTIVITYBOTHSET:
                        Sets[ACTIVITYBOTHSET] = new ConfigSet(Config.Levels.ActivityBoth, this);
                        break;
                    default:
                        // Reached for MAINSET when SetLevel has not run yet.
                        throw new InvalidOperationException();
                }
            }
            return Sets[index];
        }

        /// <summary>
        /// Bare prefixes are passed so the prefix routing in SetForKey applies; the shape sequence
        /// shares the folder set.
        /// </summary>
        public ConfigSet SetForPaletteShapes { get { return SetForKey("PaletteShape_"); } }
        public ConfigSet SetForShapeFolders { get { return SetForKey("Shape_Folder_"); } }
        public ConfigSet SetForShapeSequence { get { return SetForKey("Shape_Folder_"); } }

        /// <summary>
        /// Outside _Auto this is the main set. At _Auto it is the per-user activity set, or the
        /// activity-wide set for a teacher, created here without any key routing.
        /// </summary>
        public ConfigSet SetPreferUsersAct
        {
            get
            {
                if (Level != Config.Levels._Auto) return MainSet;

                int sub = User == Users.Teacher? ACTIVITYBOTHSET : USERACTSET;
                if (Sets[sub]==null) Sets[sub] = new ConfigSet(sub == USERACTSET ?Config.Levels.UsersActivity: Config.Levels.ActivityBoth, this);

                return Sets[sub];
            }
        }

        #endregion
        #region "Ui"

        public string GetLevelText(Config.Levels level)
        {
            return GetLevelText(level, User, ActivityID);
        }

        /// <summary>
        /// Placeholders are filled by text replacement: %0 with the activity text, %1 with the user
        /// text. AccessShim's string name ends with the Access_Method read from UserUser,
        /// defaulting to Both.
        /// </summary>
        internal static string GetLevelText(Config.Levels level, Users user, Guid activityID)
        {
            switch (level)
            {
                case Config.Levels.System: return Strings.Item("Config_System");
                case Config.Levels.DocumentBoth: return Strings.Item("Config_Document_Both");
                case Config.Levels.DocumentUser: return Strings.Item("Config_Document_User");
                case Config.Levels.ActivityBoth: return Strings.Item("Config_Activity_Both").Replace("%0", Activities.GetActivityText(activityID, true));
                case Config.Levels.ActivityUserMode: return Strings.Item("Config_Activity_User").Replace("%0", Activities.GetActivityText(activityID, true));
                case Config.Levels.UsersActivity: return Strings.Item("Config_Users_Activity").Replace("%0", Activities.GetActivityText(activityID, true, true)).Replace("%1", Globals.Root.GetUserText(user));
                case Config.Levels.User: return Strings.Item("Config_User").Replace("%0", Globals.Root.GetUserText(user));
                case Config.Levels.AccessShim: return Strings.Item("Config_Access_Method_" +  Config.UserUser.ReadEnum("Access_Method", Config.AccessMethods.Both));
                case Config.Levels._Auto: return Strings.Item ("Config_AutoLevel");
            }
            // An unhandled level breaks into an attached debugger and otherwise shows "?".
            if (Debugger.IsAttached) Debugger.Break();
            return "?";
        }

        public Image GetLevelIcon(Config.Levels level)
        {
            return GetLevelIcon(level, User, ActivityID);
        }

        /// <summary>
        /// Returns shared resource images for most levels. The two composite levels get a new 64x64
        /// bitmap: the activity icon fills it, and an overlay occupies the top-left 32x32 quadrant.
        /// An unhandled level returns null.
        /// </summary>
        internal static Image GetLevelIcon(Config.Levels level, Users user, Guid activityID)
        {
            switch (level)
            {
                case Config.Levels.DocumentUser: return Resources.AM.ConfigDocument_User_64;
                case Config.Levels.DocumentBoth: return Resources.AM.ConfigDocument_Both_64;
                case Config.Levels.ActivityUserMode: return Activities.GetActivityIcon(128, activityID) ?? Resources.AM.logo200;
                case Config.Levels.ActivityBoth:
                    var ret = new Bitmap(64, 64);
                    var act = Activities.GetActivityIcon(128, activityID) ?? Resources.AM.logo200;
                    using (var gr = Graphics.FromImage(ret))
                    {
                        gr.DrawImage(act, new RectangleF(0, 0, 64, 64));
                        gr.DrawImage(Resources.AM.ConfigWheel, new RectangleF(0, 0, 32, 32));
                    }
                    return ret;
                case Config.Levels.UsersActivity:
                    var ret2 = new Bitmap(64, 64);
                    var act2 = Activities.GetActivityIcon(128, activityID) ?? Resources.AM.logo200;
                    using (var gr = Graphics.FromImage(ret2))
                    {
                        gr.DrawImage(act2, new RectangleF(0, 0, 64, 64));
                        // The overlay always uses the normal user's icon, whatever user is passed
                        // in.
                        var ico = Globals.Root.GetUserIcon(48, Users.User);
                        // Fits the user icon within the 32x32 quadrant through CalcDestRect rather
                        // than stretching it.
                        var destrect = GraphicsUtilities.CalcDestRect(ico.Size, new Rectangle(0, 0, 32, 32));
                        gr.DrawImage(ico, destrect);
                    }
                    return ret2;
                case Config.Levels.User: return Globals.Root.GetUserIcon(48, user);
                case Config.Levels.System: return Resources.AM.Config_System;
                case Config.Levels._Auto: return Resources.AM.Automatic_64;
            }
            return null;
        }
        #endregion
        /// <summary>
        /// One static instance is shared by all contexts and returned whenever a key has no set.
        /// </summary>
        private static readonly AppliedConfig EmptyApplied = new AppliedConfig();

        /// <summary>
        /// These are the indices into the Sets array in the class.  More entries can be added, if they should file separately
        /// </summary>
        private const int MAINSET = 0;
        private const int USERSET = 1;
        private const int USERACTSET = 2;
        private const int DOCUSERSET = 3;
        private const int ACTIVITYBOTHSET = 4;
        /// <summary>
        /// Array length of Sets; must stay one more than the highest index.
        /// </summary>
        private const int _NUMBERSETS = 5;

    }

    /// <summary>
    /// Used inside EditContext.
    /// </summary>
    internal class ConfigSet
    {
        /// <summary>
        /// Never _Auto; the constructor rejects it.
        /// </summary>
        internal Config.Levels Level;
        /// <summary>
        /// One entry per included level from DocumentUser to AccessShim. Empty levels get an
        /// AutoCreated placeholder, so the list has no nulls.
        /// </summary>
        internal List<Config> Configs;
        internal Config Config;
        internal AppliedConfig ExcludingApplied;
        internal AppliedConfig PreviousApplied;
        internal AppliedConfig SubsequentApplied;
        internal AppliedConfig SubsequentWithout;

        /// <summary>
        /// Builds the chain for one level. For a set at level L: earlier levels go into
        /// PreviousApplied and ExcludingApplied. Later levels go into ExcludingApplied,
        /// SubsequentApplied and SubsequentWithout. L's own config goes only into Configs and
        /// SubsequentApplied.
        /// </summary>
        public ConfigSet(Config.Levels forLevel, EditContext context)
        {
            if (forLevel == Config.Levels._Auto) throw new InvalidOperationException();

            Level = forLevel;

            // Uses createAsNeeded, so a per-activity user config is created if missing.
            Config = context.GetCurrentConfig(Level, true);
            // ensure document user and both exist
            if (Level == Config.Levels.DocumentUser && context.Document.UserSettings == null) Config = context.Document.GetCreateUserSettings(context.Transaction);
            else if (Level == Config.Levels.DocumentBoth && context.Document.BothSettings == null) Config = context.Document.GetCreateBothSettings(context.Transaction);

            // Normal, logged on as user
            var user = Users.User;

            // If the teacher wants to preview a setting that is settable by level, it won't work since their activity
            // won't be set to the one they are currently running because they are in teacher mode
            if (context.User == Users.Teacher)
            {
                // Set activity config also as teacher
                if (Level == Config.Levels.ActivityBoth || Level == Config.Levels.DocumentBoth || Level == Config.Levels.User) user = Users.Teacher;
            }

            // Fresh, empty views are filled by the loop below in level order.
            ExcludingApplied = new AppliedConfig();
            PreviousApplied = new AppliedConfig();
            SubsequentApplied = new AppliedConfig();
            SubsequentWithout = new AppliedConfig();

            Configs = new List<Config>();
            // For a teacher at ActivityBoth, DocumentBoth or User, levels that are user-only are
            // left out entirely.
            for (Config.Levels lvl = Config.Levels.DocumentUser; lvl <= Config.Levels.AccessShim; lvl++)
            {
                if (lvl == Level)
                {
                    Configs.Add(Config);
                    SubsequentApplied.AddConfigAtEnd(Config);
                }
                else if (user == Users.User || !Config.LevelIsUserOnly(lvl))
                {
                    // Looked up without creating; the applied views receive the raw value, which
                    // may be null, unlike Configs.
                    Config thisConfig = context.GetCurrentConfig(lvl, false);
                    Configs.Add(thisConfig ?? new Config() { AutoCreated = true });
                    ExcludingApplied.AddConfigAtEnd(thisConfig);
                    if (lvl < Level) PreviousApplied.AddConfigAtEnd(thisConfig);
                    // Since lvl == Level is handled above, this branch sees only strictly later
                    // levels.
                    if (lvl >= Level) { SubsequentApplied.AddConfigAtEnd(thisConfig); SubsequentWithout.AddConfigAtEnd(thisConfig); }
                }
            }
        }
    }

}
