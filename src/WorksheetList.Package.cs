using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Splash
{
    public partial class WorksheetList
    {
        /// <summary>Set by ScanFolder: true if the ID of a document in the package is already used by another package</summary>
        public static bool ExternalIDClash;

        /// <summary>
        /// Creates the package from the documents in the folder and its subfolders: writes the index file and the data file of
        /// the same name (PackageFile)
        /// </summary>
        /// <param name="changeIDsExternal">True to give a new ID to each document whose ID is used by another package</param>
        /// <param name="includeName">True if the name of the package is the top level folder in which its documents are shown</param>
        /// <param name="age">The age range of the documents which give none (a folder named "Age ..." gives it for the documents within)</param>
        public void ScanFolder(string folder, string indexFile, bool changeIDsExternal, bool includeName, string age)
        {
            ExternalIDClash = false;
            IndexFile = indexFile;
            Entries.Clear();
            HashSet<Guid> external = new HashSet<Guid>(Globals.Root.CombinedResources.Entries.Where(entry => entry.FromList.ID != ID).Select(entry => entry.ID));
            using (FileStream data = new FileStream(PackageFile, FileMode.Create, FileAccess.Write))
                AddFolder(folder, includeName ? Name : "", age, data, external, changeIDsExternal);
            using (DataWriter writer = new DataWriter(indexFile, FileMarkers.PackageIndex))
            {
                WriteHeader(writer);
                writer.WriteListCustom(Entries, (w, entry) => entry.Write(w));
            }
        }

        private void AddFolder(string folder, string shownFolder, string age, FileStream data, HashSet<Guid> external, bool changeIDsExternal)
        {
            foreach (string file in Directory.GetFiles(folder).OrderBy(file => file))
            {
                string extension = Path.GetExtension(file).ToLower();
                if (extension != ".splash" && extension != ".splat")
                    continue;
                Document document = Document.FromFile(file);
                if (string.IsNullOrEmpty(document.Info.AgeRange))
                    document.Info.AgeRange = age;
                if (external.Contains(document.ID))
                {
                    if (changeIDsExternal)
                        document.ID = Guid.NewGuid();
                    else
                        ExternalIDClash = true;
                }
                // copies of a document within the package must still be told apart
                while (Entries.Any(entry => entry.ID == document.ID))
                    document.ID = Guid.NewGuid();

                byte[] bytes;
                using (MemoryStream buffer = new MemoryStream())
                {
                    using (DataWriter writer = new DataWriter(buffer, FileMarkers.Document, document.GetMinVersionToWrite()))
                        writer.Write(document);
                    bytes = buffer.ToArray();
                }
                Entries.Add(new WorksheetIndex { FromList = this, ID = document.ID, Name = Path.GetFileNameWithoutExtension(file), Folder = shownFolder, Offset = (int)data.Position, Length = bytes.Length });
                data.Write(BitConverter.GetBytes(bytes.Length), 0, 4);
                data.Write(bytes, 0, bytes.Length);
            }

            foreach (string subfolder in Directory.GetDirectories(folder).OrderBy(subfolder => subfolder))
            {
                string name = Path.GetFileName(subfolder);
                AddFolder(subfolder, Path.Combine(shownFolder, name), name.ToLower().StartsWith("age ") ? name.Substring(4) : age, data, external, changeIDsExternal);
            }
        }
    }
}
