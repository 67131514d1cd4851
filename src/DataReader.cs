using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;

namespace Splash
{
    /// <summary>
    /// The kinds of data file, written at the start of each file, and also the type bytes of the data objects which are
    /// not shapes (shapes use their Shape.Shapes code)
    /// </summary>
    public enum FileMarkers : byte
    {
        /// <summary>Written in place of an object which is null</summary>
        Null = 0,
        /// <summary>Used when reading: the type is not known in advance</summary>
        Undetermined = 200,
        Document = 201,
        Page = 202,
        SharedImage = 210,
        Profile = 203,
        ButtonStyle = 204,
        ConfigDocumentFile = 205,
        Delta = 206,
        SketchItem = 207,
        CacheFont = 208,
        FontIdentificationPDF = 209,
        PackageIndex = 211,
        PlainPaper = 230,
        NoPaper = 231,
        IsometricPaper = 232,
        GraphPaper = 233,
        Config = 237,
        ShapeFolder = 238,
        PaletteShape = 242,
    }

    /// <summary>
    /// Reads the data files written by DataWriter.  A file starts with its FileMarkers type, the data version
    /// and the software version which wrote it; objects are written as their type byte followed by their own data
    /// </summary>
    public class DataReader : BinaryReader
    {
        public readonly FileMarkers FileType;
        public readonly int Version;
        public readonly float SoftwareVersion;
        public readonly MemoryImage Thumbnail;

        public DataReader(string file, FileMarkers expected)
            : this(new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.Read), expected)
        { }

        public DataReader(Stream stream, FileMarkers expected)
            : base(stream)
        {
            FileType = (FileMarkers)ReadByte();
            Version = ReadInt32();
            SoftwareVersion = ReadSingle();
            if (expected != FileMarkers.Undetermined && FileType != expected)
                throw new IOException("Invalid file: expected " + expected + " but found " + FileType);
            if (Version > DataUtilities.LATESTFILEVERSION)
                throw new FileTooNewException("Data version " + Version + " is newer than this software can read");
            if (Version < DataUtilities.MINIMUMSUPPORTEDVERSION)
                throw new InvalidDataException("Data version " + Version + " is too old to be read");
            Thumbnail = ReadOptionalMemoryImage();
        }

        #region Objects
        /// <summary>Reads an object written by DataWriter.Write(Datum); returns null if null was written</summary>
        public Datum ReadData(FileMarkers expected)
        {
            byte type = ReadByte();
            if (type == (byte)FileMarkers.Null)
                return null;
            if (expected != FileMarkers.Undetermined && type != (byte)expected)
                throw new InvalidDataException("Expected " + expected + " but found data type " + type);
            Datum datum = CreateDatum(type);
            datum.Load(this);
            return datum;
        }

        public List<Datum> ReadDataList(FileMarkers expected)
        {
            int count = ReadInt32();
            List<Datum> list = new List<Datum>(count);
            for (int i = 0; i < count; i++)
                list.Add(ReadData(expected));
            return list;
        }

        public List<Shape> ReadShapeList()
        {
            return ReadDataList(FileMarkers.Undetermined).Cast<Shape>().ToList();
        }

        /// <summary>Creates the empty object for the type byte, ready to load</summary>
        private static Datum CreateDatum(byte type)
        {
            switch ((FileMarkers)type)
            {
                case FileMarkers.Document: return new Document();
                case FileMarkers.Page: return new Page();
                case FileMarkers.Profile: return new Profile();
                case FileMarkers.ButtonStyle: return new ButtonStyle();
                case FileMarkers.Config: return new Config();
                case FileMarkers.SharedImage: return new SharedImage();
                case FileMarkers.ShapeFolder: return new Config.ShapeFolder();
                case FileMarkers.PaletteShape: return new Config.PaletteShape();
                case FileMarkers.PlainPaper: return Paper.CreateNew(Paper.Papers.Plain, null);
                case FileMarkers.NoPaper: return Paper.CreateNew(Paper.Papers.NoPaper, null);
                case FileMarkers.GraphPaper: return Paper.CreateNew(Paper.Papers.Graph, null);
                case FileMarkers.IsometricPaper: return Paper.CreateNew(Paper.Papers.Isometric, null);
            }
            if (type < (byte)FileMarkers.Undetermined)
                return Shape.CreateShape((Shape.Shapes)type);
            throw new InvalidDataException("Unknown data type: " + type);
        }
        #endregion

        #region Values
        public Guid ReadGuid() => new Guid(ReadBytes(16));

        public PointF ReadPointF() => new PointF(ReadSingle(), ReadSingle());

        public SizeF ReadSizeF() => new SizeF(ReadSingle(), ReadSingle());

        public RectangleF ReadRectangleF() => new RectangleF(ReadSingle(), ReadSingle(), ReadSingle(), ReadSingle());

        public Color ReadColour() => Color.FromArgb(ReadInt32());

        public string ReadOptionalString() => ReadBoolean() ? ReadString() : null;

        /// <summary>A string which may be null</summary>
        public string ReadBufferedString() => ReadOptionalString();

        public MemoryImage ReadOptionalMemoryImage() => ReadBoolean() ? new MemoryImage(this) : null;

        public List<T> ReadListCustom<T>(Func<DataReader, T> read)
        {
            int count = ReadInt32();
            List<T> list = new List<T>(count);
            for (int i = 0; i < count; i++)
                list.Add(read(this));
            return list;
        }

        public List<string> ReadListString() => ReadListCustom(r => r.ReadString());

        public List<int> ReadListInteger() => ReadListCustom(r => r.ReadInt32());

        public List<PointF> ReadListPoints() => ReadListCustom(r => r.ReadPointF());
        #endregion
    }
}
