/*
 * Drives PDF import end to end: WriteFile builds small PDFs with PdfBuilder from content-stream
 * strings sharing one resource dictionary, Import turns a file into a Splash document and makes it
 * current, and Equivalent finds the Splash shape a PDFFragment stands for. The tests then use the
 * import verbs (finalise, decompose, reload, guess grid), the Open verb through its file dialog
 * and wizard, the PDF palettes and the password prompt. Dialogs are answered by Windows Forms
 * timers or callbacks that poll the open forms while the code under test waits.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Splash.Functions;
using Splash.PDF;
using Xunit;

namespace Splash.Tests
{
    /// <summary>
    /// In the xUnit collection App, the tests share the AppFixture, whose Folder holds the written
    /// files and whose Editor shows the palettes.
    /// </summary>
    [Collection("App")]
    public class PDFImportTests
    {
        private readonly AppFixture m_Fixture;
        /// <summary>A blue line, the text Hello and an image (at 140,10 to 180,40 in points)</summary>
        private const string FIRST = "0 0 1 RG 2 w 20 20 m 120 20 l S 0 g BT /F1 12 Tf 20 60 Td (Hello) Tj ET q 40 0 0 30 140 10 cm /Im1 Do Q";
        private const string SECOND = "1 0 0 rg 10 10 50 30 re f";

        public PDFImportTests(AppFixture fixture)
        {
            m_Fixture = fixture;
        }

        /// <summary>
        /// Writes a PDF whose pages have the given contents, encrypted with password when one is
        /// given, and returns its path; the F2 Widths array repeats 500 forty times because codes
        /// 72 to 111 are 40 codes.
        /// </summary>
        private string WriteFile(string name, string password = null, params string[] pages)
        {
            // the image follows the catalog, the page tree and the content and dictionary of each page; in F2 the characters H to o
            // are each 500 units wide
            string f2 = "<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica /FirstChar 72 /LastChar 111 /Widths [" + string.Join(" ", Enumerable.Repeat(500, 40)) + "] >>";
            // The image's object number follows the pages: the catalog and page tree take 1 and 2
            // and each page two more, so with two pages the image is 3 + 2 x 2 = 7, which the
            // stream added next must receive.
            PdfBuilder pdf = PdfBuilder.Pages($"<< /Font << /F1 << /Type /Font /Subtype /Type1 /BaseFont /Helvetica >> /F2 {f2} >> /XObject << /Im1 {3 + 2 * pages.Length} 0 R >> >>", pages);
            pdf.AddStream("/Type /XObject /Subtype /Image /Width 2 /Height 1 /ColorSpace /DeviceRGB /BitsPerComponent 8", "\x00\xff\x00\xff\xff\x00");
            string file = Path.Combine(m_Fixture.Folder, name);
            File.WriteAllBytes(file, pdf.Build(password));
            return file;
        }

        /// <summary>The document of the whole PDF, made current</summary>
        private static Document Import(string file)
        {
            // The reader is disposed once CreateDocument has returned; the document is set as
            // current because the tests then perform verbs without naming a document.
            using (PDFReader reader = PDFImport.OpenFile(file))
            {
                Document document = PDFImport.CreateDocument(reader, null);
                Globals.Root.CurrentDocument = document;
                return document;
            }
        }

        /// <summary>
        /// The Splash equivalent of the first fragment whose equivalent is a T, or null when none
        /// is, since OfType drops both other types and nulls.
        /// </summary>
        private static T Equivalent<T>(Page page) where T : Shape
            => page.Shapes.OfType<PDFFragment>().Select(fragment => fragment.SplashEquivalent).OfType<T>().FirstOrDefault();

        [Fact]
        public void ImportedPagesBecomeEditableShapesWhenFinalised()
        {
            Document document = Import(WriteFile("two.pdf", null, FIRST, SECOND));
            Assert.Equal(2, document.Count);
            Assert.True(Activities.IsPDFImport);
            Line line = Equivalent<Line>(document.Page(0));
            Assert.NotNull(line);
            // The PDF line runs from x 20 to 120, 100 points, which at 0.3528 (25.4 / 72,
            // millimetres per point) is 35.28; the last argument compares to one decimal place.
            Assert.Equal(100 * 0.3528f, Geometry.DistanceBetween(line.Vertices[0], line.Vertices[1]), 1);
            Assert.NotNull(Equivalent<ImportedImage>(document.Page(0)));
            Assert.Contains("Hello", Equivalent<TextLine>(document.Page(0)).LabelText);
            Assert.NotNull(Equivalent<RectangleShape>(document.Page(1)));
            // PDF export is not offered while the import is still open.
            Assert.False(Verb.Find(Codes.ExportPDF).IsApplicable());

            // Finalising ends the import mode and puts the fragments' equivalents on the page in
            // their place, which the checks below and the save and reopen confirm.
            VerbTestSupport.Perform(Codes.FinalisePDFImport);
            Assert.False(Activities.IsPDFImport);
            Page first = document.Page(0);
            Assert.DoesNotContain(first.Shapes, shape => shape is PDFFragment);
            Assert.Single(first.Shapes.OfType<Line>());
            Assert.Single(first.Shapes.OfType<ImageShape>());
            Assert.Contains(first.Shapes.OfType<TextLine>(), text => text.LabelText.Contains("Hello"));

            string saved = Path.Combine(m_Fixture.Folder, "imported.splash");
            document.SaveFile(saved);
            Document opened = Document.FromFile(saved);
            Assert.Equal(2, opened.Count);
            Assert.Single(opened.Page(0).Shapes.OfType<Line>());
            Assert.Single(opened.Page(1).Shapes.OfType<RectangleShape>());

            // with 2 points of character spacing, Hel in F2 at 12 points advances 3 x 6 + 3 x 2, where the rest of the word goes
            Document spaced = Import(WriteFile("spaced.pdf", null, "BT /F2 12 Tf 2 Tc 20 60 Td (Hel) Tj 24 0 Td (lo) Tj ET"));
            Assert.Equal("Hello", Equivalent<TextLine>(spaced.Page(0))?.LabelText);
        }

        /// <summary>Opens the file through the Open verb, answering the file dialog; answer is given the wizard which it opens</summary>
        private static void OpenThroughTheWizard(string file, Action<frmWizard> answer)
        {
            // The timer polls the open forms every 50 ms for a visible one with an Open button,
            // the file dialog; it types the path into the editable combo box (the one not a
            // drop-down list), clicks Open and disposes itself so it acts once.
            Timer chooser = new Timer { Interval = 50 };
            chooser.Tick += (sender, e) =>
            {
                Form open = Application.OpenForms.Cast<Form>().FirstOrDefault(form => form.Visible && form.Controls.OfType<Button>().Any(button => button.Text == "Open"));
                if (open == null)
                    return;
                chooser.Dispose();
                open.Controls.OfType<ComboBox>().First(box => box.DropDownStyle != ComboBoxStyle.DropDownList).Text = file;
                open.Controls.OfType<Button>().First(button => button.Text == "Open").PerformClick();
            };
            chooser.Start();
            StartPageTests.Answering(() => VerbTestSupport.Perform(Codes.Open), answer);
        }

        [Fact]
        public void OpeningAPDFGoesThroughTheWizardToItsPages()
        {
            string file = WriteFile("wizard.pdf", null, FIRST, SECOND);
            Document before = VerbTestSupport.NewDocument();
            OpenThroughTheWizard(file, wizard =>
            {
                // Next is clicked whenever enabled until the wizard closes with a result; DoEvents
                // lets the wizard's work and each click be processed, and the 30 second limit
                // keeps a stuck wizard from hanging the test.
                DateTime limit = DateTime.Now.AddSeconds(30);
                while (wizard.DialogResult == DialogResult.None && DateTime.Now < limit)
                {
                    Application.DoEvents();
                    if (wizard.btnNext.Enabled)
                        wizard.btnNext.PerformClick();
                }
            });
            Document document = Globals.Root.CurrentDocument;
            Assert.NotSame(before, document);
            Assert.Equal(2, document.Count);
            Assert.NotNull(Equivalent<Line>(document.Page(0)));
        }

        [Fact]
        public void AFileWhichCannotBeReadIsReportedAtTheUsersRequest()
        {
            string file = Path.Combine(m_Fixture.Folder, "broken.pdf");
            File.WriteAllText(file, "not a PDF");
            Form report = null;
            OpenThroughTheWizard(file, wizard =>
            {
                // The wizard shows lblSendError once reading fails; after waiting up to 30 seconds
                // for it, btnFile is clicked and the form it opens is kept and closed with OK, so
                // its type can be checked afterwards.
                Label sendError = ModalDialogs.Find<Label>(wizard, "lblSendError");
                for (DateTime limit = DateTime.Now.AddSeconds(30); !sendError.Visible && DateTime.Now < limit; )
                    Application.DoEvents();
                ModalDialogs.Answer(ModalDialogs.Find<Button>(wizard, "btnFile").PerformClick, form =>
                {
                    report = form;
                    ModalDialogs.Click(form, "OK");
                });
            });
            Assert.IsType<frmErrorReport>(report);
        }

        [Fact]
        public void DecomposedPiecesFinaliseIntoShapes()
        {
            // a filled rectangle and a line across it, drawn within one saved state, come as a single fragment
            Document document = Import(WriteFile("paths.pdf", null, "q 1 0 0 rg 10 10 100 50 re f 0 0 1 RG 10 10 m 110 60 l S Q"));
            Page page = document.Page(0);
            // Single requires exactly one decomposable fragment holding both the rectangle and the
            // line; decomposing it replaces it with one fragment for each.
            PDFFragment whole = page.Shapes.OfType<PDFFragment>().Single(fragment => fragment.Decomposable);
            page.SelectOnly(whole);
            VerbTestSupport.Perform(Codes.DecomposePDFObject);
            Assert.DoesNotContain(whole, page.Shapes);
            Assert.Equal(2, page.Shapes.OfType<PDFFragment>().Count());
            Assert.Single(page.Shapes.OfType<PDFFragment>(), fragment => fragment.SplashEquivalent is RectangleShape);
            Assert.Single(page.Shapes.OfType<PDFFragment>(), fragment => fragment.SplashEquivalent is Line);

            VerbTestSupport.Perform(Codes.FinalisePDFImport);
            Assert.Single(page.Shapes.OfType<RectangleShape>());
            Assert.Single(page.Shapes.OfType<Line>());
        }

        [Fact]
        public void OutlineJoinsTheFillOfItsOwnPath()
        {
            // a white background, then a red square filled and outlined (in the default black)
            Document document = Import(WriteFile("outline.pdf", null, "1 g 0 0 m 200 0 l 200 100 l 0 100 l h f 1 0 0 rg 10 10 m 40 10 l 40 40 l 10 40 l h f 10 10 m 40 10 l 40 40 l 10 40 l h S"));
            // The fill colour tells the polygons apart: the red square has green 0, the white
            // background green 255; the square takes the following outline's black stroke, while
            // the background, with no outline of its own, keeps a fully transparent line.
            IrregularPolygon[] polygons = document.Page(0).Shapes.OfType<PDFFragment>().Select(fragment => fragment.SplashEquivalent).OfType<IrregularPolygon>().ToArray();
            Assert.Equal(System.Drawing.Color.Black.ToArgb(), polygons.Single(polygon => polygon.FillStyle.Colour.G == 0).LineStyle.Colour.ToArgb());
            Assert.Equal(0, polygons.Single(polygon => polygon.FillStyle.Colour.G == 255).LineStyle.Colour.A);

            // finalised, the outline is drawn by the square alone, not also into the page's background, where it would stay behind
            // when the square is moved
            VerbTestSupport.Perform(Codes.FinalisePDFImport);
            // Any background image is scanned pixel by pixel, the flat index split into x = index
            // % width and y = index / width, looking for a pixel dark enough to be the black
            // outline.
            Bitmap background = (Bitmap)document.Page(0).BackgroundImage?.GetNetImage();
            Assert.True(background == null || !Enumerable.Range(0, background.Width * background.Height).Any(index => background.GetPixel(index % background.Width, index / background.Width).GetBrightness() < 0.2f));
        }

        [Fact]
        public void GhostscriptTextBlockFinalises()
        {
            // two lines of text in one block, in a subset of Times-Roman embedded by ghostscript, convert to a group of text lines
            Document document = Import(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "PDF", "TwoLines.pdf"));
            // The block imports as one fragment whose equivalent is a Group, which finalising
            // turns into the two text lines in this order.
            Assert.IsType<Group>(Equivalent<Shape>(document.Page(0)));
            VerbTestSupport.Perform(Codes.FinalisePDFImport);
            Assert.False(Activities.IsPDFImport);
            Assert.Equal(new[] { "First line of text", "Second line here" }, document.Page(0).Shapes.OfType<TextLine>().Select(text => text.LabelText));

            // the same font program without an encoding of its own (in its Top DICT, the operator Encoding, 16, giving the offset
            // 225, made UniqueID, 13), in a font dictionary without /Encoding: the codes are read in the standard encoding
            byte[] program;
            // The embedded font program is taken from font resource R7 of the sample's first page,
            // after Prepare has run on the font.
            using (PDFReader reader = PDFImport.OpenFile(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "PDF", "TwoLines.pdf")))
            {
                var font = (Splash.PDF.Fonts.PDFFont)reader.Root.LinearPages[0].Resources.LookUpResourceName(ResourceDictionary.LookupTypes.Font, "R7").Actualise();
                font.Prepare();
                program = font.Descriptor.StreamData;
            }
            // Decoding through ISO-8859-1 maps each byte to one character, so the string index
            // found is also the byte index, and the byte two past it is the operator overwritten.
            program[System.Text.Encoding.GetEncoding("iso-8859-1").GetString(program).IndexOf("\xf7u\x10", StringComparison.Ordinal) + 2] = 13;
            // A one-page PDF whose font 5 is a Type1 font without /Encoding, with descriptor 6 and
            // the changed program as FontFile3 stream 7, numbered in the order they are added.
            PdfBuilder pdf = PdfBuilder.Pages("<< /Font << /F1 5 0 R >> >>", "BT /F1 24 Tf 10 60 Td (First) Tj ET");
            pdf.Add("<< /Type /Font /Subtype /Type1 /BaseFont /FSTHEX+Times-Roman /FirstChar 32 /LastChar 120 /FontDescriptor 6 0 R >>");
            pdf.Add("<< /Type /FontDescriptor /FontName /FSTHEX+Times-Roman /Flags 4 /FontBBox [0 -14 546 683] /ItalicAngle 0 /Ascent 683 /Descent -14 /StemV 81 /FontFile3 7 0 R >>");
            pdf.AddStream("/Subtype /Type1C", program);
            string file = Path.Combine(m_Fixture.Folder, "standard.pdf");
            File.WriteAllBytes(file, pdf.Build());
            Assert.Equal("First", Equivalent<TextLine>(Import(file).Page(0))?.LabelText);
        }

        [Fact]
        public void PDFVerbsAreOfferedInPalettesDuringAnImport()
        {
            Import(WriteFile("palettes.pdf", null, SECOND));
            // The contents of the two PDF palettes; the visibility of their Parent controls shows
            // whether the palettes are on screen.
            Control main = m_Fixture.Editor.PaletteContent("PDF.Main"), grid = m_Fixture.Editor.PaletteContent("PDF.Grid");
            Assert.True(main.Parent.Visible && grid.Parent.Visible);
            // The main palette's buttons, then the grid palette's, in the order their Controls
            // collections hold them.
            Assert.Equal(new[] { "btnDecomposePDFObject", "btnFinalisePDFImport", "btnReloadPDFPage", "btnGuessPDFGrid" }, main.Controls.Cast<Control>().Concat(grid.Controls.Cast<Control>()).Select(button => button.Name));
            ((Button)main.Controls["btnFinalisePDFImport"]).PerformClick();
            Assert.False(Activities.IsPDFImport);
            Assert.False(main.Parent.Visible || grid.Parent.Visible);
        }

        [Fact]
        public void PasswordIsAskedUntilRightOrCancelled()
        {
            string file = WriteFile("locked.pdf", "secret", SECOND);
            // the answers typed in turn (null: Cancel)
            var answers = new System.Collections.Generic.Queue<string>(new[] { "wrong", "secret", null });
            using (Timer timer = new Timer { Interval = 50 })
            {
                // On each tick while frmPDFPassword is visible, the next answer is typed and OK
                // clicked, or Cancel for null; the Windows Forms timer fires through the message
                // loop, which keeps running while OpenFile asks.
                timer.Tick += (s, e) =>
                {
                    frmPDFPassword form = Application.OpenForms.OfType<frmPDFPassword>().FirstOrDefault(f => f.Visible);
                    if (form == null)
                        return;
                    string answer = answers.Dequeue();
                    form.Controls["txtPassword"].Text = answer ?? "";
                    ((Button)form.Controls[answer == null ? "btnCancel" : "btnOK"]).PerformClick();
                };
                timer.Start();
                // The wrong answer brings the form back and the second opens the file, leaving one
                // answer; the next open is cancelled with it and gives null.
                using (PDFReader reader = PDFImport.OpenFile(file))
                    Assert.Single(reader.Root.LinearPages);
                Assert.Single(answers);
                Assert.Null(PDFImport.OpenFile(file));
                Assert.Empty(answers);
            }
        }

        [Fact]
        public void GridIsGuessedFromTheLinesAndThePageReloads()
        {
            // vertical lines every 20 points from 10, horizontal lines every 20 points from 10
            string lines = "0 G 0.5 w " + string.Join(" ", Enumerable.Range(0, 5).Select(i => $"{10 + i * 20} 10 m {10 + i * 20} 90 l S {10} {10 + i * 20} m 190 {10 + i * 20} l S"));
            Document document = Import(WriteFile("grid.pdf", null, lines));
            Page page = document.Page(0);
            VerbTestSupport.Perform(Codes.GuessPDFGrid);
            // 20 points at 0.35278 mm each is about 7.056, compared to two decimal places.
            Assert.Equal(20 * 0.35278f, page.Paper.X, 2);
            Assert.Equal(20 * 0.35278f, page.Paper.Y, 2);
            Assert.True(page.Paper.HasGrid);

            // After one shape is deleted, reloading the page from the PDF brings the shape count
            // back to what it was.
            int shapes = page.Shapes.Count();
            page.Delete(page.Shapes.First(), null);
            VerbTestSupport.Perform(Codes.ReloadPDFPage);
            Assert.Equal(shapes, page.Shapes.Count());
        }
    }
}
