/*
 * Reads a TrueType or OpenType font file into a directory of tables that parse lazily into per-tag
 * objects, or builds a new OpenType font around CFF outline data, then writes the result back out
 * as bytes. All reading and writing goes through the shared Data buffer and Position cursor. Each
 * Table entry creates its parsed object on first access, chosen by tag, and restores the cursor
 * afterwards. Tables find each other through TableIndex: hmtx needs hhea and maxp, loca needs head
 * and maxp, and OS/2 and hhea need head, cmap and hmtx. Constructed tables must therefore be added
 * in dependency order. WriteToMemory writes each table's data, then the directory, then the
 * whole-file checksum adjustment inside head; the cmap helpers move selected character codes to
 * new codes and record each move in RemapForRender.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Diagnostics;
using System.Drawing;
using Splash.PDF.Fonts;

namespace Splash.PDF.Fonts
{

    /// <summary>
    /// Parses and Generates TTF structures that can be embedded with PDF 
    /// (Per PDF32000_2008 section 5.8)
    /// Implemented modules are as needed.
    /// </summary>
    /// <remarks>
    /// Reference:
    /// https://developer.apple.com/fonts/TrueType-Reference-Manual/RM06/Chap6.html
    /// Microsoft's is also similar 
    /// </remarks>
    public class TTF : FontProgram
    {
        #region Constructors

        /// <summary>
        /// Read true-type file from File path
        /// </summary>
        /// <param name="File"></param>
        public TTF(string File)
        {
            // Marks the tables as readable from Data. Table.Parse throws when this is false, so
            // only file-based fonts can parse lazily. Parse must be called after construction
            // before any table is used.
            FromTTF = true;
            // The whole file is held in memory, and every table reads by absolute offset into this
            // array. Position 0 is the start of the sfnt header, which Parse reads first.
            Data = System.IO.File.ReadAllBytes(File);
            Position = 0;
            DebugName = System.IO.Path.GetFileName(File);
        }

        /// <summary>
        /// Read true-type file from memory
        /// </summary>
        public TTF(byte[] data, string debugName)
        {
            FromTTF = true;
            this.Data = data;
            Position = 0;
            // A null name becomes "?", so diagnostic text that includes DebugName always has a
            // value.
            this.DebugName = debugName ?? "?";
        }

        /// <summary>
        /// Create an OpenType font around CFF data, with the tables that Windows needs to load it
        /// </summary>
        /// <param name="CFF">The parsed CFF font program</param>
        /// <param name="PDFEncoding">Character codes to glyph names, or null to use the CFF's own encoding</param>
        /// <param name="name">Family, full and PostScript name of the font</param>
        /// <param name="PDFContainer">The PDF font, for the Unicode values of unprintable codes</param>
        internal TTF(CFFProgram CFF, NameEncoding PDFEncoding, string name, PDFFont PDFContainer)
        {
            // With FromTTF false, every table must be added already parsed. A table that has to be
            // read lazily would throw, because there are no file bytes behind it.
            FromTTF = false;
            DebugName = name;
            // Starts with an empty buffer. WriteToMemory later allocates the output, so nothing
            // here is ever read back from Data.
            Data = new byte[0];
            Tables = new List<Table>();
            TableIndex = new Dictionary<string, Table>();
            sfntVersion = 0x4F54544F;   // 'OTTO'

            // Construction order is required. maxp comes first because the hmtx constructor asks
            // GetNumberGlyphs for the glyph count. head comes before hhea and OS/2, which read its
            // bounding box. hmtx comes before hhea, which takes the maximum width and minimum
            // bearing from it. cmap comes before OS/2, which reads Platform3Range.
            AddConstructedTable(new maxpTable(this, CFF.GlyphCount(0)));
            AddConstructedTable(new headTable(this, CFF));
            _hmtx = new hmtxTable(this, CFF);
            AddConstructedTable(_hmtx);
            AddConstructedTable(new hheaTable(this));
            _cmap = new cmapTable(this, CFF, PDFEncoding);
            AddConstructedTable(_cmap);
            AddConstructedTable(new OS_2Table(this, CFF));
            AddConstructedTable(new postTable(this));
            // The name table starts with only a Windows/1/1033 PostScript record. SetName keeps
            // Windows records with encoding 1, so this record survives its removal step.
            // EnsureMinimumNames then fills in the subfamily and unique identifier, using this
            // record as its source. The table must be added before SetName, which looks it up
            // through TableIndex.
            var names = new nameTable(this);
            names.AddString((ushort)nameTable.NameRecord.StandardIDs.PostscriptName, name);
            AddConstructedTable(names);
            SetName(name);
            names.EnsureMinimumNames();
            // CFF.WriteAll produces the outline program's bytes, and the 'CFF ' table stores them
            // verbatim.
            AddConstructedTable(new CFFTable(this, CFF.WriteAll()));

            // Runs after every table exists. OS/2 has already taken usFirstCharIndex and
            // usLastCharIndex from cmap in its constructor, so blocks appended by the remap below
            // are not counted in those two fields.
            _cmap.EnsureWindowsRecord();
            _cmap.RemapUnprintableCharacters(PDFContainer);
            Parsed = true;
        }

        #endregion

		

        #region True Type data abstractification layer

         /// <summary>
        /// Parse the font into useful data bits
        /// </summary>
        /// <exception cref="System.NotImplementedException" />
        public override void Parse()
        {

            // Reads the 12-byte offset table at Position 0. searchRange, entrySelector and
            // rangeShift are discarded because WriteToMemory recomputes them from the table count.
            sfntVersion = ReadUInt32();
            ushort numTables = ReadUInt16();
            ReadUInt16();   // searchRange
            ReadUInt16();   // entrySelector
            ReadUInt16();   // rangeShift
            // Builds Tables and TableIndex from the 16-byte directory records. A repeated tag
            // makes the dictionary insert throw.
            ReadTableRecords(numTables);

            // Forces every table to parse in directory order. A table that needs another (hmtx
            // needs hhea and maxp, loca needs head) parses it on demand through TableIndex.
            // Because Table.Parse restores the cursor, directory order does not matter. Exceptions
            // from any table (unsupported post version, non-zero name format, out-of-range data)
            // propagate out of Parse.
            foreach (Table t in Tables)
            {
                // Will be parsed when accessing t.Parsed
                object dummy = t.Parsed;
            }

            // An hmtx table is required; without one this lookup throws KeyNotFoundException. cmap
            // is optional, and _cmap stays null when it is absent.
            _hmtx = (hmtxTable)this.TableIndex["hmtx"].Parsed;

            if (TableIndex.ContainsKey("cmap"))
            {
                _cmap = (cmapTable)  TableIndex["cmap"].Parsed;
            }

            Parsed = true;

        }

        /// <summary>
        /// Defaults to 1000 until a head table is read or constructed; both head constructors copy
        /// their unitsPerEm here.
        /// </summary>
        public int UnitsPerEm { get; private set; } = 1000;

        /// <summary>
        /// Repair glyph and code mapping of a Type 1 PostScript font wrapped as CFF inside PDF,
        /// possibly with inconsistencies.
        /// Implemented under PDF32000_2008 s9.6.6
        /// </summary>
        /// <param name="containingPDF">Context PDF, if available, in which font appears for the purposes
        /// of handling undefined Unicode values. NULL indicates to use default actions.</param>
        public void RepairPDFTTFFont(PDFFont containingPDF)
        {
            // A name table is created when the font has none. EnsureMinimumNames throws if no
            // PostScript or full name exists, so this "Unknown" PostScript name gives it a source
            // to copy from.
            if (!TableIndex.ContainsKey("name"))
            {
                nameTable newName = new nameTable(this);
                newName.AddString(
                    (ushort)nameTable.NameRecord.StandardIDs.PostscriptName, 
                    "Unknown", nameTable.NameRecord.Platforms.Windows);
                AddConstructedTable(newName);
            }
            ((nameTable)TableIndex["name"].Parsed).EnsureMinimumNames();
            // Forces the TrueType-outline version value, whatever the file declared. WriteToMemory
            // writes this value into the header.
            sfntVersion = 0x00010000;
            // Needs a parsed cmap. _cmap is only set by Parse when a 'cmap' table exists, so
            // calling this on a font without one throws a NullReferenceException.
            _cmap.EnsureWindowsRecord();
            _cmap.RemapUnprintableCharacters(containingPDF);
        }

        /// <summary>
        /// Sets for all parts of the TTF file the font's full name
        /// Post-Script name item has to always be 'Dashes' rather than spaces
        /// </summary>
        /// <param name="name"></param>
        public void SetName(string name)
        {
            // Needs a name table in TableIndex; the constructor and RepairPDFTTFFont both make
            // sure one exists before calling this.
            nameTable names = (nameTable)this.TableIndex["name"].Parsed;

            // Remove existing windows 1033 names
            names.Names.RemoveAll(
                record=> (record.platformID != nameTable.NameRecord.Platforms.Windows
                    || record.encodingID != 1));

            // Replace family name and full name in "name" table
            
            names.AddOrReplaceString(
            (ushort)nameTable.NameRecord.StandardIDs.FontFamilyName,
                name, 
                nameTable.NameRecord.Platforms.Windows, 1, 1033);

            // AddOrReplaceString removes a matching family or full-name record before adding, so
            // calling SetName again still leaves one record per ID for Windows/1/1033.
            names.AddOrReplaceString(
                (ushort)nameTable.NameRecord.StandardIDs.FullFontName,
                name,
                nameTable.NameRecord.Platforms.Windows, 1, 1033);

            

            // Only fonts read from a file have their PostScript name rewritten, and only when a
            // Windows/1/1033 PostScript record already exists. The new value is the given name
            // with "-Regular" appended and no other change. Constructed fonts keep the PostScript
            // name passed to the constructor.
            if (this.FromTTF && names.Exists((ushort)nameTable.NameRecord.StandardIDs.PostscriptName,
                    nameTable.NameRecord.Platforms.Windows, 1, 1033))
            {
                names.AddOrReplaceString((ushort)nameTable.NameRecord.StandardIDs.PostscriptName,
                    name + "-Regular",  // PostScript/PDF names can't really contain spaces
                    nameTable.NameRecord.Platforms.Windows, 1, 1033);
            }
            // Would be nice if we could remove other platforms' encodings while we are here
            // for non-TTF files. But this causes Siberix to fail opening the output PDF
            
        }

        /// <summary>
        /// Write final TTF font to memory, and return it
        /// </summary>
        public byte[] WriteToMemory()
        {
            // Create output buffer
            this.Data = new byte[5000];
            // Writing starts from a 5000-byte buffer that replaces the input bytes. Table writers
            // grow it with EnsureBuffer and EnsureRemainingBuffer, and the final Array.Resize
            // trims it. Every table must already be parsed, because a lazy parse after this point
            // would read the output buffer instead of the font. Parse and the CFF constructor both
            // satisfy this.
            this.Position = 0;

            // Header: sfnt version, table count, then the three binary-search fields computed
            // below.
            WriteUInt32(this.sfntVersion);
            WriteUInt16((ushort)this.Tables.Count);

            // Work out searchRange etc

            ushort nRange = 1;
            // The loop finds the smallest power of two at or above the count, and the correction
            // steps back to the largest power at or below it. Example with 9 tables: the loop
            // reaches nRange 16, nLog 4; since 16 > 9 this becomes 8 and 3; searchRange = 128 and
            // rangeShift = 9*16 - 128 = 16. With 8 tables there is no correction: 128, 3, 0.
            ushort nLog = 0;

            while (nRange < Tables.Count)
            {
                nRange = (ushort)(nRange << 1);
                nLog++;
            }

            if (nRange > Tables.Count)
            {
                nRange = (ushort)(nRange >> 1);
                nLog--;
            }

            nRange = (ushort)(nRange * 16);
            ushort rangeShift = (ushort)(Tables.Count * 16 - nRange);

            WriteUInt16(nRange);
            WriteUInt16(nLog);
            WriteUInt16(rangeShift);
            

            // Table data is written in ascending order of the stored length. Constructed tables
            // still have length 0, and OrderBy is stable, so those keep their insertion order
            // relative to each other.
            Tables = Tables.OrderBy(t => t.length).ToList();
            // The directory is reserved right after the 12-byte header, at 16 bytes per table, and
            // data starts after it. With 9 tables the data begins at 12 + 144 = 156.
            int tableDiroffset = this.Position;
            int tableDataStart = tableDiroffset + 16 * Tables.Count;
            this.Position = tableDataStart;

            // Each WriteData records the table's offset, unpadded length and checksum, and pads to
            // a 4-byte boundary. That padding is what keeps every following table 4-byte aligned.
            foreach (Table t in Tables)
            {
                // Transcribed data
                t.WriteData();
            }

            // This is the end of the padded data of the last table, which becomes the final file
            // length.
            int tableAreaEnd = this.Position;

            // Now headers need to be alphabetical          
            Tables = Tables.OrderBy(t => t.TagAsNumber).ToList();
            this.Position = tableDiroffset;
            foreach (Table t in Tables)
            {
                // The offset, checksum and length come from the WriteData calls above. The
                // directory length excludes the padding bytes.
                WriteUInt32(TagFromString(t.tag));
                WriteUInt32(t.checkSum);
                WriteUInt32(t.offset);
                WriteUInt32(t.length);
            }

            // Overall check

            ulong fileChecksum = CalcChecksum(0, (uint)tableAreaEnd);
            ulong versionCorrectionMagic = 0xb1b0afbaL;
            ulong checksumAdjustment = versionCorrectionMagic - fileChecksum;
            // Eight bytes into head lie majorVersion, minorVersion and fontRevision, and then the
            // adjustment field. A font without head throws here.
            uint offsetToChecksum = this.TableIndex["head"].offset + 8;
            WriteUInt32At((uint)(checksumAdjustment & 0xffffffffL), (int)(offsetToChecksum));

            // Discard any allocated space I didn't need after the last table

            Array.Resize<byte>(ref Data, tableAreaEnd);

            // The returned array is the same object as this.Data, now holding the output bytes.
            return Data;
        }

        /// <summary>
        /// Rewrites or generates the cmap TTF table, to match one or more other
        /// (e.g. CFF) tables.
        /// </summary>
        /// <param name="GIDs">AList of desired GlyphIDs (i.e. GID[0], GID[1] etc)</param>
        /// <param name="identityMappingSpecified">If <paramref name="GIDs"/> is null,
        /// whether to generate a mapping with 1:1 GlyphIDs.</param>
        /// <remarks>Used to generate a glyph mapping table from by font descriptor:
        /// PDF32000_2008 section 9.7.4.</remarks>
        public void GenerateCMapForCIDFont(int[] GIDs, bool identityMappingSpecified)
        {
            // An existing cmap is kept only when no GIDs are given and no identity mapping is
            // asked for. With no existing cmap, a null GIDs builds an identity mapping whatever
            // the flag says.
            if (_cmap != null)
            {
                if (GIDs == null && !identityMappingSpecified)
                {
                    return;
                }

                // Removes the old entry from both Tables and TableIndex, so AddConstructedTable
                // below does not hit a duplicate tag.
                RemoveTable("cmap");
            }

            // Builds a single code block spanning 0 to numGlyphs-1, so maxp must be present.
            _cmap = new cmapTable(this, GIDs);
            AddConstructedTable(_cmap);
        }

        public FontStyle StyleFlags
        {
            get
            {
                // Without an OS/2 table the result is always Regular. Bit 0x20 adds Bold and bit
                // 0x01 adds Italic; these are the same bits the CFF-based OS_2Table constructor
                // sets.
                FontStyle result = FontStyle.Regular;
                if (this.TableIndex.ContainsKey("OS/2"))
                {
                    OS_2Table os2 = (OS_2Table)this.TableIndex["OS/2"].Parsed;
                    if ((os2.fsSelection & 0x0020) > 0)
                    {
                        result |= FontStyle.Bold;
                    }
                    if ((os2.fsSelection & 0x0001) > 0) {
                        result |= FontStyle.Italic;
                    }
                }
                return result;
            }
        }

        #endregion

        #region Supporting classes
        #region Basic File element types

        /// <summary>
        /// Represents a seciton of a TTF file
        /// </summary>
        class Table
        {
            /// <summary>
            /// The tag must be four characters. TagAsNumber is the packed big-endian value used to
            /// sort directory entries. checkSum, offset and length come from the directory when
            /// read and are overwritten by WriteData on output.
            /// </summary>
            public readonly string tag;
            public readonly uint TagAsNumber;
            public uint checkSum;
            public uint offset;
            public uint length;

            /// <summary>
            /// Back-reference used for all reads and writes. It is set by the object initializer in
            /// ReadTableRecords, or by the ParsedTable constructor for built tables.
            /// </summary>
            public TTF File;

            #region Constructors

            /// <summary>
            /// When a parsed object is supplied, the Parsed property returns it and never reads
            /// Data. This is how constructed tables avoid the lazy path that throws in creation
            /// mode.
            /// </summary>
            public Table(string strTag, ParsedTable parsed = null)
            {
                tag = strTag;
                TagAsNumber = TagFromString(tag);
                m_Parsed = parsed;
            }

            #endregion

            #region Interpretted content

            ParsedTable m_Parsed = null;

            /// <summary>
            /// Chooses the parsed type by tag. The ParsedTable(Table) constructor moves the cursor
            /// to this table's offset, and the subclass reads from there.
            /// </summary>
            private void Parse()
            {
                if (!File.FromTTF)
                {
                    throw new InvalidOperationException("Trying to read uncreated TTF table in TTF creation mode");
                }

                // The cursor is saved before the subclass moves it. Nested parses, such as hmtx
                // pulling in hhea partway through its own read, therefore return to exactly where
                // the outer table was reading.
                int SavedPosition = File.Position;

                switch (tag)
                {

                    case ("maxp"):
                        m_Parsed = new maxpTable(this);
                        break;

                    case ("name"):
                        m_Parsed = new nameTable(this);
                        break;

                    case ("CFF "):
                        m_Parsed = new CFFTable(this);
                        break;

                    case ("OS/2"):
                        m_Parsed = new OS_2Table(this);
                        break;


                    case ("head"):
                        m_Parsed = new headTable(this);
                        break;

                    case ("cmap"):
                        m_Parsed = new cmapTable(this);
                        break;

                    case ("hhea"):
                        m_Parsed = new hheaTable(this);
                        break;

                    case ("hmtx"):
                        m_Parsed = new hmtxTable(this);
                        break;


                    case ("post"):
                        m_Parsed = new postTable(this);
                        break;

                    case ("loca"):
                        m_Parsed = new locaTable(this);
                        break;


                    // Any other tag, including glyf, is kept as raw bytes, so it is written back
                    // unchanged.
                    default:
                        // Unimplemented, but we still need to store entire table
                        m_Parsed = new UnknownTable(this);
                        break;

                }

                // Restoring the cursor lets callers parse tables at any point without losing their
                // own reading position.
                File.Position = SavedPosition;
            }

            public ParsedTable Parsed
            {
                get
                {
                    // Parsing happens on first access only; later accesses return the same object,
                    // so in-memory edits to it are what gets written.
                    if (m_Parsed == null)
                    {
                        Parse();
                    }

                    return m_Parsed;
                }
            }
            #endregion

            #region Writing

            /// <summary>
            /// Generate data to table only; header yet to follow later
            /// </summary>
            public void WriteData()
            {
                // The table's offset is the current output position, which is 4-byte aligned
                // because the previous table was padded.
                offset = (uint)File.Position;
                Parsed.Write();
                int after = File.Position;
                // The length is the unpadded byte count, as the directory requires.
                length = (uint)(after - offset);
                // Reserves room for up to 3 padding bytes. The loop zeroes them until Position is
                // a multiple of 4.
                File.EnsureBuffer( File.Position + 4);
                while (File.Position%4 !=0)
                {
                    File.Data[File.Position++] = 0;
                }
                // CalcChecksum reads whole 4-byte words. For an unaligned length, the last word
                // includes the zero padding just written. Example: a length of 54 is checksummed
                // as 14 words over 56 bytes.
                uint checksum = File.CalcChecksum(offset, (uint)(after - offset));
                this.checkSum = checksum;
            }

            #endregion

            #region Diagnostic
            public override string ToString()
            {
                return tag + "TABLE";
            }
            #endregion

        }

        /// <summary>
        /// Qualitatively represents a table of arbitrary type in the TTF file
        /// </summary>
        class ParsedTable
        {
            /// <summary>
            /// Links this parsed object to its directory entry, which holds the offset, length and
            /// the TTF back-reference.
            /// </summary>
            public readonly Table Header;

            protected TTF File
            {
                get
                {
                    return this.Header.File;
                }
            }

            /// <summary>
            /// Used for tables built in memory. Passing this as the parsed object means the new
            /// Table never tries to parse from Data. Its offset and length stay 0 until WriteData
            /// runs.
            /// </summary>
            protected ParsedTable(TTF objTTF, string tag)
            {
                Header = new Table(tag, this);
                this.Header.File = objTTF;
            }

            /// <summary>
            /// Used when reading: moves the cursor to the table's start so the subclass constructor
            /// can read fields in order.
            /// </summary>
            protected ParsedTable(Table t)
            {
                this.Header = t;
                t.File.Position = (int)t.offset;
            }

            /// <summary>
            /// Save (modified) object back into the buffer I came from
            /// </summary>
            public virtual void Write()
            {
                // A subclass that does not override this makes WriteToMemory throw when it reaches
                // that table.
                throw new InvalidOperationException("Cannot write table type: " + Header.tag);
            }
        }

        /// <summary>
        /// A TTF table the importer doesn't know how to handle. Retains data verbatim.
        /// This means the unhandled tables get lost if we remove their dependents
        /// </summary>
        class UnknownTable : ParsedTable
        {

            public byte[] Data {get; private set;}

            public UnknownTable(Table t) : base(t)
            {
                // Throws InvalidOperationException when the directory claims more bytes than Data
                // holds, before the copy starts.
                CheckRange(File.Data, File.Position, t.length);
                Data = new byte[t.length];
                Array.Copy(File.Data, File.Position, Data, 0, t.length);
            }

            /// <summary>
            /// Wraps bytes built in memory; CreateTablesFromGlyphs uses this for the rebuilt glyf
            /// table.
            /// </summary>
            public UnknownTable(TTF objTTF, string tag, byte[] data) : base(objTTF, tag)
            {
                Data = data;
            }

            public override void Write()
            {
                // Grows the buffer before copying and then advances the cursor, so WriteData
                // measures exactly Data.Length bytes.
                File.EnsureBuffer( File.Position + Data.Length);
                Array.Copy(this.Data, 0, File.Data, File.Position, Data.Length);
                File.Position += Data.Length;
            }
        }

        #endregion

        #region Per-table subclasses
        #region Header tables

        /// <summary>
        /// 'maxp' table; PDF32000_2008 Section 9.9.2
        /// </summary>
        class maxpTable : ParsedTable
        {
            public uint Version;
            public ushort numGlyphs;

            /// <summary>
            /// 13 shorts
            /// </summary>
            public byte[] v1Data;

            /// <summary>
            /// Reads version and glyph count. The 26 extra bytes are kept only for version
            /// 0x00010000; for any other version v1Data stays null and Write emits only the first 6
            /// bytes.
            /// </summary>
            public maxpTable(Table t) : base(t)
            {
                // Genesis
                Version = File.ReadUInt32();
                numGlyphs = File.ReadUInt16();

                if (Version == 0x00010000)
                {
                    v1Data = File.ReadBytesAt(File.Position, 26);
                }

                // Advances past the extra fields whatever the version. Table.Parse restores the
                // cursor afterwards in any case.
                File.Position += 26;
            }

            public maxpTable(TTF objTTF, int intGlyphs) : base(objTTF, "maxp")
            {
                // A constructed maxp has no v1Data, so Write produces only a 6-byte table.
                Version = 0x5000;
                // The glyph count is cast to ushort, so a count above 65535 wraps.
                numGlyphs = (ushort)intGlyphs;
            }


            public override void Write()
            {
                File.WriteUInt32(Version);
                File.WriteUInt16(numGlyphs);

                if (Version == 0x00010000)
                {
                    File.WriteBytes(v1Data);
                }
            }

        }

        /// <summary>
        /// 'CFF ' table: Embedded CFF/Type2 header, if subtype=CIDFontType0C; PDF32000_2008 section 9.9
        /// Duplicated also as a class by CFFProgram, which is responsible for actually manipulating the data
        /// elements of this
        /// </summary>
        class CFFTable : ParsedTable
        {
            public byte[] Data;

            public CFFTable(Table t) : base(t)
            {
                // Copies by the table's own offset rather than by the cursor, after checking that
                // offset plus length lies inside Data.
                CheckRange(File.Data, t.offset, t.length);
                Data = new byte[t.length];
                Array.Copy(File.Data, t.offset, Data, 0, t.length);
            }

            public CFFTable(TTF objTTF, byte[] aData) : base(objTTF, "CFF ")
            {
                Data = aData;
            }

            public override void Write()
            {
                // Writes the bytes verbatim. Their content is whatever CFFProgram.WriteAll
                // produced or the file contained.
                File.WriteBytes(Data);
            }
        }

        /// <summary>
        /// 'OS/2' table: OS/2 and Windows Metrics; PDF32000_2008 section 9.9.2
        /// https://developer.apple.com/fonts/TTRefMan/RM06/Chap6OS2.html
        /// Note Microsoft uses slightly different wording but the structure is the same.
        /// </summary>
        class OS_2Table : ParsedTable
        {
 // Version 0 fields
            public ushort version;
            public short xAvgCharWidth;
            public ushort usWeightClass;
            public ushort usWidthClass;
            public ushort fsType;
            public short ySubscriptXSize;
            public short ySubscriptYSize;
            public short ySubscriptXOffset;
            public short ySubscriptYOffset;
            public short ySuperscriptXSize;
            public short ySuperscriptYSize;
            public short ySuperscriptXOffset;
            public short ySuperscriptYOffset;
            public short yStrikeoutSize;
            public short yStrikeoutPosition;
            public short sFamilyClass;
            public byte[] panose;   // Composite of 10 bytes
            public uint ulUnicodeRange1;    // Composite of bits 1-32
            public uint ulUnicodeRange2;    // Bits 33-64
            public uint ulUnicodeRange3;    // Bits 65-96
            public uint ulUnicodeRange4;    // Bits 97-128
            public uint achVendID;   // Composite of 4 bytes
            public ushort fsSelection;
            public ushort usFirstCharIndex;
            public ushort usLastCharIndex;
            public short sTypoAscender;
            public short sTypoDescender;
            public short sTypoLineGap;
            public ushort usWinAscent;
            public ushort usWinDescent;

            // Version 1 fields
            public uint ulCodePageRange1;
            public uint ulCodePageRange2;

            // Version 2 fields
            public short sxHeight;
            public short sCapHeight;
            public ushort usDefaultChar;
            public ushort usBreakChar;
            public ushort usMaxContext;

            // Version 5 fields
            public ushort usLowerOpticalPointSize;
            public ushort usUpperOpticalPointSize;

            /// <summary>
            /// Reads fields in file order and stops at the last field the declared version has.
            /// Version 0 ends at usWinDescent (78 bytes), version 1 adds the code-page ranges (86
            /// bytes), versions 2 to 4 add five fields (96 bytes), and version 5 adds the optical
            /// sizes (100 bytes). Write stops at the same points, so a read table writes back at
            /// its own size.
            /// </summary>
            public OS_2Table(Table t) : base(t)
            {
                panose = new byte[10];

                version = File.ReadUInt16();
                xAvgCharWidth = File.ReadInt16();
                usWeightClass = File.ReadUInt16();
                usWidthClass = File.ReadUInt16();
                fsType = File.ReadUInt16();

                ySubscriptXSize = File.ReadInt16();
                ySubscriptYSize = File.ReadInt16();
                ySubscriptXOffset = File.ReadInt16();
                ySubscriptYOffset = File.ReadInt16();
                ySuperscriptXSize = File.ReadInt16();
                ySuperscriptYSize = File.ReadInt16();
                ySuperscriptXOffset = File.ReadInt16();
                ySuperscriptYOffset = File.ReadInt16();
                yStrikeoutSize = File.ReadInt16();
                yStrikeoutPosition = File.ReadInt16();
                sFamilyClass = File.ReadInt16();

                for (int i = 0; i < 10; i++)
                {
                    panose[i] = File.ReadByte();
                }

                ulUnicodeRange1 = File.ReadUInt32();
                ulUnicodeRange2 = File.ReadUInt32();
                ulUnicodeRange3 = File.ReadUInt32();
                ulUnicodeRange4 = File.ReadUInt32();
                achVendID = File.ReadUInt32();

                fsSelection = File.ReadUInt16();
                usFirstCharIndex = File.ReadUInt16();
                usLastCharIndex = File.ReadUInt16();
                sTypoAscender = File.ReadInt16();
                sTypoDescender = File.ReadInt16();
                sTypoLineGap = File.ReadInt16();
                usWinAscent = File.ReadUInt16();
                usWinDescent = File.ReadUInt16();

                if (version < 1) return;

                ulCodePageRange1 = File.ReadUInt32();
                ulCodePageRange2 = File.ReadUInt32();

                if (version < 2) return;

                sxHeight = File.ReadInt16();
                sCapHeight = File.ReadInt16();
                usDefaultChar = File.ReadUInt16();
                usBreakChar = File.ReadUInt16();
                usMaxContext = File.ReadUInt16();

                if (version < 5) return;

                usLowerOpticalPointSize = File.ReadUInt16();
                usUpperOpticalPointSize = File.ReadUInt16();
            }

            /// <summary>
            /// Create new OS/2 table based on values extracted from other tables
            /// </summary>
            public OS_2Table(TTF objTTF, CFFProgram CFF) : base(objTTF, "OS/2")
            {
                // Version 0 means the constructed table stops at usWinDescent. The code-page
                // assignments at the end are never reached, and Write emits 78 bytes.
                this.version = 0;

                // Maps the CFF weight name to a weight class. Names not listed are reported as a
                // non-fatal error, except in test runs, and treated as 400. The "Italic" case is
                // grouped with the regular names, so it also gives 400.
                switch (CFF.Weight)
                {
                    case ("Thin"): usWeightClass = 100; break;
                    case ("ExtraLight"):
                    case ("UltraLight"): usWeightClass = 200; break;
                    case ("Light"): usWeightClass = 300; break;
                    case ("Book"):
                    case ("Plain"):
                    case ("Roman"):
                    case ("Normal"):
                    case ("Italic"):    // Because ItalicAngle type-2 switch sets weighting as italic when should be roman
                    case ("Regular"): 
                    case (""): 
                        usWeightClass = 400; 
                        break;
                    case ("Medium"): usWeightClass = 500; break;
                    case ("SemiBold"):
                    case ("Semibold"):
                    case ("DemiBold"): usWeightClass = 600; break;
                    case ("Bold"): usWeightClass = 700; break;
                    case ("ExtraBold"): usWeightClass = 800; break;
                    case ("ExtraBlack"):
                    case ("Black"):
                    case ("Heavy"): usWeightClass = 900; break;
                    default:
                        if (!Globals.Root.Tests)
                        {
                            Globals.NonFatalOperationalError(
                                "Weight value '" + CFF.Weight + "' not understood; using 400", true);
                        }
                        usWeightClass = 400;
                        break;
                }

                // The average width comes from the CFF program and is cast to short.
                xAvgCharWidth = (short)CFF.CalculateAverageWidth();

                // From here the metrics are fixed defaults that are not derived from the font.
                // Only the weight, average width, style bits, character range and win
                // ascent/descent depend on the CFF data.
                usWidthClass = 5;
                fsType = 1;
                ySubscriptXSize = 600;
                ySubscriptYSize = 650;
                ySubscriptXOffset = 0;
                ySubscriptYOffset = 75;
                ySuperscriptXSize = 600;
                ySuperscriptYSize = 650;
                ySuperscriptXOffset = 0;
                ySuperscriptYOffset = 350;
                yStrikeoutSize = 50;
                yStrikeoutPosition = 280;
                sFamilyClass = 0;

                // All ten panose bytes are set to 1.
                panose = new byte[10];
                for (int i = 0; i < 10; i++)
                {
                    panose[i] = 1;
                }

                // Fixed Unicode-range and vendor values; nothing here inspects the cmap contents.
                ulUnicodeRange1 = 0x00000007;
                ulUnicodeRange2 = 0x00000001;
                ulUnicodeRange3 = 0x00000000;
                ulUnicodeRange4 = 0x00000004;
                achVendID = 0;

                // fsSelection is built from three rules: bit 0x20 when the weight is above 500,
                // bit 0x01 when the italic angle is non-zero, and bit 0x40 only when the weight is
                // exactly 400 and neither other bit is set. Example: "SemiBold" (600) gets 0x20,
                // while "Medium" (500) upright gets 0, because it is neither above 500 nor exactly
                // 400.
                fsSelection = 0;
                if (usWeightClass > 500)
                {
                    fsSelection |= 0b100000; 
                }
                if (CFF.ItalicAngle != 0)
                {
                    fsSelection |= 0b1; 
                }

                if (usWeightClass == 400 && fsSelection == 0)
                {
                    fsSelection |= 0b1000000; 
                }

                // Reads cmap through TableIndex, so cmap must be added first. If no platform-3
                // record has blocks, the range is (0xFFFF, 0).
                cmapTable cmap = (cmapTable)File.TableIndex["cmap"].Parsed;
                (int i1, int i2) = cmap.Platform3Range();

                usFirstCharIndex = (ushort)i1;
                usLastCharIndex = (ushort)i2;

                sTypoAscender = 880;
                sTypoDescender = -120;
                sTypoLineGap = 1000;

                headTable head = (headTable)File.TableIndex["head"].Parsed;
                // yMax is cast straight to ushort, so a negative value wraps. The descent is the
                // negated yMin, clamped at 0. Example: a yMin of -212 gives 212; a yMin of 10
                // gives 0.
                usWinAscent = (ushort)head.yMax;
                usWinDescent = (ushort)Math.Max(0, -head.yMin);

                // Always returns here for the version 0 set above.
                if (version < 1) return;

                ulCodePageRange1 = 0x20000053;
                ulCodePageRange2 = 0x00000000; 
            }
            public override void Write()
            {
                File.WriteUInt16(version);
                File.WriteInt16(xAvgCharWidth);
                File.WriteUInt16(usWeightClass);
                File.WriteUInt16(usWidthClass);
                File.WriteUInt16(fsType);
                File.WriteInt16(ySubscriptXSize);
                File.WriteInt16(ySubscriptYSize);
                File.WriteInt16(ySubscriptXOffset);
                File.WriteInt16(ySubscriptYOffset);
                File.WriteInt16(ySuperscriptXSize);
                File.WriteInt16(ySuperscriptYSize);
                File.WriteInt16(ySuperscriptXOffset);
                File.WriteInt16(ySuperscriptYOffset);
                File.WriteInt16(yStrikeoutSize);
                File.WriteInt16(yStrikeoutPosition);
                File.WriteInt16(sFamilyClass);
                File.WriteBytes(panose);
                File.WriteUInt32(ulUnicodeRange1);
                File.WriteUInt32(ulUnicodeRange2);
                File.WriteUInt32(ulUnicodeRange3);
                File.WriteUInt32(ulUnicodeRange4);
                File.WriteUInt32(achVendID);

                File.WriteUInt16(fsSelection);
                File.WriteUInt16(usFirstCharIndex);
                File.WriteUInt16(usLastCharIndex);
                File.WriteInt16(sTypoAscender);
                File.WriteInt16(sTypoDescender);
                File.WriteInt16(sTypoLineGap);
                File.WriteUInt16(usWinAscent);
                File.WriteUInt16(usWinDescent);

                if (version < 1) return;
                File.WriteUInt32(ulCodePageRange1);
                File.WriteUInt32(ulCodePageRange2);

                if (version < 2) return;
                File.WriteInt16(sxHeight);
                File.WriteInt16(sCapHeight);
                File.WriteUInt16(usDefaultChar);
                File.WriteUInt16(usBreakChar);
                File.WriteUInt16(usMaxContext);

                if (version < 5) return;
                File.WriteUInt16(usLowerOpticalPointSize);
                File.WriteUInt16(usUpperOpticalPointSize);
            }
        }

        /// <summary>
        /// 'head' table: PDF32000_2008 Section 9.9.2
        /// This table is primarily used to store a low-level definition of character geometry.
        /// https://developer.apple.com/fonts/TTRefMan/RM06/Chap6head.html
        /// @note Microsoft and Apple pages define this table with minor differences.
        /// </summary>
        private class headTable : ParsedTable
        {
            ushort majorVersion;        // Major version number of the font header table &mdash; set to 1.
            ushort minorVersion;        // Minor version number of the font header table &mdash; set to 0.
            public float fontRevision;  // Set by font manufacturer.
            public uint checkSumAdjustment;     // To compute: set it to 0, sum the entire font as a uint32_t, then store 0xB1B0AFBA - sum. If the font is used as a component in a font collection file, the value of this field will be invalidated by changes to the file structure and font table directory, and must be ignored.
            public uint magicNumber;    // Set to 0x5F0F3CF5.
            public ushort flags;        
            public ushort unitsPerEm;   // Set to a value from 16 to 16384. Any value in this range is valid. In fonts that have TrueType outlines, a power of 2 is recommended as this allows performance optimizations in some rasterizers.
            public DateTime created;    // Number of seconds since 12:00 midnight, January 1, 1904. 64-bit integer
            public DateTime modified;   // Number of seconds since 12:00 midnight, January 1, 1904. 64-bit integer
            public short xMin;  // For all glyph bounding boxes.
            public short yMin;  // For all glyph bounding boxes.
            public short xMax;  // For all glyph bounding boxes.
            public short yMax;  // For all glyph bounding boxes.
            public ushort macStyle;
            public ushort lowestRecPPEM;    // Smallest readable size in pixels
            short fontDirectionHint;
            public short indexToLocFormat;  // 0 for short offsets, 1 for long.
            short glyphDataFormat;          // 0 for current format.


            /// <summary>
            /// Reads the 54-byte header in field order and copies unitsPerEm to the owning TTF.
            /// Invalid dates fall back to the 1904 reference date inside ReadLongDateTime.
            /// </summary>
            public headTable(Table t) : base(t)
            {
                this.majorVersion = File.ReadUInt16();
                this.minorVersion = File.ReadUInt16();
                this.fontRevision = File.ReadFixed();
                this.checkSumAdjustment = File.ReadUInt32();
                this.magicNumber = File.ReadUInt32();
                this.flags = File.ReadUInt16();
                this.unitsPerEm = File.ReadUInt16();
                this.created = File.ReadLongDateTime();
                this.modified = File.ReadLongDateTime();
                this.xMin = File.ReadInt16();
                this.yMin = File.ReadInt16();
                this.xMax = File.ReadInt16();
                this.yMax = File.ReadInt16();
                this.macStyle = File.ReadUInt16();
                this.lowestRecPPEM = File.ReadUInt16();
                this.fontDirectionHint = File.ReadInt16();
                this.indexToLocFormat = File.ReadInt16();
                this.glyphDataFormat = File.ReadInt16();
                this.File.UnitsPerEm = this.unitsPerEm;
            }

            /// <summary>
            /// Generate blank head table based on another table
            /// </summary>
            /// <param name="CFF"></param>
            public headTable(TTF objTTF, CFFProgram CFF) : base(objTTF, "head")
            {
                // Builds a head for CFF outlines: version 1.0, revision 1.0 and a fixed 1000-unit
                // em, which is also copied to UnitsPerEm at the end.
                this.majorVersion = 1;
                this.minorVersion = 0;
                this.fontRevision = 1.0f;
                this.checkSumAdjustment = 0;
                this.magicNumber = 0x5F0F3CF5;
                this.flags = 3;
                this.unitsPerEm = 1000;

                // In practice it seems we must set these to the time of open!
                this.created = DateTime.Now; 
                this.modified = DateTime.Now;

                // CFF.BBox is read as xMin, yMin, xMax, yMax, and each value is cast to short, so
                // values outside the short range wrap.
                int[] bbox = CFF.BBox;
                this.xMin = (short)bbox[0];
                this.yMin = (short)bbox[1];
                this.xMax = (short)bbox[2];
                this.yMax = (short)bbox[3];

                this.macStyle = 0;

                // Only the four lowercase names listed set the bold bit. "semibold", "medium" and
                // "extrablack" do not set it here, although the OS/2 constructor sets its bold bit
                // for every weight above 500. The two style fields can therefore differ.
                string lowered = CFF.Weight.ToLower();
                switch (lowered)
                {
                    case ("bold"):
                    case ("heavy"):
                    case("extrabold"):
                    case("black"):
                        macStyle |= 1;
                        break;
                }

                // Any non-zero italic angle sets the italic bit, matching the OS/2 italic rule.
                if (CFF.ItalicAngle != 0)
                {
                    macStyle |= 2;
                }

                this.lowestRecPPEM = 5;  // Useless default
                this.fontDirectionHint = 2;  // Deprecated

                // Block allocator's job to generate this
                indexToLocFormat = 0;   // Not written until later anyway
                // CreateTablesFromGlyphs later overwrites indexToLocFormat, and locaTable.Write
                // reads it at write time.
                this.glyphDataFormat = 0;

                this.File.UnitsPerEm = this.unitsPerEm;
            }

            public override void Write()
            {
                this.File.WriteUInt16(this.majorVersion);
                this.File.WriteUInt16(this.minorVersion);
                this.File.WriteFixed(this.fontRevision);
                // Zeroed on every write so the whole-file sum in WriteToMemory includes a zero
                // field. WriteToMemory patches the output bytes directly, so this object's field
                // stays 0.
                this.checkSumAdjustment = 0;
                this.File.WriteUInt32(checkSumAdjustment);    // #Whole of TTF file. Set to 0 at present, and update later
                this.File.WriteUInt32(this.magicNumber);       // #Is always this
                this.File.WriteUInt16(this.flags);
                this.File.WriteUInt16(this.unitsPerEm);
                this.File.WriteLongDateTime(this.created);
                this.File.WriteLongDateTime(this.modified);
                this.File.WriteInt16(this.xMin);
                this.File.WriteInt16(this.yMin);
                this.File.WriteInt16(this.xMax);
                this.File.WriteInt16(this.yMax);
                this.File.WriteUInt16(this.macStyle);
                this.File.WriteUInt16(this.lowestRecPPEM);
                this.File.WriteInt16(this.fontDirectionHint);
                this.File.WriteInt16(this.indexToLocFormat);
                this.File.WriteInt16(this.glyphDataFormat);
            }
        }

        /// <summary>
        /// 'hhea' table; PDF32000_2008 Section 9.9.2
        /// https://developer.apple.com/fonts/TTRefMan/RM06/Chap6hhea.html
        /// </summary>
        class hheaTable : ParsedTable
        {
            public short ascender;
            public short descender;
            public short lineGap;
            public ushort advanceWidthMax;
            public short minLeftSideBearing;
            public short minRightSideBearing;
            public short xMaxExtent;
            public short caretSlopeRise;
            public short caretSlopeRun;
            public short caretOffset;
            public short metricDataFormat;
            public ushort numberOfHMetrics;

            public hheaTable(Table t) : base(t)
            {


                // Skips the 4-byte version; Write always emits 1.0.
                File.Position += 4;     // Version number 1.0 as a fixed number
                ascender = this.File.ReadInt16();
                descender = this.File.ReadInt16();
                lineGap = this.File.ReadInt16();
                advanceWidthMax = this.File.ReadUInt16();
                minLeftSideBearing = this.File.ReadInt16();
                minRightSideBearing = this.File.ReadInt16();
                xMaxExtent = this.File.ReadInt16();
                caretSlopeRise = this.File.ReadInt16();
                caretSlopeRun = this.File.ReadInt16();
                caretOffset = this.File.ReadInt16();
                // Skips the four reserved shorts. numberOfHMetrics, read last, tells hmtx how many
                // full width/bearing pairs exist.
                File.Position += 8;     // Reserved
                metricDataFormat = this.File.ReadInt16();
                numberOfHMetrics = this.File.ReadUInt16();
            }

            /// <summary>
            /// Generate fresh hhea based on other Fonty stuff
            /// </summary>
            public hheaTable(TTF objTTF) : base(objTTF, "hhea")
            {
                // Needs head and hmtx already in TableIndex. With zero glyphs, the Max and Min
                // calls on the hmtx arrays throw.
                headTable head = (headTable)this.File.TableIndex["head"].Parsed;
                this.ascender = head.yMax;
                this.descender = head.yMin;
                this.lineGap = 1000; // Standard for industry, although I don't see a lot of point!
                hmtxTable hmtx = (hmtxTable)this.File.TableIndex["hmtx"].Parsed;
                this.advanceWidthMax = hmtx.advanceWidth.Max();
                this.minLeftSideBearing = hmtx.leftSideBearing.Min();
                this.minRightSideBearing = 0;    // Because unknown
                this.xMaxExtent = (short)(head.xMax - head.xMin);
                this.caretSlopeRise = 1;
                this.caretSlopeRun = 0;
                this.caretOffset = 0;
                this.metricDataFormat = 0;
                // Setting this to the full width count makes hmtx hold a pair for every glyph,
                // with no trailing bearing-only entries.
                this.numberOfHMetrics = (ushort)hmtx.advanceWidth.Count();
            }

            public override void Write()
            {
                // Writes the version as two 16-bit halves, 1 then 0, which together form the
                // 32-bit fixed value 1.0.
                this.File.WriteUInt16(1);    // Fixed version nos.
                this.File.WriteUInt16(0);
                this.File.WriteInt16(this.ascender);
                this.File.WriteInt16(this.descender);
                this.File.WriteInt16(this.lineGap);
                this.File.WriteUInt16(this.advanceWidthMax);
                this.File.WriteInt16(this.minLeftSideBearing);
                this.File.WriteInt16(this.minRightSideBearing);
                this.File.WriteInt16(this.xMaxExtent);
                this.File.WriteInt16(this.caretSlopeRise);
                this.File.WriteInt16(this.caretSlopeRun);
                this.File.WriteInt16(this.caretOffset);
                this.File.WriteUInt16(0);    // Reserved
                this.File.WriteUInt16(0);
                this.File.WriteUInt16(0);
                this.File.WriteUInt16(0);
                this.File.WriteInt16(this.metricDataFormat);

                this.File.WriteUInt16(this.numberOfHMetrics);

            }

        }

        /// <summary>
        /// 'hmtx' table; PDF32000_2008 Section 9.9.2
        /// </summary>
        class hmtxTable : ParsedTable
        {
            public ushort[] advanceWidth;
            public short[] leftSideBearing;

            public hmtxTable(Table t) : base(t)
            {
                // The number of full pairs comes from hhea, so hhea is parsed first if needed;
                // Table.Parse restores the cursor to this table afterwards.
                this.advanceWidth = new ushort[this.GetNumberHMetrics()];

                int nglyphs = this.File.GetNumberGlyphs();
                // This is the number of 16-bit values left once the widths are removed, which
                // equals the bearing count the table can hold. Example: a length of 40 with 5
                // metrics gives (40 - 10) / 2 = 15 bearings. If maxp declares 20 glyphs, the count
                // is cut to 15 and a non-fatal error is reported.
                int ncalcitems = (int)(((long)t.length - advanceWidth.Length * 2)/2);
                if (ncalcitems < nglyphs)
                {
                    Globals.NonFatalOperationalError("TTF:hmtx glyph count reduced to " + ncalcitems.ToString() + " due to length, although " + nglyphs + " declared in maxp", true);
                    nglyphs = ncalcitems;
                }

                this.leftSideBearing = new short[nglyphs];

                int i;
                // The first loop reads width/bearing pairs for the long metrics. The second
                // continues with the same index, reading bearings alone for the remaining glyphs.
                for (i = 0; i < advanceWidth.Length; i++)
                {
                    advanceWidth[i] = File.ReadUInt16();
                    leftSideBearing[i] = File.ReadInt16();
                }

                for (; i < leftSideBearing.Length; i++)
                {
                    leftSideBearing[i] = File.ReadInt16();
                }

            }

            public hmtxTable(TTF objTTF, CFFProgram CFF = null) : base(objTTF, "hmtx")
            {

                // Both arrays are sized to the maxp glyph count, so maxp must be added first.
                // Without a CFF program the arrays stay zero; CreateTablesFromGlyphs fills them
                // afterwards.
                int nglyphs = File.GetNumberGlyphs();; 
                advanceWidth = new ushort[nglyphs];
                leftSideBearing = new short[nglyphs];

                if (CFF != null)
                {
                    // CFF.Widths must have at least as many entries as maxp declares. Bearings
                    // stay 0 when the CFF program has no SideBearings.
                    int[] arCFFWidths = CFF.Widths;
                    for (int i = 0; i < nglyphs; i++)
                    {
                        advanceWidth[i] = (ushort)arCFFWidths[i];
                        if (CFF.SideBearings != null)
                        {
                            this.leftSideBearing[i] = (short)CFF.SideBearings[i];
                        }
                    }
                }
            }

            int GetNumberHMetrics()
            {
                hheaTable hhea = this.File.TableIndex["hhea"].Parsed as hheaTable;

                // The "as" cast yields null if the hhea entry parsed as some other type, and the
                // following field access would then throw.
                return hhea.numberOfHMetrics;
            }

            public ushort AdvanceWidth(int index)
            {
                // Glyphs past the long metrics reuse the last width. Example: with 5 widths, index
                // 9 returns advanceWidth[4]. A negative index throws.
                if (index < advanceWidth.Length)
                {
                    return advanceWidth[index];
                } else
                {
                    return advanceWidth[advanceWidth.Length - 1];
                }
            }

            public override void Write()
            {
                int a = 0;

                // Writes pairs, then trailing bearings, in the same layout the reading constructor
                // expects. The counts come from the array lengths, so these must agree with
                // hhea.numberOfHMetrics and the maxp glyph count.
                for (; a < advanceWidth.Length; a++)
                {
                    File.WriteUInt16(advanceWidth[a]);
                    File.WriteInt16(leftSideBearing[a]);
                }

                for (; a < leftSideBearing.Length; a++)
                {
                    File.WriteInt16(leftSideBearing[a]);
                }
            }

        }

        /// <summary>
        /// 'post' table; PDF32000_2008 Section 9.9.2
        /// Essentially a looked-up list of glyph names
        /// </summary>
        class postTable : ParsedTable
        {
            private uint version;
            private float italicAngle;
            private short underlinePosition;
            private short underlineThickness;
            private uint isFixedPitch;
            private uint minMemType42;
            private uint maxMemType42;
            private uint minMemType1;
            private uint maxMemType1;
            private List<string> CustomNames;
            private UInt16[] GlyphNameIDs;

            public postTable(Table t) : base (t)
            {
                // Reads the fixed 32-byte header; the glyph-name data that follows depends on the
                // version.
                version = File.ReadUInt32();
                italicAngle = File.ReadFixed();
                underlinePosition = File.ReadInt16();
                underlineThickness = File.ReadInt16();
                isFixedPitch = File.ReadUInt32();
                minMemType42 = File.ReadUInt32();
                maxMemType42 = File.ReadUInt32();
                minMemType1 = File.ReadUInt32();
                maxMemType1 = File.ReadUInt32();

                switch (version) 
                {
                   case 0x00010000: // 1.0
                       break;
                   case 0x00020000: // 2.0
                      // Version 2 lists one name index per glyph. Indices from 258 upward refer to
                      // custom Pascal strings stored in order after the index list.
                      int numberGlyphs = File.ReadUInt16();

                       GlyphNameIDs = new UInt16[numberGlyphs];

                       for (int i = 0; i < numberGlyphs; i++)
                       {
                           GlyphNameIDs[i] = File.ReadUInt16();
                       }

                       // The custom name count is the highest index minus 257. Example: a maximum
                       // index of 300 means 43 strings. If every index is below 258 the count is 0
                       // or less and no strings are read. With zero glyphs, Max throws.
                       int countCustom = (GlyphNameIDs.Max() - 258 + 1);
                       CustomNames = new List<string>();

                       for (int i = 0; i < countCustom; i++)
                       {
                           CustomNames.Add(File.ReadPascalString());
                       }
                       
                       break;
                   case 0x00030000: // 3.0; no outline data
                       break;
                   default:
                      // Other versions throw out of Parse, and therefore out of the whole font
                      // load.
                      throw new InvalidOperationException("postTable version " + version.ToString("x") + " not supported");
                }
            }

            public postTable(TTF objTTF) : base(objTTF, "post")
            {
                // A constructed post is version 3 with every header field zero: italic angle 0,
                // not fixed-pitch and zero memory hints. It writes only the 32-byte header.
                this.version = 0x00030000;
                // No needs. We don't supply data.
            }

            public override void Write()
            {
                File.WriteUInt32(version);
                File.WriteFixed(italicAngle);
                File.WriteInt16(underlinePosition);
                File.WriteInt16(underlineThickness);
                File.WriteUInt32(isFixedPitch);
                File.WriteUInt32(minMemType42);
                File.WriteUInt32(maxMemType42);
                File.WriteUInt32(minMemType1);
                File.WriteUInt32(maxMemType1);

                ushort numberGlyphs;

                switch (version)
                {
                     case 0x00020000: // 2.0
                         // Version 2 requires one name index per maxp glyph; a mismatch throws
                         // rather than writing a table that disagrees with maxp.
                         numberGlyphs = ((maxpTable)(this.File.TableIndex["maxp"].Parsed)).numGlyphs;
                         if (numberGlyphs != GlyphNameIDs.Length)
                         {
                             throw new InvalidOperationException();
                         }
                        File.WriteUInt16(numberGlyphs);
                        for (int i = 0; i < numberGlyphs; i++)
                        {
                            File.WriteUInt16(GlyphNameIDs[i]);
                        }
                        // Custom names are written in the order they were read, so index 258 + n
                        // still refers to the n-th string.
                        for (int i = 0; i < CustomNames.Count; i++)
                        {
                            File.WritePascalString(CustomNames[i]);
                        }
                        break;
                    case 0x00010000: // 1.0
                    case 0x00030000: // 3.0
                        break;
                    default:
                      throw new InvalidOperationException("postTable version " + version.ToString("x") + " not supported");
                }
            }


            /// <summary>
            /// Where glyph has a name in this table (post-script only) lookup index
            /// </summary>
            /// <returns>00=Without explicit name in glyph table; >0 glyph number</returns>
            /// <param name="name">Glyph name, e.g. 'two'.</param>
            public int LookupName(string name)
            {
                // Returns the first glyph whose name index is 258 plus the name's position in
                // CustomNames. Example: "two" at position 3 looks for index 261. A result of 0
                // means not found, and glyph 0 cannot be told apart from that. Names resolved
                // through indices below 258 are never found here.
                if (CustomNames == null)
                {
                    return 0;
                }

                int nCustomName = CustomNames.IndexOf(name);
                if (nCustomName < 0)
                {
                    return 0;
                }

                int glyph = Array.IndexOf(this.GlyphNameIDs, (ushort)(nCustomName + 258));
                return glyph < 0 ? 0 : glyph;
            }
        }

        /// <summary>
        /// 'loca' table; PDF32000_2008 Section 9.6.6
        /// Index locations for glyphs
        /// </summary>
        class locaTable : ParsedTable
        {
            public int[] Offsets;

            public locaTable(Table t) : base (t)
            {
                // Needs both maxp and head. There is one more offset than glyphs, so glyph i spans
                // Offsets[i] to Offsets[i+1] within glyf.
                int nGlyphs = File.GetNumberGlyphs();
                bool long_version = ((headTable)File.TableIndex["head"].Parsed).indexToLocFormat == 1;

                Offsets = new int[nGlyphs + 1];

                for (int i = 0; i <= nGlyphs; i++)
                {
                    if (long_version)
                    {
                        Offsets[i] = File.ReadInt32();
                    }
                    else
                    {
                        // The short format stores half-offsets. Example: a stored value of 0x0010
                        // means byte offset 32.
                        Offsets[i] = File.ReadUInt16() * 2;
                    }
                }
            }

            public locaTable(TTF objTTF) : base (objTTF, "loca")
            {
                // Every offset starts at 0, meaning every glyph is empty until
                // CreateTablesFromGlyphs fills them in.
                Offsets = new int[objTTF.GetNumberGlyphs() + 1];
                // 0-byte glyphs to begin with, as allocated
            }

            public bool NeedsLongFormat()
            {
                // Any offset above 128000 makes the long format required; CreateTablesFromGlyphs
                // uses this to set head.indexToLocFormat.
                return Offsets.Any(i => i > 128000);
            }

            public override void Write()
            {
                // The format is read from head at write time, so head must be current. The short
                // form halves each offset, which keeps every byte only because the rebuilt offsets
                // are all multiples of 4.
                bool long_version = ((headTable)File.TableIndex["head"].Parsed).indexToLocFormat == 1;

                if (!long_version && NeedsLongFormat())
                {
                    throw new InvalidOperationException("loca table requires long format due to offset sizes");
                }

                foreach (int n in Offsets)
                {
                    if (long_version)
                    {
                        File.WriteInt32(n);
                    }
                    else
                    {
                        File.WriteUInt16((ushort)(n / 2));
                    }
                }
            }

        }

        /// <summary>
        /// 'name' table; naming strings (family, full and PostScript names etc.)
        /// </summary>
        class nameTable : ParsedTable
        {
            public ushort format;
            public readonly List<NameRecord> Names = new List<NameRecord>();

            public nameTable(Table t) : base(t)
            {
                // The string-storage offset in the header is relative to the table start, so it is
                // added to the table's position to get an absolute address for every record.
                int tableStart = File.Position;
                format = File.ReadUInt16();
                int count = File.ReadUInt16();
                int stringStart = File.ReadUInt16() + tableStart;

                for (int i = 0; i < count; i++)
                {
                    Names.Add(new NameRecord(File, stringStart));
                }

                // All records are read before the format check, so any format other than 0 throws
                // after reading them.
                if (format != 0)
                {
                    throw new NotImplementedException("nameTable format " + format.ToString() + " not supported");
                }
            }

            public nameTable(TTF objTTF) : base(objTTF, "name")
            {
                // Starts with no records; callers add them through AddString or
                // AddOrReplaceString.
                format = 0;
            }

            public void AddString(ushort ID, string value,
                NameRecord.Platforms platform = NameRecord.Platforms.Windows,
                ushort encoding = NameRecord.Windows_Encoding_Default,
                ushort lang = NameRecord.Windows_Language_English_US)
            {
                // Appends without looking for an existing record with the same keys, so two
                // records can share platform, encoding, language and ID.
                Names.Add(new NameRecord(ID, platform, encoding, lang) { value = value });
            }

            public bool Exists(ushort ID,
                NameRecord.Platforms platform = NameRecord.Platforms.Windows,
                ushort encoding = NameRecord.Windows_Encoding_Default,
                ushort lang = NameRecord.Windows_Language_English_US)
            {
                // A record matches only when all four keys match. The defaults check the Windows,
                // encoding 1, English US combination.
                return Names.Any(record => record.nameID == ID && record.platformID == platform
                    && record.encodingID == encoding && record.languageID == lang);
            }

            public void AddOrReplaceString(ushort ID, string value,
                NameRecord.Platforms platform = NameRecord.Platforms.Windows,
                ushort encoding = NameRecord.Windows_Encoding_Default,
                ushort lang = NameRecord.Windows_Language_English_US)
            {
                // Only the first matching record is removed. If AddString created duplicates
                // earlier, the others remain.
                NameRecord existing = Names.FirstOrDefault(record => record.nameID == ID && record.platformID == platform
                    && record.encodingID == encoding && record.languageID == lang);
                if (existing != null)
                {
                    Names.Remove(existing);
                }

                Names.Add(new NameRecord(ID, platform, encoding, lang) { value = value });
            }

            public override void Write()
            {
                // Corrupt records are dropped unless they are English US. Those are kept and
                // written with their placeholder text.
                Names.RemoveAll(r => r.IsCorrupt && r.languageID != NameRecord.Windows_Language_English_US);

                // Records start after the 6-byte header, and strings follow at 12 bytes per
                // record. Example: 5 records put string storage at offset 66.
                ushort stringOffset = (ushort)(6 + Names.Count * NameRecord.SIZE);
                int dataPosition = File.Position + stringOffset;
                int dataStart = dataPosition;

                File.WriteUInt16(format);
                File.WriteUInt16((ushort)Names.Count);
                File.WriteUInt16(stringOffset);

                int recordPosition = File.Position;
                Dictionary<int, NameRecord> written = new Dictionary<int, NameRecord>();

                // Sorts by platform, encoding, language and name ID, the ordering CompareTo
                // defines and the order the records are written in.
                Names.Sort();

                // Two cursors alternate here. dataPosition moves through string storage, and
                // recordPosition moves through the fixed 12-byte record slots. Each record's
                // string is written first, then its record, including the offset within storage
                // and the byte length.
                foreach (NameRecord record in Names)
                {
                    File.Position = dataPosition;
                    byte[] bytes = record.GetEncoding().GetBytes(record.value);
                    int hash = bytes.GetHashCode();

                    if (written.ContainsKey(hash))
                    {
                        record.offset = written[hash].offset;
                    }
                    else
                    {
                        record.offset = (ushort)(dataPosition - dataStart);
                        File.WriteBytes(bytes);
                        dataPosition = File.Position;
                        written.Add(hash, record);
                    }

                    File.Position = recordPosition;
                    // The length is the encoded byte count, which for UTF-16 is twice the
                    // character count.
                    record.length = (ushort)bytes.Length;
                    record.Write(File);
                    recordPosition += NameRecord.SIZE;
                }

                // Leaves the cursor after the last string so WriteData measures the whole table.
                File.Position = dataPosition;
            }

            /// <summary>
            /// Make sure the Windows family, full, PostScript, subfamily and unique names exist
            /// </summary>
            public void EnsureMinimumNames()
            {
                // The source name is a PostScript name if any exists, otherwise a full name; with
                // neither, this throws.
                List<NameRecord> candidates = Names.Where(n => n.nameID == (ushort)NameRecord.StandardIDs.PostscriptName).ToList();

                if (!candidates.Any())
                {
                    candidates = Names.Where(n => n.nameID == (ushort)NameRecord.StandardIDs.FullFontName).ToList();
                }

                if (!candidates.Any())
                {
                    throw new InvalidOperationException("Font has no valid name records");
                }

                // Prefers a Windows record as the source, otherwise takes the first candidate from
                // any platform.
                NameRecord source = candidates.FirstOrDefault(record => record.platformID == NameRecord.Platforms.Windows);
                if (source == null)
                {
                    source = candidates.First();
                }

                // Adds a Windows/1/1033 family, full or PostScript name only when one is missing,
                // using the source with all spaces removed. Example: a source of "My Font" gives
                // "MyFont".
                foreach (ushort id in new ushort[] {
                    (ushort)NameRecord.StandardIDs.FontFamilyName,
                    (ushort)NameRecord.StandardIDs.FullFontName,
                    (ushort)NameRecord.StandardIDs.PostscriptName })
                {
                    if (!Exists(id))
                    {
                        AddString(id, source.value.Replace(" ", ""));
                    }
                }

                if (!Exists((ushort)NameRecord.StandardIDs.FontSubFamilyName))
                {
                    AddString((ushort)NameRecord.StandardIDs.FontSubFamilyName, "Regular");
                }

                if (!Exists((ushort)NameRecord.StandardIDs.UniqueFontIdentifier))
                {
                    // A new GUID is used each time this record is created, so the unique
                    // identifier differs between runs.
                    AddString((ushort)NameRecord.StandardIDs.UniqueFontIdentifier, "Splash PDF Extraction " + Guid.NewGuid().ToString());
                }
            }

            public class NameRecord : IComparable<NameRecord>
            {
                public readonly Platforms platformID;
                public readonly ushort encodingID;
                public readonly ushort languageID;
                public readonly ushort nameID;
                public ushort length;
                public ushort offset;

                public const int SIZE = 12;

                public readonly bool IsCorrupt;
                public string value;

                public const ushort Windows_Language_English_US = 1033;
                public const ushort Windows_Encoding_Default = 1;

                public NameRecord(TTF File, int dataStart)
                {
                    // Reads the 12-byte record. The string lives at dataStart plus its offset,
                    // where dataStart is the absolute start of string storage.
                    platformID = (Platforms)File.ReadUInt16();
                    encodingID = File.ReadUInt16();
                    languageID = File.ReadUInt16();
                    nameID = File.ReadUInt16();
                    length = File.ReadUInt16();
                    offset = File.ReadUInt16();

                    // If the string would run past the end of Data, the record is marked corrupt
                    // with placeholder text instead of reading out of range.
                    if (dataStart + length + offset > File.Data.Length)
                    {
                        IsCorrupt = true;
                        value = "(Corrupt name table)";
                        return;
                    }

                    byte[] bytes = File.ReadBytesAt(dataStart + offset, length);
                    // The decoder depends on the platform and encoding; see GetEncoding.
                    value = GetEncoding().GetString(bytes);
                }

                public NameRecord(ushort ID, Platforms platform = Platforms.Windows,
                    ushort encoding = Windows_Encoding_Default, ushort lang = Windows_Language_English_US)
                {
                    // Records built this way get their length and offset in nameTable.Write.
                    platformID = platform;
                    encodingID = encoding;
                    languageID = lang;
                    nameID = ID;
                }

                public int CompareTo(NameRecord other)
                {
                    if (ReferenceEquals(this, other))
                    {
                        return 0;
                    }

                    if (other == null)
                    {
                        return 1;
                    }

                    // Orders by platform, then encoding, then language, then name ID; null sorts
                    // first.
                    int result = platformID.CompareTo(other.platformID);
                    if (result == 0)
                    {
                        result = encodingID.CompareTo(other.encodingID);
                    }
                    if (result == 0)
                    {
                        result = languageID.CompareTo(other.languageID);
                    }
                    if (result == 0)
                    {
                        result = nameID.CompareTo(other.nameID);
                    }

                    return result;
                }

                public void Write(TTF File)
                {
                    File.WriteUInt16((ushort)platformID);
                    File.WriteUInt16(encodingID);
                    File.WriteUInt16(languageID);
                    File.WriteUInt16(nameID);
                    File.WriteUInt16(length);
                    File.WriteUInt16(offset);
                }

                public Encoding GetEncoding()
                {
                    switch (platformID)
                    {
                        // Unicode-platform records and Windows encodings 0 and 1 are UTF-16
                        // big-endian. Every other combination, Macintosh included, uses
                        // Encoding.Default, whose code page depends on the runtime.
                        case Platforms.Unicode:
                            return Encoding.BigEndianUnicode;
                        case Platforms.Windows:
                            if (encodingID <= 1)
                            {
                                return Encoding.BigEndianUnicode;
                            }
                            break;
                    }

                    return Encoding.Default;
                }

                public override string ToString()
                {
                    return platformID.ToString() + "/" + encodingID + "/" + languageID + "/" + nameID + " = " + value;
                }

                public enum Platforms : ushort
                {
                    Unicode = 0,
                    Macintosh = 1,
                    Windows = 3,
                    Custom = 4,
                }

                public enum StandardIDs : ushort
                {
                    Copyright = 0,
                    FontFamilyName = 1,
                    FontSubFamilyName = 2,
                    UniqueFontIdentifier = 3,
                    FullFontName = 4,
                    Version = 5,
                    PostscriptName = 6,
                    Trademark = 7,
                    Manufacturer = 8,
                    Designer = 9,
                    Description = 10,
                    URLVendor = 11,
                    URLDesigner = 12,
                    LicenceDescription = 13,
                    LicenceInfoURL = 14,
                    TypographicFamilyName = 16,
                    TypographicSubFamilyName = 17,
                    CompatibleFull = 18,
                    SampleText = 19,
                    PostscriptCIDFont = 20,
                    WWSFamilyName = 21,
                    WWSSubFamilyName = 22,
                    LightBackgroundPalette = 23,
                    DarkBackgroundPalette = 24,
                    VariationsPostscriptPrefix = 25,
                }
            }
        }
        #endregion

        #region File/Glyph/Character geometry
        /// <summary>
        /// One glyph's outline bytes, null when the glyph has no outline, plus its bearing and
        /// advance. ExtractGlyphs fills the list and CreateTablesFromGlyphs rebuilds hmtx, loca and
        /// glyf from it.
        /// </summary>
        class Glyph
        {
            public byte[] Data;
            public short LSB;
            public ushort Advance;
        }
        #endregion

        #endregion
        #endregion 

        #region Data fields

        // Header
        private uint sfntVersion;
        /// <summary>
        /// Fixed at construction. It decides whether tables may lazily parse from Data and whether
        /// SetName rewrites the PostScript name.
        /// </summary>
        private readonly bool FromTTF;

        internal string DebugName;

        /// <summary>
        /// Directory entries, kept in sync with TableIndex through AddConstructedTable and
        /// RemoveTable. WriteToMemory reorders this list in place.
        /// </summary>
        List<Table> Tables;

        /// <summary>
        /// Tag-to-entry lookup that tables use to reach each other. Tags are unique, because a
        /// repeated tag makes the insert throw.
        /// </summary>
        Dictionary<string, Table> TableIndex;

        /// <summary>
        /// Cached parsed hmtx and cmap used by CharacterAdvance and the glyph-name lookup.
        /// GenerateCMapForCIDFont replaces _cmap.
        /// </summary>
        hmtxTable _hmtx;
        cmapTable _cmap;

        /// <summary>
        /// Null until ExtractGlyphs runs, and that method returns early once it is set.
        /// </summary>
        List<Glyph> Glyphs;

        /// <summary>
        /// Maps each character code that RemapUnprintableCharacters moved to the code it was moved
        /// to. It is created on the first move.
        /// </summary>
        public Dictionary<char, char> RemapForRender;
        public bool WidthMismatch;

        #endregion


        // https://www.microsoft.com/en-us/Typography/OpenTypeSpecification.aspx

        #region Enumerators

        /// <summary>
        /// IDs of TTF files whose use is to be excluded entirely, since they contain garbage, produce rendering errors
        /// etc. Equivalent to a list of Unicodes that should be removed from 'cmap' table.
        /// </summary>
        /// <remarks>
        /// List does not yet follow actual Unicode documentation for every character, but just a few recurring ones in our
        /// installed fonts.
        /// </remarks>
        internal static int[] UnusableChars = new int[] { 0x9, 0xA, 0xD, 0x20, 0X84, 0xA0, 0xAD };

        // Definitions of "offset 0" as used by various things
        static readonly DateTime REFERENCEDATE = new DateTime(1904, 1, 1);

        #endregion

        #region 'cmap' subtables
        /// <summary>
        /// Holds the encoding records and the distinct subtables they point to. Several records may
        /// share one SubTable object, so editing a subtable through one record affects all of them.
        /// Write lays out the records and then each non-defective subtable once.
        /// </summary>
        class cmapTable : ParsedTable     
        {
            // Blocks of subsequent characters are grouped as gIndex in 'glyf'
            readonly List<EncodingRecord> Records = new List<EncodingRecord>();
            /// <summary>
            /// Distinct subtables, ordered by their original offset when read; Write emits them in
            /// this order.
            /// </summary>
            readonly List<SubTable> Tables = new List<SubTable>();

            public cmapTable(Table table) : base(table)
            {
               
                // Subtable offsets in the records are relative to this start.
                int tableStart = base.File.Position;

                int version = File.ReadUInt16();

                int numTables = File.ReadUInt16();

                for (int t = 0; t < numTables; t++)
                {
                    // Each record is 8 bytes: platform, encoding and a 32-bit offset. Sub is
                    // attached in the next loop.
                    Records.Add(new EncodingRecord(base.File));
                }

                // Read in the sub-tables.  Only read each once.

                Dictionary<int, SubTable> found = new Dictionary<int, SubTable>();

                // Subtables are keyed by offset, so records that point to the same offset share a
                // single parsed SubTable and it is written only once.
                for (int t = 0; t < numTables; t++ )
                {
                    int offset = (int)Records[t].offset;
                    if (!found.ContainsKey(offset))
                    {
                        File.Position = tableStart + offset;
                        found.Add(offset, new SubTable(base.File));
                    }
                    Records[t].Sub = found[offset];
                }

                // Puts the distinct subtables in ascending order of their original offsets.
                Tables = found.OrderBy(pair => pair.Key).Select(pair => pair.Value).ToList();

            }

            /// <summary>
            /// A cmap table based on name tables, when we can't find a usable one in the original file
            /// </summary>
            public cmapTable(TTF ttf, CFFProgram CFF, NameEncoding PDFEncoding) : base(ttf, "cmap")
            {
                // Add a new subtable and subtable
                SubTable sub = new SubTable(4);
                // The default record is Windows/encoding 1, with one format 4 subtable that
                // collects every mapping below.
                EncodingRecord record = new EncodingRecord()
                {
                    Sub = sub
                };
                Records.Add(record);
                Tables.Add(sub);

                // Work out what to put in it from name tables.

                List<int> charcodes = new List<int>();
                List<ushort> glyphcodes = new List<ushort>();

                // PDFEncoding entries may not proceed sequentially, especially in cases involving "standard" encodings
                // strongly related to Symbolic encodings, embedded or not.

                if (PDFEncoding != null)
                {
                    // With a PDF encoding, each possible code is resolved to a glyph through its
                    // character name. Only codes whose glyph index is above 0 are kept, and codes
                    // stay in the order PossibleCharacterCodes returns.
                    var codes = PDFEncoding.PossibleCharacterCodes();
                    for (int i = 0; i < codes.Length; i++)
                    {
                        int j = CFF.GlyphFromCharName(PDFEncoding.CharacterNameFromCode(codes[i]));
                        if (j > 0)
                        {
                            charcodes.Add(codes[i]);
                            glyphcodes.Add((ushort)j);
                        }
                    }
                }
                else 
                {
                    // Without one, the reverse-encoding array is used: the index is the code and
                    // the value is the glyph, and zero entries are skipped, so codes come out
                    // ascending.
                    var encarray = CFF.GetReverseEncoding();
                    for (int j = 0; j < encarray.Length; j++)
                    {
                        if (encarray[j] == 0) continue;

                        charcodes.Add(j);
                        glyphcodes.Add((ushort)encarray[j]);
                    }
                }

                ushort[] glyphs = glyphcodes.ToArray();

                // Groups runs of consecutive codes into blocks. Example: codes 65, 66, 67 mapping
                // to glyphs 10, 11, 12 become one delta block 65 to 67 with delta -55. Glyphs 10,
                // 14, 12 give an array block [10, 14, 12]. Codes 65 and 67 give two one-code
                // blocks.
                for (int i = 0; i < charcodes.Count;)
                {
                    // i = current start of code block
                    int charstart = charcodes[i];
                    // j=offset of end of code block, indexed from character vector
                    int j = i;
                    // samedelta = are codes consecutively increasing
                    bool samedelta = true;

                    // Stops at the first gap in codes. samedelta turns false as soon as any
                    // neighbouring pair of glyphs is not consecutive.
                    for (; j < charcodes.Count - 1; j++)
                    {
                        if (charcodes[j + 1] != charcodes[j] + 1)
                        {
                            break;
                        }
                        else
                        {
                            if (glyphcodes[j + 1] != glyphcodes[j] + 1) 
                            {
                                samedelta = false;
                            }
                        }
                    }

                    CodeBlock newblock;

                    if (samedelta)
                    {
                        // The delta is the first glyph minus the first code, stored as a short, so
                        // the glyph for a code is code plus delta.
                        newblock = new CodeBlock((ushort)charstart, (ushort)charcodes[j], (short)((int)glyphcodes[i] - charstart));
                    }
                    else
                    {
                        ushort[] aparam = new ushort[j - i + 1];
                        // Copies this run's glyphs from the parallel array, from position i for j
                        // - i + 1 entries.
                        Array.Copy(glyphs, i, aparam, 0, aparam.Length);

                        newblock = new CodeBlock((ushort)charstart, (ushort)charcodes[j], aparam);
                    }

                    sub.AddBlock(newblock);
                    // The next block starts right after this run's last code.
                    i = j + 1;
                }
            }

            /// <summary>
            /// Construct a Unicode-only CMap from a TTF.
            /// </summary>
            public cmapTable(TTF objTTF, int[] aGIDs) : base(objTTF, "cmap")
            {
                // One format 4 subtable covering codes 0 to numGlyphs-1, so maxp must be present.
                SubTable t = new SubTable(4);
                CodeBlock cb;

                if (aGIDs == null)
                {
                    // If null, use IdentityMapping
                    cb = new CodeBlock(0, (ushort)(File.GetNumberGlyphs() - 1), 0);
                }
                else
                {
                    ushort[] Indices = new ushort[aGIDs.Length];
                    for (int i = 0; i < aGIDs.Length; i++)
                    {
                        Indices[i] = (ushort)aGIDs[i];
                    }
                    // Code n maps to aGIDs[n]. Example: {0, 3, 1, 2} sends code 1 to glyph 3.
                    cb = new CodeBlock(0, (ushort)(File.GetNumberGlyphs() - 1), Indices);
                }

                t.AddBlock(cb);
                this.Tables.Add(t);
                // Registered as Windows/encoding 1 so GetWindowsTable finds it.
                this.Records.Add(new EncodingRecord() { platformID = 3, encodingID = 1, Sub = t });
            }

            public override void Write()
            {
                // Layout: version, record count, 8-byte records, then subtable data. Offsets are
                // relative to this start.
                int tableStart = File.Position;

                File.WriteUInt16(0);     // Version 

                // Exclude defective tables

                int NumTables = Records.Count(R => !R.Sub.Defective);
                    

                // Records whose subtable is defective are left out, and the count written matches
                // them.
                File.WriteUInt16((ushort)NumTables);

                // Record slots are skipped and filled in after the subtables are written, once
                // their offsets are known.
                int recordOffset = File.Position;   // Avoid breaking the nice linearity of this;
                // we can come back updating these values as we go on

                File.Position = recordOffset + NumTables * 8;   // Go ahead with real data - allow for record data first

                // Sub-table data must be written from start...

                int[] suboffsets = new int[this.Tables.Count];

                // Each non-defective subtable is written once. Its offset from the table start is
                // remembered by its index in Tables.
                for (int i = 0; i < Tables.Count; i++)
                {
                    if (!Tables[i].Defective)
                    {
                        suboffsets[i] = File.Position - tableStart;
                        Tables[i].Write(File);
                    }
                }

                // Go back to the beginning & use the cached control offsets for subtables
                // Skip writing defective tables (ones for which no valid encoding could be found) 

                for (int d = 0, p = 0; d < Records.Count; d++)
                {
                    if (!Records[d].Sub.Defective)
                    {
                        // Records are packed into consecutive slots using p, so skipped defective
                        // records leave no gaps. Records sharing a subtable get the same offset.
                        File.WriteUInt16At(Records[d].platformID, recordOffset + p * 8);
                        File.WriteUInt16At(Records[d].encodingID, recordOffset + p * 8 + 2);

                        int i = Tables.IndexOf(Records[d].Sub);

                        this.Records[d].offset = (uint)suboffsets[i];
                        // These writes target earlier slots directly, leaving the cursor after the
                        // last subtable for WriteData.
                        File.WriteUInt32At(Records[d].offset, recordOffset + p * 8 + 4);

                        p++;
                    }
                }

            }

            public SubTable GetWindowsTable()
            {
                // Prefers Windows/encoding 10 and falls back to Windows/encoding 1. Returns null
                // if neither exists.
                var t = Records.Where(r => r.platformID == 3 && r.encodingID == 10)
                    .Select(r => r.Sub)
                    .FirstOrDefault();

                if (t == null) t = Records.Where(r => r.platformID == 3 && r.encodingID == 1)
                    .Select(r => r.Sub)
                    .FirstOrDefault();

                return t;
            }
            /// <summary>
            /// Range of character codes covered by platform 3 (Windows) records
            /// </summary>
            public (int lowest, int highest) Platform3Range()
            {
                // Starts at (0xFFFF, 0) and widens with every block of every platform-3 record.
                // Example: blocks 32–126 and 160–255 give (32, 255). With no such blocks the
                // initial values are returned.
                int s = 0xffff, e = 0;

                // All tables and entries
                foreach (EncodingRecord record in this.Records)
                {
                    if (record.platformID == 3)
                    {
                        foreach (CodeBlock cb in record.Sub.Blocks)
                        {
                            s = Math.Min(s, cb.StartCode);
                            e = Math.Max(e, cb.EndCode);

                        }
                    }
                }

                return (s, e);

            }

            /// <summary>
            /// For purposes where searching 
            /// </summary>
            public SubTable GetTable(System.PlatformID platform, int encoding)
            {
                // Compares the numeric platform value; the System.PlatformID cast only carries the
                // number.
                return Records.Where(r => (System.PlatformID)r.platformID == platform && r.encodingID == encoding)
                    .Select(r => r.Sub)
                    .FirstOrDefault();
            }

            /// <summary>
            /// By pure fluidity of character coding downfalls may occur
            /// from other versions of Siberix viewer which has not been
            /// updated. This currently only solves for Macintosh 
            /// platforms version 0, or any platforms version 0. 
            /// Windows technical info suggests these platforms not
            /// having the source to determine sufficient code index info
            /// </summary>
            public void EnsureWindowsRecord()
            {
                // When no Windows subtable exists, an existing record is relabelled
                // Windows/encoding 1 in place. The candidates are tried in order:
                // Macintosh/encoding 0, then any encoding 0, then the first record. The subtable
                // itself is unchanged, and with no records at all, First throws.
                if (GetWindowsTable() == null)
                {
                    EncodingRecord table = this.Records.Where(
                        r => (r.platformID == 1) && (r.encodingID == 0)).FirstOrDefault();

                    if (table == null) table = this.Records.Where(r => r.encodingID == 0).FirstOrDefault();

                    if (table == null) table = this.Records.First();

                    table.platformID = 3;
                    table.encodingID = 1;
                }

                // MacRoman is proven to work; blends between; Format 4 misses glyphs out :-\
                var sub = GetWindowsTable();
                // A format 6 subtable is relabelled as format 4 with its blocks untouched. The
                // format 4 writer then emits its single array block as one segment plus the
                // terminator.
                if (sub.format == 6)
                {
                    sub.format = 4;
                }
                
            }

            /// <summary>
            /// Remap code blocks for any characters that, when directing
            /// their output, will result in Unicode being delivered to the print driver.
            /// These characters appear, on the rare occasions that they do appear, premapped
            /// into an existing range of valid types; so we request a move, so that they are
            /// easier for a lazily written printer driver to handle (i.e. does not support 
            /// mapping Unicode to actual real glyphs!)
            /// </summary>
            /// <param name="containingPDF">Context PDF, if available, in which font appears for the purposes
            /// of handling undefined Unicode values. NULL indicates to use default actions.</param>
            public void RemapUnprintableCharacters(PDFFont containingPDF=null)
            {
                // Only the Windows subtable is changed. Without one, nothing happens and
                // RemapForRender is left alone.
                SubTable table = this.GetWindowsTable();
                if (table == null)
                {
                    return;
                }

                Dictionary<int, int> sequentialize = new Dictionary<int, int>();

                // When the PDF font has a meaningful Unicode mapping, a listed code stays where it
                // is if the PDF maps it to itself. With no PDF font or no such mapping, every
                // listed code that is found is moved.
                bool okUnicodeMapping = containingPDF?.HasMeaningfulUnicodeMapping ?? false;

                switch (table.format)
                {
                    case 0:
                        // Format 0 has a single 256-entry block starting at 0, so a code indexes
                        // the array directly. The Unicode check above is not used for this format.
                        CodeBlock Block = table.Blocks[0];

                        foreach (int p in TTF.UnusableChars)
                        {
                            // This pointless remapping (except in those weird fonts which return the
                            // character value as a first choice glyph of looking up a non-existent
                            // character
                            if (Block.glyphIndices[p] != 0)
                            {
                                // Moves the glyph to the lowest code from 1 upward that is not in
                                // the list and has no glyph. Example: a listed code with glyph 5
                                // and a free code 1 moves glyph 5 to code 1 and records the listed
                                // code → 1. If no free code exists, nothing moves.
                                for (int i = 1; i < Block.Count; i++)
                                {
                                    if (!UnusableChars.Contains(i))
                                    {
                                        if (Block.glyphIndices[i] == 0)
                                        {
                                            sequentialize.Add(p, i);
                                            Block.glyphIndices[i] = Block.glyphIndices[p];
                                            Block.glyphIndices[p] = 0;
                                            break;
                                        }
                                    }
                                }
                            }
                        }

                        break;
                    case 4:

                        foreach (var block in table.Blocks)
                        {
                            // Finds every listed code inside this block's inclusive range.
                            foreach (int p in UnusableChars.Where(i => i >= block.StartCode && !(i > block.EndCode)))
                            {
                                if (!okUnicodeMapping || containingPDF.ToUnicode((char)p) != (char)p) 
                                {
                                    // A delta block is converted to an explicit array so that only
                                    // this one code's entry can be cleared.
                                    block.EnsureUsingGlyphIndices();
                                    sequentialize.Add(p, block.GlyphFor(p));

                                    // Clearing the entry makes the original code map to glyph 0,
                                    // the undefined glyph.
                                    block.glyphIndices[p - block.StartCode] = 0;  // Any use of the removed glyphIndices will show up as undefined
                                }
                            }
                        }
                            
                        if (sequentialize.Any())
                        {
                            // Order out any remaining characters; generating new blocks
                            // Technically this would not be strictly legal under Format 6, so we
                            // better be sure we haven't spat Format 6 out by mistake

                            int newBlockStart = table.Blocks.Max(b => b.EndCode) + 1;
                            var newGlyphs = new ushort[sequentialize.Count];
                            var keys = sequentialize.Keys.ToList();

                            for (int i = 0; i < newGlyphs.Length; i++)
                            {
                                newGlyphs[i] = (ushort)sequentialize[keys[i]];
                            }

                            CodeBlock b = new CodeBlock((ushort)newBlockStart, (ushort)(newBlockStart + sequentialize.Count - 1), newGlyphs);

                            table.AddBlock(b);
                                     
                            for (int i= 0; i < newGlyphs.Length; i++)
                            {
                                // Each moved code now records its new code instead of its glyph,
                                // which is what RemapForRender stores.
                                sequentialize[keys[i]] = newBlockStart + i;
                            }
                                   
                         }

                        break;
                    case 12:

                        // For format 12 the original blocks are not changed, so a moved code still
                        // maps to its glyph at its original position as well.
                        foreach (var block in table.Blocks)
                        {
                            foreach (int p in UnusableChars.Where(i => i >= block.StartCode && !(i > block.EndCode)))
                            {
                                if (!okUnicodeMapping || containingPDF.ToUnicode((char)p) != (char)p)
                                {
                                    sequentialize.Add(p, block.GlyphFor(p));
                                }
                            }
                        }
                            
                        if (sequentialize.Any())
                        {
                            // Order out any remaining characters; generating new blocks
                            // Technically this would not be strictly legal under Format 6, so we
                            // better be sure we haven't spat Format 6 out by mistake

                            int newBlockStart = table.Blocks.Max(b => b.EndCode) + 1;
                            foreach (int code in sequentialize.Keys.ToList())
                            {
                                // One single-code delta block per moved code, with the delta
                                // chosen so the new code yields the old glyph. Example: new code
                                // 300 and glyph 40 give a delta of -260.
                                CodeBlock b = new CodeBlock(newBlockStart, newBlockStart, sequentialize[code] - newBlockStart);
                                sequentialize[code] = newBlockStart;

                                newBlockStart++;
                                table.AddBlock(b);
                            }

                        }
                        break;
                    // Format 13 subtables are left as they are.
                    case 13:
                        break;
                    default: 
                        // For any other format, for example a format 6 or 14 Windows subtable, the
                        // method returns before RemapForRender is updated.
                        if (Debugger.IsAttached) Debugger.Break();
                        return;
                }

                // Now that 'cmap' has been fixed, expand the output in 'hmtx' at the same time.

                if (sequentialize.Any())
                {
                    // We use delta blocks here deliberately to remap rather than other 'cmap'
                    // blocks. Delta blocks compile to reasonable-sized PDF code unlike almost
                    // everything else here compiled from TTF.
                    //
                    // We need to do this, because in early embedded PDFs in the test environment,
                    // sometimes even the nominal Unicode mapping assigned to characters is incorrect,
                    // because the selection or compilation center only expects WinAnsi characters.

                    if (File.RemapForRender == null)
                    {
                        // Created on the first move and shared across later calls on the same
                        // font.
                        File.RemapForRender = new Dictionary<char, char>();
                    }

                    foreach (var kvp in sequentialize)
                    {
                        // Add throws if a code already has an entry from an earlier call.
                        File.RemapForRender.Add((char)kvp.Key, (char)kvp.Value);
                    }
                }

            }

            class EncodingRecord
            {
                public ushort platformID;
                public ushort encodingID;
                public uint offset;
                public SubTable Sub;

                public EncodingRecord(TTF File)
                {
                    // Reads the 8-byte record. The offset is relative to the start of cmap, and
                    // Sub is attached by the cmap constructor.
                    this.platformID = File.ReadUInt16();
                    encodingID = File.ReadUInt16();
                    offset = File.ReadUInt32();
                }

                // Constructor - set defaults
                public EncodingRecord()
                {
                    // These defaults are the Windows platform and encoding 1, the pair
                    // GetWindowsTable falls back to.
                    this.platformID = 3;
                    this.encodingID = 1;     // i.e. Unicode BMP
                }

                public override string ToString()
                {
                    // Sub must be attached before this is called.
                    return string.Format("Platform={0}, Encoding={1}, Format={2}", platformID, encodingID, Sub.format);
                }

            }

            /// <summary>
            /// Implemented subtypes/formats (documentation from Apple website)
            /// </summary>
            public class SubTable
            {
                /// <summary>
                /// Every supported format is turned into one or more CodeBlocks. Array blocks hold
                /// final glyph numbers, and delta blocks hold an idDelta. Defective marks formats
                /// that could not be read, which cmapTable.Write leaves out.
                /// </summary>
                public ushort format;
                public readonly ushort language;

                /// <summary>
                /// List of blocks that make up this subtable
                /// </summary>
                public readonly List<CodeBlock> Blocks = new List<CodeBlock>();

                // Set to True if a new subtable must be generated in order to link all necessary character geometries
                public bool Defective = false;

                // Data bytes, if a format is selected that is not understood (but which needs to be exported into output PDF)
                byte[] UnprocessedContent = null;

                public SubTable(TTF File)
                {

                    // The format number is read first; each case then reads its own header and
                    // body from the current position.
                    format = File.ReadUInt16();


                    switch (format)
                    {
                        case 0:
                            // Skips the 16-bit length. Format 0 is 256 single-byte glyph numbers,
                            // stored here as one block from 0 to 255.
                            File.ReadUInt16();
                            language = File.ReadUInt16();

                            CodeBlock block = new CodeBlock(0, 255, new ushort[256]);
                            for (int i = 0; i < 256; i++)
                            {
                                block.glyphIndices[i] = File.ReadByte();
                            }

                            Blocks.Add(block);

                            break;

                        case 4:

                            File.ReadUInt16();
                            language = File.ReadUInt16();

                            // The value read is segCountX2, the byte size of each parallel array.
                            // The loop advances i by 2, so it runs once per segment.
                            ushort segCount = File.ReadUInt16();  // segCountX2
                            // Skips the three binary-search fields; Write recomputes them.
                            File.Position += 6; // Skip orthogonal bisection fields

                            for (int i = 0; i < segCount; i += 2)
                            {

                                // At each step the cursor is on this segment's endCode. The other
                                // arrays sit at fixed distances from it, with startCode 2 bytes
                                // further than segCountX2 because of the reserved pad. Example:
                                // segCountX2 = 8 with endCode at P gives startCode at P+10,
                                // idDelta at P+18 and idRangeOffset at P+26.
                                ushort StartCode = File.ReadUInt16At(File.Position + segCount + 2);
                                short idDelta = File.ReadInt16At(File.Position + segCount * 2 + 2);
                                ushort idOffset = File.ReadUInt16At(File.Position + segCount * 3 + 2);
                                ushort EndCode = File.ReadUInt16At(File.Position);

                                if (idOffset == 0)
                                {
                                    block = new CodeBlock(StartCode, EndCode, idDelta);
                                }
                                else
                                {
                                    // glyph index data exists, too. Read:

                                    int glyphOffset = File.Position + segCount * 3 + 2 + idOffset;
                                    ushort[] Indices = new ushort[EndCode - StartCode + 1];

                                    // A segment starting at 0xFFFF is left all zeros instead of
                                    // being read.
                                    if (StartCode != 65535)
                                    {
                                        for (int j = 0; j <= EndCode - StartCode; j++)
                                        {
                                            ushort rawGlyph = File.ReadUInt16At(glyphOffset + j * 2);
                                            // Non-zero glyphs get idDelta added modulo 65536, and
                                            // 0 stays 0. The block therefore holds final glyph
                                            // numbers, and its own idDelta remains 0.
                                            Indices[j] = rawGlyph == 0 ? (ushort)0 : (ushort)((rawGlyph + idDelta) % 65536);
                                        }
                                    }

                                    block = new CodeBlock(StartCode, EndCode, Indices);
                                }

                                // The closing 0xFFFF segment is dropped here; Write adds it again.
                                if (!block.IsTerminator) 
                                { 
                                    Blocks.Add(block);
                                }

                                // Moves the cursor from this segment's endCode to the next one.
                                File.Position += 2; // Skip val=0xFFFF items
                            }

                            break;
                        case 6:
                            File.ReadUInt16();
                            language = File.ReadUInt16();

                            ushort firstCode = File.ReadUInt16();
                            // Format 6 is one contiguous run from firstCode, stored as a single
                            // array block. With entryCount 0 the block ends one below where it
                            // starts, and Count is 0.
                            ushort entryCount = File.ReadUInt16();

                            ushort[] glyphIndices = new ushort[entryCount];

                            for (int i = 0; i < entryCount; i++)
                            {
                                glyphIndices[i] = File.ReadUInt16();
                            }

                            Blocks.Add(new CodeBlock(firstCode, (ushort)(firstCode + entryCount - 1), glyphIndices));

                            break;
                        case 12:
                        case 13:

                            // Formats 12 and 13 have a 32-bit length and language, followed by
                            // groups of start code, end code and starting glyph.
                            File.ReadUInt16();  // Reserved
                            File.ReadInt32();   // byte length of subtable, which we don't need to use

                            this.language = (ushort)File.ReadUInt32();

                            uint nCount = File.ReadUInt32();
                            // All groups are bounds-checked before any are read, 12 bytes each,
                            // using a long so a huge count cannot overflow.
                            CheckRange(File.Data, File.Position, (long)nCount * 12);

                            for (int i = 0; i < nCount; i++)
                            {
                                int s = File.ReadInt32();
                                int e = File.ReadInt32();
                                int gi = File.ReadInt32();
                                // Each group is stored as a delta of startGlyph minus start. Write
                                // recovers startGlyph as StartCode + idDelta, so groups from both
                                // formats are written back with the same values.
                                Blocks.Add(new CodeBlock(s, e, gi - s));
                            }
                            break;
                        case 14:

                            // Only the 2-byte format has been read. The 32-bit length counts the
                            // whole subtable, so 6 is subtracted before keeping the rest as raw
                            // bytes.
                            int format14DataSize = File.ReadInt32();
                            CheckRange(File.Data, File.Position, (long)format14DataSize - 6);
                            UnprocessedContent = File.ReadBytesAt(File.Position, format14DataSize - 6);
                            break;


                        default:
                            Globals.NonFatalOperationalError(string.Format("cmap subtable format {0} not interpreted", format), true);
                            // Formats not listed are reported and marked defective, so
                            // cmapTable.Write leaves them and their records out.
                            this.Defective = true;
                            break;
                    }
                    
                }

                /// <summary>
                /// Write a fixed 256-byte 8-bit encoding of the encoding specified
                /// </summary>
                /// <param name="obj256ByteEncoding"></param>
                public SubTable(byte[] obj256ByteEncoding)
                {
                    this.language = 0;
                    // Format 0 is exactly one byte per code from 0 to 255, so any other length is
                    // rejected.
                    if (obj256ByteEncoding.Length != 256) { throw new ArgumentException("obj256ByteEncoding"); }

                    this.format = 0;
                    var intarr = obj256ByteEncoding.Select(b => (ushort)b).ToArray();
                    this.Blocks.Add(new CodeBlock(0, 255, intarr));
                }

                /// <summary>
                /// An empty subtable; the caller adds blocks through AddBlock.
                /// </summary>
                public SubTable(ushort format=0)
                {
                    this.language = 0;
                    this.format = format;
                }

                public void Write(TTF File)
                {

                    // Two bytes are reserved after the format for the length, which is patched at
                    // the end once the size is known.
                    int startMapping = File.Position;

                    File.WriteUInt16(format);
                    int tableLengthOffset = File.Position;
                    File.Position += 2;

                    switch (format)
                    {
                        case 0:
                            File.EnsureRemainingBuffer(2 + Blocks[0].glyphIndices.Count());

                            File.WriteUInt16(language);
                            // Only a single 256-entry block fits format 0. Each glyph number is
                            // cast to a byte, so values above 255 wrap.
                            if (Blocks.Count != 1 || Blocks[0].Count != 256) throw new InvalidOperationException("cmap subtable format 0 requires 1x256 block only");
                            foreach (ushort b in Blocks[0].glyphIndices)
                            {
                                File.WriteByte((byte)b);
                            }
                            break;
                        case 4:

                            // Add a terminator block.
                            Blocks.Add(new CodeBlock(0xffff, 0xffff, 0) { idDelta = 1 });
                            // The terminator segment added just above maps 0xFFFF to glyph 0
                            // through idDelta 1. It exists only during this write and is removed
                            // again below. The size estimate is 12 header bytes, plus 6 bytes per
                            // segment for end, start and delta, plus each block's BytesRequired.
                            File.EnsureRemainingBuffer(12 + (this.Blocks.Count) * 6 + Blocks.Sum(B => B.BytesRequired));

                            File.WriteUInt16(language);
                            // searchRange is twice the largest power of two not above the segment
                            // count, and entrySelector is its log2. Example: 5 segments give
                            // searchRange 8, entrySelector 2 and rangeShift 10 - 8 = 2.
                            int searchRange = 1;
                            int entrySelector = 0;
                            while (searchRange * 2 <= Blocks.Count)
                            {
                                searchRange <<= 1;
                                entrySelector++;
                            }
                            searchRange *= 2;

                            int rangeShift = 2 * Blocks.Count - searchRange;

                            // This is segCountX2, the value the reader steps through two at a
                            // time.
                            File.WriteUInt16((ushort)(Blocks.Count * 2));
                            File.WriteUInt16((ushort)searchRange);
                            File.WriteUInt16((ushort)entrySelector);
                            File.WriteUInt16((ushort)rangeShift);

                            // Block of endCounts

                            for (int i = 0; i < Blocks.Count; i++)
                            {
                                // Segments are written in list order. The format expects ascending
                                // endCodes, so blocks must already be sorted, with any added
                                // blocks placed above the existing codes.
                                File.WriteUInt16((ushort)Blocks[i].EndCode);
                            }

                            // The reserved pad between the endCode and startCode arrays, which the
                            // reader's +2 offsets skip.
                            File.WriteUInt16(0);
                            
                            for (int i = 0; i < Blocks.Count; i++)
                            {
                                File.WriteUInt16((ushort)Blocks[i].StartCode);
                            }
                            
                            for (int i = 0; i < Blocks.Count; i++)
                            {
                                // Array blocks carry idDelta 0, because EnsureUsingGlyphIndices
                                // and the array constructor leave it there. Their array values are
                                // therefore written as final glyph numbers.
                                File.WriteInt16((short)Blocks[i].idDelta);
                            }
                      
                            // sp walks the idRangeOffset slots while the glyph arrays are appended
                            // after them. Each slot gets the distance from itself to its block's
                            // array. Example: with 3 segments and slots at S, the first array
                            // starts at S+6, so its offset is 6.
                            int sp = File.Position;
                            File.Position += Blocks.Count * 2;

                            // If the character map code has a glyph array defined ...

                            foreach (CodeBlock cb in this.Blocks)
                            {
                                if (cb.glyphIndices == null)
                                {
                                    // Delta-only blocks get offset 0, which the reader treats as
                                    // "no array".
                                    File.WriteUInt16At(0, sp);
                                }
                                else
                                {
                                    File.WriteUInt16At((ushort)(File.Position - sp), sp);
                                    foreach (ushort i in cb.glyphIndices)
                                    {
                                        File.WriteUInt16(i);
                                    }
                                }

                                sp += 2;
                            }
                            
                            // Removes the terminator again, leaving the block list as it was
                            // before the write.
                            Blocks.RemoveAt(Blocks.Count - 1);

                            break;
                        case 6:
                            // Writes only the first block as firstCode, count and array; any other
                            // blocks are not written.
                            File.EnsureRemainingBuffer(6 + Blocks[0].Count * 2);
                            File.WriteUInt16(language);
                            File.WriteUInt16((ushort)(Blocks[0].StartCode));
                            File.WriteUInt16((ushort)(Blocks[0].Count));
                            foreach (ushort i in Blocks[0].glyphIndices)
                            {
                                File.WriteUInt16(i);
                            }
                            break;
                        case 12:
                        case 13:
                            // Formats 12 and 13 use a 16-bit reserved field and a 32-bit length,
                            // so the cursor steps back over the 2 reserved bytes to rewrite them.
                            // tableLengthOffset is set so that the final patch, 2 bytes before it,
                            // lands on the 32-bit length.
                            File.EnsureRemainingBuffer(12 + 12 * this.Blocks.Count);
                            File.Position -= 2;
                            File.WriteInt16(0);
                            File.WriteInt32(0);
                            tableLengthOffset = File.Position - 2;  
                            File.WriteUInt32(this.language);
                            File.WriteInt32(this.Blocks.Count);

                            foreach (CodeBlock b in Blocks)
                            {
                                // Format 12 stores only ranges with a starting glyph, so an array
                                // block cannot be written.
                                if (b.glyphIndices != null) { throw new InvalidOperationException("cmap format 12 should not have glyphindices array defined"); }
                                File.WriteInt32(b.StartCode);
                                File.WriteInt32(b.EndCode);
                                File.WriteInt32(b.StartCode + b.idDelta);
                            }
                            break;
                        case 14:

                            File.EnsureRemainingBuffer(2 + UnprocessedContent.Length);
                            // Format 14 has no reserved field: the 32-bit length directly follows
                            // the format, and the stored length adds the 6 header bytes back.
                            File.Position -= 2;
                            File.WriteInt32(UnprocessedContent.Length + 6);
                            tableLengthOffset = File.Position - 2;
                            File.WriteBytes(UnprocessedContent);
                            break;
                        default:
                            throw new InvalidOperationException("cmap subtable format " + format + " not supported");
                    }

                    File.EnsureRemainingBuffer(2);
                    int end = File.Position;
                    ushort lastLength = (ushort)(end - startMapping);
                    // Formats 12 and up patch a 32-bit length; the older formats patch the 16-bit
                    // slot reserved at the start.
                    if (format >= 12)
                    {
                        File.WriteUInt32At((uint)(end - startMapping), tableLengthOffset - 2);
                    }
                    else
                    {
                        File.WriteUInt16At(lastLength, tableLengthOffset);
                    }
                }

                public void DiagnosticDump()
                {
                    foreach (CodeBlock b1 in this.Blocks)
                    {
                        for (int i = b1.StartCode; i < b1.EndCode; i++)
                        {

                        }
                    }
                }

                public void AddBlock(CodeBlock newBlock)
                {
                    this.Blocks.Add(newBlock);
                }

                /// <summary>
                /// Glyph index for a character code; 0 if not mapped
                /// </summary>
                public int Lookup(int character)
                {
                    // The first block covering the code wins. Delta blocks return code plus delta
                    // without wrapping, and array blocks index from StartCode. Example: block
                    // 65–67 with delta -55 maps 66 to 11. An uncovered code returns 0.
                    foreach ( CodeBlock cb in this.Blocks)
                    {
                        if (character < cb.StartCode
                            || character > cb.EndCode)
                        {
                            continue;
                        }

                        if (cb.glyphIndices == null)
                        {
                            return character + cb.idDelta;
                        }
                        else
                        {
                            return cb.glyphIndices[character - cb.StartCode];
                        }
                    }
                    return 0;
                }

                public int ReverseLookupSearch(int glyph)
                {
                    // Searches blocks in order and returns the first code that yields the glyph.
                    // Array blocks are scanned entry by entry, while delta blocks are inverted
                    // arithmetically. A result of 0 also means "not found", and code 0 cannot be
                    // told apart from that.
                    foreach (CodeBlock cb in this.Blocks)
                    {
                        if (cb.glyphIndices != null)
                        {
                            for (int k = 0; k < cb.glyphIndices.Length; k++)
                            {
                                if (cb.glyphIndices[k] + cb.idDelta == glyph)
                                {
                                    return cb.StartCode + k;
                                }
                            }
                        }
                        else if (glyph >= cb.StartCode + cb.idDelta && glyph <= cb.EndCode + cb.idDelta)
                        {
                            return glyph - cb.idDelta;
                        }
                    }

                    return 0;   // AKA .notdef glyph
                }
            }

            /// <summary>
            /// Basic single item used by cmap subtables
            /// </summary>
            public class CodeBlock
            {
                /// <summary>
                /// An inclusive code range that maps through either idDelta or glyphIndices. When
                /// glyphIndices is set, Lookup and GlyphFor use it and ignore the delta.
                /// </summary>
                public readonly int StartCode;
                public readonly int EndCode;
                public int idDelta;
                public ushort[] glyphIndices;

                public CodeBlock(int start, int end, int delta = 0)
                {
                    this.StartCode = start;
                    this.EndCode = end;
                    this.idDelta = delta;
                }

                public CodeBlock(int start, int end, ushort[] indices)
                {
                    this.StartCode = start;
                    this.EndCode = end;
                    this.glyphIndices = indices;
                }

                /// <summary>
                /// True only for the single-code 0xFFFF segment that closes a format 4 subtable.
                /// </summary>
                public bool IsTerminator { get {
                        return this.StartCode == 0xffff && this.EndCode == 0xffff;
                    } }

                public override string ToString()
                {
                    return "CodeBlock{" + StartCode + "->" + EndCode + "}" + (glyphIndices == null ? " @ " + idDelta : "");
                }

                public int Count
                {
                    get
                    {
                        // Inclusive: a block from 65 to 67 has Count 3.
                        return this.EndCode - this.StartCode + 1;
                    }
                }

                public ushort GlyphFor(int character)
                {
                    // The ushort cast makes delta arithmetic wrap modulo 65536. Example: code 300
                    // with delta -260 gives glyph 40.
                    return (glyphIndices == null ? (ushort)(character + this.idDelta) : (ushort)(glyphIndices[character - this.StartCode]));
                }

                public int BytesRequired
                {
                    get
                    {
                        // Two bytes for the block's idRangeOffset slot, plus two per array entry
                        // when there is an array.
                        return 2 + (glyphIndices == null ? 0 : glyphIndices.Length * 2);
                    }
                }

                /// <summary>
                /// Is there really no general implementation of this, in .NET anywhere!
                /// </summary>
                public CodeBlock Clone()

                {
                    if (this.glyphIndices != null)
                    {
                        // The clone receives the same glyphIndices array object, so changes
                        // through either block show in both.
                        return new CodeBlock(this.StartCode, this.EndCode, this.glyphIndices);
                    }
                    else
                    {
                        return new CodeBlock(this.StartCode, this.EndCode, this.idDelta);
                    }
                }

                public void EnsureUsingGlyphIndices()
                {
                    // Converts a delta block into an equivalent array block. Example: start 65,
                    // delta -55, count 3 gives [10, 11, 12] and resets the delta to 0.
                    if (this.glyphIndices != null) { return; }

                    this.glyphIndices = new ushort[this.Count];
                    
                    for (int i = 0; i < glyphIndices.Count(); i++)
                    {
                        this.glyphIndices[i] = (ushort)(this.StartCode + this.idDelta + i);
                    }

                    this.idDelta = 0;
                }


            }
        }

		#endregion

        #region Low-level navigation (Reading/writing entire buffer)
        private static void CheckRange(byte[] data, long start, long length)
        {
            // Uses long arithmetic, so start plus length cannot overflow. A negative start or
            // length, or a range past the end, throws.
            if (start < 0 || length < 0 || start + length > data.Length)
            {
                throw new InvalidOperationException("TTF table data extends beyond end of font");
            }
        }

        uint CalcChecksum(uint start, uint length)
        {
            long checksum = 0;

            // Sums big-endian 32-bit words in a long and keeps the low 32 bits, giving the sum
            // modulo 2^32. Whole words are always read, so the bytes after an unaligned length
            // must exist in Data and are counted.
            for (int i = 0; i < (long)length; i += 4)
            {
                checksum += Data[start + i] << 24;
                checksum += Data[start + i + 1] << 16;
                checksum += Data[start + i + 2] << 8;
                checksum += Data[start + i + 3];
            }

            return ((uint)checksum & 0xffffffff);
        }
        #endregion

        #region Read/Write Sections

        /// <summary>
        /// Fetch TableRecords from the head of the .ttf file
        /// </summary>
        /// <param name="numberTables"></param>
        void ReadTableRecords(int numberTables)
        {
            // Starts fresh lists, so this replaces any previous directory.
            Tables = new List<Table>();
            TableIndex = new Dictionary<string, Table>();

            for (int i = 0; i < numberTables; i++)
            {
                // Each record is 16 bytes. Object initializers run in written order, so checksum,
                // offset and length are read in file order after the tag.
                Table t = new Table(TagToString(ReadUInt32()), null) 
                    {checkSum = ReadUInt32(), offset = ReadUInt32(), length = ReadUInt32(), File=this};

                Tables.Add(t);
                TableIndex.Add(t.tag, t);
            }
        }

        void RemoveTable(string tag)
        {
            // A tag that is not present is ignored, so callers may remove a table unconditionally.
            if (!TableIndex.ContainsKey(tag))
            {
                return;
            }

            this.Tables.Remove(TableIndex[tag]);
            this.TableIndex.Remove(tag);
        }

        int GetNumberGlyphs()
        {
            // Parses maxp on first use, so this works before Parse has visited it.
            return (this.TableIndex["maxp"].Parsed as maxpTable).numGlyphs;
        }

        /// <summary>
        /// Work out the character advance value 
        /// </summary>
        /// <param name="c">Character of interest</param>
        /// <returns>Advance width value</returns>
        public int CharacterAdvance(char c)
        {
            // Needs a Windows cmap subtable and hmtx. An unmapped character finds glyph 0 and
            // returns its advance.
            int GID = _cmap.GetWindowsTable().Lookup((int)c);
            return _hmtx.AdvanceWidth(GID);
        }

        public bool HasCMap(int platform, int encoding)
        {
            // Returns false when the font has no cmap at all.
            return _cmap?.GetTable((System.PlatformID)platform, encoding) != null;
        }

        /// <summary>
        /// Find the external simple code mapping (from font encoding) from a post-script
        /// glyph name
        /// </summary>
        /// <param name="name">PostScript glyph name, e.g. 'Dashes'</param>
        /// <returns>External character code in order that
        /// the glyph is to be looked up, or 0 if the glyph name doesn't exist in the font.</returns>
        /// <remarks>No support yet for composite encoding glyphs</remarks>
        public int GetExternalCharCodeFromGlyphName(string name)
        {
            // Goes from glyph name to glyph through post, then from glyph to code through the
            // Windows subtable. Every failure along the way returns 0.
            if (!this.TableIndex.ContainsKey("post"))
            {
                return 0;
            }

            postTable post = (postTable)this.TableIndex["post"].Parsed;
            int GID = post.LookupName(name);
            if (GID == 0)
            {
                return 0;
            }

            // Use windows, then global to char coding
            var table = this._cmap.GetWindowsTable();       // Usually 3, 1 or 0, 3
            return table.ReverseLookupSearch(GID);
        }

        void ExtractGlyphs()
        {

            // Runs once; later calls keep the existing list.
            if (this.Glyphs != null) { return; }

            locaTable loca = (locaTable)this.TableIndex["loca"].Parsed;
            hmtxTable hmtx = (hmtxTable)this.TableIndex["hmtx"].Parsed;

            this.Glyphs = new List<Glyph>();
            // Uses the smaller of the maxp count and the number of bearings, since hmtx may have
            // been cut short to fit its length.
            int l = Math.Min(GetNumberGlyphs(), hmtx.leftSideBearing.Length);
            UnknownTable glyf = (UnknownTable)this.TableIndex["glyf"].Parsed;
            
            for (int i = 0; i < l; i++)
            {
                int start = loca.Offsets[i];
                // Each glyph spans from its loca offset to the next one, so one extra offset
                // exists. Example: offsets [0, 0, 120] give glyph 0 no data and glyph 1 120 bytes.
                int length = loca.Offsets[i + 1] - start;

                byte[] glyfdata = null;
                if (length > 0)
                {
                    glyfdata = new byte[length];
                    Array.Copy(glyf.Data, start, glyfdata, 0, length);
                }

                Glyphs.Add(new Glyph() { Data = glyfdata, Advance=hmtx.AdvanceWidth(i), LSB = hmtx.leftSideBearing[i] });

            }
        }

        void CreateTablesFromGlyphs()
        {

            // Requires ExtractGlyphs to have run. The new hmtx and loca arrays are sized from the
            // maxp count, so the glyph list must not be longer than that.
            var hmtx = new hmtxTable(this);
            var loca = new locaTable(this);

            int glyphlength = 0;
            // Reserves each glyph rounded up to 4 bytes. Example: 13 bytes take 16.
            foreach (Glyph z in this.Glyphs)  { if (z.Data != null) { glyphlength += (z.Data.Length + 3) / 4 * 4; } }
            byte[] glyfdata = new byte[glyphlength];

            int p = 0;
            for (int i = 0; i < Glyphs.Count; i++)
            {
                var z = Glyphs[i];
                hmtx.advanceWidth[i] = z.Advance;
                hmtx.leftSideBearing[i] = z.LSB;
                // Each glyph's offset is its running 4-byte-aligned position, which keeps every
                // offset even for the short loca format.
                loca.Offsets[i] = p;

                if (z.Data != null)
                {
                    Array.Copy(z.Data, 0, glyfdata, p, z.Data.Length);
                    p += z.Data.Length;

                    while (p % 4 > 0)
                    {
                        p++;
                    }
                }
            }

            // The final entry closes the last glyph's range.
            loca.Offsets[loca.Offsets.Length - 1] = p;

            var glyf = new UnknownTable(this, "glyf", glyfdata);

            // The old tables are removed before the new ones are added, since AddConstructedTable
            // would otherwise hit duplicate tags.
            this.RemoveTable("hmtx");
            this.RemoveTable("loca");
            this.RemoveTable("glyf");

            AddConstructedTable(hmtx);
            AddConstructedTable(glyf);
            AddConstructedTable(loca);

            ((headTable)this.TableIndex["head"].Parsed).indexToLocFormat = (short)(loca.NeedsLongFormat() ? 1 : 0);

        }

        float ReadF2DOT14()
        {
            // A signed 2.14 value: 0x4000 reads as 1.0 and 0xC000 as -1.0.
            return this.ReadInt16() / 16384.0f;
        }

        float ReadFixed()
        {
            // A signed 16.16 value: 0x00018000 reads as 1.5.
            return ReadInt32() / 65536.0f;
        }

		static string TagToString(uint tag)
		{
			// Unpacks four big-endian bytes into characters; TagFromString reverses it.
			String ret = Convert.ToChar(tag >> 24).ToString();
			ret += Convert.ToChar((tag >> 16) & 0xff).ToString();
			ret += Convert.ToChar((tag >> 8) & 0xff).ToString();
			ret += Convert.ToChar((tag) & 0xff).ToString();
			
			return ret;
		}

		static uint TagFromString(string tag)
		{
			// Only four-character tags can be packed. Each character is taken as its numeric value
			// and placed big-endian.
			if (tag.Length != 4) { throw new InvalidOperationException("TTF tag must be 4 chars"); }
			
			uint ret = ((uint)tag[0] << 24) + ((uint)tag[1] << 16) + ((uint)tag[2] << 8) + (uint)tag[3];
			
			return ret;
		}

		DateTime ReadLongDateTime()
		{
			// The high half is read as signed, giving a 64-bit seconds count from the 1904
			// reference date.
			long seconds = ((long)ReadInt32() << 32) + ReadUInt32();
            
            DateTime Result;

			try
            {
                Result = TTF.REFERENCEDATE;
                // Counts outside DateTime's range throw here, and the fallback yields the
                // reference date instead.
                Result = Result.AddSeconds(seconds);
            }
            catch (Exception)
            {
                // Conversion error: fall back to the reference date
                Result = TTF.REFERENCEDATE;
            }
            
            return Result;
		}

		string ReadPascalString()
		{
			// One length byte followed by that many bytes, each taken as a character with the same
			// code.
			int length = ReadByte();
			StringBuilder buffer = new StringBuilder();
			for (int i = 0; i < length; i++)
			{
				buffer.Append((char)ReadByte());
			}

			return buffer.ToString();
		}

		void WriteFixed(float value)
		{
			// Scales by 65536 and truncates toward zero. Example: 1.5 writes 0x00018000.
			WriteInt32((int)(value * 65536));
		}

		void WriteLongDateTime(DateTime value)
		{
			// Rounds the seconds since the reference date and writes them as high and low 32-bit
			// halves.
			long seconds = Convert.ToInt64(value.Subtract(REFERENCEDATE).TotalSeconds);
			WriteUInt32((uint)(seconds >> 32));
			WriteUInt32((uint)(seconds & 0xffffffff));
		}

		void WritePascalString(string s)
		{
			// The length is cast to a byte, so a 300-character string writes a length of 44 and
			// only its first 44 characters. Characters above 0xFF lose their high bits.
			byte length = (byte)s.Length;
			EnsureBuffer(Position + 1 + length);
			Data[Position++] = length;
			for (int i = 0; i < length; i++)
			{
				Data[Position++] = (byte)s[i];
			}
		}

		void AddConstructedTable(ParsedTable table)
		{
            // Adds the entry to both the directory list and the tag index. Adding a tag that
            // already exists throws, so call RemoveTable first to replace a table.
            this.Tables.Add(table.Header);
            this.TableIndex.Add(table.Header.tag, table.Header);
		}

		#endregion


    }
}
