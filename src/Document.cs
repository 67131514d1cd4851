using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace Splash
{
    /// <summary>
    /// A document: its pages, the settings which it carries (UserSettings apply to users; BothSettings to users and teacher),
    /// the images shared by its shapes, and its undo history.  The settings files and custom palettes are also documents
    /// (with no pages)
    /// </summary>
    public partial class Document : Datum
    {
        public enum ProtectionModes
        {
            /// <summary>Shapes can be changed freely</summary>
            Disabled,
            /// <summary>Shapes can only be changed as their protection options allow</summary>
            Enabled,
            /// <summary>Existing shapes are protected, but new ones can be added</summary>
            Existing,
            Unprotected = Disabled,
            Protected = Enabled
        }

        /// <summary>Information about an activity (when the document defines one)</summary>
        public class DocumentInfo
        {
            public string AgeRange = "";
            public string SubjectName = "";
            public string Topic = "";
            public DocumentStatus UserFlag;

            [Flags]
            public enum DocumentStatus : byte
            {
                None = 0,
                Incomplete = 1,
                RequiresKeyboard = 2,
                RequiresMouse = 4
            }

            public void Write(DataWriter writer)
            {
                writer.Write(AgeRange);
                writer.Write(SubjectName);
                writer.Write(Topic);
                writer.Write((byte)UserFlag);
            }

            public static DocumentInfo Read(DataReader reader)
            {
                return new DocumentInfo { AgeRange = reader.ReadString(), SubjectName = reader.ReadString(), Topic = reader.ReadString(), UserFlag = (DocumentStatus)reader.ReadByte() };
            }
        }

        private List<Page> m_Pages = new List<Page>();
        private readonly DatumList m_SharedResources = new DatumList();

        public Guid ActivityID = Guid.Empty;
        public string Filename = "";
        /// <summary>Name shown for a document which has not been saved (or to override the file name)</summary>
        public string DisplayName = "";
        public string Name = "";
        public bool Changed;
        public Config UserSettings;
        public Config BothSettings;
        public DocumentInfo Info = new DocumentInfo();
        public int CurrentPage;
        /// <summary>Millimetres per pixel at 100% zoom</summary>
        public float ApproxUnitScale = 25.4f / GraphicsUtilities.SystemDPI;
        public Shape.SnapModes SnapMode = Shape.SnapModes.Off;
        public ProtectionModes ProtectionMode = ProtectionModes.Disabled;
        /// <summary>Hash of the password needed to change the protection (empty if none)</summary>
        public string Password = "";
        /// <summary>If set, the user may only see this page</summary>
        public int? OnlyPage;
        public Shape.LineStyleC InitialLineStyle;

        /// <summary>The transactions which can be undone (the last is the most recent) and redone; not saved</summary>
        public readonly List<Transaction> UndoTransactions = new List<Transaction>();
        public readonly List<Transaction> RedoTransactions = new List<Transaction>();

        /// <summary>The settings which contain this document, if it is a custom palette</summary>
        public Config PaletteWithin;
        /// <summary>The name of the palette, if this is a custom palette</summary>
        public string PaletteDescription = "";

        /// <summary>The level of the config being loaded, for old files which did not record it</summary>
        public static Config.Levels ConfigLevelHint = Config.Levels._Unknown;

        /// <summary>Used to name new documents: Untitled 1, Untitled 2...</summary>
        public static int NextUntitledIndex = 1;

        public const string LoadFilter = "Splash!|*.splash;*.splat;*.pdf|All files|*.*";

        /// <summary>Only for loading</summary>
        internal Document()
        { }

        /// <param name="noPages">True for a document holding only settings (or a palette); otherwise the document has one blank page</param>
        public Document(bool noPages)
        {
            if (!noPages)
                m_Pages.Add(new Page());
        }

        public override byte TypeByte => (byte)FileMarkers.Document;

        #region Pages
        public IEnumerable<Page> Pages => m_Pages;
        public int Count => m_Pages.Count;

        public Page Page(int index) => index >= 0 && index < m_Pages.Count ? m_Pages[index] : null;

        public int IndexOf(Page page) => m_Pages.IndexOf(page);

        public void AddPage(Page page, Transaction transaction, int index = -1)
        {
            transaction?.Edit(this);
            if (index < 0 || index > m_Pages.Count)
                m_Pages.Add(page);
            else
                m_Pages.Insert(index, page);
            Changed = true;
        }

        public void DeletePage(int index, Transaction transaction)
        {
            transaction?.Edit(this);
            transaction?.Delete(m_Pages[index]);
            m_Pages.RemoveAt(index);
            if (CurrentPage >= m_Pages.Count)
                CurrentPage = Math.Max(0, m_Pages.Count - 1);
            Changed = true;
        }

        public void MovePage(int from, int to, Transaction transaction)
        {
            transaction?.Edit(this);
            Page page = m_Pages[from];
            m_Pages.RemoveAt(from);
            m_Pages.Insert(to > from ? to - 1 : to, page);
            Changed = true;
        }

        /// <summary>False if the user may not view the page (see OnlyPage); the index may be that of a page about to be added at the end</summary>
        public bool PageAccessible(int index)
        {
            if (index < 0)
                return false;
            return !OnlyPage.HasValue || OnlyPage.Value == index;
        }

        public bool IsEmpty => m_Pages.All(page => page.IsEmpty);

        /// <summary>Finds the shape with the ID on any page</summary>
        public Shape FindShape(Guid id)
        {
            foreach (Page page in m_Pages)
            {
                Shape shape = page.FindShape(id);
                if (shape != null)
                    return shape;
            }
            return null;
        }
        #endregion

        #region Settings
        public bool IsPaletteWithin => PaletteWithin != null;

        /// <summary>The user settings of this document, creating them if there are none</summary>
        public Config GetCreateUserSettings(Transaction transaction = null)
        {
            if (UserSettings == null)
            {
                transaction?.Edit(this);
                UserSettings = new Config { Document = this };
            }
            return UserSettings;
        }

        public Config GetCreateBothSettings(Transaction transaction = null)
        {
            if (BothSettings == null)
            {
                transaction?.Edit(this);
                BothSettings = new Config { Document = this };
            }
            return BothSettings;
        }

        /// <summary>Records that the references within this document are already up to date (so that loading need not update them)</summary>
        public void MarkReferencesUpdated()
        {
            m_ReferencesUpdated = true;
        }

        private bool m_ReferencesUpdated;

        /// <summary>Sets the grid and snapping of new pages from the settings of the current activity</summary>
        public void SetDefaultGridAndSnapFromActivity()
        {
            AppliedConfig config = Globals.Root.GenerateAppliedConfig(Globals.Root.User, this);
            string paper = config.ReadString(Config.Paper);
            if (!string.IsNullOrEmpty(paper) && Enum.TryParse(paper, out Paper.Papers type))
                foreach (Page page in m_Pages)
                    page.Paper = Splash.Paper.CreateNew(type, page.Paper);
            SnapMode = config.ReadEnum(Config.Default_Snap, SnapMode);
        }

        public bool ProtectionEnabled => ProtectionMode != ProtectionModes.Disabled;

        /// <summary>The hash of a password, as stored</summary>
        public static string HashPassword(string password)
        {
            using (MD5 md5 = MD5.Create())
                return Convert.ToBase64String(md5.ComputeHash(Encoding.UTF8.GetBytes(password ?? "")));
        }
        #endregion

        #region Shared resources
        public SharedImage FindSharedImage(Guid id) => m_SharedResources.TryGetValue(id, out Datum image) ? image as SharedImage : null;

        /// <summary>Adds the image to the document, unless an identical one is already there (which is returned instead)</summary>
        public SharedImage AddSharedResource(SharedImage image)
        {
            if (image == null)
                return null;
            SharedImage existing = m_SharedResources.Values.OfType<SharedImage>().FirstOrDefault(shared => shared == image || shared.IdenticalTo(image));
            if (existing != null)
                return existing;
            m_SharedResources.Add(image);
            return image;
        }

        public SharedImage AddSharedBitmapFromMemoryImage(MemoryImage image) => AddSharedResource(new SharedImage(image));
        #endregion

        #region Files
        /// <summary>The file name with the given extension (or a name made from the display name if the document has no file)</summary>
        public string FilenameWithExtension(string extension)
        {
            string name = string.IsNullOrEmpty(Filename) ? (string.IsNullOrEmpty(DisplayName) ? Strings.Item("Untitled") : DisplayName) : Filename;
            return Path.ChangeExtension(name, extension);
        }

        public static Document FromReader(DataReader reader)
        {
            return (Document)reader.ReadData(FileMarkers.Document);
        }

        /// <summary>Loads a document file</summary>
        public static Document FromFile(string file)
        {
            using (DataReader reader = new DataReader(file, FileMarkers.Document))
            {
                Document document = FromReader(reader);
                document.UpdateReferencesObjectsCreated(document, reader);
                document.Filename = file;
                document.Changed = false;
                return document;
            }
        }

        /// <summary>Saves the document to the file (as a document of the current data version)</summary>
        public void SaveFile(string file)
        {
            using (DataWriter writer = new DataWriter(file, FileMarkers.Document, GetMinVersionToWrite()))
                writer.Write(this);
            Changed = false;
        }

        public override void Load(DataReader reader)
        {
            base.Load(reader);
            ActivityID = reader.ReadGuid();
            Name = reader.ReadString();
            PaletteDescription = reader.ReadString();
            ApproxUnitScale = reader.ReadSingle();
            SnapMode = (Shape.SnapModes)reader.ReadByte();
            ProtectionMode = (ProtectionModes)reader.ReadByte();
            Password = reader.ReadString();
            int onlyPage = reader.ReadInt32();
            OnlyPage = onlyPage >= 0 ? onlyPage : (int?)null;
            CurrentPage = reader.ReadInt32();
            Info = DocumentInfo.Read(reader);
            m_SharedResources.Clear();
            m_SharedResources.Add(reader.ReadDataList(FileMarkers.Undetermined));
            m_Pages = reader.ReadDataList(FileMarkers.Page).Cast<Page>().ToList();
            UserSettings = (Config)reader.ReadData(FileMarkers.Config);
            BothSettings = (Config)reader.ReadData(FileMarkers.Config);
            if (UserSettings != null)
                UserSettings.Document = this;
            if (BothSettings != null)
                BothSettings.Document = this;
            if (reader.ReadBoolean())
                InitialLineStyle = Shape.LineStyleC.Read(reader);
            Changed = false;
        }

        public override void Save(DataWriter writer)
        {
            base.Save(writer);
            writer.Write(ActivityID);
            writer.Write(Name ?? "");
            writer.Write(PaletteDescription ?? "");
            writer.Write(ApproxUnitScale);
            writer.Write((byte)SnapMode);
            writer.Write((byte)ProtectionMode);
            writer.Write(Password ?? "");
            writer.Write(OnlyPage ?? -1);
            writer.Write(CurrentPage);
            Info.Write(writer);
            writer.WriteDatumList(m_SharedResources.Values.ToList());
            writer.WriteDatumList(m_Pages);
            writer.Write(UserSettings);
            writer.Write(BothSettings);
            writer.Write(InitialLineStyle != null);
            InitialLineStyle?.Write(writer);
        }

        public override void UpdateReferencesObjectsCreated(Document document, DataReader reader)
        {
            if (m_ReferencesUpdated)
                return;
            base.UpdateReferencesObjectsCreated(document, reader);
            foreach (Page page in m_Pages)
                page.UpdateReferencesObjectsCreated(document, reader);
            UserSettings?.UpdateReferencesObjectsCreated(document, reader);
            BothSettings?.UpdateReferencesObjectsCreated(document, reader);
        }

        public override void UpdateReferencesIDsChanged(Mapping mapID, Document document)
        {
            base.UpdateReferencesIDsChanged(mapID, document);
            foreach (Page page in m_Pages)
                page.UpdateReferencesIDsChanged(mapID, document);
        }

        public override void Iterate(DatumFunction fn)
        {
            base.Iterate(fn);
            foreach (Page page in m_Pages)
                page.Iterate(fn);
            UserSettings?.Iterate(fn);
            BothSettings?.Iterate(fn);
        }

        public override void CopyFrom(Datum other, CopyDepth depth, Mapping mapID)
        {
            base.CopyFrom(other, depth, mapID);
            Document document = (Document)other;
            ActivityID = document.ActivityID;
            Name = document.Name;
            PaletteDescription = document.PaletteDescription;
            ApproxUnitScale = document.ApproxUnitScale;
            SnapMode = document.SnapMode;
            ProtectionMode = document.ProtectionMode;
            Password = document.Password;
            OnlyPage = document.OnlyPage;
            CurrentPage = document.CurrentPage;
            Info = document.Info;
            InitialLineStyle = document.InitialLineStyle;
            m_SharedResources.Clear();
            m_SharedResources.Add(document.m_SharedResources.Values);
            if (depth >= CopyDepth.Shapes && depth != CopyDepth.Undo)
                m_Pages = document.m_Pages.Select(page => (Page)page.Clone(mapID)).ToList();
            else
                m_Pages = new List<Page>(document.m_Pages);
            UserSettings = CopySettings(document.UserSettings, depth, mapID);
            BothSettings = CopySettings(document.BothSettings, depth, mapID);
        }

        private Config CopySettings(Config settings, CopyDepth depth, Mapping mapID)
        {
            if (settings == null)
                return null;
            Config copy = new Config { Document = this };
            copy.CopyFrom(settings, depth, mapID);
            if (mapID == null || mapID.Ignored)
                copy.ID = settings.ID;
            return copy;
        }

        public override int GetMinVersionToWrite()
        {
            int version = base.GetMinVersionToWrite();
            foreach (Page page in m_Pages)
                version = Math.Max(version, page.GetMinVersionToWrite());
            if (UserSettings != null)
                version = Math.Max(version, UserSettings.GetMinVersionToWrite());
            if (BothSettings != null)
                version = Math.Max(version, BothSettings.GetMinVersionToWrite());
            return version;
        }
        #endregion
    }
}
