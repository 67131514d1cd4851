using System;

namespace Splash
{
    /// <summary>
    /// One document in a package of resources: where its data is within the package's data file (.splpack).  At Offset
    /// the data file holds the length of the document's data, which follows it
    /// </summary>
    public class WorksheetIndex
    {
        /// <summary>The package which holds the document</summary>
        public WorksheetList FromList;
        /// <summary>The ID of the document</summary>
        public Guid ID;
        public string Name = "";
        /// <summary>The folder in which the document is shown to the user (relative to the resources; empty for the top level)</summary>
        public string Folder = "";
        public int Offset;
        public int Length;

        /// <summary>Raised when the user's own saved copy of this worksheet (see RootApplication.CurrentUserShadowWorksheetFile) changes</summary>
        public event Action ShadowFileChanged;

        public void OnShadowFileChanged()
        {
            ShadowFileChanged?.Invoke();
        }

        internal static WorksheetIndex Read(DataReader reader, WorksheetList list)
        {
            return new WorksheetIndex { FromList = list, ID = reader.ReadGuid(), Name = reader.ReadString(), Folder = reader.ReadString(), Offset = reader.ReadInt32(), Length = reader.ReadInt32() };
        }

        internal void Write(DataWriter writer)
        {
            writer.Write(ID);
            writer.Write(Name);
            writer.Write(Folder);
            writer.Write(Offset);
            writer.Write(Length);
        }

        /// <summary>Reads the document from the package, as a new document derived from this worksheet.  The package's licence is required</summary>
        public Document OpenDocument()
        {
            if (!Licence.HasLicence(FromList.LicenceProduct, FromList.LicenceFlags))
                throw new UserException(Strings.Item("Resource_Licence_Required", LicenceBlock.ProductName(FromList.LicenceProduct)));
            using (DataReader reader = new DataReader(new PackageStream(this), FileMarkers.Document))
            {
                Document document = Document.FromReader(reader);
                document.UpdateReferencesObjectsCreated(document, reader);
                document.DerivedFromWorksheet = true;
                document.OriginalWorksheetIndex = this;
                document.Changed = false;
                return document;
            }
        }
    }
}
