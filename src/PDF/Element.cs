using System;
using System.Collections.Generic;
using System.Globalization;

namespace Splash.PDF
{
    /// <summary>
    /// Base of every value read from a PDF (or PostScript) file
    /// </summary>
    public abstract class Element
    {
        /// <summary>
        /// The element itself, or for a reference the object it refers to
        /// </summary>
        public virtual Element Actualise()
        {
            return this;
        }

        /// <summary>
        /// The dictionary this element refers to as the given class, creating that class from a plain dictionary where needed
        /// </summary>
        /// <param name="pdfTypeCode">The type to create (see PDFDictionary.CreateObject) when the dictionary is not one already</param>
        public T Actualise<T>(string pdfTypeCode) where T : PDFDictionary
        {
            Element actual = Actualise();
            if (actual is T already)
                return already;
            if (!(actual is PDFDictionary dictionary))
                return null;
            T created = (T)PDFDictionary.CreateObject(dictionary.Contents, dictionary.Source, false, pdfTypeCode);
            if (this is ObjectReference reference)
                reference.Reader?.ReplaceReferenceTarget(reference, created);
            return created;
        }

        /// <summary>
        /// The numeric value of this element
        /// </summary>
        public virtual float ReadNumber()
        {
            throw new InvalidCastException("PDF element is not a number: " + ToString());
        }

        /// <summary>
        /// This element as an array: an array is returned as is, anything else is wrapped in an array of one
        /// </summary>
        public PDFArray PromoteToArray()
        {
            Element actual = Actualise();
            return actual as PDFArray ?? new PDFArray(new[] { actual });
        }

        /// <summary>
        /// The items of this element if it is an array, otherwise the element alone
        /// </summary>
        public IEnumerable<Element> IterateAsArray(bool actualise = false)
        {
            foreach (Element item in PromoteToArray().Contents)
                yield return actualise ? item.Actualise() : item;
        }

        public IEnumerable<Element> IterateAsArrayActualise()
        {
            return IterateAsArray(true);
        }

        public static implicit operator Element(int value)
        {
            return new PDFInteger(value);
        }

        public static implicit operator Element(float value)
        {
            return new PDFReal(value);
        }
    }

    public class PDFInteger : Element
    {
        public readonly int Content;

        public PDFInteger(int content)
        {
            Content = content;
        }

        public override float ReadNumber()
        {
            return Content;
        }

        public static explicit operator int(PDFInteger value)
        {
            return value.Content;
        }

        public static explicit operator PDFInteger(int value)
        {
            return new PDFInteger(value);
        }

        public override string ToString()
        {
            return Content.ToString(CultureInfo.InvariantCulture);
        }
    }

    public class PDFReal : Element
    {
        public readonly float Content;

        public PDFReal(double content)
        {
            Content = (float)content;
        }

        public override float ReadNumber()
        {
            return Content;
        }

        public override string ToString()
        {
            return Content.ToString(CultureInfo.InvariantCulture);
        }
    }

    public class PDFBoolean : Element
    {
        public readonly bool Content;

        public PDFBoolean(bool content)
        {
            Content = content;
        }

        public override string ToString()
        {
            return Content ? "true" : "false";
        }
    }

    /// <summary>
    /// A name, such as /Type; the content excludes the slash
    /// </summary>
    public class PDFName : Element
    {
        public readonly string Content;

        public PDFName(string content)
        {
            Content = content;
        }

        public override string ToString()
        {
            return Content;
        }
    }

    /// <summary>
    /// A string, literal or hexadecimal, holding one byte in each char
    /// </summary>
    public class PDFString : Element
    {
        public string Content;
        public readonly bool IsHex;

        public PDFString(string content, bool isHex = false)
        {
            Content = content;
            IsHex = isHex;
        }

        public override string ToString()
        {
            return Content;
        }
    }

    public class PDFNull : Element
    {
        public override string ToString()
        {
            return "null";
        }
    }

    /// <summary>
    /// A comment (the text after %), also used to mark the end of the data
    /// </summary>
    public class PDFComment : Element
    {
        public readonly string Content;

        public PDFComment(string content)
        {
            Content = content;
        }

        public override string ToString()
        {
            return "%" + Content;
        }
    }

    /// <summary>
    /// A keyword or operator which is not a value, such as obj, R or a content stream operator
    /// </summary>
    public class PDFToken : Element
    {
        public readonly string Content;

        public PDFToken(string content)
        {
            Content = content;
        }

        public override string ToString()
        {
            return Content;
        }
    }
}
