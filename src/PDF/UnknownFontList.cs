/*
 * Maps each PDF font to its identification record and tracks which fonts still need identifying. A
 * font is queued only when samples were collected for it and it has not been processed.
 * ProcessLackingSamples marks fonts with no samples as NoMatch, so they don't stay NotDone.
 */
using System.Collections.Generic;
using System.Linq;
using Splash.PDF.Fonts;

// ReSharper disable once CheckNamespace
namespace Splash.PDF
{
    public class UnknownFontList : Dictionary<PDFFont, FontIdentificationPDF>
    {
        public IEnumerable<FontIdentificationPDF> NeedingIdentification =>
            Values.Where(fi => fi.Samples.Any() && fi.Quality == FontIdentificationPDF.Qualities.NotDone);

        public void ProcessLackingSamples()
        {
            foreach (FontIdentificationPDF fi in Values)
            {
                if (fi.Quality == FontIdentificationPDF.Qualities.NotDone && !fi.Samples.Any())
                    fi.Quality = FontIdentificationPDF.Qualities.NoMatch; // no tools to identify
            }
        }
    }
}
