using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Splash.PDF;

namespace Splash.Functions
{
    /// <summary>
    /// Ends the import of the PDF pages of the current document: on each page the shapes converted from the PDF fragments are placed
    /// in place of the fragments (as the Destination of each fragment says), and what stays as the PDF draws it becomes the background image
    /// </summary>
    internal class FinalisePDF : Verb
    {
        /// <summary>How the converted shapes are placed on the page</summary>
        public enum Visibilities
        {
            /// <summary>Shown, and protected as any shape of the page</summary>
            Visible,
            /// <summary>Shown, and left open for typing and creating within (answer boxes)</summary>
            ForTyping,
            /// <summary>Not shown, but still there to snap to</summary>
            Invisible
        }

        public override void Trigger(ClickPosition.Sources source, EditableView pnlView, Transaction transaction)
        {
            pnlView?.ConcludeOngoing(false);
            Document document = Action.CurrentDocument;
            PDFImport.IdentifyFonts(PDFImport.Fonts);
            foreach (PageWithPDF page in document.Pages.OfType<PageWithPDF>().Where(page => page.FromPDFPage != null).ToList())
                FinalisePage(page, document, transaction);
            Globals.Notify(Globals.Notifications.RefreshPDFImport);
        }

        private static void FinalisePage(PageWithPDF page, Document document, Transaction transaction)
        {
            transaction.Edit(page);
            List<PDFFragment> fragments = page.Shapes.OfType<PDFFragment>().ToList();
            foreach (PDFFragment fragment in fragments)
                fragment.FindFontsNeedingIdentification(PDFImport.Fonts).ToList();

            // a fragment eliminated by a merge is drawn by the fragment into which it was merged (and, like it, is not drawn before finalising)
            List<PDFFragment> background = fragments.Where(fragment => fragment.Destination == PDFFragment.Destinations.Background || !fragment.UseSplash && fragment.Destination != PDFFragment.Destinations.UserHidden
                && !(fragment.Destination == PDFFragment.Destinations.Splash && fragment.Quality == PDFFragment.ConversionQualities.Eliminated)).ToList();
            if (background.Any())
            {
                using (SplashRenderProcessor processor = SplashRenderProcessor.ForPageIntoBitmap(page.FromPDFPage))
                {
                    foreach (PDFFragment fragment in background)
                        fragment.ExecuteOn(processor);
                    page.BackgroundImage = document.AddSharedBitmapFromMemoryImage(new MemoryImage(processor.FinalisePDFConversion()));
                }
            }

            foreach (PDFFragment fragment in fragments)
            {
                page.Delete(fragment, transaction);
                if (!fragment.UseSplash && fragment.Destination != PDFFragment.Destinations.AnswerBox && fragment.Destination != PDFFragment.Destinations.WithSnapping)
                    continue;
                fragment.ApplyColourMapToEquivalent();
                switch (fragment.Destination)
                {
                    case PDFFragment.Destinations.AnswerBox:
                        fragment.PlaceEquivalentOnPage(page, Visibilities.ForTyping);
                        break;
                    case PDFFragment.Destinations.WithSnapping:
                        fragment.PlaceEquivalentOnPage(page, Visibilities.Invisible);
                        break;
                    default:
                        fragment.PlaceEquivalentOnPage(page, Visibilities.Visible);
                        break;
                }
            }
            page.PDFFinalised();
        }

        public override bool IsApplicable2(EditableView pnlView) => Activities.IsPDFImport;

        public override bool AutoRefreshAfterTrigger => true;
    }

    /// <summary>
    /// Sets the grid of the current page to match the lines drawn by its PDF: the spacing is the commonest gap between neighbouring
    /// horizontal (for Y) and vertical (for X) lines, and the grid passes through the first of them
    /// </summary>
    internal class GuessGridFromPDF : Verb
    {
        /// <summary>Positions are compared rounded to this (mm)</summary>
        private const float RESOLUTION = 0.1f;
        /// <summary>Gaps smaller than this (mm) are not taken as grid spacing</summary>
        private const float MINIMUMSPACING = 2;

        public override void Trigger(ClickPosition.Sources source, EditableView pnlView, Transaction transaction)
        {
            PageWithPDF page = (PageWithPDF)Action.CurrentPage;
            List<float> verticals = new List<float>(), horizontals = new List<float>();
            // the flat list of the fragments includes their equivalent shapes
            List<Shape> shapes = Shape.FlattenList(page.Shapes.OfType<PDFFragment>().Cast<Shape>().ToList(), Shape.FlatListPurpose.DiagnosticAll);
            foreach (Lined lined in shapes.OfType<Lined>().Distinct())
            {
                for (int index = 0; index + 1 < lined.Vertices.Count; index++)
                    AddLine(lined.Vertices[index], lined.Vertices[index + 1], verticals, horizontals);
                if (lined is RectangleShape && lined.Vertices.Count == 4)
                    AddLine(lined.Vertices[3], lined.Vertices[0], verticals, horizontals);
            }
            float? x = CommonestGap(verticals), y = CommonestGap(horizontals);
            if (x == null && y == null)
            {
                PlatformUtilities.Message(Strings.Item("PDF_Grid_NotFound"));
                return;
            }
            transaction.Edit(page);
            Paper paper = Paper.CreateNew(Paper.Papers.Square, page.Paper);
            paper.SetIntervals(x ?? y.Value, y ?? x.Value, 0);
            // the grid is drawn from the origin across the page (rightwards and upwards), so the origin is the first line within one step of the bottom left
            paper.Origin = new PointF(x == null ? 0 : Modulo(verticals.Min(), paper.X), y == null ? 0 : Modulo(-horizontals.Max(), paper.Y));
            paper.GridVisible = true;
            page.Paper = paper;
            page.NotifySettingsChanged(Shape.EnvironmentChanges.Paper);
        }

        private static float Modulo(float value, float step) => (value % step + step) % step;

        private static void AddLine(PointF A, PointF B, List<float> verticals, List<float> horizontals)
        {
            if (Math.Abs(A.X - B.X) < RESOLUTION && Math.Abs(A.Y - B.Y) > RESOLUTION)
                verticals.Add(A.X);
            else if (Math.Abs(A.Y - B.Y) < RESOLUTION && Math.Abs(A.X - B.X) > RESOLUTION)
                horizontals.Add(A.Y);
        }

        /// <summary>The commonest gap (to within RESOLUTION) between neighbouring positions, if it occurs at least twice; null if none does</summary>
        private static float? CommonestGap(List<float> positions)
        {
            List<float> sorted = new List<float>();
            foreach (float position in positions.OrderBy(position => position))
                if (!sorted.Any() || position - sorted.Last() >= RESOLUTION)
                    sorted.Add(position);
            var gaps = sorted.Zip(sorted.Skip(1), (a, b) => b - a).Where(gap => gap >= MINIMUMSPACING).GroupBy(gap => Math.Round(gap / RESOLUTION)).OrderByDescending(group => group.Count()).FirstOrDefault();
            if (gaps == null || gaps.Count() < 2)
                return null;
            return gaps.Average();
        }

        public override bool IsApplicable2(EditableView pnlView) => (Action.CurrentPage as PageWithPDF)?.FromPDFPage != null;
    }

    /// <summary>
    /// Discards the conversion of the current page and converts its PDF page again (as when it was imported)
    /// </summary>
    internal class ReloadPDFPage : Verb
    {
        public override void Trigger(ClickPosition.Sources source, EditableView pnlView, Transaction transaction)
        {
            PageWithPDF page = (PageWithPDF)Action.CurrentPage;
            transaction.Edit(page);
            foreach (Shape shape in page.Shapes.ToList())
                page.Delete(shape, transaction);
            page.ColourMapping = new ColourMap();
            PDFImport.ConvertPage(page, Action.CurrentDocument, transaction);
        }

        public override bool IsApplicable2(EditableView pnlView) => (Action.CurrentPage as PageWithPDF)?.FromPDFPage != null;

        public override bool AutoRefreshAfterTrigger => true;
    }
}
