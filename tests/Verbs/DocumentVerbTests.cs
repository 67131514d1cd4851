/*
 * Runs document-level verbs against the shared application. They cover saving and reopening, the
 * older format, worksheets, the discard setting, quitting with unsaved changes, switching and
 * closing documents, exports, image import and printing. Most tests start with
 * VerbTestSupport.NewDocument, add a square with AddSquare and write files to the fixture's
 * folder. ModalDialogs.Answer passes the dialogs raised during Quit and Close to a callback.
 * Printing is driven by invoking PrintDocument's protected event methods through reflection,
 * because no printer is used.
 */
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Splash.Functions;
using Xunit;

namespace Splash.Tests
{
    [Collection("App")]
    public class DocumentVerbTests
    {
        private readonly AppFixture m_Fixture;

        public DocumentVerbTests(AppFixture fixture)
        {
            m_Fixture = fixture;
        }

        [Fact]
        public void SaveAndReopenKeepsTheShapes()
        {
            Document document = VerbTestSupport.NewDocument();
            VerbTestSupport.AddSquare(10, -50, 20);
            document.Filename = Path.Combine(m_Fixture.Folder, "saved.splash");
            VerbTestSupport.Perform(Codes.Save);
            // Saving clears Changed and puts the file name into the editor's title.
            Assert.False(document.Changed);
            Assert.Contains("saved", m_Fixture.Editor.Text);

            // The reopened file must be a new Document instance. Unlike a worksheet, it is not
            // flagged against saving over its file.
            Assert.True(m_Fixture.Root.OpenFile(document.Filename, true, false));
            Document opened = Globals.Root.CurrentDocument;
            Assert.NotSame(document, opened);
            PolyPath shape = Assert.IsType<PolyPath>(opened.Page(0).Shapes.Single());
            // The square was added with side 20, so its width must still be 20 to two decimal
            // places.
            Assert.Equal(20, shape.Bounds.Width, 2);
            Assert.False(opened.NoSaveOverOriginalFile);
        }

        [Fact]
        public void SplashTwoFileHasTheOldVersionAndReopens()
        {
            Document document = VerbTestSupport.NewDocument();
            VerbTestSupport.AddSquare(0, -20, 10);
            document.Filename = Path.Combine(m_Fixture.Folder, "old.splash");
            // Save(true) writes the older format, shown by the file reader's version being
            // LASTVERSION2.
            document.Save(true);
            using (DataReader reader = new DataReader(document.Filename, FileMarkers.Document))
                Assert.Equal(DataUtilities.LASTVERSION2, reader.Version);
            Assert.Single(Document.FromFile(document.Filename).Page(0).Shapes);
        }

        [Fact]
        public void WorksheetIsNotSavedOverByPlainSave()
        {
            VerbTestSupport.NewDocument();
            string file = Path.Combine(m_Fixture.Folder, "sheet.splat");
            // A blank document saved under a .splat name opens as a worksheet, with both flags
            // set.
            new Document(false).SaveFile(file);
            Assert.True(m_Fixture.Root.OpenFile(file, false, false));
            Assert.True(Globals.Root.CurrentDocument.NoSaveOverOriginalFile);
            Assert.True(Globals.Root.CurrentDocument.DerivedFromWorksheet);
        }

        [Fact]
        public void DiscardSettingDecidesWhetherChangesAreSaved()
        {
            Document document = VerbTestSupport.NewDocument();
            VerbTestSupport.AddSquare(0, -20, 10);
            document.Filename = Path.Combine(m_Fixture.Folder, "discard.splash");
            Config settings = document.GetCreateUserSettings();
            settings.Write(Config.Save_Discard, (int)Config.DiscardOptions.Discard);
            // CurrentConfig is rebuilt after each write so the new Save_Discard value takes effect
            // in the checks that follow.
            Globals.Root.CurrentConfig = Globals.Root.GenerateAppliedConfig(Globals.Root.User, document);
            // With Discard, the check succeeds without writing the file.
            Assert.True(m_Fixture.Editor.CheckDiscard(document));
            Assert.False(File.Exists(document.Filename));

            settings.Write(Config.Save_Discard, (int)Config.DiscardOptions.Save);
            Globals.Root.CurrentConfig = Globals.Root.GenerateAppliedConfig(Globals.Root.User, document);
            // With Save, the same kind of check writes the file and clears Changed.
            Assert.True(m_Fixture.Editor.CheckDiscardCurrent(false));
            Assert.True(File.Exists(document.Filename));
            Assert.False(document.Changed);
        }

        [Fact]
        public void ClosingAsksAboutEachChangedDocumentOnceAndCancelKeepsTheProgramOpen()
        {
            // Existing documents are marked saved so that only the two changed ones below raise
            // questions.
            m_Fixture.MarkDocumentsSaved();
            VerbTestSupport.NewDocument();
            VerbTestSupport.AddSquare(0, -20, 10);
            Globals.Root.AddNewDocument(new Document(false));
            VerbTestSupport.AddSquare(0, -20, 10);
            int asked = 0;
            void Answer(Form box)
            {
                // Odd-numbered questions get No and even ones Cancel. During Quit, question 1 is
                // No and question 2 is Cancel, which stops the quit. Closing the editor then asks
                // again: question 3 is No and question 4 is Cancel.
                string text = ++asked % 2 == 1 ? "No" : "Cancel";
                box.Controls.OfType<Button>().Single(button => button.Text == text).PerformClick();
            }
            ModalDialogs.Answer(() => VerbTestSupport.Perform(Codes.Quit), Answer);
            Assert.Equal(2, asked); // the current document by Quit, the other on closing
            ModalDialogs.Answer(() => m_Fixture.Editor.Close(), Answer);
            Assert.Equal(4, asked);
            Assert.True(m_Fixture.Editor.Visible);
            // Marks the documents saved again so later tests are not asked about them.
            m_Fixture.MarkDocumentsSaved();
        }

        [Fact]
        public void SeveralDocumentsCanBeIteratedAndClosed()
        {
            Document first = VerbTestSupport.NewDocument();
            Document second = new Document(false);
            Globals.Root.AddNewDocument(second);
            // With two documents, Next moves from the second to the first and Previous moves back.
            // After one is closed, NextDocument no longer applies.
            VerbTestSupport.Perform(Codes.NextDocument);
            Assert.Same(first, Globals.Root.CurrentDocument);
            VerbTestSupport.Perform(Codes.PreviousDocument);
            Assert.Same(second, Globals.Root.CurrentDocument);
            VerbTestSupport.Perform(Codes.CloseDocument);
            Assert.Same(first, Globals.Root.CurrentDocument);
            Assert.False(Verb.Find(Codes.NextDocument).IsApplicable());
        }

        [Fact]
        public void ExportsPageAsImageSvgAndDocument()
        {
            Document document = VerbTestSupport.NewDocument();
            VerbTestSupport.AddSquare(10, -50, 20);
            string png = Path.Combine(m_Fixture.Folder, "page.png");
            ExportImage.Export(Globals.Root.CurrentPage, png, System.Drawing.Imaging.ImageFormat.Png);
            using (System.Drawing.Image image = System.Drawing.Image.FromFile(png))
                Assert.Equal(Globals.Root.CurrentPage.PixelSize(ExportImage.DPI), image.Size);

            string svg = Path.Combine(m_Fixture.Folder, "page.svg");
            ExportSVG.Export(Globals.Root.CurrentPage, svg);
            System.Xml.Linq.XDocument xml = System.Xml.Linq.XDocument.Load(svg);
            // The SVG width is given in millimetres, expected to be 210mm for this document's
            // page, and at least one path must be drawn.
            Assert.Equal("210mm", xml.Root.Attribute("width").Value);
            Assert.Contains(xml.Descendants(), element => element.Name.LocalName == "path");

            string single = Path.Combine(m_Fixture.Folder, "page.splash");
            // A second page is added so the export is shown to take only the page it is given.
            VerbTestSupport.Perform(Codes.PageInsertAfter);
            ExportPageAsDocument.Export(document, document.Page(0), single);
            Document exported = Document.FromFile(single);
            Assert.Equal(1, exported.Count);
            Assert.Single(exported.Page(0).Shapes);
        }

        [Fact]
        public void ImportedImageIsDrawnOnThePage()
        {
            VerbTestSupport.NewDocument();
            using (System.Drawing.Bitmap red = new System.Drawing.Bitmap(40, 20))
            using (MemoryStream stream = new MemoryStream())
            {
                using (System.Drawing.Graphics graphics = System.Drawing.Graphics.FromImage(red))
                    graphics.Clear(System.Drawing.Color.Red);
                red.Save(stream, System.Drawing.Imaging.ImageFormat.Png);
                stream.Position = 0;
                m_Fixture.View.ImportImage(stream);
            }
            // The imported image is left as the page's only selected shape.
            System.Drawing.RectangleF bounds = Globals.Root.CurrentPage.SelectedShapes.Single().Bounds;
            using (System.Drawing.Bitmap page = (System.Drawing.Bitmap)m_Fixture.View.CreateImage(false, false, false))
            {
                float scale = m_Fixture.View.PixelsPerUnit;
                System.Drawing.RectangleF area = Globals.Root.CurrentPage.Bounds;
                // Converts the image's centre from page units to a pixel of the rendered page:
                // subtract the page origin, then multiply by PixelsPerUnit.
                System.Drawing.Color centre = page.GetPixel((int)((bounds.X + bounds.Width / 2 - area.X) * scale), (int)((bounds.Y + bounds.Height / 2 - area.Y) * scale));
                Assert.Equal(System.Drawing.Color.Red.ToArgb(), centre.ToArgb());
            }
        }

        [Fact]
        public void PrintingDrawsEachPageInTurn()
        {
            Document document = VerbTestSupport.NewDocument();
            VerbTestSupport.AddSquare(10, -50, 20);
            VerbTestSupport.Perform(Codes.PageInsertAfter);
            // no printer here, so the print document's events are raised as printing would
            using (System.Drawing.Printing.PrintDocument print = PrintDocument.CreatePrintDocument(document))
            using (System.Drawing.Bitmap paper = new System.Drawing.Bitmap(850, 1100))
            using (System.Drawing.Graphics graphics = System.Drawing.Graphics.FromImage(paper))
            {
                System.Reflection.BindingFlags flags = System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance;
                // OnBeginPrint is raised once before any page, as a real print job would do.
                typeof(System.Drawing.Printing.PrintDocument).GetMethod("OnBeginPrint", flags).Invoke(print, new object[] { new System.Drawing.Printing.PrintEventArgs() });
                System.Drawing.Rectangle margins = new System.Drawing.Rectangle(50, 50, 750, 1000);
                bool[] more = new bool[2];
                for (int page = 0; page < 2; page++)
                {
                    // Each page gets fresh event arguments, with margins 50 pixels in on an
                    // 850×1100 sheet. HasMorePages must be true after the first of two pages and
                    // false after the second.
                    System.Drawing.Printing.PrintPageEventArgs args = new System.Drawing.Printing.PrintPageEventArgs(graphics, margins, new System.Drawing.Rectangle(0, 0, 850, 1100), null);
                    typeof(System.Drawing.Printing.PrintDocument).GetMethod("OnPrintPage", flags).Invoke(print, new object[] { args });
                    more[page] = args.HasMorePages;
                }
                Assert.Equal(new[] { true, false }, more);
                // The pixel at (400, 500) must differ from transparent black, showing something
                // was drawn onto the bitmap.
                Assert.NotEqual(System.Drawing.Color.FromArgb(0, 0, 0, 0).ToArgb(), paper.GetPixel(400, 500).ToArgb());
            }
        }
    }
}
