using System;
using System.Collections.Generic;

namespace Splash.PDF.Fonts
{
    /// <summary>
    /// Represents a CIDFont0.
    /// </summary>
    public class CIDFont0 : CIDDescendantFont
    {
        /// <summary>
        /// The CFF data conatined within the embedded font data
        /// </summary>
        private CFFProgram CFFData;

        /// <summary>
        /// Does ths call to the base constructor.
        /// </summary>
        /// <param name="rawContent">The dictionary that contains the data for this font.</param>
        /// <param name="source">The PDF Reader that contains the content stream that references this font. This may not be the same reader that created this font.</param>
        public CIDFont0(Dictionary<string, Element> rawContent, Reader source) : base(rawContent, source)
        {
        }

        /// <summary>
        /// Parses the contained CFF data in order to get the glyph naming. IDs are matches to their containing CIDEncoding.
        /// </summary>
        protected override void DoPrepare()
        {
            base.DoPrepare();
            CFFData = new CFFProgram(EmbeddedData);
            CFFData.UseCIDCharsetLogic = true;
            CFFData.Parse();
        }

        /// <summary>
        /// Creates the encoding values that refer the CIDs to the original CFFs names.
        /// </summary>
        /// <param name="parentEncoding"></param>
        public void PrepareMapping(CIDEncoding parentEncoding)
        {
            var enc = new NameEncoding();
            foreach (var CharNames in CFFData.GetCharNameLookup())
            {
                //// Skip unnamed glyphs (0)
                if (CharNames.Value == 0)
                {
                    continue;
                }
                var cid = Int32.Parse(CharNames.Key);
                enc.Add(parentEncoding.ReverseCharCodeFromCID(cid), CharNames.Key);
            }
            //// GlyphName 0 is .notdef, it's normal for it not to be provided
            enc.Add(0, ".notdef");

            Encoding = enc;
        }

        /// <summary>
        /// Returns the underlying CFF data. If the provided encoding changes after this, this will NOT take this change into consideration.
        /// This does not create a Windows compatible font due to the nature of CFF fonts.
        /// </summary>
        /// <param name="nameToUse"></param>
        /// <param name="PDFContainer">The container in which this is being used</param>
        /// <param name="PDFEncoding">Only used for Type1 fonts, this returns the underlying CFFFont.</param>
        /// <returns>The underlying CFF data. This is NOT a Windows compatible font.</returns>
        protected override TTF CreateWindowsCompatibleTTF(NameEncoding PDFEncoding, string nameToUse, PDFFont PDFContainer)
        {
            return new TTF(CFFData, (NameEncoding)Encoding, nameToUse, this);
        }

        /// <summary>
        /// Provides the function with the width values from the W array in the dictionary, if it exists.
        /// </summary>
        /// <param name="function">The function to provide with the widths. Usage: function(intCharCode, float width)</param>
        public override void IterateProvidedWidths(Action<int, float> function)
        {
            if (!ContainsKey("W"))
            {
                return;
            }

            var widths = (PDFArray)this["W"];
            var i = 0;
            while (i < widths.Length)
            {
                var start = ((PDFInteger)widths[i++]).Content;

                //// Array format, document claims this is the first width, and the next string of numbers are the widths for all subsequent glyphs.
                if (widths[i] is PDFArray arr)
                {
                    foreach (var width in arr.ToFloatArray())
                    {
                        function(start++, width);
                    }
                    //// We reached the end of the array
                    i++;
                }
                //// Single format, this means all glyphs between the current value (inclusive) and next value (inclusive) will have the following value as a width
                else if (widths[i] is PDFInteger)
                {
                    var end = ((PDFInteger)widths[i++]).Content;
                    var width = widths[i++].ReadNumber();
                    //// CIDs are limited to the range 0 to 65535, so no glyph can exist beyond that
                    var last = Math.Min(end, (int)ushort.MaxValue);
                    for (var j = start; j <= last; j++)
                    {
                        function(j, width);
                    }
                }
                else
                {
                    throw new Exception("Invalid W field in CIDFont0");
                }
            }
        }
    }
}
