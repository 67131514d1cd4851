using System.IO;

namespace Splash
{
    public partial class DataWriter
    {
        private DataWriter(Stream stream, FileMarkers fileType, int version)
            : base(stream)
        {
            FileType = fileType;
            Version = version;
            Write((byte)fileType);
            Write(Version);
            Write(DataUtilities.GetSoftwareVersionFromDataVersion(Version));
            WriteOptionalMemoryImage(null);
        }

        /// <summary>A writer of exactly the data version given, which may be older than DEFAULTWRITEVERSION (e.g. LASTVERSION2, read by the previous software)</summary>
        public static DataWriter ForVersion(Stream stream, FileMarkers fileType, int version)
        {
            if (version < DataUtilities.MINIMUMSUPPORTEDVERSION || version > DataUtilities.LATESTFILEVERSION)
                throw new System.ArgumentException("Cannot write data version " + version);
            return new DataWriter(stream, fileType, version);
        }
    }
}
