using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
namespace Splash.PDF.Fonts
{
    /// <summary>
    /// A font based on a CID model
    /// </summary>
    /// <remarks>
    /// Represents "Type0" in PDF
    /// </remarks>
    public class Type0Font : PDFFont
    {
        private CIDDescendantFont Descendant = null;

        /// <summary>
        /// Initialises a new instance of the Type0Font class with the specified dictionary.
        /// </summary>
        /// <param name="rawContent">
        /// The data from the PDF object which defines the font.
        /// </param>
        /// <param name="source">
        /// The PDF reader which contains this font.
        /// </param>
        public Type0Font(Dictionary<string, Element> rawContent, Reader source)
            : base(rawContent,source)
        {
        }

        /// <summary>
        /// Reads encoding information to determine how character codes in the string relate to CIDs
        /// </summary>
        protected override void DoPrepare()
        {
            PDFArray desendants = (PDFArray)Contents["DescendantFonts"].Actualise();
            if (desendants.Length != 1)
            {
                throw new Exception("Type0 font must have 1 descendant");
            }
            Descendant = (CIDDescendantFont)desendants.Contents[0].Actualise();
            Descendant.Parent = this;

            Element encoding = Contents["Encoding"].Actualise();
            PDFName asName = encoding as PDFName;
            if (asName != null)
            {
                string name = asName.Content;
                if (name == "Identity-H")
                {
                    Encoding = new CIDIdentityEncoding();
                    BytesPerChar = 2;
                }
                else
                {
                    throw new NotImplementedException("pre-defined CMaps other than Identity-H not implemented");
                }
            }
            else
            {
                ObjectReference asRef = encoding as ObjectReference;
                if (asRef != null)
                {
                    CMap map = asRef.ForceToCMap();
                    map.Prepare(CMap.Types.PDFFont);
                    Encoding = map.Mapping;
                }
            }

            Descendant.Prepare();

            base.DoPrepare();


            if (Descendant as CIDFont0 != null)
            {
                (Descendant as CIDFont0).PrepareMapping(Encoding as CIDEncoding);
            }



            if (ContainsKey("ToUnicode"))
            {
                CMap ToUni = (Contents["ToUnicode"] as ObjectReference).ForceToCMap();
                ToUni.Prepare(CMap.Types.ToUnicode);
                BytesPerChar = ToUni.Dimensions;
                m_ToUnicodeCMap = (StringEncoding)ToUni.Mapping;
            }
        }

        /// <summary>
        /// Get a windows font
        /// </summary>
        /// <returns>Returns an initialised Windows font to use when drawing with text</returns>
        public override Font GetWindowsFont(System.Drawing.Text.PrivateFontCollection colToUse, float pixelSize)
        {
            return Descendant.GetWindowsFont(colToUse, pixelSize);
        }

        /// <summary>
        /// Sort out the remaping to the font to use
        /// </summary>
        /// <param name="str">The string to be remapped</param>
        /// <returns>The string fro render</returns>
        /// <remarks>
        /// When a Windows substitute is in use the string is converted to Unicode.
        /// Otherwise the PDF character codes are passed through, combining two bytes
        /// per code where needed, and remapped through the embedded font's render
        /// remapping where one exists.
        /// </remarks>
        public override string RecodeStringForRender(string str)
        {
            if (UsingWindowsSubstitute)
            {
                return ToUnicode(str);
            }
            else
            {
                // Add a remap from PDF code to TT font code.
                Dictionary<char, char> remap
                        = Descendant?.TTFData?.RemapForRender;

                if (BytesPerChar > 1)
                {
                    if (BytesPerChar != 2)
                    {
                        throw new Exception("BytesPerChar > 2 not expected");
                    }
                    StringBuilder sb = new System.Text.StringBuilder();
                    for (int i = 0; i < str.Length; i += 2)
                    {
                        char code = (char)((((int)str[i]) << 8) + str[i + 1]);
                        sb.Append(
                            remap?.ContainsKey(code) == true ?
                            remap[code] : code);
                    }
                    return sb.ToString();
                }
                else
                {
                    if (remap != null)
                    {
                        StringBuilder sb = new System.Text.StringBuilder();
                        foreach (char c in str)
                        {
                            sb.Append(
                                remap.ContainsKey(c) ?
                                remap[c] : c);
                        }
                        return sb.ToString();
                    }
                    else
                    {
                        return str;
                    }
                }
            }
        }

        /// <summary>
        /// Gets the width of a string in this font when rendered at size 1
        /// </summary>
        /// <param name="str">String to measure</param>
        /// <returns></returns>
        public override float GetStringWidth(string str)
        {
            return Descendant.GetStringWidth(str);
        }

        /// <summary>
        /// Gets the width of a character in this font when rendered at size 1
        /// </summary>
        public override float GetStringWidth(char c)
        {
            return Descendant.GetStringWidth(c);
        }

        /// <summary>
        /// Gets the height of an 'M' in this font
        /// </summary>
        /// <returns>em height as defined for a TrueType font</returns>
        public override float GetEmHeight()
        {
            return Descendant.GetEmHeight();
        }

        /// <summary>
        /// Gets the cell ascent of the font
        /// </summary>
        /// <returns></returns>
        public override float GetCellAscent()
        {
            return Descendant.GetCellAscent();
        }

        /// <summary>
        /// Gets the cell descent of the font
        /// </summary>
        /// <returns></returns>
        public override float GetCellDescent()
        {
            return Descendant.GetCellDescent();
        }

        protected override TTF CreateWindowsCompatibleTTF(NameEncoding PDFEncoding, string nameToUse, PDFFont PDFContainer)
        {
            return null;
        }

        protected internal override bool EnsureFontFamily(System.Drawing.Text.PrivateFontCollection colToUse)
        {
            return Descendant.EnsureFontFamily(colToUse);
        }
    }
}
namespace Splash.PDF.Fonts
{
    /// <summary>
    /// Represents a Type1 font as it exists in a PDF file. This involves revisiting the postscript generating the program and generating a CFF table
    /// </summary>
    internal class OriginalType1
    {
        /// <summary>
        /// The skip of bytes that begins the eexec segment
        /// </summary>
        private int m_Length1;
        /// <summary>
        /// The end of the eexec segment
        /// </summary>
        private int m_Length2;
        /// <summary>
        /// The data from the original program
        /// </summary>
        private byte[] Data;
        private PDFDictionary m_font;
        private PDFDictionary m_private;
        private PDFDictionary m_charStrings;
        private PostscriptReader m_reader;
        private const int EEXEC_KEY = 55665;

        /// <summary>
        /// Initialises a new instance of the OriginalType1 class from a PDF and loads the data it describes
        /// </summary>
        /// <param name="fileDictionary"></param>
        public OriginalType1(PDFStream fileDictionary)
        {
            m_Length1 = fileDictionary.GetInteger("Length1", int.MinValue);
            m_Length2 = fileDictionary.GetInteger("Length2", int.MinValue);
            Data = fileDictionary.GetByteContents();
        }

        /// <summary>
        /// Parses the postscript contained in the file and sets the object ready to render
        /// </summary>
        /// <exception cref="Exception">Thrown if the PDF seems to not be as expected</exception>
        public void Parse()
        {
            byte[] eexec = Decrypteexec();
            m_reader = new PostscriptReader(Data);
            m_reader.RunAll(RunCommand);
            m_reader.LoadNewData(eexec);
            m_reader.DictionaryStack.Push(m_reader.SystemDict);
            m_reader.RunAll(RunCommand);
            m_reader.DictionaryStack.Pop();
            if (m_font == null)
            {
                throw new Exception("Type 1 font: failed to create font object while executing postscript");
            }
            m_private = (PDFDictionary)m_font.Contents["Private"];
            m_charStrings = (PDFDictionary)m_font.Contents["CharStrings"];
            //Handle the encryption
            PDFArray Subrs = m_private["Subrs"] as PDFArray;
            if (Subrs != null)
            {
                for (int i = 0; i < Subrs.Length; i++)
                {
                    Subrs.Contents[i] = new PostscriptReader.PDFBytes(DecryptByteArray(Subrs.Contents[i]));
                }
            }
            var charStringKeys = m_charStrings.Contents.Keys.ToArray();
            foreach (string key in charStringKeys)
            {
                m_charStrings.Contents[key] = new PostscriptReader.PDFBytes(DecryptByteArray(m_charStrings.Contents[key]));
            }
            m_reader = null; //Get rid of the reader - we don't need it any more
        }

        /// <summary>
        /// Transforms an element into a string of bytes
        /// </summary>
        /// <param name="element"></param>
        /// <returns></returns>
        private byte[] DecryptByteArray(Element element)
        {
            PostscriptReader.PDFBytes asBytes = element as PostscriptReader.PDFBytes;
            if (asBytes != null)
            {
                return Decrypt(asBytes.Data, 4330, 4);
            }
            else
            {
                PDFString asString = element as PDFString;
                if (asString != null)
                {
                    return Decrypt(
                        asString.Content.Select(c => (byte)c).ToArray(), 
                        4330, 4);
                }
            }
            throw new Exception("Type 1 font: Subrs/charstrings must be bytes or strings");
        }

    

        /// <summary>
        /// Remaps some commands
        /// </summary>
        /// <param name="command"></param>
        /// <param name="parameters"></param>
        /// <returns>True if the command was fully handled, false if it needs executing normally</returns>
        private bool RunCommand(string command, Reader.ParameterStack parameters)
        {
            switch (command)
            {
                case "eexec": //Skip eexec - we find the point up front and deal direct with the decrypted portion
                    parameters.Pull();
                    return true;
                case "RD"://Get straight to the point
                case "-|":
                    int count = (int)parameters.Pull().ReadNumber();
                    parameters.Push(new PostscriptReader.PDFBytes(m_reader.ReadByteString(count)));
                    return true;
                case "definefont":
                    m_font = (PDFDictionary)parameters.Pull();
                    parameters.Pull(); //remove key
                    m_reader.Stop();//and end - javascript can come after here, but we're not interested
                    return true;
                case "StandardEncoding"://we handle this when converting to CFF
                    parameters.Push(new PDFName("StandardEncoding"));
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// If the eexec postscript is there, decrypts and removes it from the data stream
        /// </summary>
        /// <returns>The eexec segment decrypted</returns>
        private byte[] Decrypteexec()
        {
            byte[] eexec = Decrypt(Data, EEXEC_KEY, 4, m_Length1, m_Length2);
            Array.Resize(ref Data, m_Length1);
            return eexec;
        }

        /// <summary>
        /// Decrypts an array of eexec encrypted data
        /// </summary>
        /// <param name="data">The data to decrypt</param>
        /// <param name="key">The encryption key</param>
        /// <param name="randomBytes">The number of random bytes to skip at the start</param>
        /// <param name="startIndex">The point in the array to start to avoid copying</param>
        /// <param name="count">The number of bytes to decrypt. -1 to use all of them</param>
        /// <returns></returns>
        private static byte[] Decrypt(byte[] data, int key, int randomBytes = 0, int startIndex = 0, int count = -1)
        {
            if (startIndex < 0 || startIndex > data.Length)
            {
                throw new Exception("Type 1 font: encrypted segment lies outside the font program");
            }
            if (count < 0 || count > data.Length - startIndex)
            {
                count = data.Length - startIndex;
            }
            if (count < randomBytes)
            {
                throw new Exception("Type 1 font: encrypted segment is too short");
            }
            int c1 = 52845;
            int r = key;
            byte[] decrypted = new byte[count - randomBytes];
            for (int i = 0; i < count; i++)
            {
                int c = data[startIndex + i];
                if (i >= randomBytes)
                {
                    decrypted[i - randomBytes] = (byte)((r >> 8) ^ c);
                }
                r = ((c + r) * c1 + 22719) % 65536;
            }
            return decrypted;
        }

        /// <summary>
        /// Creates a CFF based on this Type1 font
        /// </summary>
        /// <returns>The CFF data of the font</returns>
        public CFFProgram CreateCFF()
        {
            //Arrays to be substituted into a CFF
            Dictionary<string, object> TopDict = new Dictionary<string, object>();
            Dictionary<string, object> PrivateDict = new Dictionary<string, object>();
            //Fix problem with not having a font BBox
            if ((m_font["FontBBox"].Actualise() as PDFArray).ToFloatArray().All(f => f == 0))
            {
                m_font.Contents["FontBBox"] = new PDFArray(new PDFInteger[]
                    { (PDFInteger)0, (PDFInteger)0, (PDFInteger)2000, (PDFInteger)1000 });
            }

            //Unpack the Type1 records into the arrays
            AddToCFFDict(TopDict, m_font);
            AddToCFFDict(PrivateDict, m_private);

            var glyphNames = m_charStrings.Contents.Keys.Cast<string>().Select(key => key).Distinct().ToList();
            glyphNames.Sort(); //In case we need to use these they should be sorted
            byte[][] charStrings = new byte[glyphNames.Count][];
            //Unpack the CharStrings from the PDF Array into a byte array of byte arrays
            for (int i = 0; i < glyphNames.Count; i++)
            {
                charStrings[i] = (m_charStrings.Contents[glyphNames[i]] as PostscriptReader.PDFBytes).Data;
            }
            //Deal with encoding
            byte[] encoding;
            if (m_font["Encoding"] is PDFName) //Is 'StandardEncoding' presumably
            {
                encoding = null;
            }
            else
            {
                PDFArray encodingArray = (PDFArray)m_font["Encoding"];
                encoding = new byte[glyphNames.Count];
                for (int i = 0; i < encodingArray.Contents.Length; i++)
                {
                    int codeIndex = glyphNames.IndexOf(encodingArray.Contents[i].ToString());
                    if (codeIndex >= 0)
                    {
                        encoding[codeIndex] = (byte)i;
                    }
                }
            }

            PDFArray Subrs = (PDFArray)m_private["Subrs"];
            byte[][] subrs = null;
            if (Subrs != null)
            {
                subrs = Subrs.Cast<PostscriptReader.PDFBytes>().Select(data => data.Data).ToArray();
            }

            //Construct the CFF with the information to hand
            TopDict.Remove("Copyright"); //The CFF spec does not like pdfmarks
            return new CFFProgram(TopDict, PrivateDict, glyphNames.ToArray(), charStrings, encoding, subrs);
        }

        /// <summary>
        /// The fields in a PDFDictionary which are for controlling eexec stuff or are note inteeded for rendering
        /// </summary>
        private static readonly string[] IgnoreFields =
        {
            "RD", "ND", "NP", "password", "lenIV", "FontType", "MinFeature", "UniqueID", 
            "Subrs", "CharStrings", "Private", "OtherSubrs", "WMode", "-|"
        };
       

        /// <summary>
        /// Adds elements from a PDF dictionary describing a type 1 font to the format suitable for rendering to CFF
        /// </summary>
        /// <param name="target">The dictionary of item to be passed to CFF</param>
        /// <param name="source">The PDFDictionary from the PDF</param>
        private void AddToCFFDict(Dictionary<string, object> target, PDFDictionary source)
        {
            foreach (string key in source.Contents.Keys)
            {
                if (!IgnoreFields.Contains(key))
                {
                    if (key == "FontInfo")
                    {
                        AddToCFFDict(target, (PDFDictionary)source.Contents["FontInfo"]);
                    }
                    else
                    {
                        target.Add(key, source.Contents[key]);
                    }
                }
            }
        }

        public NameEncoding MakeEncoding()
        {
            var glyphNames = m_charStrings.Contents.Keys.Cast<string>().Select(key => key).Distinct().ToList();
            NameEncoding encoding = new NameEncoding();
            for (int i = 0; i < glyphNames.Count; i++)
            {
                encoding.Add(i, glyphNames[i]);
            }
            return encoding;
        }
    }
}
namespace Splash.PDF.Fonts
{
    /// <summary>
    /// Base class for encoding of character codes into higher-level information
    /// </summary>
    /// <remarks>
    /// FontEncoding classes should be either immutable or singletons, because they get shared between objects and never altered
    /// once created.
    /// </remarks>
    public abstract class FontEncoding
    {
        /// <summary>
        /// Map of glyph names to Unicode characters - matches that given in Adobe's AGL spec
        /// </summary>
        /// <see cref="http://sourceforge.net/adobe/glyphlist/files/2.0/glyphlist.txt"/>
        private static Dictionary<string, char> AGL;

        private static Dictionary<char, string> AGLReverse;

        /// <summary>
        /// Gets the character codes possible with this font
        /// </summary>
        /// <remarks>
        /// This is such a fundemental bit of the encoding that it is surfaced at this level of abstraction
        /// </remarks>
        public abstract int[] PossibleCharacterCodes();

        /// <summary>
        /// Converts a glyph name as defined by Adobe to the single unicode character
        /// </summary>
        /// <param name="name">One of the names from AGL</param>
        /// <returns>The unicode character intended to be drawn by this glyph, or '\0' if the name is not in the specification</returns>
        public static char GlyphNameToUnicode(string name)
        {
            //Lazy-load the AGL
            if (AGL == null)
            {
                LoadAGL();
            }
            if (!AGL.ContainsKey(name))
            {
                return '\0';
            }
            return AGL[name];
        }

        /// <summary>
        /// Finds the default glyph name for a (Unicode decimal) character
        /// </summary>
        /// <param name="unicode"></param>
        /// <returns></returns>
        public static string UnicodeToGlyphName(char unicode)
        {
            //Lazy-load the AGL
            if (AGL == null)
            {
                LoadAGL();
            }
            if (!AGLReverse.ContainsKey(unicode))
            {
                return ""; //not defined by AGL - return blank
            }
            return AGLReverse[unicode];
        }

        private static void LoadAGL()
        {
            AGL = new Dictionary<string, char>();
            AGLReverse = new Dictionary<char, string>();
            using (StringReader reader = new StringReader(Resources.AM.AGL))
            {
                string line = reader.ReadLine();
                while (line != null)
                {
                    string[] parts = line.Split(';');
                    string name = parts[0];

                    if (!parts[1].Contains(' ')) //Parts of a ligature are ignored
                    {
                        int utf32 = int.Parse(parts[1], System.Globalization.NumberStyles.HexNumber);
                        char ustr = (char)utf32;
                        AGL.Add(name, ustr);
                        //Add to the reverse mapping if we don't have another preferred value
                        if (!name.Contains("afii"))
                        {
                            if (!AGLReverse.ContainsKey(ustr))
                            {
                                AGLReverse.Add(ustr, name);
                            }
                        }
                    }
                    line = reader.ReadLine();
                }
            }
        }
    }

    /// <summary>
    /// Immutable implementation of FontEncoding
    /// </summary>
    public abstract class FontEncodingImp<T> : FontEncoding
    {
        /// <summary>
        /// The encoding itself, character code = key, value = glyph identifier
        /// </summary>
        protected Dictionary<int, T> List;

        /// <summary>
        /// Base encoding that is a fall back if needed
        /// </summary>
        protected FontEncodingImp<T> BaseEncoding;

        /// <summary>
        /// Initialises a new instance of the <see cref="FontEncodingImp{T}"/> class. 
        /// </summary>
        protected FontEncodingImp()
        {
            List = new Dictionary<int, T>();
        }

        /// <summary>
        /// The character codes possible in this font
        /// </summary>
        /// <returns></returns>
        public override int[] PossibleCharacterCodes()
        {
            return List.Keys.OrderBy(i => i).ToArray();
        }
    }
}
namespace Splash.PDF.Fonts
{
    /// <summary>
    /// Represents an encoding recorded as name - used mostly for single-byte encodings
    /// </summary>
    /// <remarks>
    /// This class is restricted to only include values which can be defined in a PDF Simple Font
    /// (pg. 66)
    /// </remarks>
    public class NameEncoding : FontEncodingImp<string>
    {
        /// <summary>
        /// Again makes it easier to quickly evaluate
        /// </summary>
        private Dictionary<string, int> Reverse;
        /// <summary>
        /// A value indicating whether this is a standard encoding and therefore we don't need to map Standard14 fonts
        /// </summary>
        public readonly bool IsStandard = false;

        /// <summary>
        /// The standard WinAnsi encoding
        /// </summary>
        public static NameEncoding WinAnsiEncoding;
        /// <summary>
        /// The standard MacRoman encoding
        /// </summary>
        public static NameEncoding MacRomanEncoding;
        /// <summary>
        /// the standard MacOS encoding - similar to IANA's Macintosh
        /// </summary>
        public static NameEncoding MacOSEncoding;
        /// <summary>
        /// The standard MacExpert encoding
        /// </summary>
        public static NameEncoding MacExpertEncoding;
        /// <summary>
        /// The standard postscript encoding
        /// </summary>
        private static NameEncoding StandardEncoding;

        /// <summary>
        /// Initialises a new instance of the NameEncoding class.
        /// </summary>
        /// <param name="pdf">The dictionary describing the encoding in the PDF</param>
        private NameEncoding(PDFDictionary pdf)
        {
            //Check if there is a base encoding
            if (pdf.ContainsKey("BaseEncoding"))
            {
                BaseEncoding = GetEncodingFromPDF(pdf.Contents["BaseEncoding"]);
            }
            else
            {
                BaseEncoding = StandardEncoding;
            }
            //Set the encoding and reverse to the base ones
            List = new Dictionary<int,string>((BaseEncoding as NameEncoding).List);
            Reverse = new Dictionary<string,int>((BaseEncoding as NameEncoding).Reverse);

            if (pdf.ContainsKey("Differences"))
            {
                int code = -1;
                foreach (Element element in pdf.GetArray("Differences"))
                {
                    PDFInteger asInt = element as PDFInteger;
                    if (asInt != null)
                    {
                        code = asInt.Content;
                    }
                    else
                    {
                        string name = (element as PDFName).Content;
                        List[code] = name;
                        Reverse[name] = code;
                        code++;
                    }
                }
            }
        }

        /// <summary>
        /// Initialises a new instance of the NameEncoding class for the standard encodings.
        /// </summary>
        internal NameEncoding()
        {
            Reverse = new Dictionary<string, int>();
            IsStandard = true;
        }

        /// <summary>
        /// Adds an entry to the encoding
        /// </summary>
        /// <param name="code">Character code</param>
        /// <param name="name">Glyph name</param>
        public void Add(int code, string name)
        {
            List.Add(code, name);
            Reverse.Add(name, code);
        }

        /// <summary>
        /// Gets an encoding based on a PDF description
        /// </summary>
        /// <param name="element">The encoding (either a name or a dictionary)</param>
        /// <returns>The computed encoding</returns>
        /// <exception cref="ArgumentException">Thrown if the encoding is not a standard one from PDFRef v1.7</exception>
        public static NameEncoding GetEncodingFromPDF(Element element)
        {
            PrepareAll();
            if (element is PDFName)
            {
                string name = element.ToString();
                switch (name)
                {
                    case "WinAnsiEncoding":
                        return WinAnsiEncoding;
                    case "MacRomanEncoding":
                        return MacRomanEncoding;
                    case "MacExpertEncoding":
                        return MacExpertEncoding;

                    default:
                        throw new ArgumentException("Standard encoding '" + name + "' not recognised");
                }
            }
            else
            {
                return new NameEncoding((PDFDictionary)element.Actualise());
            }
        }

        /// <summary>
        /// Gets the character name associated with a glyph
        /// </summary>
        /// <param name="charCode">The code in the PDF</param>
        /// <returns>The name of the character defined for that character code</returns>
        public string CharacterNameFromCode(int charCode)
        {
            if (!List.ContainsKey(charCode))
            {
                return null; //Not defined for this value
            }
            return List[charCode];
        }

        /// <summary>
        /// Gets the original character code from a name of the glyph
        /// </summary>
        public char CharacterCodeFromName(string name)
        {
            if (Reverse.ContainsKey(name))
            {
                return (char)Reverse[name];
            }
            return '\0'; //Not defined for this value
        }

        /// <summary>
        /// Creates all the encodings
        /// </summary>
        private static void PrepareAll()
        {
            WinAnsiEncoding = new NameEncoding();
            MacRomanEncoding = new NameEncoding();
            StandardEncoding = new NameEncoding();
            MacOSEncoding = new NameEncoding();

            using (StringReader reader = new StringReader(Resources.AM.StandardEncodings))
            {
                /* Line format is 
                 * 101 e acute 351 eacute 351   <- first line, headers, doesn't matter
                 * <Tab> designation <Tab> StandardEncoding OctalCode <Tab> MacRomanEncoding OctalCode <Tab> WinAnsiEncoding OctalCode*/
                string line = reader.ReadLine(); 
                line = reader.ReadLine(); //Skip header
                while (line != null)
                {
                    //Get each part
                    string[] details = line.Split('\t');
                    string name = details[1].Trim();
                    //And add the different encodings
                    AddStandardValue(StandardEncoding, details[2], name);
                    AddStandardValue(WinAnsiEncoding, details[4], name);
                    AddStandardValue(MacRomanEncoding, details[3], name);
                    AddStandardValue(MacOSEncoding, details[3], name);
                    line = reader.ReadLine();
                }
            }
            MacOSEncoding.Add(0xAD, "notequal");
            MacOSEncoding.Add(0xB0, "infinity");
            MacOSEncoding.Add(0xB2, "lessequal");
            MacOSEncoding.Add(0xB3, "greaterequal");
            MacOSEncoding.Add(0xB6, "partialdiff");
            MacOSEncoding.Add(0xB7, "summation");
            MacOSEncoding.Add(0xB8, "product");
            MacOSEncoding.Add(0xB9, "pi");
            MacOSEncoding.Add(0xBA, "integral");
            MacOSEncoding.Add(0xBD, "Omega");
            MacOSEncoding.Add(0xC3, "radical");
            MacOSEncoding.Add(0xC5, "approxequal");
            MacOSEncoding.Add(0xC6, "Delta");
            MacOSEncoding.Add(0xD7, "lozenge");
            MacOSEncoding.Add(0xF0, "apple");


            MacExpertEncoding = new NameEncoding();
            using (StringReader reader = new StringReader(Resources.AM.MacExpertEncoding))
            {
                string line = reader.ReadLine();
                //Entries are of the form
                ///name   "Hello World\102"
                //where the last three characters are the octal glyph encoding
                while (line != null)
                {
                    string val = line.Substring(line.Length - 3);
                    string name = line.Substring(1, line.Length - 4);
                    MacExpertEncoding.Add(Convert.ToInt32(val, 8), name);
                    line = reader.ReadLine();
                }
            }
        }

        private static void AddStandardValue(NameEncoding standard, string value, string name)
        {
            value = value.Trim();
            if (value.Length > 1)
            {
                standard.Add(Convert.ToInt32(value, 8), name);
            }
        }
    }
}
namespace Splash.PDF.Fonts
{
    /// <summary>
    /// Strings are not normally used for encoding but in the case where simple fonts are substituted
    /// they can be. In this case, a character code translates into a specific UTF-16 character as
    /// in a ToUnicode mapping.
    /// </summary>
    public class StringEncoding : FontEncodingImp<string>
    {
        /// <summary>
        /// Reverse mapping of text to character code
        /// </summary>
        private Dictionary<string, int> Reverse = new Dictionary<string, int>();

        /// <summary>
        /// Adds an entry to the encoding
        /// </summary>
        /// <param name="code">Character code</param>
        /// <param name="text">Unicode text</param>
        public void Add(int code, string text)
        {
            List.Add(code, text);
            Reverse[text] = code;
        }

        /// <summary>
        /// Finds a unicode string for a character code
        /// </summary>
        /// <param name="charCode">The character code in the PDF string</param>
        /// <returns>A single unicode character or potentially a string, or '\0' if none is found</returns>
        public string UnicodeFromCharCode(int charCode)
        {
            if (!List.ContainsKey(charCode))
            {
                return "" + '\0'; //Actually AGL would address this case
            }
            return List[charCode];
        }

        /// <summary>
        /// Finds a charcode corresponding to a Unicode character value (used for reverse ToUnicode for TR7)
        /// </summary>
        /// <param name="unicode">The unicode character to find the glyph for</param>
        /// <returns>The character code in the PDF string or 0 if not found</returns>
        public int ReverseCodeFromUnicode(string unicode)
        {
            if (Reverse.ContainsKey(unicode))
            {
                return Reverse[unicode];
            }
            return 0;
        }

        /// <summary>
        /// Creates a remapped encoding
        /// </summary>
        public void ApplyRemap(Dictionary<char, char> remap)
        {
            //Apply the remap to the reverse (unicode -> PDF code) map
            foreach (string unicode in Reverse.Keys.ToList())
            {
                int remapInt = Reverse[unicode];
                char remapChar = (char)remapInt;
                if (remap.ContainsKey(remapChar))
                {
                    Reverse[unicode] = remap[remapChar];
                }
            }

            //Then remap the forwards PDF code -> unicode map
            foreach(char remapChar in remap.Keys)
            {
                if (List.ContainsKey(remapChar))
                {
                    string remapString = List[remapChar];
                    List[remap[remapChar]] = remapString;
                }
            }

        }

        /// <summary>
        /// Creatse a clone of this object
        /// </summary>
        public StringEncoding Clone()
        {
            return new StringEncoding
            {
                Reverse = new Dictionary<string, int>(Reverse),
                List = new Dictionary<int, string>(List),
                BaseEncoding = BaseEncoding
            };
        }

        /// <summary>
        /// Gets a value indicating whether this encoding contains invalid results
        /// </summary>
        /// <returns>True if likely to be the case, false otherwise</returns>
        public bool ContainsInvalidOutputs()
        {
            //Outputs that are empty or start in the specials range are treated as invalid.
            foreach(string val in List.Values)
            {
                if (val.Length == 0)
                {
                    return true;
                }
                if (val[0] >= 0xfff0)
                {
                    return true;
                }
            }
            return false;
        }
    }
}
namespace Splash.PDF.Fonts
{
    /// <summary>
    /// An encoding from document bytes to CIDs - ie used as mapping in CIDFonts
    /// </summary>
    public class CIDEncoding : FontEncodingImp<int>
    {
        /// <summary>
        /// Adds an entry to the encoding
        /// </summary>
        /// <param name="code">Character code</param>
        /// <param name="CID">Character identifier</param>
        public void Add(int code, int CID)
        {
            List.Add(code, CID);
        }

        /// <summary>
        /// Finds the CID (normally within an Identity Encoding) for a code
        /// </summary>
        /// <param name="charCode">The code in the PDF</param>
        /// <returns>The CID of the glphy in the parent font</returns>
        public virtual int CIDFromCharCode(int charCode)
        {
            return List[charCode];
        }

        /// <summary>
        /// Finds an object identifying a character by CID
        /// </summary>
        /// <param name="CID">Character identifier to reverse lookup</param>
        /// <returns>Resolved index to character or 0 if unable</returns>
        public virtual int ReverseCharCodeFromCID(int CID)
        {
            return List.Where(pair => pair.Value == CID).Select(pair => pair.Key).FirstOrDefault();
        }
    }
}
namespace Splash.PDF.Fonts
{
    /// <summary>
    /// Identity-based encodings where the code directly represents a CID 
    /// </summary>
    public class CIDIdentityEncoding : CIDEncoding
    {
        /// <summary>
        /// Finds the CID (normally within an Identity Encoding) for a code
        /// </summary>
        /// <param name="charCode">The code in the PDF</param>
        /// <returns>The CID of the glphy in the parent font</returns>
        public override int CIDFromCharCode(int charCode)
        {
            return charCode;
        }

        /// <summary>
        /// Returns CID as CID
        /// </summary>
        /// <param name="CID">Character identifier to reverse lookup</param>
        /// <returns>Resolved index to character or 0 if unable</returns>
        public override int ReverseCharCodeFromCID(int CID)
        {
            return CID;
        }
    }
}
namespace Splash.PDF.Fonts
{
    /// <summary>
    /// Immutable implementation of FontEncoding using objects indicating caracter code->CID mappings
    /// </summary>
    public class CMapEncoding : FontEncodingImp<object>
    {
        /// <summary>
        /// Adds an entry to the encoding
        /// </summary>
        /// <param name="code">Character code</param>
        /// <param name="CID">Character identifier</param>
        public void Add(int code, object CID)
        {
            List.Add(code, CID);
        }
    }
}
