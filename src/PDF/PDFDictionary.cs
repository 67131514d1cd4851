using System;
using System.Collections.Generic;
using System.Linq;
using Splash.PDF.Fonts;
using Splash.PDF.Graphics;

namespace Splash.PDF
{
    /// <summary>
    /// A dictionary, &lt;&lt; /Key Value ... &gt;&gt;, and the base of every object class made from one
    /// </summary>
    public class PDFDictionary : Element
    {
        /// <summary>The entries, keyed by name without the slash. Values are as read, so may be references</summary>
        public readonly Dictionary<string, Element> Contents;

        /// <summary>The reader this was read from (null when made in code)</summary>
        public readonly Reader Source;

        /// <summary>Object number and generation when this was read as an indirect object</summary>
        public int ObjectNumber;
        public int Generation;

        public PDFDictionary(Reader source, Dictionary<string, Element> contents)
        {
            Source = source;
            Contents = contents;
        }

        /// <summary>
        /// Creates the class matching the /Type and /Subtype of the contents (or the given type code), else a plain dictionary
        /// </summary>
        /// <param name="dontDereferenceOtherObjects">Other objects may not be read yet, so only a PDFDictPending is made, to be created later</param>
        /// <param name="pdfTypeCode">The class to make, for dictionaries whose class is known from where they are used rather than from /Type</param>
        public static PDFDictionary CreateObject(Dictionary<string, Element> contents, Reader source = null, bool dontDereferenceOtherObjects = false, string pdfTypeCode = null)
        {
            if (dontDereferenceOtherObjects)
                return new PDFDictPending(source, contents);
            switch (pdfTypeCode)
            {
                case null:
                    break;
                case "NumberTreeNode":
                    return new NumberTreeNode(source, contents);
                case "PageLabel":
                    return new PageLabel(source, contents);
                case "ResourceDictionary":
                    return new ResourceDictionary(source, contents);
                case "ExtGState":
                    return new ExtGState(source, contents);
                case "FontDescriptor":
                    return new FontDescriptor(source, contents);
                case "OptionalContentConfiguration":
                    return new OptionalContentConfiguration(source, contents);
                default:
                    throw new ArgumentException("Unknown PDF type code: " + pdfTypeCode);
            }

            string subtype = contents.TryGetValue("Subtype", out Element subtypeElement) ? subtypeElement.Actualise().ToString() : null;
            switch (contents.TryGetValue("Type", out Element typeElement) ? typeElement.Actualise().ToString() : null)
            {
                case "Catalog":
                    return new Catalog(source, contents);
                case "Pages":
                    return new PageNode(source, contents);
                case "Page":
                    return new Page(source, contents);
                case "FontDescriptor":
                    return new FontDescriptor(source, contents);
                case "ExtGState":
                    return new ExtGState(source, contents);
                case "OCG":
                    return new OptionalContentGroup(source, contents);
                case "OCMD":
                    return new OptionalContentMembershipDictionary(source, contents);
                case "Font":
                    switch (subtype)
                    {
                        case "Type1":
                        case "MMType1":
                            // Only the standard 14 fonts may omit their widths
                            if (contents.ContainsKey("FirstChar"))
                                return new Type1Font(contents, source);
                            return new Type1Standard(contents, source);
                        case "TrueType":
                            return new TrueTypeFont(contents, source);
                        case "Type3":
                            return new Type3Font(contents, source);
                        case "Type0":
                            return new Type0Font(contents, source);
                        case "CIDFontType0":
                            return new CIDFont0(contents, source);
                        case "CIDFontType2":
                            return new CIDFont2(contents, source);
                    }
                    break;
            }

            // Functions of types 2 and 3 are plain dictionaries; the others are streams, made once their data is read
            if (contents.ContainsKey("FunctionType"))
            {
                var type = (PDFFunction.Types)(int)contents["FunctionType"].ReadNumber();
                if (type == PDFFunction.Types.Interpolation || type == PDFFunction.Types.Stitching)
                    return PDFFunction.CreateFunction(new PDFDictionary(source, contents), null, source);
            }
            return new PDFDictionary(source, contents);
        }

        /// <summary>
        /// Called once the whole file has been read
        /// </summary>
        public virtual void Initialise()
        {
        }

        /// <summary>
        /// The value as stored (possibly a reference), or null if absent
        /// </summary>
        public Element this[string key] => Contents.TryGetValue(key, out Element value) ? value : null;

        public bool ContainsKey(string key)
        {
            return Contents.ContainsKey(key);
        }

        /// <summary>
        /// The /Type of this dictionary, or null
        /// </summary>
        public string Type => GetSafeString("Type");

        public int GetInteger(string key)
        {
            return (int)Contents[key].ReadNumber();
        }

        public int GetInteger(string key, int defaultValue)
        {
            return Contents.ContainsKey(key) ? GetInteger(key) : defaultValue;
        }

        public float GetFloat(string key)
        {
            return Contents[key].ReadNumber();
        }

        public float GetFloat(string key, float defaultValue)
        {
            return Contents.ContainsKey(key) ? GetFloat(key) : defaultValue;
        }

        public bool GetBoolean(string key, bool defaultValue = false)
        {
            if (!Contents.ContainsKey(key))
                return defaultValue;
            return ((PDFBoolean)Contents[key].Actualise()).Content;
        }

        /// <summary>
        /// The contents of an array value (a single value is promoted to an array), or null if absent
        /// </summary>
        public Element[] GetArray(string key)
        {
            return this[key]?.PromoteToArray().Contents;
        }

        /// <summary>
        /// The text of a name or string value, or null if absent
        /// </summary>
        public string GetSafeString(string key)
        {
            Element value = this[key]?.Actualise();
            if (value == null || value is PDFNull)
                return null;
            return value.ToString();
        }

        /// <summary>
        /// The value of a field as the given class (see Actualise&lt;T&gt;), storing the created object in place of a direct value
        /// </summary>
        public T ActualiseField<T>(string key, string pdfTypeCode) where T : PDFDictionary
        {
            Element field = this[key];
            if (field == null)
                return null;
            T result = field.Actualise<T>(pdfTypeCode);
            if (result != null && !(field is ObjectReference))
                Contents[key] = result;
            return result;
        }

        public override string ToString()
        {
            return "<<" + string.Join(" ", Contents.Select(pair => "/" + pair.Key + " " + (pair.Value is PDFDictionary ? "<<...>>" : pair.Value.ToString()))) + ">>";
        }
    }

    /// <summary>
    /// A dictionary read from an object stream, whose class is created only once all the objects of the stream are read
    /// </summary>
    public class PDFDictPending : PDFDictionary
    {
        public PDFDictPending(Reader source, Dictionary<string, Element> contents) : base(source, contents)
        {
        }
    }
}
