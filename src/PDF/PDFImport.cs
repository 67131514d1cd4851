using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Text;
using System.Linq;
using System.Windows.Forms;

namespace Splash.PDF
{
    /// <summary>
    /// Reads a PDF file into a document whose pages hold the content of the PDF pages as PDF fragments, converted into shapes
    /// where that can be done well; FinalisePDF later puts the shapes in place of the fragments.  The import wizard (WizardBackFileState)
    /// opens the file with OpenFile and makes the document with CreateDocument
    /// </summary>
    internal static class PDFImport
    {
        /// <summary>
        /// The fonts met in the pages imported so far (those drawn by their own font programs, which must be matched to installed fonts)
        /// </summary>
        internal static readonly UnknownFontList Fonts = new UnknownFontList();

        /// <summary>
        /// Reads the PDF file.  If it is protected by a password, the user is asked for it (again if it is wrong); null if they cancel
        /// </summary>
        public static PDFReader OpenFile(string file, IWin32Window owner = null)
        {
            string password = "";
            bool wrong = false;
            while (true)
            {
                PDFReader reader = new PDFReader(file);
                try
                {
                    reader.ReadPDFFile(password);
                    return reader;
                }
                catch (Reader.PasswordException)
                {
                    reader.Dispose();
                    password = frmPDFPassword.Ask(owner, wrong);
                    if (password == null)
                        return null;
                    wrong = true;
                }
                catch
                {
                    reader.Dispose();
                    throw;
                }
            }
        }

        /// <summary>A document of the PDF pages whose entries in includePages are true (every page if includePages is null)</summary>
        public static Document CreateDocument(PDFReader reader, bool[] includePages)
        {
            Document document = new Document(true);
            List<Page> pages = reader.Root.LinearPages;
            for (int index = 0; index < pages.Count; index++)
            {
                if (includePages != null && !includePages[index])
                    continue;
                PageWithPDF page = new PageWithPDF { FromPDFPage = pages[index] };
                document.AddPage(page, null, -1);
                ConvertPage(page, document, null);
            }
            return document;
        }

        /// <summary>
        /// Places the content of the page's PDF page on it as PDF fragments, each with the shapes it converts to.  A fragment which
        /// converts well is shown as its shapes (its Destination is Splash); the others are shown as the PDF draws them
        /// </summary>
        public static void ConvertPage(PageWithPDF page, Document document, Transaction transaction)
        {
            SplashInitialProcessor processor = SplashInitialProcessor.InitialProcessPDF(page, Fonts);
            processor.Splashify(document, transaction ?? new Transaction());
            foreach (PDFFragment fragment in page.Shapes.OfType<PDFFragment>())
            {
                if (fragment.QualityPermitsSplashification != false)
                    fragment.Destination = PDFFragment.Destinations.Splash;
            }
            page.DiscardThumbnail();
        }

        /// <summary>
        /// Matches each font which needs it to the installed font whose glyphs measure most like its own (remembering the
        /// matches for later imports).  A font with no sample text, or which matches nothing, is shown in the default face
        /// </summary>
        public static void IdentifyFonts(UnknownFontList fonts)
        {
            fonts.ProcessLackingSamples();
            List<FontIdentificationPDF> needed = fonts.NeedingIdentification.ToList();
            if (needed.Any())
            {
                FontIdentificationWindows.EnsureCacheLoaded();
                using (PrivateFontCollection collection = new PrivateFontCollection())
                {
                    foreach (FontIdentificationPDF font in needed)
                    {
                        List<char> used = font.Samples.SelectMany(sample => sample).Where(c => !char.IsWhiteSpace(c)).Distinct().ToList();
                        font.SetTestChars(used).ToList();
                        FontIdentificationWindows best = null;
                        try
                        {
                            font.GenerateMetrics(font.TestCharacters, collection);
                            float bestDifference = float.MaxValue;
                            foreach (FontIdentificationWindows installed in FontIdentificationWindows.SystemFonts.Values.Where(f => !f.Unusable))
                            {
                                try
                                {
                                    installed.GenerateMetrics(font.TestCharacters);
                                }
                                catch (System.Exception)
                                {
                                    installed.Unusable = true;
                                    continue;
                                }
                                installed.CachedDifference = font.DifferenceTo(installed, font.TestCharacters);
                                if (installed.CachedDifference < bestDifference)
                                {
                                    bestDifference = installed.CachedDifference;
                                    best = installed;
                                }
                            }
                        }
                        catch (System.Exception ex)
                        {
                            PlatformUtilities.LogSubError("Cannot measure PDF font " + font.PDFName + ": " + ex.Message, false);
                        }
                        if (best != null)
                        {
                            font.WindowsName = best.WindowsName;
                            font.WindowsStyle = best.WindowsStyle;
                            font.Quality = FontIdentificationPDF.Qualities.OK;
                            FontIdentificationPDF.AddToList(font);
                        }
                        else
                            font.Quality = FontIdentificationPDF.Qualities.NoMatch;
                    }
                }
                FontIdentificationPDF.SaveMatches();
                FontIdentificationWindows.SaveCache();
            }
            foreach (FontIdentificationPDF font in fonts.Values.Where(f => f.WindowsName == null))
            {
                font.WindowsName = Shape.TextStyleC.DEFAULTFACE;
                font.WindowsStyle = FontStyle.Regular;
            }
        }
    }
}
