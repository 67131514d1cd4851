/*
 * Holds the application state that does not need a window: folder paths, layered configuration,
 * the list of open documents with the current page and selection, the loaded resource packages,
 * and a watcher for settings files changed by other processes. A GUI subclass fills in the folder
 * fields and then calls ConstructShared, which logs the environment, loads strings and packages,
 * loads the system config and licences, sets up profiles, builds CurrentConfig and finally starts
 * the watchers. Document and page changes go through SetCurrentDocument and CurrentPageIndex, and
 * each change is announced through Globals.Notify. The watcher thread only records changed file
 * paths. UserActive later runs CheckForExternalChanges on the queued path after a minute-long idle
 * gap, and that call reloads profiles, activities or the system config.
 */
namespace Splash
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Drawing;
    using System.IO;
    using System.Media;
    using System.Speech.Synthesis;
    using System.Windows.Forms;
    using System.Xml.Linq;
    using Splash.Functions;

    //// Everything that doesn't depend upon a GUI...

    public abstract class RootApplication
    {
        public bool Protect;
        public const string AppName = "Splash3";
        public bool IsDebug;
        public bool AsDebug;
        public bool VideoMode;
        /// <summary>
        /// When this is Infant, Junior or Senior it overrides the profile-derived answer in
        /// NominalAge; any other value lets the current profile decide.
        /// </summary>
        internal LicenceBlock.Products NominalProduct;
        public Speech Speech;

        /// <summary>
        /// ConfigFolder is searched first by LoadConfig and is the folder the watchers observe.
        /// InternalFolder supplies default configs, strings and packages. SharedFolder holds the
        /// writable packages copy and the Update folder.
        /// </summary>
        public string InternalFolder;
        public string SharedFolder;
        public string ConfigFolder;
        public string EXEFolder;
        public string AutoSaveCurrentFolder;
        public string AutoSaveExamFolder;

        /// <summary>
        /// Auto-save files whose last write is more than this many days old are deleted by
        /// CleanAutoSaveFolder.
        /// </summary>
        protected const int KEEPAUTOSAVEDAYS = 14;

        /// <summary>
        /// Built in ConstructShared from the system config, added at the end, and the current
        /// user's config, added with priority.
        /// </summary>
        public AppliedConfig CurrentConfig;
        public List<Config.ShapeFolder> ShapeFolders;

        /// <summary>
        /// Merge of every list in ResourcePackages; InitialiseResourcePackages replaces it each
        /// time it runs.
        /// </summary>
        public WorksheetList CombinedResources;

        protected Document m_CurrentDocument;
        /// <summary>
        /// Slot in m_Documents that holds m_CurrentDocument. The CurrentDocument setter writes into
        /// this slot, so the slot must exist, which ClearDocuments ensures by leaving a single null
        /// entry.
        /// </summary>
        protected int m_DocumentIndex;
        private int m_CurrentPageIndex;
        /// <summary>
        /// While true, the CurrentPageIndex setter does not raise CurrentPageChanged, because the
        /// calling code raises it itself after its other notifications.
        /// </summary>
        private bool m_InhibitPageNotification;

        /// <summary>
        /// Page whose SelectionChanged event is currently subscribed, kept so the handler can be
        /// detached when the current page changes.
        /// </summary>
        private Page SelectionEventPage;
        /// <summary>
        /// Methods that take a user parameter below zero substitute this value.
        /// </summary>
        private Users m_eUser = Users.Undefined;

        internal ILogger Log = new NullLogger();
        internal ILogger LogPermanent = new NullLogger();
        internal SoundPlayer Sound = new SoundPlayer();
        /// <summary>
        /// Keyed by each package's own ID; Dictionary.Add throws on a repeated ID, and the per-file
        /// catch in LoadResourcePackages logs that.
        /// </summary>
        private Dictionary<Guid, WorksheetList> ResourcePackages = new Dictionary<Guid, WorksheetList>();

        protected readonly List<Document> m_Documents = new List<Document>();
        /// <summary>
        /// Both watchers report LastWrite changes to m_Watcher_Changed: one for ConfigFolder and
        /// one for its Activities subfolder.
        /// </summary>
        private protected FileSystemWatcher m_Watcher, m_WatcherActivities;
        /// <summary>
        /// Lower-cased path mapped to the time this process last wrote it. Both this map and
        /// m_ExternallyChangedFiles are guarded by a lock on m_ExternallyChangedFiles, because
        /// watcher events arrive on thread pool threads.
        /// </summary>
        private Dictionary<string, DateTime> m_OurSettingsWrites;
        private HashSet<string> m_ExternallyChangedFiles;
        private DateTime m_LastUserActiveTime = DateTime.Now;
        private const int WRITEIGNORETIME = 20; // ignore writes we caused within 20s

        /// <summary>
        /// Seconds that must pass between two UserActive calls before a check for external changes
        /// is queued.
        /// </summary>
        private const int INACTIVITYTHRESHOLD = 60;

        /// <summary>
        /// Static, so once watching or a check has failed, watchers are not recreated and
        /// UserActive queues no more checks for the life of the process.
        /// </summary>
        private static bool g_FileWatcherFailed;

        /// <summary>
        /// Pixels per millimetre at the system DPI; at 96 DPI this is 96 / 25.4, about 3.78.
        /// SetCurrentDocument replaces it with the current document's value.
        /// </summary>
        public float ApproxUnitScale = GraphicsUtilities.SystemDPI / 25.4f;

        protected RootApplication()
        {
        }

        public abstract IMainEditor Editor { get; }

        public abstract void EnsureEditorCreated();

        protected abstract void CloseDocument(Document document);

        public abstract void StoreNewTransaction(Transaction transaction, bool autoRefresh = false);

        protected abstract FormX CreateShapeProperties(Shape shape, Transaction transaction);

        public abstract bool DisplayFrmButton(ButtonStyle backgroundStyle, ButtonShape button, Transaction transaction);

        public abstract ButtonStyle GetStyleForNewButton(Page page);

        public abstract bool AskNewPageBackground(Page originalPage, Page newPage, Transaction transaction);

        public abstract string DisplayReviseText(string text, bool instructions);

        public abstract void DisplayJigsawOptions(Image image, Action<Jigsaw.CreateOptions> callback);

        public abstract void RestoreFocus();

        public virtual bool Tests => false;

        public bool DSAUnavailable { get; protected set; }

        /// <summary>
        /// Each step depends on the one before it. Strings load before packages because package
        /// filtering compares against Strings.Language2. The system config loads before licence
        /// startup and receives old licences. Profiles must exist before Config.UserTeacher and
        /// Config.UserUser are read. sharedCreated true resets every button style. Only
        /// FileTooNewException is caught here; other exceptions reach the caller.
        /// </summary>
        private protected void ConstructShared(bool sharedCreated, Dictionary<LicenceBlock.Products, Licence> colOldLicences)
        {
            try
            {
                Log.WriteLine("Starting, version = " + SoftwareVersion.VersionString);
                Log.WriteLine("EXEFolder = " + EXEFolder);
                Log.WriteLine("SharedFolder = " + SharedFolder);
                Log.WriteLine("InternalFolder = " + InternalFolder);
                Log.WriteLine("OS = " + Environment.OSVersion.ToString());
                Log.WriteLine("64-bit = " + Environment.Is64BitOperatingSystem.ToString());
                Log.WriteLine("CLR = " + Environment.Version.ToString());

                /////
                // load up the core bits and pieces
                /////

                Verb.CreateList();
                AdvancedGraphics.RegisterVerbs();

                // Must precede InitialiseResourcePackages, which keeps only packages whose
                // language matches Strings.Language2 unless it falls back to all languages.
                Strings.Load(InternalFolder);

                InitialiseResourcePackages();

                Log.WriteLine("SystemDPI = " + GraphicsUtilities.SystemDPI.ToString());

                // LoadConfig never returns null: it falls back from ConfigFolder to InternalFolder
                // and then to a blank config.
                Config.SystemConfig = LoadConfig("system.amvcfg", Config.Levels.System);

                // Written only when missing, so the value keeps the version that first created
                // these settings.
                if (!Config.SystemConfig.HasValue("First_Version"))
                    Config.SystemConfig.Write("First_Version", SoftwareVersion.Version);

                // Migrated licences are moved into the system config, and Delta_Applied is set to
                // 200 at the same time.
                if (colOldLicences != null)
                {
                    Config.SystemConfig.LicenceObjects = colOldLicences;
                    Config.SystemConfig.Write("Delta_Applied", 200);
                }

                AppliedConfig.FillOnDemandShowKeys();

                // From here on, unhandled exceptions on any thread and WinForms thread exceptions
                // go to frmErrorReport.
                AppDomain.CurrentDomain.UnhandledException += frmErrorReport.UnhandledException;
                Application.ThreadException += frmErrorReport.ThreadException;

                // A failed licence startup ends the process at once with exit code 0.
                if (!Licence.Startup())
                {
                    Environment.Exit(0);
                    return;
                }

                Profile.InitialiseUsers();

                if (sharedCreated)
                    Profile.ResetAllButtonStyles();

                Config.UserTeacher = Profile.TeacherProfile.Config;
                Config.UserUser = Profile.CurrentUserProfile.Config;

                // Created before any activity config is read or saved in that folder.
                if (!Directory.Exists(Activities.ActivityConfigFolder))
                    Directory.CreateDirectory(Activities.ActivityConfigFolder);

                CurrentConfig = new AppliedConfig();
                // SystemConfig goes at the end and UserUser is added with priority, so the two
                // calls fix their relative order in CurrentConfig.
                CurrentConfig.AddConfigAtEnd(Config.SystemConfig);
                CurrentConfig.AddConfigWithPriority(Config.UserUser);

                // Called last, after ConfigFolder is known and the configs it watches have been
                // loaded.
                SetFileSystemWatcher();
            }
            catch (FileTooNewException ex)
            {
                // Settings from a newer version cannot be read, so the user is told and the
                // process exits rather than running without settings.
                PlatformUtilities.LogSubError(ex, true);
                PlatformUtilities.Message("The settings and/or profiles were written by a newer version of the software - this version cannot open the current settings.  Please update to the latest version, or contact support@vendor.example");
                Environment.Exit(0);
                return;
            }
        }

        public string ManualFolder => Path.Combine(InternalFolder, "manual");

        public string ResFolder => Path.Combine(InternalFolder, "res");

        /// <summary>
        /// A blank or null folder is ignored. Files are deleted by write-time age, for example 14.5
        /// days old is deleted and 13 days old is kept. The first exception, including a missing
        /// folder, stops the loop; it is logged and later files are left in place.
        /// </summary>
        protected void CleanAutoSaveFolder(string folder)
        {
            if (string.IsNullOrWhiteSpace(folder))
                return;

            try
            {
                foreach (string file in Directory.GetFiles(folder))
                    if (DateTime.Now.Subtract(Utilities.FileWriteTime(file)).TotalDays > KEEPAUTOSAVEDAYS)
                        File.Delete(file);
            }
            catch (Exception ex)
            {
                Log.WriteLine("Failed clear autosaves: " + ex);
            }
        }

        /// <summary>
        /// Sums the sizes of all files in SharedFolder\Update. Only when the total passes
        /// 30,000,000 bytes is every file deleted; a file that cannot be deleted is skipped
        /// silently.
        /// </summary>
        internal void CleanUpdate()
        {
            if (!Directory.Exists(Path.Combine(SharedFolder, "Update")))
                return;

            long totalSize = 0L;

            foreach (string file in Directory.GetFiles(Path.Combine(SharedFolder, "Update"), "*.*"))
                totalSize += Utilities.FileSize(file);

            if (totalSize > 30000000)
            {
                Globals.Root.LogPermanent.WriteLine("Update folder size " + (totalSize / 1048576).ToString("0.0") + "MB.  Cleaning");

                // Ok, we need to wipe
                foreach (string file in Directory.GetFiles(Path.Combine(SharedFolder, "Update"), "*.*"))
                {
                    try
                    {
                        File.Delete(file);
                    }
                    catch { }
                }
            }
        }

        /// <summary>
        /// Recursive copy that leaves out the log, permanent and system files, compared by name
        /// without extension, and the Update, Deltas and Activities subfolders. File.Copy does not
        /// overwrite, so an existing target throws. Each level has its own catch, so a failure ends
        /// the rest of that folder only; its parent carries on with later siblings.
        /// </summary>
        protected void CopyOldSharedFolder(string old, string destination)
        {
            LogPermanent.WriteLine("Copying: " + old + " to " + destination);
            try
            {
                foreach (string file in Directory.GetFiles(old))
                {
                    string nameWithoutExtension = Path.GetFileNameWithoutExtension(file);
                    bool isLog = string.Compare(nameWithoutExtension, "log", true) == 0;
                    bool isPerm = string.Compare(nameWithoutExtension, "permanent", true) == 0;
                    bool isSystem = string.Compare(nameWithoutExtension, "system", true) == 0;

                    if (isLog || isPerm || isSystem)
                        continue;

                    File.Copy(file, Path.Combine(destination, Path.GetFileName(file)));
                }

                foreach (string folder in Directory.GetDirectories(old))
                {
                    string name = Path.GetFileName(folder);
                    bool isUpdate = string.Compare(name, "Update", true) == 0;
                    bool isDeltas = string.Compare(name, "Deltas", true) == 0;
                    bool isActiv = string.Compare(name, "Activities") == 0;

                    if (isUpdate || isDeltas || isActiv)
                        continue;

                    string subDestination = Path.Combine(destination, name);
                    if (!Directory.Exists(subDestination))
                        Directory.CreateDirectory(subDestination);

                    CopyOldSharedFolder(folder, subDestination);
                }
            }
            catch (Exception ex)
            {
                LogPermanent.WriteLine("Failed to copy old folder: " + old + ": " + ex.Message);
            }
        }

        /// <summary>
        /// Both-level configs cannot be loaded here and throw ArgumentException. Example:
        /// LoadConfig("system.amvcfg", System) tries ConfigFolder\system.amvcfg, then
        /// InternalFolder\system.amvcfg, then builds a blank config. ActivityUserMode inserts an
        /// Activities subfolder. Path.Combine skips the empty segment for other levels.
        /// </summary>
        internal Config LoadConfig(string file, Config.Levels level, string defaultFile = "")
        {
            if (level == Config.Levels.DocumentBoth || level == Config.Levels.ActivityBoth)
                throw new ArgumentException("LoadConfig (level)");

            if (string.IsNullOrEmpty(defaultFile))
                defaultFile = file;

            // For most levels the middle segment is an empty string, which Path.Combine ignores,
            // so the path becomes ConfigFolder\file.
            string source = Path.Combine(ConfigFolder, level == Config.Levels.ActivityUserMode ? "Activities" : "", file);

            if (File.Exists(source))
            {
                try
                {
                    Config config = Config.FromFile(source, level);

                    if (level == Config.Levels.User)
                        config.EnsureUserResources();

                    return config;
                }
                catch (Exception ex)
                {
                    // In debug runs a corrupt settings file throws straight away. Otherwise it is
                    // logged and the default copy is tried next.
                    if (IsDebug)
                        throw;

                    Globals.Root.LogPermanent.WriteLine("Failed to load configuration: " + file + ": " + ex.Message);
                    PlatformUtilities.LogSubError(ex);
                }
            }

            try
            {
                source = Path.Combine(InternalFolder, level == Config.Levels.ActivityUserMode ? "Activities" : "", defaultFile);

                if (File.Exists(source))
                {
                    Globals.Root.Log.WriteLine("Loading config from default at: " + source);
                    Config config = Config.FromFile(source, level);

                    // For User level the default file's document is cloned through a Mapping and
                    // the config is taken from the clone; UpdateReferencesIDsChanged then applies
                    // that same mapping to the clone's references.
                    if (level == Config.Levels.User)
                    {
                        Mapping mapping = new Mapping();

                        Document doc = (Document)config.Document.Clone(mapping);

                        config = doc.UserSettings;
                        if (level == Config.Levels.User)
                            config.EnsureUserResources();

                        doc.UpdateReferencesIDsChanged(mapping, doc);
                    }

                    return config;
                }
            }
            catch (Exception ex)
            {
                Globals.Root.LogPermanent.WriteLine("Failed to load DEFAULT configuration: " + file + ": " + ex.Message);
                PlatformUtilities.LogSubError(ex);
            }

            // This is massively rare, but if folder gets deleted during execution, then ok
            Config config2 = new Config();
            config2.Document = new Document(true) { UserSettings = config2 };

            PlatformUtilities.LogSubError("Config not found (" + file + ").  Creating a blank one", true);

            if (level == Config.Levels.System)
                config2.InitialiseAsDefaultSystem();

            if (level == Config.Levels.User)
                config2.EnsureUserResources();

            config2.AutoCreated = true;

            return config2;
        }

        /// <summary>
        /// Note only for discovering, not for creating
        /// For creating the Activity config before saving, use Activities.Load
        /// Does not do the shims of course
        /// </summary>
        /// <param name="level"></param>
        /// <param name="document"></param>
        /// <param name="user"></param>
        /// <returns></returns>
        public Config GetCurrentConfig(Config.Levels level, Document document, Users user = Users.Undefined)
        {
            switch (level)
            {
                case Config.Levels.System:
                    return Config.SystemConfig;
                case Config.Levels.ActivityUserMode:
                    return Activities.GetActivitySettings()?.UserSettings;
                case Config.Levels.ActivityBoth:
                    return Activities.GetActivitySettings()?.BothSettings;
                case Config.Levels.DocumentUser:
                    if (document == null)
                        return null;
                    return document.UserSettings;
                case Config.Levels.DocumentBoth:
                    if (document == null)
                        return null;
                    return document.BothSettings;
                case Config.Levels.UsersActivity:
                    if (user == Users.Teacher)
                        return null;
                    else
                        return Config.UserUser?.SpecificFor(document?.ActivityID.ToString(), false);
                case Config.Levels.User:
                    if (user < 0)
                        user = User;
                    return Config.User(user);
                case Config.Levels.AccessShim:
                    return Config.UserShim;
            }

            return null;
        }

        /// <summary>
        /// Walks the levels from DocumentUser to AccessShim in enum order and appends each one, so
        /// the enum order decides the layering. The SplashComplete shim goes in just before the
        /// UsersActivity level. DocumentUser and ActivityUserMode are included only for Users.User.
        /// When the combined result has Exam_Mode true for that user, the exam shim is added with
        /// priority.
        /// </summary>
        public AppliedConfig GenerateAppliedConfig(Users user, Document document)
        {
            AppliedConfig odc = new AppliedConfig();

            for (Config.Levels level = Config.Levels.DocumentUser; level <= Config.Levels.AccessShim; level = level + 1)
            {
                // This bit should probably be in AppliedConfig, but as this is "is general", it is up here
                if (level == Config.Levels.UsersActivity)
                {
                    if (Activities.CurrentActivityID.Equals(Activities.SplashComplete))
                        odc.AddConfigAtEnd(Config.GetSplashCompleteShim());
                }

                if ((level == Config.Levels.DocumentUser || level == Config.Levels.ActivityUserMode) && user != Users.User)
                    continue;

                odc.AddConfigAtEnd(GetCurrentConfig(level, document, user));
            }

            if (odc.ReadBoolean("Exam_Mode", false) && user == Users.User)
                odc.AddConfigWithPriority(Config.g_ExamShim);

            return odc;
        }

        /// <summary>
        /// The user activity config params are PERSONAL!
        ///
        /// From User_User, activity, user_both, activity both, system
        /// </summary>
        /// <param name="activityID"></param>
        public AppliedConfig GenerateAppliedUserConfigForActivity(Guid activityID)
        {
            AppliedConfig odc = new AppliedConfig();

            odc.AddConfigAtEnd(Config.UserUser?.SpecificFor(activityID.ToString(), false));       // In case you do worksheets in the middle of an activity

            if (!activityID.IsEmpty())
            {
                Document documentActivity = Activities.GetActivitySettings(activityID);

                odc.AddConfigAtEnd(documentActivity?.UserSettings);
                odc.AddConfigAtEnd(documentActivity?.BothSettings);
            }

            odc.AddConfigAtEnd(Config.UserUser);

            odc.AddConfigAtEnd(Config.SystemConfig);

            return odc;
        }

        /// <summary>
        /// Writes to the same path LoadConfig tries first for the system level, so a restart reads
        /// it back.
        /// </summary>
        public void SaveSystemConfig()
        {
            Config.SystemConfig.SaveTo(Path.Combine(ConfigFolder, "system.amvcfg"));
        }

        /// <summary>
        /// Does nothing with no current activity, an activity that is not loaded, or one that
        /// Activities.Exists reports as not present because it was auto-created; each refusal
        /// except the first is logged. Only UserSettings is written.
        /// </summary>
        public void SaveActivityConfig()
        {
            Guid id = Activities.CurrentActivityID;

            if (id.Equals(Guid.Empty))
                return;

            if (Activities.Item(id) == null)
            {
                PlatformUtilities.LogSubError("Trying to save activity config (" + id.ToString() + "), but it is not loaded?!");
                return;
            }

            if (!Activities.Exists(id, true))
            {
                PlatformUtilities.LogSubError("Cannot save activity config (" + id.ToString() + "), because it is an empty one which was automatically created");
                return;
            }

            // Note that it is not possible to save the Both levels from here.
            // These are only saved on configuration save
            Config config = Activities.Item(id).UserSettings;

            config.SaveTo(Path.Combine(ConfigFolder, "Activities", id.ToString() + ".amvcfg"));
        }

        /// <summary>
        /// Writes each activity's UserSettings to ConfigFolder\Activities\&lt;id&gt;.amvcfg. With
        /// onlyChanged, documents whose Changed flag is false are skipped.
        /// </summary>
        public void SaveAllActivityConfigs(bool onlyChanged = false)
        {
            foreach (Document doc in Activities.All)
            {
                if (onlyChanged && !doc.Changed)
                    continue;

                Config config = doc.UserSettings;
                Guid id = doc.ID;

                // Note that it is not possible to save the Both levels from here.
                // These are only saved on configuration save
                config.SaveTo(Path.Combine(ConfigFolder, "Activities", id.ToString() + ".amvcfg"));
            }
        }

        /// <summary>
        /// The user settings are written as soon as the activity is registered, so its config file
        /// exists on disk from the start.
        /// </summary>
        public void AddNewActivity(Document newDocument)
        {
            Activities.AddActivity(newDocument);

            Config config = newDocument.UserSettings;
            Guid id = newDocument.ID;

            // Note that it is not possible to save the Both levels from here.
            // These are only saved on configuration save
            config.SaveTo(Path.Combine(ConfigFolder, "Activities", id.ToString() + ".amvcfg"));
        }

        /// <summary>
        ///
        /// </summary>
        /// <param name="ID"></param>
        /// <returns>-1 if not found</returns>
        public int ShapeFolderIndex(Guid ID)
        {
            for (int n = 0; n <= ShapeFolders.Count - 1; n++)
                if (ShapeFolders[n].ID.Equals(ID))
                    return n;

            return -1;
        }

        /// <summary>
        /// Returns Shape_Folder_Null if not found
        /// </summary>
        /// <param name="ID"></param>
        /// <returns></returns>
        public Config.ShapeFolder GetShapeFolder(Guid ID)
        {
            for (int n = 0; n <= ShapeFolders.Count - 1; n++)
                if (ShapeFolders[n].ID.Equals(ID))
                    return ShapeFolders[n];

            return Config.ShapeFolder.Null;
        }

        /// <summary>
        /// Can return null for the placeholder slot that ClearDocuments leaves.
        /// </summary>
        public Document Documents(int index)
        {
            return m_Documents[index];
        }

        public int DocumentsCount => m_Documents.Count;

        public int DocumentIndex => m_DocumentIndex;

        /// <summary>
        /// Assigning a document that is already open just selects its slot. Any other document
        /// closes the current one and takes over its slot in m_Documents. Notifications go
        /// SettingsChanged, then CurrentDocumentChanged with page notifications held back so
        /// listeners that move the page do not raise a second one, then CurrentPageChanged.
        /// </summary>
        public Document CurrentDocument
        {
            get { return m_CurrentDocument; }
            set
            {
                if (value == m_CurrentDocument)
                    return;

                int index = m_Documents.IndexOf(value);
                if (index >= 0)
                {
                    SelectDocumentAtIndex(index);
                    return;
                }

                CloseDocument(m_CurrentDocument);

                SetCurrentDocument(value);
                m_Documents[m_DocumentIndex] = value;

                Globals.Notify(Globals.Notifications.SettingsChanged);

                m_InhibitPageNotification = true;
                Globals.Notify(Globals.Notifications.CurrentDocumentChanged);
                m_InhibitPageNotification = false;

                Globals.Notify(Globals.Notifications.CurrentPageChanged);
            }
        }

        /// <summary>
        /// The page index of the document being left is stored on it first, so selecting it again
        /// restores that page. The new document is appended and becomes the last slot.
        /// </summary>
        public void AddNewDocument(Document document)
        {
            // Save the current page index we are on
            if (m_CurrentDocument != null)
                m_CurrentDocument.CurrentPage = CurrentPageIndex;

            m_Documents.Add(document);
            SetCurrentDocument(document);
            m_DocumentIndex = Globals.Root.m_Documents.Count - 1;
            Globals.Notify(Globals.Notifications.SettingsChanged);
            Globals.Notify(Globals.Notifications.CurrentDocumentChanged);
            Globals.Notify(Globals.Notifications.CurrentPageChanged);
        }

        /// <summary>
        /// An out-of-range index is logged and ignored. SetCurrentDocument always runs, which
        /// resets the page to the document's stored CurrentPage, but notifications are raised only
        /// when the index really changes.
        /// </summary>
        public void SelectDocumentAtIndex(int index)
        {
            if (index < 0 || index >= m_Documents.Count)
            {
                PlatformUtilities.LogSubError("SelectDocument - index out of bounds");
                return;
            }

            bool hasChanged = index != m_DocumentIndex;
            SetCurrentDocument(m_Documents[index]);
            m_DocumentIndex = index;

            if (hasChanged)
            {
                Globals.Notify(Globals.Notifications.SettingsChanged);
                Globals.Notify(Globals.Notifications.CurrentDocumentChanged);
                Globals.Notify(Globals.Notifications.CurrentPageChanged);
            }
        }

        /// <summary>
        /// The page index is set through the CurrentPageIndex property so the selection
        /// subscription moves to the new page. MillimetreSize is SystemDPI / 25.4 / document scale:
        /// at 96 DPI and a scale of 3.78 it comes to 1.0. With a null document MillimetreSize keeps
        /// its old value.
        /// </summary>
        private void SetCurrentDocument(Document document)
        {
            m_CurrentDocument = document;
            // Through CurrentPageIndex so that the page's selection is followed (the callers notify the change of page)
            m_InhibitPageNotification = true;
            CurrentPageIndex = document?.CurrentPage ?? 0;
            m_InhibitPageNotification = false;
            ApproxUnitScale = m_CurrentDocument?.ApproxUnitScale ?? GraphicsUtilities.SystemDPI / 25.4f;

            if (document != null)
                GraphicsUtilities.MillimetreSize = GraphicsUtilities.SystemDPI * 1.0f / 25.4f / document.ApproxUnitScale;
        }

        /// <summary>
        /// Each open document is closed, then the list is left with one null entry at index 0 so
        /// later CurrentDocument assignments have a slot to write into.
        /// </summary>
        public void ClearDocuments()
        {
            Globals.StoreEvent("ClearDocuments");

            foreach (Document dataDocument in m_Documents)
                CloseDocument(dataDocument);

            m_Documents.Clear();
            m_Documents.Add(null);
            m_CurrentDocument = null;
            // Set on the field directly, so no page notification comes from the setter here; the
            // notification at the end covers it.
            m_CurrentPageIndex = 0;
            Globals.Root.m_DocumentIndex = 0;
            Globals.Notify(Globals.Notifications.CurrentDocumentChanged);
            Globals.Notify(Globals.Notifications.CurrentPageChanged);
        }

        public bool DocumentIsOpen(Document objDocument)
        {
            return m_Documents.Contains(objDocument);
        }

        /// <summary>
        /// The old page's selection state is captured before its handler is removed. After the
        /// switch, SelectionChanged is raised if either the old or the new page had selected
        /// shapes, so listeners drop or pick up a selection. CurrentPage reads m_CurrentPageIndex,
        /// so the field must be updated first.
        /// </summary>
        public int CurrentPageIndex
        {
            get { return m_CurrentPageIndex; }
            set
            {
                // During a DELETE, you update the selection, and then do a remove from the shapes.  This could
                // potentially notify "as is", so we spot the change here to ensure that it cannot ever fire again.
                bool selected = SelectionEventPage != null && SelectionEventPage.SelectedCount > 0;

                if (SelectionEventPage != null)
                    SelectionEventPage.SelectionChanged -= Page_SelectionChanged;

                m_CurrentPageIndex = value;

                if (!m_InhibitPageNotification)
                    Globals.Notify(Globals.Notifications.CurrentPageChanged);

                SelectionEventPage = CurrentPage;

                if (SelectionEventPage != null)
                {
                    SelectionEventPage.SelectionChanged += Page_SelectionChanged;

                    if (selected || (SelectionEventPage?.SelectedCount > 0))
                        Globals.Notify(Globals.Notifications.SelectionChanged);
                }
            }
        }

        private void Page_SelectionChanged()
        {
            Globals.Notify(Globals.Notifications.SelectionChanged);
        }

        /// <summary>
        /// Null when no document is current.
        /// </summary>
        public Page CurrentPage => m_CurrentDocument?.Page(CurrentPageIndex);

        /// <summary>
        /// Returns an empty array instead of null, so callers can enumerate it without a check.
        /// </summary>
        public IEnumerable<Shape> CurrentSelection => CurrentPage?.SelectedShapes ?? new Shape[0];

        [Conditional("DEBUG")]
        private protected void DebugDocuments()
        {
        }

        /// <summary>
        /// Shared copies older than the internal package of the same name are deleted, with
        /// attributes reset to Normal first so a read-only file can be removed. A failure here is
        /// logged, but loading still runs. If nothing matches the current language, loading is
        /// repeated for all languages.
        /// </summary>
        internal void InitialiseResourcePackages()
        {
            try
            {
                string mySharedFolder = Path.Combine(SharedFolder, "packages");

                if (!Directory.Exists(mySharedFolder))
                    Directory.CreateDirectory(mySharedFolder);

                // Clear out old packages in the shared folder which have an older internal folder
                foreach (string internalFile in Directory.GetFiles(Path.Combine(InternalFolder, "Packages")))
                {
                    string sharedFile = Path.Combine(mySharedFolder, Path.GetFileName(internalFile));

                    if (!File.Exists(sharedFile))
                        continue;

                    if (new FileInfo(internalFile).LastWriteTimeUtc > new FileInfo(sharedFile).LastWriteTimeUtc)
                    {
                        // current shared folder version is older
                        LogPermanent.WriteLine("Removing " + sharedFile);

                        File.SetAttributes(sharedFile, FileAttributes.Normal);
                        File.Delete(sharedFile);
                    }
                }
            }
            catch (Exception ex)
            {
                PlatformUtilities.LogSubError(ex);
            }

            LoadResourcePackages(false);

            if (ResourcePackages.Count == 0)
                LoadResourcePackages(true);

            CombinedResources = new WorksheetList();
            foreach (WorksheetList list in ResourcePackages.Values)
                CombinedResources.Merge(list);
        }

        /// <summary>
        /// The shared folder is read before the internal one and both share the loaded set, so a
        /// shared package overrides an internal file with the same name.
        /// </summary>
        private void LoadResourcePackages(bool ignoreLanguage)
        {
            HashSet<string> loaded = new HashSet<string>();

            LoadResourcePackages(ignoreLanguage, Path.Combine(SharedFolder, "packages"), loaded, true);
            LoadResourcePackages(ignoreLanguage, Path.Combine(InternalFolder, "packages"), loaded, false);
        }

        /// <summary>
        /// Names are compared lower-cased. sv_ files are always skipped, and in the writable folder
        /// they are deleted along with their .splpack. A package is accepted only if it is of
        /// Templates type in the current language, or any language when ignoreLanguage is set. Only
        /// accepted names enter loaded, so a rejected shared file does not hide an internal one.
        /// Each file's failure is logged and the loop continues.
        /// </summary>
        private void LoadResourcePackages(bool ignoreLanguage, string folder, HashSet<string> loaded, bool writeable)
        {
            try
            {
                if (ignoreLanguage)
                    Log.WriteLine("Loading resources for all languages");

                foreach (string file in Directory.GetFiles(folder, "*.splix"))
                {
                    try
                    {
                        string filename = Path.GetFileName(file).ToLower();

                        if (loaded.Contains(filename))
                            continue;

                        if (filename.StartsWith("sv_"))
                        {
                            if (writeable)
                            {
                                LogPermanent.WriteLine("Removing old sv_ file: " + file);
                                File.Delete(file);
                                File.Delete(Path.ChangeExtension(file, ".splpack"));
                            }

                            continue;
                        }

                        WorksheetList worksheetList = WorksheetList.FromIndexFile(file);

                        if (worksheetList.ResourceType == WorksheetList.ResourceTypes.Templates && (worksheetList.Language == Strings.Language2 | ignoreLanguage))
                        {
                            loaded.Add(filename);
                            ResourcePackages.Add(worksheetList.ID, worksheetList);
                        }
                    }
                    catch (Exception ex)
                    {
                        PlatformUtilities.LogSubError("Load resource package [" + file + "] failed: " + ex);
                    }
                }
            }
            catch (Exception ex)
            {
                PlatformUtilities.LogSubError(ex);
            }
        }

        /// <summary>
        /// Creates the profile's SavedWorksheets folder on demand and names the file &lt;worksheet
        /// guid&gt;.splash. CurrentUserShadowWorksheetPath gives the same folder without creating
        /// it.
        /// </summary>
        public string CurrentUserShadowWorksheetFile(Guid idWorksheet)
        {
            string folder = Path.Combine(Profile.CurrentUserProfile.FolderPath, "SavedWorksheets");
            if (!Directory.Exists(folder))
                Directory.CreateDirectory(folder);

            return Path.Combine(folder, idWorksheet.ToString() + ".splash");
        }

        public string CurrentUserShadowWorksheetPath() => Path.Combine(Profile.CurrentUserProfile.FolderPath, "SavedWorksheets");

        internal const string MenuFiles = "MenuFiles";

        /// <summary>
        /// Invalid path characters become '-'. A leading separator is added and the result is
        /// concatenated, because Path.Combine would drop the profile part if the second argument
        /// started with a separator. Example: page path "Maths" gives
        /// &lt;profile&gt;\MenuFiles\Maths; an empty path gives the MenuFiles folder itself.
        /// </summary>
        public string StartPageFolder(StartPage page, bool create)
        {
            string path = Extensions.ReplaceCharacters(page.Path(), Path.GetInvalidPathChars(), '-');

            if (path.Length > 0 && !path.StartsWith(Path.DirectorySeparatorChar.ToString()))
                path = Path.DirectorySeparatorChar + path;

            path = Path.Combine(Profile.CurrentUserProfile.FolderPath, MenuFiles) + path;

            if (create && !Directory.Exists(path))
                Directory.CreateDirectory(path);

            return path;
        }

        /// <summary>
        /// A page maps to its folder. Any other item maps to a file in its parent page's folder,
        /// with invalid file name characters replaced, so an item text of "Quiz?" becomes
        /// "Quiz-.splash".
        /// </summary>
        public string StartItemPath(StartItem item)
        {
            if (item is StartPage page)
                return StartPageFolder(page, false);

            return StartPageFolder(item.Parent, false) + Path.DirectorySeparatorChar + Extensions.ReplaceCharacters(item.Text, Path.GetInvalidFileNameChars(), '-') + ".splash";
        }

        /// <summary>
        /// Falls back to the current profile's basis age when UserIndex is a valid profile index,
        /// and otherwise to SplashCombined.
        /// </summary>
        internal LicenceBlock.Products NominalAge
        {
            get
            {
                if (NominalProduct == LicenceBlock.Products.SplashInfant || NominalProduct == LicenceBlock.Products.SplashJunior || NominalProduct == LicenceBlock.Products.SplashSenior)
                    return NominalProduct;      // Launch with "-nominal Infant", for web stuff, to find the right files

                if (Profile.UserIndex >= 0 && Profile.UserIndex < Profile.Profiles.Count)
                    return Profile.AgeFromStandard(Profile.CurrentUserProfile.BasisProfile);
                else
                    return LicenceBlock.Products.SplashCombined;
            }
        }

        public string NominalAgeString => LicenceBlock.AgeString(NominalAge);

        /// <summary>
        /// Assigning the same user does nothing. A change is logged, announced as SettingsChanged,
        /// and then the default button style is reset for the new user.
        /// </summary>
        public Users User
        {
            get { return m_eUser; }
            set
            {
                if (value == m_eUser)
                    return;

                Globals.StoreEvent("Set User=" + value.ToString());
                m_eUser = value;

                Globals.Notify(Globals.Notifications.SettingsChanged);

                ButtonStyle.SetDefaultOnUserChange();
            }
        }

        /// <summary>
        /// Only the teacher gets the localised label; any other value returns the current profile's
        /// display name.
        /// </summary>
        public string GetUserText(Users user = Users.Undefined)
        {
            if (user < 0)
                user = User;

            if (user == Users.Teacher)
                return Strings.Item("User_Teacher", false);

            return Profile.CurrentUserDisplayname;
        }

        /// <summary>
        /// size applies only to the teacher image; every other user gets the current profile's
        /// picture.
        /// </summary>
        public Image GetUserIcon(int size, Users user = Users.Undefined)
        {
            if (user < 0)
                user = User;

            if (user == Users.Teacher)
                return frmUsers.GetCurrentTeacherImage(size);
            return Profile.CurrentUserProfile.GetPicture(true);
        }

        public void PerformAction(Splash.Functions.Action action, ClickPosition.Sources source = ClickPosition.Sources.Irrelevant)
        {
            Globals.PerformAction(action, source);
        }

        /// <summary>
        /// The form comes from the subclass. Filling is true only while FillUI copies the shape's
        /// values into the controls.
        /// </summary>
        public FormX GetShapeProperties(Shape shape, Transaction transaction)
        {
            FormX form = CreateShapeProperties(shape, transaction);

            form.InitialiseX();
            form.Filling = true;
            form.FillUI();
            form.Filling = false;

            return form;
        }

        /// <summary>
        /// A transaction is created if none is passed, and the shape is registered for editing
        /// before the form reads it. The callback runs after WriteToData but before the transaction
        /// is stored or cancelled, so on OK it can still add to the transaction. On cancel the view
        /// is repainted over the transaction's bounds before Cancel, which also undoes anything a
        /// caller had already placed in a passed-in transaction.
        /// </summary>
        public void DisplayShapeProperties(Shape shape, Action<bool, Transaction> callback, StaticView view, Transaction transaction = null)
        {
            transaction = transaction ?? new Transaction();
            transaction.Edit(shape);

            FormX form = GetShapeProperties(shape, transaction);

            if (view != null)
                GUIUtilities.PositionNewFormBeside(form, view.ShapeBounds(shape, true));

            bool ok = form.ShowModalX();
            if (ok)
                form.WriteToData(transaction);

            callback?.Invoke(ok, transaction);

            if (ok)
                Globals.Root.StoreNewTransaction(transaction);
            else
            {
                if (view != null)
                    view.InvalidateData(transaction.RefreshBounds(), InvalidationBuffer.All, true);

                transaction.Cancel();
                shape.EditorModified();
            }
        }

        /// <summary>
        /// -1 means not yet computed; any later value is cached for the process.
        /// </summary>
        static int g_intNetVersion = -1;

        /// <summary>
        ///  Ues this if you want .net 3.0/3.5
        /// </summary>
        /// <returns></returns>
        internal static int GetNetVersion()
        {
            if (g_intNetVersion >= 0)
                return g_intNetVersion;

            try
            {
                string output;

                //// Get .NET 4.5 and 4.6 versions
                using (var ndpKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("SOFTWARE\\Microsoft\\NET Framework Setup\\NDP\\", false))
                {
                    foreach (string versionKeyName in ndpKey.GetSubKeyNames())
                    {
                        if (versionKeyName.StartsWith("v"))
                        {
                            using (Microsoft.Win32.RegistryKey versionKey = ndpKey.OpenSubKey(versionKeyName))
                            {
                                // Not for client only...
                                string version = (string)versionKey.GetValue("Version", "");
                                if (string.IsNullOrEmpty(version))
                                {
                                    using (Microsoft.Win32.RegistryKey clientKey = versionKey.OpenSubKey("Client", false))
                                    {
                                        if (clientKey == null)
                                            continue;

                                        version = (string)clientKey.GetValue("Version");
                                    }
                                }

                                if (!string.IsNullOrEmpty(version))
                                {
                                    Version versionObj = new Version(version);
                                    int ver = versionObj.Major * 10 + versionObj.Minor;

                                    if (ver > g_intNetVersion)
                                        g_intNetVersion = ver;
                                }
                            }
                        }
                    }
                }

                using (Process process = new Process())
                {
                    process.StartInfo.FileName = "dotnet";
                    process.StartInfo.Arguments = "--list-runtimes"; ;
                    process.StartInfo.RedirectStandardOutput = true;
                    process.StartInfo.UseShellExecute = false;
                    process.StartInfo.CreateNoWindow = true;
                    process.Start();
                    output = process.StandardOutput.ReadToEnd();
                    process.WaitForExit();
                }

                // A line such as "Microsoft.WindowsDesktop.App 6.0.25 [folder]" splits on spaces
                // to give "6.0.25" as split[1], which becomes 60.
                foreach (string line in output.Split(new string[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries))
                {
                    if (line.StartsWith("Microsoft.WindowsDesktop.App"))
                    {
                        string[] split = line.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);

                        if (split.Length > 1)
                        {
                            var version = new Version(split[1]);
                            int ver = version.Major * 10 + version.Minor;
                            if (ver > g_intNetVersion)
                                g_intNetVersion = ver;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                PlatformUtilities.LogSubError(ex);
                g_intNetVersion = Math.Max(g_intNetVersion, 0);
            }
            return g_intNetVersion;
        }

        private static string g_MachineID = "";

        /// <summary>
        /// Reads ProductId from the default registry view and, if it is absent there, from the
        /// 64-bit view, which differs from the default view in a 32-bit process on 64-bit Windows.
        /// Any failure stores "failed", which is then cached and returned like a real ID.
        /// </summary>
        internal static string GetMachineID()
        {
            if (string.IsNullOrEmpty(g_MachineID))
            {
                Microsoft.Win32.RegistryKey computerKey = null;
                try
                {
                    computerKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("SOFTWARE\\Microsoft\\Windows NT\\CurrentVersion", false);

                    if (computerKey?.GetValue("ProductId") == null)
                    {
                        computerKey?.Dispose();
                        computerKey = null;
                        using (Microsoft.Win32.RegistryKey x64View = Microsoft.Win32.RegistryKey.OpenBaseKey(Microsoft.Win32.RegistryHive.LocalMachine, Microsoft.Win32.RegistryView.Registry64))
                            computerKey = x64View.OpenSubKey("SOFTWARE\\Microsoft\\Windows NT\\CurrentVersion", false);
                    }

                    g_MachineID = computerKey.GetValue("ProductId").ToString();
                }
                catch (Exception)
                {
                    g_MachineID = "failed";
                }
                finally
                {
                    if (computerKey != null)
                        computerKey.Dispose();
                }
            }

            return g_MachineID;
        }

        /// <summary>
        /// Runs at most once: it returns if a watcher exists or an earlier attempt failed. The two
        /// tracking collections are created before the watchers, so WrittenSettingsFile has a map
        /// to record into. A constructor failure, such as a missing Activities folder, sets the
        /// static failure flag and is logged.
        /// </summary>
        protected void SetFileSystemWatcher()
        {
            if (m_Watcher != null || g_FileWatcherFailed)
                return;

            try
            {
                m_OurSettingsWrites = new Dictionary<string, DateTime>();
                m_ExternallyChangedFiles = new HashSet<string>();

                m_Watcher = new FileSystemWatcher(ConfigFolder, "*.*")
                {
                    NotifyFilter = NotifyFilters.LastWrite,
                    EnableRaisingEvents = true
                };

                m_WatcherActivities = new FileSystemWatcher(Path.Combine(ConfigFolder, "Activities"), "*.*")
                {
                    NotifyFilter = NotifyFilters.LastWrite,
                    EnableRaisingEvents = true
                };

                m_Watcher.Changed += m_Watcher_Changed;
                m_WatcherActivities.Changed += m_Watcher_Changed;
            }
            catch (Exception ex)
            {
                g_FileWatcherFailed = true;
                LogPermanent.WriteLine($"File watcher failed to start: {ex}");
            }
        }

        /// <summary>
        /// Paths are lower-cased to match the keys WrittenSettingsFile stores. If this process
        /// wrote the file at time t, an event at t+3 s is ignored and one at t+25 s is recorded for
        /// the next check.
        /// </summary>
        private void m_Watcher_Changed(object sender, FileSystemEventArgs e)
        {
            string file = e.FullPath.ToLowerInvariant();

            lock (m_ExternallyChangedFiles)
            {
                if (m_OurSettingsWrites.ContainsKey(file))
                    if (DateTime.Now.Subtract(m_OurSettingsWrites[file]).TotalSeconds < WRITEIGNORETIME)
                        return;

                m_ExternallyChangedFiles.Add(file);
            }
        }

        /// <summary>
        /// Called when we write a file, which prevents the events needing to be raised
        /// </summary>
        /// <param name="file"></param>
        internal void WrittenSettingsFile(string file)
        {
            if (m_OurSettingsWrites == null)
                return;  // oh well, can't do anything about this

            file = file.ToLowerInvariant();
            lock (m_ExternallyChangedFiles)
                m_OurSettingsWrites[file] = DateTime.Now;
        }

        /// <summary>
        /// Measures the gap since the previous call and resets the clock. Calls at 0 s and 45 s
        /// queue nothing; a call at 120 s sees a 75 s gap and queues a check. Steady activity
        /// therefore never triggers a reload; only a return after a minute idle does.
        /// </summary>
        internal void UserActive()
        {
            int secondsPassed = (int)(DateTime.Now - m_LastUserActiveTime).TotalSeconds;
            m_LastUserActiveTime = DateTime.Now;

            if (secondsPassed < INACTIVITYTHRESHOLD || g_FileWatcherFailed)
                return;

            Globals.QueueDelayed(CheckForExternalChanges);
        }

        /// <summary>
        /// Under the lock, each recorded file is matched in turn against a loaded profile, then an
        /// activity config, then the system config. Profiles are reloaded in place and the user
        /// configs reassigned. Changed activities are unloaded and reloaded together after the lock
        /// is released. Any exception is logged and sets the failure flag, after which UserActive
        /// stops queueing checks.
        /// </summary>
        private void CheckForExternalChanges()
        {
            try
            {
                bool profilesChanged = false;
                bool reloadActivites = false;

                lock (m_ExternallyChangedFiles)
                {
                    foreach (string file in m_ExternallyChangedFiles)
                    {
                        Profile profile = Profile.FindProfileLoadedFrom(file);

                        if (profile != null)
                        {
                            Profile.Reload(profile);
                            Config.UserTeacher = Profile.TeacherProfile.Config;
                            Config.UserUser = Profile.CurrentUserProfile.Config;

                            profilesChanged = true;
                        }
                        else
                        {
                            Config config = Activities.FromSourceFile(file);
                            if (config != null)
                            {
                                Activities.Unload(config.Document.ID);
                                reloadActivites = true;
                            }
                            else
                            {
                                // Both sides are lower-cased, because the recorded path was
                                // lower-cased when the event arrived.
                                if (Config.SystemConfig.SourceFile.ToLower() == file)
                                {
                                    Config.SystemConfig = LoadConfig("system.amvcfg", Config.Levels.System);
                                    reloadActivites = true;     // will find config being unloaded, and reload it
                                }
                            }
                        }
                    }

                    // Cleared even for files that matched nothing, so writes to unrelated files in
                    // the watched folders are dropped.
                    m_ExternallyChangedFiles.Clear();
                }

                if (reloadActivites)
                    Activities.EnsureAllActivitiesLoaded();

                // SettingsReloaded is raised only when something was actually reloaded.
                if (profilesChanged || reloadActivites)
                {
                    Log.WriteLine($"Reloaded due to external changes {profilesChanged}/{reloadActivites}");
                    Globals.Notify(Globals.Notifications.SettingsReloaded);
                }
            }
            catch (Exception ex)
            {
                LogPermanent.WriteLine($"CheckForExternalChanges failed: {ex}");
                g_FileWatcherFailed = true;
            }
        }
    }
}
