/*
 * Checks the verbs that act on selected shapes: nudging, z-order, deletion, grouping, flipping,
 * alignment and texture fill. Each test builds squares with VerbTestSupport.AddSquare, which
 * selects the square just added. It then performs verbs through the support class and checks
 * bounds, page order and selection. Expected values follow from the squares' known corners and
 * sizes.
 */
using System.Drawing;
using System.Linq;
using Splash.Functions;
using Xunit;

namespace Splash.Tests
{
    [Collection("App")]
    public class ShapeVerbTests
    {
        public ShapeVerbTests(AppFixture fixture)
        { }

        [Fact]
        public void NudgeMovesByTheGridStepAndUndoRestores()
        {
            VerbTestSupport.NewDocument();
            PolyPath shape = VerbTestSupport.AddSquare(10, -50, 20);
            Assert.False(Globals.Root.CurrentPage.Paper.HasGrid);
            // With no grid the step is 1 mm, so x goes from 10 to 11.
            VerbTestSupport.Perform(Codes.NudgeRight); // 1 mm without a grid
            Assert.Equal(11, shape.Bounds.X);
            VerbTestSupport.Perform(Codes.PageGrid5);
            // The square is selected again before nudging on the 5 mm grid.
            Globals.Root.CurrentPage.SelectOnly(shape);
            VerbTestSupport.Perform(Codes.NudgeRight);
            VerbTestSupport.Perform(Codes.NudgeUp);
            // One grid step each way: x from 11 to 16, and y from -50 to -55, since up lowers y.
            Assert.Equal(new PointF(16, -55), shape.Bounds.Location);
            VerbTestSupport.Perform(Codes.Undo);
            // Only the last nudge, upward, is undone, so x stays at 16.
            Assert.Equal(new PointF(16, -50), shape.Bounds.Location);
        }

        [Fact]
        public void ZOrderDeleteAndUndo()
        {
            VerbTestSupport.NewDocument();
            PolyPath back = VerbTestSupport.AddSquare(0, -20, 10);
            PolyPath front = VerbTestSupport.AddSquare(5, -20, 10);
            Globals.Root.CurrentPage.SelectOnly(back);
            // The square added first is behind; bringing it to the front makes it the last shape
            // in the page list.
            VerbTestSupport.Perform(Codes.BringFront);
            Assert.Same(back, Globals.Root.CurrentPage.Shapes.Last());
            VerbTestSupport.Perform(Codes.Delete);
            Assert.Same(front, Globals.Root.CurrentPage.Shapes.Single());
            VerbTestSupport.Perform(Codes.Undo);
            Assert.Equal(2, Globals.Root.CurrentPage.Shapes.Count());
            // After the undo, Delete and DoubleClick are reported not applicable.
            Assert.False(Verb.Find(Codes.Delete).IsApplicable());
            Assert.False(Verb.Find(Codes.DoubleClick).IsApplicable());
        }

        [Fact]
        public void GroupAndUngroupKeepTheShapesAndTheirOrder()
        {
            VerbTestSupport.NewDocument();
            Page page = Globals.Root.CurrentPage;
            PolyPath first = VerbTestSupport.AddSquare(0, -20, 10);
            PolyPath second = VerbTestSupport.AddSquare(30, -20, 10);
            PolyPath third = VerbTestSupport.AddSquare(60, -20, 10);
            page.SelectOnly(new Shape[] { first, third });
            VerbTestSupport.Perform(Codes.Group);
            Group group = Assert.IsType<Group>(page.SelectedShapes.Single());
            // The group replaces the two shapes in the page list and comes after the second
            // square.
            Assert.Equal(new Shape[] { second, group }, page.Shapes);
            // Bounds cover from the first square's left at 0 to the third's right at 70.
            Assert.Equal(new RectangleF(0, -20, 70, 10), group.Bounds);
            VerbTestSupport.Perform(Codes.FlipHorizontal);
            // Flipping mirrors within the group's 0 to 70 span, so the first square, at 0 to 10,
            // ends up at 60 to 70.
            Assert.Equal(60, first.Bounds.Left, 2);

            VerbTestSupport.Perform(Codes.Ungroup);
            // Ungrouping puts the members back in their own order, after the second square.
            Assert.Equal(new Shape[] { second, first, third }, page.Shapes);
            Assert.Equal(2, page.SelectedCount);
            Assert.False(Verb.Find(Codes.Ungroup).IsApplicable());
        }

        [Fact]
        public void AlignmentLinesUpTheSelection()
        {
            VerbTestSupport.NewDocument();
            PolyPath first = VerbTestSupport.AddSquare(0, -40, 10);
            PolyPath second = VerbTestSupport.AddSquare(30, -20, 20);
            Globals.Root.CurrentPage.SelectAll();
            VerbTestSupport.Perform(Codes.AlignTop);
            // Top alignment moves the second square up to the first square's top at -40, the
            // smaller y.
            Assert.Equal(-40, second.Bounds.Top, 2);
            VerbTestSupport.Perform(Codes.EqualiseWidth);
            // The second square takes the first's width of 10.
            Assert.Equal(10, second.Bounds.Width, 2);
            // With two shapes selected, spreading is not offered.
            Assert.False(Verb.Find(Codes.SpreadHorizontal).IsApplicable());
        }

        [Fact]
        public void TextureChosenInTheDialogFillsTheShape()
        {
            Document document = VerbTestSupport.NewDocument();
            Bitmap red = new Bitmap(4, 4);
            using (Graphics graphics = Graphics.FromImage(red))
                graphics.Clear(Color.Red);
            // A 4 × 4 red image is added to the document's shared resources, so it is the first
            // entry the texture dialog lists.
            SharedImage texture = document.AddSharedResource(new SharedImage(new MemoryImage(red)));
            PolyPath shape = VerbTestSupport.AddSquare(0, -20, 10);
            VerbTestSupport.PerformAnswering<frmTexture>(Codes.Texture, form =>
            {
                form.lstTextures.Items[0].Selected = true;
                form.btnOK.PerformClick();
            });
            Assert.Same(texture, shape.FillStyle.Texture);
            using (Bitmap bitmap = new Bitmap(10, 10))
            using (Graphics graphics = Graphics.FromImage(bitmap))
            {
                // Shifting by 20 brings the square, at y -20 to -10 and x 0 to 10, into the 10 ×
                // 10 bitmap.
                graphics.TranslateTransform(0, 20);
                using (NetCanvas canvas = new NetCanvas(graphics))
                    shape.Draw(canvas, 1, 1, null, InvalidationBuffer.Base);
                // Pixel (5, 5) lies inside the square, so the red texture must show there.
                Assert.Equal(Color.Red.ToArgb(), bitmap.GetPixel(5, 5).ToArgb());
            }
        }
    }
}
