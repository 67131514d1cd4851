using System;
using System.Collections.Generic;
using System.IO;

namespace Splash
{
    /// <summary>
    /// A package of resources (worksheets, templates or stamps): the index (.splix) describes the package and its documents,
    /// which are stored together in the data file (.splpack) of the same name
    /// </summary>
    public partial class WorksheetList
    {
        public enum ResourceTypes : byte
        {
            Worksheet,
            /// <summary>Documents used as the start of new documents: the worksheets, which the user fills in</summary>
            Templates = Worksheet,
            /// <summary>Images for stamping onto pages</summary>
            Stamps
        }

        public Guid ID = Guid.NewGuid();
        public string Name = "";
        /// <summary>Two letter code of the language of the resources</summary>
        public string Language = "";
        public ResourceTypes ResourceType;
        /// <summary>The licence needed to use the package</summary>
        internal LicenceBlock.Products LicenceProduct = LicenceBlock.Products.NotRequired;
        internal LicenceBlock.FeatureFlags LicenceFlags;
        /// <summary>The software version number of the package</summary>
        public float Version;
        /// <summary>The index file from which this was read (empty for a combined list)</summary>
        public string IndexFile = "";
        /// <summary>The documents in the package (or in all the packages, for the combined list)</summary>
        public readonly List<WorksheetIndex> Entries = new List<WorksheetIndex>();

        /// <summary>Reads the description of the package from the index file</summary>
        public static WorksheetList LoadHeader(string file)
        {
            using (DataReader reader = new DataReader(file, FileMarkers.PackageIndex))
            {
                WorksheetList list = new WorksheetList { IndexFile = file };
                list.ReadHeader(reader);
                return list;
            }
        }

        /// <summary>Reads the index file of a package</summary>
        public static WorksheetList FromIndexFile(string file)
        {
            using (DataReader reader = new DataReader(file, FileMarkers.PackageIndex))
            {
                WorksheetList list = new WorksheetList { IndexFile = file };
                list.ReadHeader(reader);
                list.Entries.AddRange(reader.ReadListCustom(r => WorksheetIndex.Read(r, list)));
                return list;
            }
        }

        private void ReadHeader(DataReader reader)
        {
            ID = reader.ReadGuid();
            Name = reader.ReadString();
            Language = reader.ReadString();
            ResourceType = (ResourceTypes)reader.ReadByte();
            LicenceProduct = (LicenceBlock.Products)reader.ReadInt32();
            LicenceFlags = (LicenceBlock.FeatureFlags)reader.ReadInt32();
            Version = reader.ReadSingle();
        }

        private void WriteHeader(DataWriter writer)
        {
            writer.Write(ID);
            writer.Write(Name);
            writer.Write(Language);
            writer.Write((byte)ResourceType);
            writer.Write((int)LicenceProduct);
            writer.Write((int)LicenceFlags);
            writer.Write(Version);
        }

        /// <summary>Adds the resources of the other package to this (combined) list</summary>
        public void Merge(WorksheetList other)
        {
            Entries.AddRange(other.Entries);
        }

        /// <summary>The data file of the package</summary>
        public string PackageFile => Path.ChangeExtension(IndexFile, ".splpack");
    }
}
