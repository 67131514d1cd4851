using System;
using System.Text;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.IO;

namespace Splash.PDF
{
    /// <summary>
    /// Generic class to decode PDF files.
    /// </summary>
    public class Reader : IDisposable
    {
        /// <summary>
        /// Open a file for read
        /// </summary>
        /// <param name="file"></param>
        /// <exception cref="ReaderException"></exception>
        public Reader(string file)
        {
            m_Stream = new FileStream(file, FileMode.Open, FileAccess.Read);
        }

        /// <summary>
        /// Read from data held in memory
        /// </summary>
        /// <param name="data"></param>
        public Reader(byte[] data)
        {
            m_Stream = new MemoryStream(data);
        }

        /// <summary>
        /// As per the other ReadNext(), except traps null element returned and always disallows postscript encryption
        /// </summary>
        /// <param name="terminator">Terminating characters</param>
        /// <returns>The element found</returns>
        public Element ReadNext(params char[] terminator)
        {
            return ReadNext(true, false, terminator);
        }

        /// <summary>
        /// Read the next element from the stream
        /// </summary>
        /// <param name="terminator">Optional list of characters that could terminate reading.  If reading could stop at one of multiple terminator characters, a Space will be consumed if that is what stops reading, otherwise the terminator is transient and will still be available</param>
        /// <returns>Element found, or null if none found (so as not to confuse with findings of PDFNull)</returns>
        /// <exception cref="ReaderException"></exception>
        public Element ReadNext(bool allowEncryption, bool dontDereferenceOtherObjects, params char[] terminator)
        {
            char c;
            do
            {
                c = ReadChar();
                if (terminator != null && Array.IndexOf(terminator, c) >= 0)
                {
                    if (!c.IsWhiteSpace()) RewindChar();
                    return null;
                }
                switch (c)
                {
                    case char.MaxValue:
                        return new PDFComment("EOF");
                    case '%':
                        return new PDFComment(ReadToEndOfLine());
                    case '(':
                        return new PDFString(ReadLiteralString(allowEncryption), false);     //  Literal string
                    case '<':
                        c = ReadChar();
                        if (c == '<')
                            return ReadDictionary(allowEncryption, dontDereferenceOtherObjects);
                        else
                            return new PDFString(ReadHexString(c), true);
                    case '/':
                        return new PDFName(ReadName());
                    case '+':
                    case '-':
                        {
                            char c2 = PeekChar();
                            if (char.IsDigit(c2) || c2 == '.')
                            {
                                // it is numeric...
                                return ReadNumber(c);
                            }
                        }
                        break;
                    case '.':
                        return ReadNumber(c);
                    case '[':
                        return new PDFArray(ReadArray());
                }
                if (c == '{' && IsPostscript) return new PDFArray(ReadArray('}'));
                if (c.IsDigit()) return ReadNumber(c);
                if (c == '\r' && PeekChar() == '\n') ReadChar();        // Skip second concurrrent EOL - some encoders make this mistake

            } while (c.IsWhiteSpace());
            string s = ReadRegularChars(c);
            switch (s)
            {
                case "false":
                    return new PDFBoolean(false);
                case "true":
                    return new PDFBoolean(true);
                case "null":
                    return Null;   // PDF is pants and basically ignores null/absent/missing
                default:
                    return new PDFToken(s);
            }
        }
        protected Stream m_Stream;

        protected bool IsPostscript = false;
        protected bool ForceEOF = false;

        public class ParameterStack
        {
            public void Push(Element e) { Contents.Add(e); }
            public Element Pull() 
            { 
                var ret=Contents.Last(); 
                Contents.RemoveAt(Contents.Count - 1); 
                return ret;
            }
            public Element[] Pull(int count)
            {
                if (Contents.Count < count) throw new Exception("Too few parameters in PDF/PS");
                var ret = new Element[count];
                for (int i = 0; i < count; i++)
                    ret[count - 1 - i] = Pull();   // Backwards as it's presented in an operator-postfix order
                return ret;
            }
            public int Count { get { return Contents.Count; } }
            public int Length { get { return Contents.Count; } }
            public Element[] ToArray() { return Contents.Count == 0 ? Array.Empty<Element>() : Contents.ToArray(); }

            public Element this[int index] => Contents[index];

            public Element Peek() { return Contents.Last(); }
            public Element GetNth(int n) { return Contents[Contents.Count - 1 - n]; } //2nd place is part way in, after one pull

            public void Clear() { Contents.Clear(); }

            public override string ToString()
            {
                //  Cut out full dictionary representations, to reduce debug message length
                return String.Join(", ", Contents.Select(e => e is PDFDictionary d ? d.Type != null ? "Dict(" + d.Type + ")" : "Dict" : e.ToString()));
            }

            readonly List<Element> Contents = new List<Element>();
        }

        //  Most PDF operators just take their parameters in terms of how many want, so it's appropriate for the PDF reader to store the results
        public delegate bool CommandRunner(string commandName, ParameterStack parameters);  // return true if parameters to be removed from stack

        /// <summary>
        /// This is a hack to run all commands through the given runner.  It will not parse streams, and will not build the full object tree expected by the
        /// main tree-based PDF decode and operation.  It also means that parameters such as \R, /Filter are not resolved, just passed as tokens
        /// where this would ordinarily not be the case.  So, it can be expected to generate broken PDF!
        /// </summary>
        public virtual void RunAll(CommandRunner runner)
        {
            m_Stream.Seek(0, SeekOrigin.Begin);
            if (m_Parameters == null) m_Parameters = new ParameterStack();
            while (!EOF())
            {
                var obj = ReadNext();
                if (obj is PDFComment) continue;
                if (obj is PDFToken token)
                {
                    if (runner(token.Content, m_Parameters))
                        m_Parameters.Clear();
                }
                else
                    m_Parameters.Push(obj);
            }
        }
        protected ParameterStack m_Parameters;

        public class ReaderException : Exception
        {
            public readonly string Preceeding, Following;

            public ReaderException(string message, Reader r=null) : base(message)
            {
                if (r != null)
                {
                    var stream = r.m_Stream;
                    int followingCount = (int)Math.Min(100, stream.Length - stream.Position);
                    var followingBuffer = new byte[followingCount];
                    stream.Read(followingBuffer, 0, followingCount);
                    Following = Encoding.ASCII.GetString(followingBuffer);
                    int preceedingCount = (int)Math.Min(100, stream.Position - followingCount);
                    stream.Seek(-followingCount - preceedingCount, SeekOrigin.Current);
                    var preceedingBuffer = new byte[preceedingCount];
                    stream.Read(preceedingBuffer, 0, preceedingCount);
                    Preceeding = Encoding.ASCII.GetString(preceedingBuffer);
                }
            }

            public override string ToString()
            {
                string ret = base.ToString();
                if (Preceeding != null)
                {
                    ret += "\r\n" + Preceeding + "\r\n***\r\n" + Following;
                }
                return ret;
            }
        }

        public class PasswordException : Exception
        {
            public PasswordException() : base(Strings.Item("Password_Wrong", false))
            {
            }
        }

        protected StringBuilder Buffer = new StringBuilder();
        protected PDFNull Null = new PDFNull();

        protected char ReadChar() { return (char)m_Stream.ReadByte(); }      //  Note that if it returns 0xFFFF then end of stream
        public bool EOF() { return m_Stream.Position >= m_Stream.Length || ForceEOF; }
        protected char PeekChar()
        {
            int charAsInt = m_Stream.ReadByte();
            if (charAsInt != -1) m_Stream.Seek(-1, SeekOrigin.Current);     // Avoids problems with EOF - read ha got past that by one byte, so should never be needed
            return (char)charAsInt;
        }
        protected void RewindChar() { m_Stream.Seek(-1, SeekOrigin.Current); }


        /// <summary>
        /// Read characters until a white space or delimeter is found
        /// </summary>
        /// <returns>String sans terminators.  Leaves the terminating character at head of stream</returns>
        /// <exception cref="ReaderException"></exception>
        protected string ReadRegularChars(char initialChar=(char)0)
        {
            Buffer.Clear();
            if (initialChar != 0)
                Buffer.Append(initialChar);
            else
                SkipWhiteSpace();
            char c = ReadChar();
            while (!c.IsWhiteSpace() && !c.IsEOL() && !c.IsDelimiter() && c != char.MaxValue)
            {
                Buffer.Append(c);
                c = ReadChar();
            }
            if (c == '\r' && PeekChar() == '\n') ReadChar();        // Skip second concurrrent EOL - some encoders make this mistake
            if (!c.IsWhiteSpace() && c != char.MaxValue) RewindChar();
            return Buffer.ToString();
        }

        protected string ReadToEndOfLine(bool skipPrecedingEOL=false)
        {
            Buffer.Clear();
            char c=ReadChar();
            if (skipPrecedingEOL) while (c.IsEOL()) c = ReadChar();
            while (!c.IsEOL() && c!=char.MaxValue)
            {
                Buffer.Append(c);
                c = ReadChar();
            }
            if (c == '\r' && PeekChar() == '\n') ReadChar();        // Skip second concurrrent EOL - some encoders make this mistake
            return Buffer.ToString();
        }

        /// <summary>
        /// Read a numeric quantity taking the whole of the byte or two bytes asked for (eg Xref)
        /// </summary>
        /// <param name="bytes">Number of bytes to read</param>
        /// <param name="defaultIf0Width">Zero width is indicated by a given value. 2147483647 = Int32.MaxValue - this means no default</param>
        /// <returns></returns>
        protected int ReadBytesAsInteger(int bytes, int defaultIf0Width = int.MaxValue)
        {
            if (bytes == 0)
            {
                if (defaultIf0Width == int.MaxValue) throw new ReaderException("ReadBytesAsInteger for 0 bytes with no default", this);
                else return defaultIf0Width;
            }
            int value = 0;
            while (bytes > 0)
            {
                int c = m_Stream.ReadByte();
                value *= 256;
                value += c;
                --bytes;
            }
            return value;
        }

        protected void SkipWhiteSpace() { while (PeekChar().IsWhiteSpace()) ReadChar(); }

        protected Element ReadNumber(char initialChar = (char)0)
        {
            char c = initialChar;

            bool negate = false;

            switch (c)
            {
                case (char)0:
                    SkipWhiteSpace();
                    c = ReadChar();
                    break;
                case '-':
                    negate = true;
                    c = ReadChar();
                    break;
                case '+':
                    c = ReadChar();
                    break;
            }

            int baseOfN = 10;
            long val = 0;
            long decs = 0;

            while (true)
            {
                if (c == '.')
                {
                    if (decs > 0) break;
                    decs = 1;
                }
                else if (c >= '0' && c <= '9')
                {
                    val = val * baseOfN + (c - '0');
                    decs *= baseOfN;
                }
                else if (c == '#' && IsPostscript && decs == 0)
                {
                    //  Set the base for the number
                    baseOfN = (int)val;
                    val = 0;
                }
                else if (IsPostscript && baseOfN > 10 && c >= 'A' && c < ('A' + baseOfN - 10))
                {
                    val = val * baseOfN + (c - 'A' + 10);
                }
                else if (IsPostscript && c == 'E')
                {
                    throw new NotImplementedException("E numbers in PS");
                }
                else
                    break;

                c = ReadChar();
            }
            if (!c.IsWhiteSpace() && c != char.MaxValue) RewindChar();

            if (negate) val = -val;
            if (decs == 0)
            {
                return new PDFInteger((int)val);
            }
            else
            {
                return new PDFReal(val / (double)decs);
            }
        }

        protected Element ReadNumberOld(char initialChar)
        {
            // Called from ReadNext, and initialChar is possible '.' or digit
            Buffer.Clear();
            if (initialChar != (char)0)
                Buffer.Append(initialChar);

            bool isDecimal = initialChar == '.';
            char c;
            int baseOfN = 10;      //  This will be used in the conversion to number if set, to cover postscript # system
            while (true)
            {
                c = ReadChar();
                if (c == '.')
                {
                    if (isDecimal) break;
                    isDecimal = true;
                    Buffer.Append(c);
                }
                else if (c.IsDigit())
                    Buffer.Append(c);
                else if (c == '#' && IsPostscript && !isDecimal)
                {
                    //  Set the base for the number
                    baseOfN = int.Parse(Buffer.ToString());
                    Buffer.Clear();
                }
                else if (IsPostscript && baseOfN > 10 && c>='A' && c<('A' + baseOfN-10))
                {
                    Buffer.Append(c);
                }
                else
                    break;
            }
            //  Check for E is part of a floating point
            if (IsPostscript && c == 'E') throw new NotImplementedException("E numbers in PS");

            if (!c.IsWhiteSpace()) RewindChar();     // Scanned past number
            var str = Buffer.ToString();
            if (str.StartsWith(".")) str = "0" + str;       // Deal with missing leading 0 you sometimes see
            if (isDecimal)
                return new PDFReal( float.Parse(str, CultureInfo.InvariantCulture));
            else
                return new PDFInteger(Convert.ToInt32(str,baseOfN));
        }

        protected virtual string ReadLiteralString(bool allowEncryption=true)
        {
            Buffer.Clear();
            int brackets = 0;
            char wantPartner = (char)0;     //  Skip EOL handling - if we see one EOL type, we skip all subsequent examples wjhouit a partner.  Borland made the mistake of replacing all instances of one 
            long recoveryPos = m_Stream.Position;
            bool atEOF = false;

            while (true)
            {
                char c = ReadChar();
                switch (c)
                {
                    case ')':
                        if (brackets-- == 0) return Buffer.ToString();
                        Buffer.Append(c);
                        break;
                    case '(':
                        Buffer.Append(c);
                        brackets++;
                        break;
                    case '\n':
                    case '\r':
                        //  If at end of file, need to just terminate
                        if(atEOF) return Buffer.ToString();
                        if (wantPartner == (char)0 || c == wantPartner)
                        {
                            wantPartner = c;
                            Buffer.Append('\n');    //        Replace all EOL with \n
                        }
                        else
                        {
                            wantPartner = (char)0;      // Turn off filtering
                        }
                        break;
                    case '\\':
                        c = ReadChar();
                        switch (c)
                        {
                            case 'n':
                                Buffer.Append('\n');
                                break;
                            case 'r':
                                Buffer.Append('\r');
                                break;
                            case 't':
                                Buffer.Append('\t');
                                break;
                            case 'b':
                                Buffer.Append('\b');
                                break;
                            case 'f':
                                Buffer.Append('\f');
                                break;
                            case '(':
                            case ')':
                            case '\\':
                                Buffer.Append(c);
                                break;
                            case '\n':
                            case '\r':
                                wantPartner = c;
                                break;
                            default:
                                if (c >= '0' && c <= '7')
                                {
                                    int charCode = c - '0';
                                    int i = 1;
                                    while (i < 3)
                                    {
                                        c = ReadChar();
                                        if (c.IsDigit())
                                        {
                                            ++i;                    // Some Scribus output has extra "\333\n\323Ë"  so that the \33 is actually 3 digits
                                            charCode *= 8;
                                            charCode += c - '0';
                                        }
                                        else
                                        {
                                            RewindChar();
                                            break;
                                        }
                                    }
                                    Buffer.Append((char)charCode);
                                }
                                else
                                    throw new ReaderException("Invalid character after \\", this);
                                break;
                        }
                        break;
                    case char.MaxValue:
                        if (atEOF) return Buffer.ToString();
                        //  This causes a lengthy rescan to see if EOF really is the right thing.  It is expensive in theory, but as it only occurs in error recovery cases it should be OK
                        m_Stream.Seek(recoveryPos, SeekOrigin.Begin);
                        Globals.NonFatalOperationalError("Probable unterminated string - trying to recover", true); 
                        atEOF = true;
                        break;
                    default:
                        Buffer.Append(c);
                        wantPartner = (char)0;
                        break;
                }
            }
        }
        
        //  Utility function to convert Hex Strings into a more condensed form (final content removes all white space/newlines)
        //  Output string from ReadNext is a hex string
        private string ReadHexString(char initialChar)
        {
            Buffer.Clear();
            int hiOrder = -1;        //  Can be 0, so may need a state flag for 'none so far'
            char c = initialChar;
            while (true)
            {
                if (c == '>')
                {
                    if (hiOrder >= 0) Buffer.Append((char)(hiOrder * 16));       //  Min 2 chars, pad 0 if only 1 char
                    return Buffer.ToString();
                }
                else if (!c.IsWhiteSpace())
                {
                    if (c.IsHexDigit())
                    {
                        int value = c.HexValue();
                        if (hiOrder >= 0)
                        {
                            Buffer.Append((char)(hiOrder * 16 + value));
                            hiOrder = -1;
                        }
                        else
                            hiOrder = value;
                    }
                    else
                        throw new ReaderException("Unexpected char in Hex string: " + c, this);
                }
                c = ReadChar();
            }
        }


        private string ReadName()
        {
            Buffer.Clear();
            while (true)
            {
                char c = ReadChar();
                if (c == '#')
                {
                    int value = ReadChar().HexValue();
                    value *= 16;
                    value += ReadChar().HexValue();
                    Buffer.Append((char)value);
                }
                else if (c < '!' || c > '~' || c.IsDelimiter())
                {
                    if (c != char.MaxValue) RewindChar();           // Object just told us to scan up to a name terminator.  Often optional whitespace to be skipped in fact, but also can be '/' or '[' as non whitespace char
                    break;
                }
                else
                    Buffer.Append(c);
            }
            return Buffer.ToString();
        }

        private IEnumerable<Element> ReadArray(char terminator=']')
        {
            var contents = ReadValues(true, new char[] { terminator });
            ReadChar();      //     skip terminator
            return contents;
        }

        private List<Element> ReadValues(bool allowEncryption, char[] terminator)
        {
            var values = new List<Element>();
            while (true)
            {
                Element item= ReadNext(allowEncryption,false, terminator);      // PDFReference calls and stream data readers carry opimpact on the stream EOF terminator
                if (item == null)
                    break;      //  Terminator found
                if (item is PDFToken token)
                {
                    string c = token.Content;
                    if (IsPostscript)
                        values.Add(token);       //  Postscript lets us loose with tokens...
                    else if (c == "obj" || c == "stream") throw new ReaderException("Unexpected obj/stream", this);
                    if (c == "R")
                    {
                        if (values.Count<2 || !(values[values.Count - 1] is PDFInteger) || !(values[values.Count - 2] is PDFInteger))
                            throw new ReaderException("Object reference R not preceeded by 2 integers", this);
                        int id = (values[values.Count - 2] as PDFInteger).Content;
                        int gen = (values[values.Count - 1] as PDFInteger).Content;
                        values.RemoveRange(values.Count - 2,2);
                        values.Add(new ObjectReference((PDFReader)this) { ID = id, Generation= gen });
                        continue;
                    }
                    if (c == "endobj")
                        break;
                    continue;
                }
                values.Add(item);
            }
            return values;
        }

        private PDFDictionary ReadDictionary(bool allowEncryption, bool dontDereferenceOtherObjects)
        {
            var contents = new Dictionary<string, Element>();
            while (true)
            {
                Element key = ReadNext('>');
                if (key is PDFComment) continue;        // Just another's day work

                if (key == null)
                {
                    // End of dictionary
                    ReadChar();
                    if (ReadChar() != '>')
                        throw new ReaderException("Missing second > at end of dictionary", this);
                    break;
                }
                if (!(key is PDFName keyName))
                {
                    throw new ReaderException("Expected Name within dictionary", this);
                }

                Element value;
                SkipWhiteSpace();
                if (PeekChar() == '/')
                {
                    value = ReadNext();
                }
                else
                {
                    List<Element> values = ReadValues(allowEncryption, new char[] { '/', '>' });
                    if (values.Count != 1) throw new ReaderException("Expected single value in dictionary for key " + keyName.Content, this);
                    value = values[0];
                }
                if (!(value is PDFNull))
                    contents[keyName.Content] = value;
            }
            PDFDictionary dict = PDFDictionary.CreateObject(contents, this, dontDereferenceOtherObjects);
            if (dict is IDisposable disposable) DisposableObjects.Add(disposable);
            return dict;
        }
        internal byte[] ReadInlineImageData(bool skipSpace)
        {
            // Reads \rEI terminated data until that is found
            const string terminator = "\rEI";
            var content = new List<byte>();
            int ilen = 0;
            if (skipSpace) ReadChar();
            while (true)
            {
                char c = ReadChar();
                if (c == 0xFFFF) throw new ReaderException("Inline image: terminator not found");
                char m = (c == '\n' && ilen == 0) ? '\r' : c;    // All EOLs are \r - if this is a \n as part of a clearing an initial ID, set the next match character 
                if (m == terminator[ilen])
                {
                    ++ilen;
                    if (ilen == terminator.Length)
                    {
                        content.RemoveRange(content.Count - (terminator.Length - 1), terminator.Length - 1);        //  Remove matched terminator (other than initial returning char)
                        return content.ToArray();
                    }
                }
                else
                    ilen = 0;
                content.Add((byte)c);
            }
        }

        public void Dispose()
        {
            if (m_Stream != null) m_Stream.Dispose();
            m_Stream = null;
            if (DisposableObjects != null)
                foreach (var i in DisposableObjects)
                    if (i != null) i.Dispose();     //  It's null when InlineImage disposes - it's referencing the original list which we set null below
            DisposableObjects = null;
        }

        protected List<IDisposable> DisposableObjects = new List<IDisposable>();


    }
}
