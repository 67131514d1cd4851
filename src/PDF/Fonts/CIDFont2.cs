using System;
using System.Collections.Generic;

namespace Splash.PDF.Fonts
{
    /// <summary>
    /// Represents a CIDFont2.
    /// Because we always write TrueType fonts with the (3,0) bitflag, we do not need to explicitly construct the cmap, but we do need to swap the encoding to an Identity.
    /// </summary>
    public class CIDFont2 : CIDDescendantFont
    {
        /// <summary>
        /// Used to control access to the TrueType font embedded within.
        /// </summary>
        private TTF OriginalTTFData;

        /// <summary>
        /// Does ths call to the base constructor.
        /// </summary>
        /// <param name="rawContent">The dictionary that contains the data for this font.</param>
        /// <param name="source">The PDF Reader that contains the content stream that references this font. This may not be the same reader that created this font.</param>
        public CIDFont2(Dictionary<string, Element> rawContent, Reader source) : base(rawContent, source)
        {
        }

        /// <summary>
        /// Parses the contained TrueType data in order to get the glyph naming even though we shouldn't really need it. IDs are matches to their containing CIDEncoding.
        /// If the optional CIDToGIDMap is present, it is used to swap the positioning of the glyphs before parsing into a CIDEncoding.
        /// The original embedded file will be saved as the original file.
        /// </summary>
        protected override void DoPrepare()
        {
            base.DoPrepare();

            int[] index = null;
            bool identity = false;
            if (ContainsKey("CIDToGIDMap"))
            {
                var dat = Contents["CIDToGIDMap"].Actualise();
                if (dat is PDFStream stream)
                {
                    var parsed = stream.GetByteContents();
                    index = new int[parsed.Length / 2];
                    for (var i = 0; i + 1 < parsed.Length; i += 2)
                    {
                        var val = (parsed[i] << 8) + parsed[i + 1];
                        index[i / 2] = val;
                    }
                }
                else if ((dat as PDFName).Content != "Identity")
                {
                    throw new Exception("Named CIDToGIDMap can only be 'Identity'");
                }
                else
                {
                    identity = true;
                }
            }

            //// TTF parser will reset the index to 0 when completed, in case we have to write it back out.
            OriginalTTFData = new TTF(EmbeddedData, Parent?.ResourceName);
            OriginalTTFData.Parse();
            OriginalTTFData.GenerateCMapForCIDFont(index, identity);
            OriginalTTFData.RepairPDFTTFFont(this);
        }

        /// <summary>
        /// Ignores the encoding from the PDF, and returns the underlying TrueType font.
        /// The preparation function has guaranteed that this is mapped correctly.
        /// </summary>
        /// <param name="nameToUse"></param>
        /// <param name="PDFContainer">The container in which this is being used</param>
        /// <param name="PDFEncoding">The encoding directionary, ignored as the TrueType font does not need it.</param>
        /// <returns>The underlying TrueType font, already parsed.</returns>
        protected override TTF CreateWindowsCompatibleTTF(NameEncoding PDFEncoding, string nameToUse, PDFFont PDFContainer)
        {
            OriginalTTFData.SetName(nameToUse);
            return OriginalTTFData;
        }
    }
}
