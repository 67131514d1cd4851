using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace Splash.PDF
{
    /// <summary>
    /// Reader to bring in a PDF (or non-pdf?) file, parse the contents, and make it availble
    /// </summary>
    public class PDFReader : Reader
    {
        /// <summary>The encryption information (strings/streams)</summary>
        PDFEncryption m_Encryption;

        /// <summary>PDF's can have streams that expand to much larger in-memory structures, e.g. images. This keeps where we are in the raw file</summary>
        Stream m_RealStream;

        /// <summary>Minor version number, as in PDF-1.x</summary>
        public int Version { get; private set; }

        /// <summary>The trailer of the file (dictionary)</summary>
        private PDFDictionary Trailer;

        /// <summary>The object catalog (dictionary)</summary>
        public Catalog Root { get; private set; }

        /// <summary>Has the file been linearized - optimised for web use</summary>
        private bool m_Linearized;

        /// <summary>Useful for tables (Strings, streams) to know if encryption is required</summary>
        protected int m_CurrentObjectNumber = -1, m_CurrentObjectGeneration;

        // Keeps track of all indirect references, so you don't create new instances each time
        readonly Dictionary<long, Element> IndirectObjects = new Dictionary<long, Element>();

        // The xreftable, including free and in-file xref elements
        readonly Dictionary<long, XrefEntry> XRefEntries = new Dictionary<long, XrefEntry>();

        /// <summary>Create a reader with a specific PDF file</summary>
        public PDFReader(string file) : base(file) => m_RealStream = m_Stream;

        /// <summary>Create a reader with a PDF from memory</summary>
        public PDFReader(byte[] data) : base(data) => m_RealStream = m_Stream;

        /// <summary>Read a PDF file (or from memory) and check its signature</summary>
        public void ReadPDFFile(string password = "")
        {
            // Seek to start
            m_RealStream.Seek(0, SeekOrigin.Begin);

            // Get the preamble, and check it is a PDF-1.x header
            Element preamble = ReadNext();
            if(!(preamble is PDFComment)) throw new ReaderException("Not a PDF file", this);

            string version = ((PDFComment)preamble).Content;
            if(!version.StartsWith("PDF-1.")) throw new ReaderException("Not a PDF file", this);
            Version = int.Parse(version.Substring(6));

            // Record where we are
            long currentPos = m_Stream.Position;

            // The second line is normally a comment
            Element firstObj = ReadNext();
            if(firstObj is PDFComment)
            {
                // A linearized file follows with its parameter dictionary
                try
                {
                    // Should be an indirect object (segment)
                    firstObj = LoadTopLevelElement(false);

                    // See if this is a linearised file (using the Linearized parameter in a dictionary)
                    PDFDictionary dictionary = firstObj as PDFDictionary;
                    if (dictionary != null && dictionary.ContainsKey("Linearized"))
                    {
                        // Linearized, the significant stuff is at the top!!
                        m_Linearized = true;

                        // Update our comparison
                        currentPos = m_Stream.Position;

                        ReadLinearisedHeader(dictionary);
                    }
                }
                catch { m_Linearized = false; }
            }

            // Read the actual information at the end
            if (!m_Linearized) ReadRegularEndStructure();

            // Load the objects from the file, encase the file is split in linearized way, we seek to the start of file
            m_Stream.Seek(currentPos, SeekOrigin.Begin);

            // toss up before anything triggers a dereference beyond start of stream
            if (Trailer?.ContainsKey("Encrypt") == true)
            {
                m_Encryption = new PDFEncryption(Trailer, password);
            }


            // Load all the objects in
            while(!this.EOF()) LoadTopLevelElement(true);

            // Find the root object
            if (Trailer == null) throw new ReaderException("No Trailer found", this);

            // Load in the root object
            Root = (Catalog)Trailer["Root"]?.Actualise();

            // Initialise the root object
            if (Root == null) throw new ReaderException("No root object found", this);
            Root.Initialise();
        }

        /// <summary>We've got Linearisation data. We use this for fast web view</summary>
        private void ReadLinearisedHeader(PDFDictionary dictionary)
        {
             Trailer = ReadXRefAndTrailer();

            // Step past the next elements; the whole file is read anyway
            Element hintStream = ReadNext();
            Element h2 = ReadNext();
            Element h3 = ReadNext();
        }

        /// <summary>No linearisation, the tradition Trailer and xrefs at the end of the file</summary>
        private void ReadRegularEndStructure()
        {
            // The last 100 bytes hold the ASCII characters specifying where the xref table is
            // We'll read bytes from files directly confident they will contain the data we need
            m_Stream.Seek(-100, SeekOrigin.End);
            var arr = new byte[100];
            m_Stream.Read(arr, 0, 100);
            var xref_str = Encoding.ASCII.GetString(arr, 0, 100);

            // Skip the EOL characters after the startxref keyword
            var startPos = xref_str.IndexOf("startxref") + 9;
            while (xref_str[startPos].IsEOL()) ++startPos;

            // Find the first EOL character after the number of the offset, so the diff will be the number of characters
            var endPos = startPos + 1;
            while (!xref_str[endPos].IsEOL()) ++endPos;

            // Get the bit between the string start position and the EOL and parse it into a number
            string xref = xref_str.Substring(startPos, endPos - startPos);
            int xrefOffset = int.Parse(xref);

            // Finaaly, an xref!
            if (xrefOffset > 0)
            {
                m_Stream.Seek(xrefOffset, SeekOrigin.Begin);
                Trailer = ReadXRefAndTrailer();
            }
        }

        private PDFDictionary ReadXRefAndTrailer()
        {
            // In fact just a dictionary, or an xreftable
            var obj = LoadTopLevelElement();
            if (obj is XRefTable tbl)
            {
                // A table (pre 1.5)
                AddXrefEntries(tbl.Entries);
                PDFDictionary trailer = (PDFDictionary)LoadTopLevelElement();
                // Maybe we have N previous xref tables
                LoadPreviousXref(trailer);
                // Done
                return trailer;
            }
            if (obj is PDFStream xRefStream && xRefStream.GetSafeString("Type") == "XRef")
            {
                // xref is a stream, the table entries are bundled inside the stream
                AddXrefEntries(ExpandXRefStream(xRefStream));
                // Stream also holds the trailer
                LoadPreviousXref(xRefStream);
                // Done
                return xRefStream;
            }
            throw new Exception("Invalid xref table");
        }

        private void LoadPreviousXref(PDFDictionary trailer)
        {
            if (!trailer.ContainsKey("Prev")) return;

            // This structure contains a reference to a previous xref structure
            long current = m_Stream.Position;
            var prevPos = ((PDFInteger)trailer["Prev"]).Content;
            m_Stream.Seek(prevPos, SeekOrigin.Begin);
            // will (should) add Xref entries, trailer is useless
            ReadXRefAndTrailer();
            m_Stream.Seek(current, SeekOrigin.Begin);
        }

        /// <summary>Load an xref table, object or Trailer element right at the top level. 
        /// Do not use Seek() on the stream before this, as it trashes the type logic</summary>
        private Element LoadTopLevelElement(bool recordInIndirect = true)
        {
            // Clearly we're at the top level here, can be detected as token or PDF Integer
            // We want to be loading M 0 R here
            Element top = ReadNext();

            // ignore comments
            while (top is PDFComment comment && comment.Content != "EOF")
                top = ReadNext();

            // We're either loading an xref table, or an Object here (this is the catch all when munching a file)
            if ((top as PDFToken)?.Content == "xref")
            {
                top = ReadxrefTable();
            }

            // Find startxref DATA %%EOF
            if ((top as PDFToken)?.Content == "startxref")
            {
                // Now at file End
                ReadToEndOfLine();
                string str = ReadToEndOfLine();
                if (!str.StartsWith("%%EOF")) throw new ReaderException("Expected %%EOF", this);
                // Bit of a hack to then go back to the file end
                if (str.Length > 5)
                    m_Stream.Seek(-str.Length + "%%EOF".Length - 1, SeekOrigin.Current);
            }
            // It's a trailer, expecting a dictionary now
            else if ((top as PDFToken)?.Content == "trailer")
            {
                top = ReadNext();
            }
            // Its an object reference
            else if (top is PDFInteger objNumber)
            {
                // Read obj stream
                top = LoadObject(objNumber, recordInIndirect);
            }

            return top;
        }

        /// <summary>Load an object (from the current point in the file, which may not be correct) up to either stream, endobj or some other end goal</summary>
        /// <param name="IDAlreadyRead">Pass in an object ID that was read with ReadNext</param>
        private Element LoadObject(PDFInteger IDAlreadyRead = null, bool recordInIndirect = true)
        {
            // Essentially M G obj dictionary stream/endobj
            if (IDAlreadyRead == null)
                IDAlreadyRead = (PDFInteger)ReadNext();

            int nGeneration = ((PDFInteger)ReadNext()).Content;

            string sstr = ReadRegularChars() ?? "";
            if (sstr != "obj") throw new ReaderException("Expected 'obj'", this);

            long key = ObjectKey((int)IDAlreadyRead, nGeneration);

            m_CurrentObjectNumber = (int)IDAlreadyRead;
            m_CurrentObjectGeneration = nGeneration;

            bool allowEncryption = m_Encryption == null
                || m_Encryption.Dictionary.ObjectNumber != (int)IDAlreadyRead
                || m_Encryption.Dictionary.Generation != nGeneration;

            // The object could be anything, or the end of the object, or...
            var content = ReadNext(allowEncryption, false);

            // Record the ID and generation numbers in case someone needs them
            if (content is PDFDictionary)
            {
                ((PDFDictionary)content).ObjectNumber = (int)IDAlreadyRead;
                ((PDFDictionary)content).Generation = nGeneration;
            }

            // obj [at least in this object] was just the end of object, pretty pointless
            if (content is PDFToken && ((PDFToken)content).Content == "endobj")
            {
                sstr = ((PDFToken)content).Content;
                content = new PDFNull();
            }
            else
            {
                // If its something beyond an otherwise blank object, hopefully a stream or an endobj
                sstr = ReadRegularChars();
            }

            // maybe we have a filestream
            if (sstr == "stream")
            {
                // if it was already groked and is not to be recorded, no need to do anything besides update the position
                if (!recordInIndirect && IndirectObjects.ContainsKey(key))
                {
                    m_Stream.Seek(((PDFDictionary)content).GetInteger("Length"), SeekOrigin.Current);
                    // Throw away next read -> endstream
                    ReadNext();
                }
                else
                {
                    content = ReadStream(allowEncryption, (PDFDictionary)content, (int)IDAlreadyRead, nGeneration);
                    // object streams bundle many small objects together in one compressed stream
                    string objType = ((content as PDFStream)?.Type) ?? "";
                    if (objType == "ObjStm")
                        ExpandObjectStream((PDFStream)content, recordInIndirect);
                }
                sstr = ReadRegularChars();
            }

            if (sstr != "endobj") throw new ReaderException("Expected 'endobj'", this);

            m_CurrentObjectGeneration = -1;
            m_CurrentObjectNumber = -1;

            if (!recordInIndirect && IndirectObjects.ContainsKey(key)) return IndirectObjects[key];

            // A definition later in the file is an incremental update, which replaces the earlier one
            if(recordInIndirect) IndirectObjects[key] = content;

            return content;
        }

        /// <summary>Read a stream from the underlying data. THIS TYPICALLY DOES SLOW DECRYPTION</summary>
        protected PDFStream ReadStream(bool allowEncryption, PDFDictionary dictionary, int objectNumber, int generation)
        {
            // We don't have any value until after read the stream, so we're stuck with a sync up reading
            int len = dictionary.GetInteger("Length");
            if (len < 0 || len > m_Stream.Length - m_Stream.Position)
                throw new ReaderException("stream Length does not fit in the file data", this);
            var dat = new byte[len];
            m_Stream.Read(dat, 0, len);

            // paranoia
            string str = ReadToEndOfLine(true);
            if (str.TrimEnd() != "endstream") throw new ReaderException("stream data was not followed by 'endstream'", this);

            // Get the data back
            if (allowEncryption)
                dat = m_Encryption?.DecryptStream(dat, dictionary, objectNumber, generation) ?? dat;
            return PDFStream.CreateStream(dictionary, dat, this);
        }

        /// <summary>All Strings can potentially be encrypted, we'll load it in and decrypt here</summary>
        protected override string ReadLiteralString(bool allowEncryption = true)
        {
            string ret = base.ReadLiteralString(allowEncryption);
            if (m_Encryption == null || !allowEncryption) return ret;

            // Encryption works [annoyingly] on char[] bytes
            var arr = new byte[ret.Length];
            for (int i = 0; i < ret.Length; ++i) arr[i] = (byte)ret[i];
            arr = m_Encryption.DecryptString(arr, m_CurrentObjectNumber, m_CurrentObjectGeneration);
            var sb = new StringBuilder();
            for (int i = 0; i < arr.Length; ++i) sb.Append((char)arr[i]);
            ret = sb.ToString();

            return ret;
        }

        /// <summary>Decrypted the xref table into a easily readible table</summary>
        private XRefTable ReadxrefTable()
        {
            var list = new List<XrefEntry>();
            while (true)
            {
                int b = PeekChar();
                if (b >= '0' && b <= '9')
                {
                    string str = ReadToEndOfLine();
                    string[] bits = str.Split(' ');

                    int startIndex = int.Parse(bits[0]);
                    int nEntries = int.Parse(bits[1]);

                    for (int i = 0; i < nEntries; ++i)
                    {
                        str = ReadToEndOfLine();
                        bits = str.Split(' ');

                        int offset = int.Parse(bits[1]);

                        if (bits[2] == "f")
                            list.Add(new XrefFree(startIndex + i, int.Parse(bits[0]), offset));
                        else
                            list.Add(new XrefInUse(startIndex + i, int.Parse(bits[0]), offset));
                    }
                }
                else
                    break;
            }

            return new XRefTable { Entries = list };
        }

        // Just helping convert the XRefTable to a simple list (rather than add lots of annoying bits to Element)
        class XRefTable : Element
        {
            public List<XrefEntry> Entries;
        }

        // Object streams are small bundled up collections of mini objects. This variable just prevents infinite loops
        PDFStream ExpandingObjectStream = null;

        /// <summary>Object stream, perfectly legal within an object. Brings many small objects into memory it is needed</summary>
        private void ExpandObjectStream(PDFStream stream, bool recordInIndirect)
        {
            if (ExpandingObjectStream == stream)
                // This would be a disaster, might (this is already a horrific malformity!!!)
                throw new InvalidOperationException("Circle dereference of object stream.");


            byte[] decoded = stream.GetByteContents();

            Stream original = m_Stream;
            int objectsInStream = (int)(stream.Contents["N"] as PDFInteger);

            ExpandingObjectStream = stream;

            // Expand all the objects in the stream into individual objects
            // We reuse the streams object storage, replacing seeks with a new stream
            var dictPending = new Dictionary<int, PDFDictPending>();
            try
            {
                using (var copy = new MemoryStream(decoded))
                {
                    // Every object needs at least its number and offset in the header, so the count cannot exceed the data
                    if (objectsInStream < 0 || objectsInStream > copy.Length)
                        throw new ReaderException("Object stream count does not fit in its data", this);

                    var numbers = new int[objectsInStream];
                    var offsets = new int[objectsInStream];
                    m_Stream = copy;
                    for (int i = 0; i < objectsInStream; ++i)
                    {
                        numbers[i] = (int)(ReadNumber() as PDFInteger);
                        offsets[i] = (int)(ReadNumber() as PDFInteger);
                    }

                    // std offset
                    long offsetFirst = m_Stream.Position;

                    for (int i = 0; i < objectsInStream; ++i)
                    {
                        copy.Seek(offsets[i] + offsetFirst, SeekOrigin.Begin);
                        var element = ReadNext(false, true);
                        long key = ObjectKey(numbers[i], 0);

                        // the parser loads the objects in the correct order, however, there are reference dependancies we may/may NOT have resolved yet
                        if (recordInIndirect)
                        {
                            if (element is PDFDictPending pending)
                            {
                                dictPending.Add(numbers[i], pending);
                            }
                            else
                            {
                                IndirectObjects[key] = element;
                            }
                        }
                    }
                }

                // now, after all the PDFReferences in the streaem have had a chance to be dereferenced, we can instance the objects
                // safety code for broken pdfs with recursive references
                foreach (KeyValuePair<int, PDFDictPending> pair in dictPending)
                {
                    PDFDictionary dict = PDFDictionary.CreateObject(pair.Value.Contents, this, false, null);
                    IndirectObjects[ObjectKey(pair.Key, 0)] = dict;

                }

            }
            finally
            {
                // leave a clean installation
                ExpandingObjectStream = null;
                m_Stream = original;
            }
        }

        /// <summary>Expand an XRef stream Where there is no xref table, just a stream of table entry bytes (headerless)</summary>
        private List<XrefEntry> ExpandXRefStream(PDFStream stream)
        {
            byte[] decoded = stream.GetByteContents();
            Stream original = m_Stream;
            int nObjects = stream.GetInteger("Size");

            // Get all the W values into an array (no arrays with blank values? Hope not)
            int[] colWCounts = stream.GetArray("W").Cast<PDFInteger>().Select(item => item.Content).ToArray();
            if (colWCounts.Length == 0 || colWCounts.Any(w => w < 0) || colWCounts.Sum() <= 0)
                throw new ReaderException("Invalid W entry in xref stream", this);
            int rowWidth = colWCounts.Sum();

            // Again, these may no be set, if not default to [0 Size]
            int[] startIndexes, nEntries;
            if (!stream.ContainsKey("Index"))
            {
                startIndexes = new int[1];
                nEntries = new[] { nObjects };
            }
            else
            {
                Element[] Indexes = stream.GetArray("Index");

                startIndexes = new int[Indexes.Length / 2];
                nEntries = new int[Indexes.Length / 2];

                for (int i = 0; i < Indexes.Length; i += 2)
                {
                    startIndexes[i / 2] = ((PDFInteger)Indexes[i]).Content;
                    nEntries[i / 2] = ((PDFInteger)Indexes[i + 1]).Content;
                }
            }


            var retList = new List<XrefEntry>();

            try
            {
                // Replace the file stream with our decoded version
                using (var coppy = new MemoryStream(decoded))
                {
                    m_Stream = coppy;

                    // Read the data using the values from the file, normally, the table has 3 parts
                    // 0: free entry
                    // 1: in use, with the byte offset in the file
                    // 2: compressed, with the object stream ID and the index in the stream
                    for (int i = 0; i < startIndexes.Length; ++i)
                    {
                        for (int j = 0; j < nEntries[i]; ++j)
                        {
                            // No more whole rows in the data
                            if (m_Stream.Position + rowWidth > m_Stream.Length) break;

                            int offset = startIndexes[i] + j;

                            int type = ReadBytesAsInteger(colWCounts[0], 1);
                            int offset2 = ReadBytesAsInteger(colWCounts[1], int.MaxValue);
                            int generation = 0;

                            if (colWCounts.Length > 2)
                                generation = ReadBytesAsInteger(colWCounts[2], 0);

                            switch (type)
                            {
                                case 0:
                                    retList.Add(new XrefFree(offset, offset2, generation));
                                    break;

                                case 1:
                                    retList.Add(new XrefInUse(offset, offset2, generation));
                                    break;

                                case 2:
                                    retList.Add(new XrefCompressed(offset, offset2, generation));
                                    break;
                            }

                            // Skip any further columns
                            if (colWCounts.Length > 2)
                                m_Stream.Seek(colWCounts.Skip(3).Sum(), SeekOrigin.Current);

                        }
                    }
                }
            }
            finally
            {
                m_Stream = original;
            }
            return retList;
        }

        /// <summary>Add all the xref entries to the lookup list</summary>
        private void AddXrefEntries(IEnumerable<XrefEntry> col)
        {
            foreach (XrefEntry entry in col)
            {
                long key = ObjectKey(entry.ID, entry.Generation);

                if (!XRefEntries.ContainsKey(key))
                    XRefEntries.Add(key, entry);
            }
        }

        /// <summary>Turn an [id gen] pair into an integer.</summary>
        /// <remarks>The key exists as an integer used in a dictionary lookup to find values using two integers</remarks>
        private static long ObjectKey(int ID, int generation) => ID + ((long)generation << 32);

        /// <summary>Gets a table value. If not loaded, then looks up the xref table and load in the file data</summary>
        internal Element Dereference(ObjectReference reference)
        {
            if (DisposableObjects == null)
                throw new ObjectDisposedException("PDFReader");

            long key = ObjectKey(reference.ID, reference.Generation);

            // Do we even need to deref it? Has it already been dereferenced?
            // We can be ensured this element is not a stream object, because thse are handeled in the ReadObject() call as thats the only
            // place we know the exact semantics of the stream
            if (!IndirectObjects.ContainsKey(key))
            {
                // Nope, never been referenced, is it a real object or a null reference?
                if (!XRefEntries.ContainsKey(key)) return Null;

                // We need to load it in, record out place in the stream, first
                if (m_Stream == m_RealStream)
                {
                    // we assume all references are file references, not data references
                    // therefore we just push the state around

                    long current = m_Stream.Position;
                    try
                    {
                        DoDereference(key);
                    }
                    finally
                    {
                        m_Stream.Seek(current, SeekOrigin.Begin);
                    }
                }
                else
                {
                    // data reference BUT the reference is to the real stream
                    // switch streams and swicth back: do the [expensive] deep push
                    // stream offset
                    Stream data = m_Stream;
                    // pointer in the donor stream
                    m_Stream = m_RealStream;
                    long current = m_Stream.Position;
                    try
                    {
                        DoDereference(key);
                    }
                    finally
                    {
                        m_Stream.Seek(current, SeekOrigin.Begin);
                        m_Stream = data;
                    }
                }
            }

            // At this point, the reference is dereferenced and in the IndirectObjects collection
            return IndirectObjects[key];
        }

        /// <summary>Look up an xref entry and if its in use, read the object from the current position</summary>
        private void DoDereference(long key)
        {
            XrefEntry entry = XRefEntries[key];
            if (entry is XrefInUse inUse)
            {
                m_Stream.Seek(inUse.Offset, SeekOrigin.Begin);
                LoadObject();
            }
            // Most problematic
            else if (entry is XrefCompressed compressed)
            {
                // Dereference the STREAM it is contained within
                Dereference(new ObjectReference(compressed.ContainingStreamObjectNumber, compressed.Generation, this));
            }
            else throw new Exception("Invalied xrefEntry type on dereference");
        }

        /// <summary>This is really hacky, but needs to be done becuase some objecrs are replaced in functions</summary>
        internal void ReplaceReferenceTarget(ObjectReference reference, Element newTarget)
        {
            IndirectObjects[ObjectKey(reference.ID, reference.Generation)] = newTarget;
        }

        /// <summary>Find the corresponding/original indirect refrence and replace it with a new target</summary>
        internal void ReplaceObjectTarget(Element old, Element newTarget)
        {
            // Search by value, there is no reverse lookup
            long key = (from p in IndirectObjects where (p.Value == old) select p.Key).FirstOrDefault();
            if (key != 0)
                IndirectObjects[key] = newTarget;
        }
    }
}
