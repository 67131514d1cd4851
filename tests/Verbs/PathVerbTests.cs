/*
 * Tests the verbs that rework path shapes: turning a polygon into an editable path, adding,
 * removing, smoothing and cornering vertices, and making and removing image masks. Vertices and
 * lines are addressed through the targets a path generates. A test picks one by type and position
 * and makes it the page's selected path element, and then the verb acts on it. Undo is checked
 * after the main edits.
 */
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using Splash.Functions;
using Xunit;

namespace Splash.Tests
{
    [Collection("App")]
    public class PathVerbTests
    {
        /// <summary>A plain polygon (the program's own polygon shapes belong to the shapes palette)</summary>
        private class TestPolygon : Filled
        {
            public override Shapes ShapeCode => Shapes.IrregularPolygon;
        }

        public PathVerbTests(AppFixture fixture)
        { }

        /// <summary>
        /// Counts only vertex targets; lines and other target types are ignored.
        /// </summary>
        private static int VertexCount(PolyPath path) => path.GenerateTargets(null).Count(target => target.Type == Target.Types.Vertex);

        private static void SelectTarget(PolyPath path, Target.Types type, int index)
        {
            Globals.Root.CurrentPage.SelectOnly(path);
            Globals.Root.CurrentPage.SelectedPath = path.GenerateTargets(null).Where(target => target.Type == type).ElementAt(index);
        }

        [Fact]
        public void ConvertToPathThenEditTheVertices()
        {
            VerbTestSupport.NewDocument();
            TestPolygon triangle = new TestPolygon();
            triangle.Vertices.AddRange(new[] { new PointF(0, 0), new PointF(40, 0), new PointF(20, -30) });
            Transaction transaction = new Transaction();
            Globals.Root.CurrentPage.AddNew(triangle, transaction);
            Globals.Root.StoreNewTransaction(transaction);
            Globals.Root.CurrentPage.SelectOnly(triangle);

            VerbTestSupport.Perform(Codes.ConvertToPath);
            PolyPath path = Assert.IsType<PolyPath>(Globals.Root.CurrentPage.Shapes.Single());
            Assert.Same(path, Globals.Root.CurrentPage.SelectedShapes.Single());
            Assert.Equal(3, VertexCount(path));
            // Conversion keeps the shape's geometry, so the bounds match exactly.
            Assert.Equal(triangle.Bounds, path.Bounds);

            SelectTarget(path, Target.Types.Line, 0);
            // The selected segment is already straight, so the verb that makes it a line isn't
            // offered.
            Assert.False(Verb.Find(Codes.ConvertToLine).IsApplicable());
            VerbTestSupport.Perform(Codes.AddVertex);
            Assert.Equal(4, VertexCount(path));

            SelectTarget(path, Target.Types.Line, 0);
            VerbTestSupport.Perform(Codes.ConvertToBezier);
            // After the Bézier conversion the path still yields vertex targets, so vertex 1 can be
            // selected next.
            Assert.Contains(path.GenerateTargets(null), target => target.Type == Target.Types.Vertex);
            SelectTarget(path, Target.Types.Vertex, 1);
            VerbTestSupport.Perform(Codes.SmoothVertex);
            SelectTarget(path, Target.Types.Vertex, 1);
            VerbTestSupport.Perform(Codes.CornerVertex);
            SelectTarget(path, Target.Types.Line, 0);
            VerbTestSupport.Perform(Codes.ConvertToLine);
            // Round-tripping the segment through a curve, smoothing and cornering leaves the
            // vertex count at 4.
            Assert.Equal(4, VertexCount(path));

            SelectTarget(path, Target.Types.Vertex, 1);
            VerbTestSupport.Perform(Codes.RemoveVertex);
            Assert.Equal(3, VertexCount(path));
            // Bounds return to the triangle's, 0 to 40 across and -30 to 0 down, so the removed
            // vertex was inside them.
            Assert.Equal(new RectangleF(0, -30, 40, 30), path.Bounds);
            VerbTestSupport.Perform(Codes.Undo);
            Assert.Equal(4, VertexCount(path));
        }

        [Fact]
        public void ClosedFigureKeepsAtLeastTwoLines()
        {
            VerbTestSupport.NewDocument();
            using (GraphicsPath outline = new GraphicsPath())
            {
                outline.AddPolygon(new[] { new PointF(0, 0), new PointF(10, 0), new PointF(5, -5) });
                PolyPath path = new PolyPath(outline);
                Transaction transaction = new Transaction();
                Globals.Root.CurrentPage.AddNew(path, transaction);
                Assert.Equal(3, VertexCount(path));
                SelectTarget(path, Target.Types.Vertex, 2);
                VerbTestSupport.Perform(Codes.RemoveVertex);
                // Removing one vertex of the triangle leaves a closed figure of two vertices.
                Assert.Equal(2, VertexCount(path));
                SelectTarget(path, Target.Types.Vertex, 0);
                // At two vertices the figure would have fewer than two lines if one more were
                // removed, so the verb is refused.
                Assert.False(Verb.Find(Codes.RemoveVertex).IsApplicable());
            }
        }

        [Fact]
        public void MaskIsMadeAndRemoved()
        {
            VerbTestSupport.NewDocument();
            Page page = Globals.Root.CurrentPage;
            Shape image = Shape.CreateShape(Shape.Shapes.Image);
            Transaction transaction = new Transaction();
            page.AddNew(image, transaction);
            PolyPath mask = VerbTestSupport.AddSquare(0, -20, 10);
            // The image comes first and the square, last added, is on top; both are selected for
            // the mask verb.
            page.SelectOnly(new[] { image, mask });
            VerbTestSupport.Perform(Codes.MakeMask);
            MaskedImage masked = Assert.IsType<MaskedImage>(page.Shapes.Single());
            Assert.Same(mask, masked.MaskShape);

            VerbTestSupport.Perform(Codes.RemoveMask);
            // Removing the mask puts both shapes back in their original order, with the mask shape
            // selected.
            Assert.Equal(new[] { image, mask }, page.Shapes);
            Assert.Same(mask, page.SelectedShapes.Single());
            // With only the one shape selected, a mask can't be made.
            Assert.False(Verb.Find(Codes.MakeMask).IsApplicable());
            VerbTestSupport.Perform(Codes.Undo);
            Assert.Same(masked, page.Shapes.Single());
            // Undo restores the same masked object, marked complete.
            Assert.Equal(Shape.StatusValues.Complete, masked.Status);
        }
    }
}
