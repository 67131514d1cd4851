using System;
using System.IO;
using System.Linq;

namespace Splash
{
    /// <summary>
    /// A document of the resource packages (an entry of Globals.Root.CombinedResources), within a StartResourceFolder.  Once
    /// the user has saved their own copy (the shadow file) that copy is opened instead
    /// </summary>
    public class StartResource : StartItem
    {
        /// <summary>The entry of the resources (null if the package which held it is no longer loaded)</summary>
        public readonly WorksheetIndex Index;
        private readonly Guid m_ID;
        private bool m_HasShadow;

        public StartResource(WorksheetIndex index, StartPage parent)
            : base(Representations.Default, parent)
        {
            Index = index;
            m_ID = index.ID;
            Auto = true;
            Index.ShadowFileChanged += ShadowFileChanged;
            ShadowFileChanged();
        }

        public StartResource(DataReader reader, StartPage parent)
            : base(reader, parent)
        {
            m_ID = reader.ReadGuid();
            Index = Globals.Root.CombinedResources?.Entries.FirstOrDefault(entry => entry.ID.Equals(m_ID));
            Auto = true;
            if (Index != null)
                Index.ShadowFileChanged += ShadowFileChanged;
            // the users are still being read, so the shadow file is checked once they are loaded (see Profile.InitialiseUsers)
        }

        public override Types Type => Types.Resource;

        public override string Text
        {
            get { return Index?.Name ?? ""; }
            set { }
        }

        public override void Save(DataWriter writer)
        {
            base.Save(writer);
            writer.Write(m_ID);
        }

        /// <summary>The file in which the current user's own copy of the document is saved</summary>
        private string ShadowFile => Path.Combine(Globals.Root.CurrentUserShadowWorksheetPath(), m_ID + ".splash");

        /// <summary>True if the user has their own copy of the document (as last checked)</summary>
        public bool HasShadow => m_HasShadow;

        /// <summary>Checks again whether the user has their own copy (which may have been saved or deleted)</summary>
        public void ShadowFileChanged()
        {
            m_HasShadow = File.Exists(ShadowFile);
        }

        /// <summary>Opens the user's own copy if there is one, else a new document from the resource; null if it cannot be opened</summary>
        public Document OpenDocument()
        {
            if (Index == null)
                return null;
            if (!m_HasShadow)
                return Index.OpenDocument();
            Document document = Document.FromFile(ShadowFile);
            document.DerivedFromWorksheet = true;
            document.OriginalWorksheetIndex = Index;
            return document;
        }
    }
}
