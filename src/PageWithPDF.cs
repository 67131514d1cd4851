/*
 * Extends a Page with a link to a source PDF page and a colour map used while that PDF content is
 * turned into page content. During each draw pass, if FromPDFPage is still set, a
 * SplashRenderProcessor is built for the canvas and kept in PDFRenderer while the base drawing
 * runs. It is then disposed and cleared. PDFFinalised drops the PDF data and may hide the grid.
 * Cloning copies the colour map and the PDF page link.
 */
namespace Splash
{
    public sealed class PageWithPDF : Page
    {
        public PageWithPDF() : base()
        {
            // New pages start on plain paper with the default grid colour.
            Paper = Paper.CreateNew(Paper.Papers.Plain, null);
            Paper.GridColour = Paper.DEFAULTGRIDCOLOUR;
        }

        public override Datum CreateInstance()
        {
            return new PageWithPDF();
        }

        #region Conversion of page to vector graphics

        internal bool PDFGridVisible;
        internal PDF.SplashRenderProcessor PDFRenderer;
        internal PDF.Page FromPDFPage;
        internal PDF.ColourMap ColourMapping = new PDF.ColourMap();
        internal bool SplashifyFailed = false;

        public void PDFFinalised()
        {
            ColourMapping = null;
            FromPDFPage = null;
            // The grid is hidden only when PDFGridVisible is false and the page actually has
            // paper; pages with no paper are left untouched.
            if(!PDFGridVisible && Paper.PaperType != Paper.Papers.NoPaper)
                Paper.GridVisible = false;
            DiscardThumbnail();
        }
        #endregion

        #region Shape rendering
        public override void DrawPermittedAreaShapes(Canvas gr, float scale, float coordScale)
        {
            if(FromPDFPage != null)
                PDFRenderer = PDF.SplashRenderProcessor.ForPageIntoCanvas(this, gr);

            // Tells the renderer that this pass draws permitted areas; if no PDF page is attached,
            // there is no renderer and the flag is skipped.
            if(PDFRenderer != null)
                PDFRenderer.RenderPermittedAreas = true;

            base.DrawPermittedAreaShapes(gr, scale, coordScale);

            if(PDFRenderer != null)
                PDFRenderer.Dispose();
            // Cleared after every pass so a renderer tied to one canvas is never reused for the
            // next.
            PDFRenderer = null;
        }

        public override void DrawShapes(Canvas gr, float scale, float coordScale, StaticView view, bool omitMeasures = false, InvalidationBuffer buffer = InvalidationBuffer.Base)
        {
            if(FromPDFPage != null)
                PDFRenderer = PDF.SplashRenderProcessor.ForPageIntoCanvas(this, gr);

            using(new Globals.Operation("Normal render of PDF in page"))
                base.DrawShapes(gr, scale, coordScale, view, omitMeasures, buffer);

            if(PDFRenderer != null)
                PDFRenderer.Dispose();
            PDFRenderer = null;
        }
        #endregion

        #region SELECTED drawing
        public override void DrawSelected(Canvas gr, StaticView view, float scale, float coordScale, bool print)
        {
            // Create PDF renderer if required
            if(!print && FromPDFPage != null)
                PDFRenderer = PDF.SplashRenderProcessor.ForPageIntoCanvas(this, gr);

            // When printing, no renderer is created, so PDFRenderer stays null for this pass.
            using(new Globals.Operation("Selected render of PDF in page"))
                base.DrawSelected(gr, view, scale, coordScale, print);

            if(PDFRenderer != null)
                PDFRenderer.Dispose();
            PDFRenderer = null;
        }
        #endregion

        #region Copying and cloning
        public override void CopyFrom(Datum other, CopyDepth depth, Mapping mapID)
        {
            base.CopyFrom(other, depth, mapID);
            PageWithPDF o = (PageWithPDF)other;
            // The colour map is cloned, while FromPDFPage is assigned directly rather than cloned.
            ColourMapping = o?.ColourMapping?.Clone();
            FromPDFPage = o.FromPDFPage;
        }

        public override Datum Clone(Mapping mapID)
        {
            if(mapID == null)
            {
                mapID = Mapping.Ignore;
            }
            PageWithPDF n = new PageWithPDF();
            // The new page is registered under this page's ID before copying, so the copy can map
            // references back to it.
            mapID.Add(ID, n);
            n.CopyFrom(this, CopyDepth.Duplicate, mapID);
            return n;
        }
        #endregion
    }
}
