/*
 * Exports a two-page Splash document to PDF, reads the file back with the program's own PDFReader
 * and checks pixels of each rendered page. CreateDocument builds the same pages for both tests,
 * and Render pairs a page's bitmap with a lookup from Splash page coordinates to pixels, which
 * IsDark then classes. One test exports every page, the other only the second.
 */
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using Splash.Functions;
using Splash.PDF;
using Xunit;

namespace Splash.Tests
{
    /// <summary>
    /// In the xUnit collection App, these tests run apart from the others of that collection and
    /// receive its shared AppFixture, whose Folder takes the written files.
    /// </summary>
    [Collection("App")]
    public class PDFExportTests
    {
        private readonly AppFixture m_Fixture;

        public PDFExportTests(AppFixture fixture)
        {
            m_Fixture = fixture;
        }

        private static void Add(Page page, Shape shape)
        {
            page.AddNew(shape, null);
        }

        /// <summary>A document of two pages: the first with a line, a red rectangle, a circle, a text line and a green image; the second with a blue rectangle</summary>
        private static Document CreateDocument()
        {
            Document document = VerbTestSupport.NewDocument();
            Page first = document.Page(0);
            Add(first, new Line(new PointF(10, -20), new PointF(100, -20)));
            RectangleShape red = new RectangleShape(new RectangleF(10, -80, 40, 30));
            red.FillStyle.Colour = Color.Red;
            red.FillStyle.Pattern = Shape.FillStyleC.Patterns.Solid;
            Add(first, red);
            Add(first, new Circle(new PointF(150, -60), 20));
            TextLine text = new TextLine(new PointF(10, -150), true);
            ((RichTextEngine)text.Text).SetText("Hello");
            text.TextStyle.Size = 36;
            Add(first, text);
            Bitmap green = new Bitmap(4, 4);
            using (Graphics gr = Graphics.FromImage(green))
                gr.Clear(Color.Lime);
            Add(first, new ImageShape(document.AddSharedBitmapFromMemoryImage(new MemoryImage(green)), new RectangleF(120, -150, 40, 30)));
            // Page(1) below is the page this verb inserts; its blue rectangle sits where the first
            // page's red one does, so one point tells the two pages apart.
            VerbTestSupport.Perform(Codes.PageInsertAfter);
            RectangleShape blue = new RectangleShape(new RectangleF(10, -80, 40, 30));
            blue.FillStyle.Colour = Color.Blue;
            blue.FillStyle.Pattern = Shape.FillStyleC.Patterns.Solid;
            Add(document.Page(1), blue);
            return document;
        }

        /// <summary>The PDF page drawn by the program's own reader, and the function giving its pixel at a point of the Splash page</summary>
        private static (Bitmap, System.Func<float, float, Color>) Render(Splash.PDF.Page pdfPage, Page page)
        {
            Bitmap bitmap;
            using (RenderProcessor processor = RenderProcessor.ForPageIntoBitmap(pdfPage))
                bitmap = (Bitmap)processor.Execute(CancellationToken.None);
            // Pixels per unit of physical width; x is shifted by the margin and y by the margin
            // plus the page height, so y = 0 falls at the foot of the page area and y =
            // -Size.Height at its top.
            float scale = bitmap.Width / page.PhysicalSize.Width;
            return (bitmap, (x, y) => bitmap.GetPixel((int)((page.Margin + x) * scale), (int)((page.Margin + page.Size.Height + y) * scale)));
        }

        private static bool IsDark(Color colour) => colour.R < 100 && colour.G < 100 && colour.B < 100;

        [Fact]
        public void ExportedDocumentHoldsEachPageWithItsShapes()
        {
            Document document = CreateDocument();
            string file = Path.Combine(m_Fixture.Folder, "export.pdf");
            ExportPDF.Export(document.Pages, file);
            using (PDFReader reader = new PDFReader(file))
            {
                reader.ReadPDFFile();
                Assert.Equal(2, reader.Root.LinearPages.Count);
                var (bitmap, at) = Render(reader.Root.LinearPages[0], document.Page(0));
                using (bitmap)
                {
                    Assert.True(IsDark(at(50, -20)), "line");
                    Color rectangle = at(30, -65);
                    Assert.True(rectangle.R > 200 && rectangle.G < 60, "rectangle");
                    // The circle of radius 20 about (150, -60) is outlined but not filled, so its
                    // edge at x 170 is dark and its centre is not; the other sampled points lie on
                    // the line, inside the rectangle and inside the image.
                    Assert.True(IsDark(at(170, -60)) && !IsDark(at(150, -60)), "circle");
                    Color image = at(140, -135);
                    Assert.True(image.G > 200 && image.R < 60, "image");
                    // No single pixel of the text must be dark, so the 50 x 15 area from the
                    // text's point is sampled every half unit, and more than 20 dark samples count
                    // as drawn text.
                    int text = 0;
                    for (float x = 10; x < 60; x += 0.5f)
                        for (float y = -150; y < -135; y += 0.5f)
                            if (IsDark(at(x, y)))
                                text++;
                    Assert.True(text > 20, "text");
                }
                (bitmap, at) = Render(reader.Root.LinearPages[1], document.Page(1));
                using (bitmap)
                    Assert.True(at(30, -65).B > 200, "second page");
            }
        }

        [Fact]
        public void PageExportWritesOnlyThatPage()
        {
            Document document = CreateDocument();
            string file = Path.Combine(m_Fixture.Folder, "page.pdf");
            // With only the second page passed, the file must hold exactly one page, which Single
            // checks, and that page must be the blue one.
            ExportPDF.Export(new[] { document.Page(1) }, file);
            using (PDFReader reader = new PDFReader(file))
            {
                reader.ReadPDFFile();
                var (bitmap, at) = Render(reader.Root.LinearPages.Single(), document.Page(1));
                using (bitmap)
                    Assert.True(at(30, -65).B > 200);
            }
        }
    }
}
