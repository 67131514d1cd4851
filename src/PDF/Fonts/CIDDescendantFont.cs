using System;
using System.Collections.Generic;

namespace Splash.PDF.Fonts
{
    /// <summary>
    /// The base type for fonts that are utilised as descendants of a Type0 font.
    /// </summary>
    public abstract class CIDDescendantFont : PDFFont
    {
        /// <summary>
        /// The Type0 font that this font is a child of.
        /// </summary>
        public Type0Font Parent;

        /// <summary>
        /// Does ths call to the base constructor.
        /// </summary>
        /// <param name="rawContent">The dictionary that contains the data for this font.</param>
        /// <param name="source">The PDF Reader that contains the content stream that references this font. This may not be the same reader that created this font.</param>
        protected CIDDescendantFont(Dictionary<string, Element> rawContent, Reader source) : base(rawContent, source)
        {
        }

        /// <summary>
        /// Requires a parent to be present.
        /// </summary>
        protected override void DoPrepare()
        {
            base.DoPrepare();
            if (Parent == null)
            {
                throw new Exception("CIDDescendantFont Parent is null");
            }
        }

        /// <summary>
        /// Returns the unicode value for the given character.
        /// This is a function of the parent font, so we only get the result from our parent.
        /// </summary>
        public override char ToUnicode(char c)
        {
            return Parent.ToUnicode(c);
        }

        /// <summary>
        /// Determines whether the given character has a unicode mapping.
        /// This is determined by tracking if any Unicode value is pointed to by more than one glyph when the ToUnicode mapping is constructed.
        /// This is a function of the parent font, so we only get the result from our parent.
        /// </summary>
        public override bool HasMeaningfulUnicodeMapping => Parent.HasMeaningfulUnicodeMapping;
    }
}
