/*
 * Writes the binary data files by first writing a header: the file type byte, the data version, a
 * software version and an optional thumbnail. Callers then write objects and values in order.
 * Objects are written as a type byte followed by whatever their own Save writes through this
 * writer. Lists are written as a count followed by the items.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;

namespace Splash
{
    /// <summary>
    /// Writes the data files read by DataReader: see there for the layout
    /// </summary>
    public partial class DataWriter : BinaryWriter
    {
        public readonly FileMarkers FileType;
        /// <summary>The data version being written; objects write the data which this version contains</summary>
        public readonly int Version;

        /// <summary>
        /// FileMode.Create replaces any existing file, truncating it before the header is written.
        /// </summary>
        public DataWriter(string file, FileMarkers fileType, int minVersionToWrite = -1, MemoryImage thumbnail = null, float softwareVersion = -1)
            : this(new FileStream(file, FileMode.Create, FileAccess.Write), fileType, minVersionToWrite, thumbnail, softwareVersion)
        { }

        /// <param name="minVersionToWrite">The version is at least DEFAULTWRITEVERSION, or this if higher</param>
        /// <param name="softwareVersion">The software version recorded in the header, if not this one</param>
        public DataWriter(Stream stream, FileMarkers fileType, int minVersionToWrite = -1, MemoryImage thumbnail = null, float softwareVersion = -1)
            : base(stream)
        {
            FileType = fileType;
            // The default of -1 yields DEFAULTWRITEVERSION, and a higher minimum raises the
            // version, but it never falls below the default.
            Version = Math.Max(minVersionToWrite, DataUtilities.DEFAULTWRITEVERSION);
            if (Version > DataUtilities.LATESTFILEVERSION)
                throw new ArgumentException("Cannot write data version " + Version);
            Write((byte)fileType);
            Write(Version);
            // A softwareVersion of zero or below means it is derived from the data version.
            Write(softwareVersion > 0 ? softwareVersion : DataUtilities.GetSoftwareVersionFromDataVersion(Version));
            // The thumbnail is preceded by a presence flag, so a null thumbnail writes only false.
            WriteOptionalMemoryImage(thumbnail);
        }

        #region Objects
        /// <summary>Writes the object's type byte and then its data (or just a null marker)</summary>
        public void Write(Datum datum)
        {
            if (datum == null)
            {
                // A null datum takes one byte, the Null marker, with no ID or data after it.
                Write((byte)FileMarkers.Null);
                return;
            }
            Write(datum.TypeByte);
            datum.Save(this);
        }

        public void WriteDatumList<T>(IList<T> list) where T : Datum
        {
            // Null entries are still counted, since each is written as a Null marker.
            Write(list.Count);
            foreach (T datum in list)
                Write(datum);
        }
        #endregion

        #region Values
        public void WriteByte(byte value) => Write(value);

        /// <summary>
        /// BinaryWriter.Write(byte[]) adds no length prefix, so this writes just the 16 bytes of
        /// the Guid.
        /// </summary>
        public void Write(Guid value) => Write(value.ToByteArray());

        public void Write(PointF point)
        {
            Write(point.X);
            Write(point.Y);
        }

        public void Write(SizeF size)
        {
            Write(size.Width);
            Write(size.Height);
        }

        public void Write(RectangleF rectangle)
        {
            Write(rectangle.X);
            Write(rectangle.Y);
            Write(rectangle.Width);
            Write(rectangle.Height);
        }

        /// <summary>
        /// Stored as one 32-bit ARGB value, which keeps the alpha.
        /// </summary>
        public void Write(Color colour) => Write(colour.ToArgb());

        public void WriteOptionalString(string text)
        {
            // The flag distinguishes null from an empty string, which the plain length-prefixed
            // string Write cannot.
            Write(text != null);
            if (text != null)
                Write(text);
        }

        /// <summary>A string which may be null</summary>
        public void WriteBufferedString(string text) => WriteOptionalString(text);

        public void WriteOptionalMemoryImage(MemoryImage image)
        {
            Write(image != null);
            image?.Save(this);
        }

        public void WriteListCustom<T>(IEnumerable<T> list, Action<DataWriter, T> write)
        {
            // Building the list enumerates the sequence once and gives the count, which must be
            // written before the items.
            List<T> items = list.ToList();
            Write(items.Count);
            foreach (T item in items)
                write(this, item);
        }

        public void Write(IEnumerable<string> list) => WriteListCustom(list, (w, s) => w.Write(s));

        public void Write(IEnumerable<int> list) => WriteListCustom(list, (w, i) => w.Write(i));

        public void Write(IEnumerable<PointF> list) => WriteListCustom(list, (w, p) => w.Write(p));
        #endregion
    }
}
