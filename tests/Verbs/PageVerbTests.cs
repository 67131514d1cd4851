/*
 * Exercises the page verbs against a fresh document: adding, duplicating, moving, deleting and
 * clearing pages, grid and paper choices, rotation and page size. Each test calls VerbTestSupport
 * to reset the document and perform verbs as the user would. The tests then check the page list,
 * the current page and the undo history. Some tests also render a page's paper into a bitmap and
 * count the coloured pixels. Dialog-driven verbs are answered through the form's own controls
 * while the modal form is open.
 */
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Splash.Functions;
using Xunit;

namespace Splash.Tests
{
    /// <summary>
    /// Tests in an xUnit collection run one after another and share its fixture, which matters here
    /// because every test replaces the one global current document.
    /// </summary>
    [Collection("App")]
    public class PageVerbTests
    {
        /// <summary>
        /// Used only by the grid test, which needs the fixture's view to place the origin with the
        /// mouse.
        /// </summary>
        private readonly AppFixture m_Fixture;

        public PageVerbTests(AppFixture fixture)
        {
            m_Fixture = fixture;
        }

        [Fact]
        public void PagesAreAddedDuplicatedMovedDeletedAndUndone()
        {
            Document document = VerbTestSupport.NewDocument();
            Page first = document.Page(0);
            // The square gives the first page a shape, so the duplicate can be checked for a copy
            // of it.
            VerbTestSupport.AddSquare(0, -20, 10);
            VerbTestSupport.Perform(Codes.PageDuplicate);
            Assert.Equal(2, document.Count);
            Assert.Equal(1, Globals.Root.CurrentPageIndex);
            Assert.Single(document.Page(1).Shapes);
            // The duplicate holds its own shape object rather than sharing the first page's.
            Assert.NotSame(first.Shapes.Single(), document.Page(1).Shapes.Single());

            VerbTestSupport.Perform(Codes.PageInsertBefore);
            Assert.Equal(3, document.Count);
            Assert.True(Globals.Root.CurrentPage.IsEmpty);
            VerbTestSupport.Perform(Codes.PageMoveUp);
            Assert.Equal(0, Globals.Root.CurrentPageIndex);
            // Order is now new page, first, duplicate, because the inserted blank page moved above
            // the first page and stayed current.
            Assert.Same(first, document.Page(1));

            VerbTestSupport.Perform(Codes.PageDelete);
            Assert.Equal(2, document.Count);
            // Deleting the current page at index 0 leaves the first page current.
            Assert.Same(first, Globals.Root.CurrentPage);
            VerbTestSupport.Perform(Codes.Undo);
            Assert.Equal(3, document.Count);
            Assert.Same(first, document.Page(1));
            Globals.Root.CurrentPageIndex = 2;
            VerbTestSupport.Perform(Codes.PageInsertAfter);
            VerbTestSupport.Perform(Codes.Undo);
            // Undoing the insertion after the last page leaves the current page on one that still
            // exists, the duplicate at index 2.
            Assert.Same(document.Page(2), Globals.Root.CurrentPage);
        }

        [Fact]
        public void PageMovedDownGoesOnePlaceAndUndoRestoresTheOrder()
        {
            Document document = VerbTestSupport.NewDocument();
            VerbTestSupport.Perform(Codes.PageInsertAfter);
            VerbTestSupport.Perform(Codes.PageInsertAfter);
            Page[] pages = { document.Page(0), document.Page(1), document.Page(2) };
            Globals.Root.CurrentPageIndex = 0;
            VerbTestSupport.Perform(Codes.PageMoveDown);
            // From index 0, one move down swaps the first two pages and leaves the third alone.
            Assert.Equal(new[] { pages[1], pages[0], pages[2] }, Enumerable.Range(0, 3).Select(document.Page));
            VerbTestSupport.Perform(Codes.PageMoveDown); // from the second-last page
            // The current page follows the moved page, so the second move takes it from index 1 to
            // the end.
            Assert.Equal(new[] { pages[1], pages[2], pages[0] }, Enumerable.Range(0, document.Count).Select(document.Page));
            Assert.Same(pages[0], Globals.Root.CurrentPage);
            VerbTestSupport.Perform(Codes.Undo);
            VerbTestSupport.Perform(Codes.Undo);
            // Two undos reverse both moves and restore the captured order.
            Assert.Equal(pages, Enumerable.Range(0, document.Count).Select(document.Page));
        }

        [Fact]
        public void GridIsDrawnOnEverySideOfAnOriginSetMidPage()
        {
            // Snapping is turned off so the click at 55 isn't pulled to the 10 mm grid.
            VerbTestSupport.NewDocument().SnapMode = Shape.SnapModes.Off;
            VerbTestSupport.Perform(Codes.PageGrid10);
            EditableView view = m_Fixture.View;
            view.StartSetOrigin();
            Point client = Geometry.ToPoint(view.DataToClient(new PointF(55, -55)));
            // A full left click, down then up, at the client point converted from data units fixes
            // the origin.
            view.MouseDownAt(client, MouseButtons.Left, 1);
            view.MouseUpAt(client, MouseButtons.Left);
            Page page = Globals.Root.CurrentPage;
            Assert.Equal(55, page.Paper.Origin.X, 0);
            Assert.Equal(55, page.Paper.Origin.Y, 0);
            using (Bitmap bitmap = new Bitmap(200, 200))
            using (Graphics graphics = Graphics.FromImage(bitmap))
            {
                graphics.Clear(Color.White);
                graphics.ScaleTransform(4, 4);
                // With GDI+'s default prepend order, the shift is in page units after the 4×
                // scale. The 200-pixel bitmap therefore shows data x 0 to 50 and y -50 to 0, at 4
                // pixels per unit.
                graphics.TranslateTransform(0, 50); // the page's top left 50 mm, above and left of the origin
                using (NetCanvas canvas = new NetCanvas(graphics))
                    page.Paper.Draw(canvas, page, 4);
                // A single full-width one-pixel line would give only 200 inked pixels. More than
                // 400 out of 40,000 needs several grid lines in this area.
                Assert.True(Enumerable.Range(0, 200 * 200).Count(index => bitmap.GetPixel(index % 200, index / 200).ToArgb() != Color.White.ToArgb()) > 400);
            }
        }

        [Fact]
        public void IsometricPaperIsDrawnWithinThePage()
        {
            VerbTestSupport.NewDocument();
            VerbTestSupport.PerformAnswering<frmPaper>(Codes.EditPaper, form =>
            {
                // The combo box lists localized names, so the item is found by the same "Paper_"
                // string key the form would show.
                form.cmbPaper.SelectedIndex = form.cmbPaper.Items.IndexOf(Strings.Item("Paper_" + Paper.Papers.Isometric));
                form.btnOK.PerformClick();
            });
            Page page = Globals.Root.CurrentPage;
            using (Bitmap bitmap = new Bitmap(100, 100))
            using (Graphics graphics = Graphics.FromImage(bitmap))
            {
                graphics.Clear(Color.White);
                graphics.TranslateTransform(0, 50); // the bottom edge of the page across the middle
                using (NetCanvas canvas = new NetCanvas(graphics))
                    page.Paper.Draw(canvas, page, 1);
                bool Ink(int index) => bitmap.GetPixel(index % 100, index / 100).ToArgb() != Color.White.ToArgb();
                // Indices below 100 × 49 are rows 0 to 48, above the page's bottom edge at row 50.
                Assert.Contains(Enumerable.Range(0, 100 * 49), Ink);
                // Rows 49 and 50 are left unchecked as a margin around the edge; rows 51 to 99
                // must stay white.
                Assert.DoesNotContain(Enumerable.Range(100 * 51, 100 * 49), Ink); // nothing below the page
            }
        }

        [Fact]
        public void NextPageOnlyAddsAPageAfterOneInUse()
        {
            Document document = VerbTestSupport.NewDocument();
            // On a single empty page the verb isn't offered.
            Assert.False(Verb.Find(Codes.PageNext).IsApplicable());
            VerbTestSupport.AddSquare(0, -20, 10);
            // Once the page holds a shape, the same verb adds a second page and moves to it.
            VerbTestSupport.Perform(Codes.PageNext);
            Assert.Equal(2, document.Count);
            Assert.Equal(1, Globals.Root.CurrentPageIndex);
            VerbTestSupport.Perform(Codes.PagePrevious);
            Assert.Equal(0, Globals.Root.CurrentPageIndex);
        }

        [Fact]
        public void ClearGridPaperAndRotateChangeThePage()
        {
            Document document = VerbTestSupport.NewDocument();
            VerbTestSupport.AddSquare(0, -20, 10);
            VerbTestSupport.Perform(Codes.PageGrid5);
            // The grid verb also switches the paper to square, with a 5 mm step.
            Assert.Equal(Paper.Papers.Square, Globals.Root.CurrentPage.Paper.PaperType);
            Assert.Equal(5, Globals.Root.CurrentPage.Paper.XInterval);

            VerbTestSupport.PerformAnswering<frmPaper>(Codes.EditPaper, form =>
            {
                form.cmbPaper.SelectedIndex = form.cmbPaper.Items.IndexOf(Strings.Item("Paper_" + Paper.Papers.Isometric));
                form.btnOK.PerformClick();
            });
            Assert.Equal(Paper.Papers.Isometric, Globals.Root.CurrentPage.Paper.PaperType);

            float width = Globals.Root.CurrentPage.PhysicalSize.Width;
            VerbTestSupport.Perform(Codes.RotatePageRight);
            // Rotating right swaps the dimensions; compared to 2 decimal places.
            Assert.Equal(width, Globals.Root.CurrentPage.PhysicalSize.Height, 2);

            VerbTestSupport.Perform(Codes.PageClear);
            Assert.True(Globals.Root.CurrentPage.IsEmpty);
            VerbTestSupport.Perform(Codes.Undo);
            // Undoing the clear brings back the one square.
            Assert.Single(Globals.Root.CurrentPage.Shapes);
        }

        [Fact]
        public void RotatingThePageTurnsItsPixelsWithItAndUndoTurnsThemBack()
        {
            VerbTestSupport.NewDocument();
            // Placed near the top left of the page, since its data Y of -270 is well up from the
            // bottom edge at 0.
            VerbTestSupport.AddSquare(10, -270, 30);
            VerbTestSupport.Perform(Codes.MoveToPixels);
            Page page = Globals.Root.CurrentPage;
            Size portrait = page.Pixels.Size;
            VerbTestSupport.Perform(Codes.RotatePageRight);
            // The page's pixel layer turns with the page, so its width and height swap.
            Assert.Equal(new Size(portrait.Height, portrait.Width), page.Pixels.Size);
            PointF corner = page.PixelCoordinate(new PointF(240, -186)); // the top left of the square, now in the top right of the page
            // Sampling one pixel in from the corner avoids the square's boundary; a non-zero alpha
            // shows the square's pixels were carried to the new spot.
            Assert.NotEqual(0, page.Pixels.GetPixel((int)corner.X + 1, (int)corner.Y + 1).A);
            VerbTestSupport.Perform(Codes.Undo);
            // Undo turns the pixel layer back to its portrait size.
            Assert.Equal(portrait, page.Pixels.Size);
        }

        [Fact]
        public void PageSizeDialogSetsEveryPage()
        {
            Document document = VerbTestSupport.NewDocument();
            VerbTestSupport.Perform(Codes.PageInsertAfter);
            VerbTestSupport.PerformAnswering<frmPageSize>(Codes.PageSize, form =>
            {
                form.cmbSize.SelectedIndex = 0; // A3
                form.chkLandscape.Checked = true;
                form.btnOK.PerformClick();
            });
            // Both pages, not just the current one, become 420 × 297 in landscape.
            Assert.All(document.Pages, page => Assert.Equal(new System.Drawing.SizeF(420, 297), page.PhysicalSize));
            VerbTestSupport.Perform(Codes.Undo);
            // A single undo returns every page to A4.
            Assert.All(document.Pages, page => Assert.Equal(Page.A4, page.PhysicalSize));
        }

        [Fact]
        public void CancelledPageSizeChangesNothing()
        {
            Document document = VerbTestSupport.NewDocument();
            VerbTestSupport.PerformAnswering<frmPageSize>(Codes.PageSize, form =>
            {
                form.cmbSize.SelectedIndex = 0;
                form.CancelButton.PerformClick();
            });
            Assert.Equal(Page.A4, document.Page(0).PhysicalSize);
            // Cancelling must leave no undo entry behind as well as the size unchanged.
            Assert.Empty(document.UndoTransactions);
        }
    }
}
