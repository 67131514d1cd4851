/*
 * Checks three geometry features of shapes: the crossings recorded between shapes once they are on
 * a page, the scissors splitting what they cross, and Ant.MergeShapes joining overlapping closed
 * shapes into one GraphicsPath. The page tests start from a fresh document made by NewPage and
 * place shapes with AddNew. Tools are driven with points from At, which turns snapping off so each
 * point is used exactly as given. Cut runs the scissors through Start, Float and Choose and
 * requires Choose to report Destroyed. The merge tests need no page and pass the shapes straight
 * to Ant.MergeShapes.
 */
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using Xunit;

namespace Splash.Tests
{
    /// <summary>Intersections between shapes, cutting with the scissors and merging outlines</summary>
    [Collection("App")]
    public class OutlineTests
    {
        /// <summary>
        /// The shared fixture is accepted but not kept; these tests reach the application only
        /// through Globals and static helpers.
        /// </summary>
        public OutlineTests(AppFixture fixture)
        { }

        /// <summary>
        /// A new document is added and its current page returned, so no shapes from another test
        /// are on it.
        /// </summary>
        private static Page NewPage()
        {
            Globals.Root.AddNewDocument(new Document(false));
            return Globals.Root.CurrentPage;
        }

        /// <summary>
        /// Snapping is off for both modes, so the shape sees exactly x and y; no view is given.
        /// </summary>
        private static ClickPosition At(Page page, float x, float y) => new ClickPosition(new PointF(x, y), page, 1, Shape.SnapModes.Off, Shape.SnapModes.Off, null, ClickPosition.Sources.Mouse);

        private static void Cut(Page page, float x1, float y1, float x2, float y2)
        {
            Scissors scissors = (Scissors)Shape.CreateShape(Shape.Shapes.Scissors);
            scissors.Start(At(page, x1, y1));
            scissors.Float(At(page, x2, y2));
            // Choose at the end point finishes the cut; the scissors must then report Destroyed,
            // and any other result fails the test.
            Assert.Equal(Shape.VerbResult.Destroyed, scissors.Choose(At(page, x2, y2)));
        }

        [Fact]
        public void ShapesAddedToAPageShareTheirCrossings()
        {
            Page page = NewPage();
            Line line = new Line(new PointF(0, -50), new PointF(100, -50));
            Circle circle = new Circle(new PointF(50, -50), 20);
            RectangleShape square = new RectangleShape(new RectangleF(80, -90, 40, 40)); // meets the line at a corner
            page.AddNew(line, null);
            page.AddNew(circle, null);
            page.AddNew(square, null);
            Scissors scissors = (Scissors)Shape.CreateShape(Shape.Shapes.Scissors);
            // The scissors are only floated here, never chosen. The vertical from (50,-100) to
            // (50,0) crosses the line at (50,-50) and crosses the circle, but stays left of the
            // square, which spans x 80 to 120.
            scissors.Start(At(page, 50, -100));
            scissors.Float(At(page, 50, 0));
            Assert.True(line.IsCut(scissors));
            Assert.True(circle.IsCut(scissors));
            Assert.False(square.IsCut(scissors));
            // the line crosses the circle twice, at radius 20 either side of the centre; each crossing is held by both
            Segment fromLeft = line.GetSegment(new Intersection(new PointF(0, -50), line, 0, 0), true);
            Assert.Equal(30, fromLeft.EndPoint.X, 2);
            Assert.True(fromLeft.EndIntersection.ContainsShape(circle));
            // From that crossing, the circle's segment runs to the other crossing at x 70, and its
            // lowest y is -70, the centre's -50 less the radius.
            Segment overTop = circle.GetSegment(fromLeft.EndIntersection, true);
            Assert.Equal(70, overTop.EndPoint.X, 2);
            Assert.Equal(-70, overTop.Points.Min(p => p.Y), 2);
            // The square touches the line only at its corner (80,-50), beyond where this segment
            // ends at x 30.
            Assert.False(square.ContainsSegment(fromLeft));
            Assert.True(line.ContainsSegment(fromLeft));
        }

        [Fact]
        public void ScissorsCutAnInfiniteLineAndALineButNotABracket()
        {
            Page page = NewPage();
            InfiniteLine infinite = (InfiniteLine)Shape.CreateShape(Shape.Shapes.InfiniteLine);
            infinite.Start(At(page, 50, -100));
            Assert.Equal(Shape.VerbResult.Completed, infinite.Complete(At(page, 60, -100)));
            page.AddNew(infinite, null);
            page.AddNew(new Line(new PointF(0, -120), new PointF(200, -120)), null);
            CurlyBracket bracket = (CurlyBracket)Shape.CreateShape(Shape.Shapes.CurlyBracket);
            bracket.Start(At(page, 0, -140));
            bracket.Complete(At(page, 200, -140));
            page.AddNew(bracket, null);

            // The vertical cut at x 100 crosses the infinite line at y -100, the line at y -120
            // and the bracket at y -140.
            Cut(page, 100, -50, 100, -150);
            Assert.Equal(2, page.Shapes.OfType<InfiniteLine>().Count());
            Assert.Contains(page.Shapes.OfType<InfiniteLine>(), piece => Geometry.ApproxEqual(piece.Vertices[0], new PointF(100, -100)));
            // two new lines, each stopping at the cut
            Assert.All(page.Shapes.OfType<InfiniteLine>(), piece => Assert.Equal(100, piece.Bounds.Left < 99 ? piece.Bounds.Right : piece.Bounds.Left, 2));
            // Three distinct IDs among the two pieces and the original mean that each piece is a
            // new shape with its own ID.
            Assert.Equal(3, page.Shapes.OfType<InfiniteLine>().Select(piece => piece.ID).Append(infinite.ID).Distinct().Count());
            // The ShapeCode filter leaves out any other shape type that OfType<Line> also returns;
            // the 200-long line must become pieces starting at x 0 and x 100.
            Assert.Equal(new[] { 0f, 100f }, page.Shapes.OfType<Line>().Where(l => l.ShapeCode == Shape.Shapes.Line).Select(l => l.Bounds.Left).OrderBy(x => x));
            Assert.Contains(bracket, page.Shapes);

            // The cut is a single undo step: undoing it brings back the one infinite line and the
            // page's three shapes.
            Globals.Root.CurrentDocument.UndoTransactions.Last().Undo();
            Assert.Single(page.Shapes.OfType<InfiniteLine>());
            Assert.Equal(3, page.Shapes.Count());
        }

        [Fact]
        public void OverlappingSquaresAndCirclesMergeIntoOneOutline()
        {
            RectangleShape a = new RectangleShape(new RectangleF(0, -40, 40, 40));
            RectangleShape b = new RectangleShape(new RectangleF(20, -60, 40, 40));
            GraphicsPath path = Ant.MergeShapes(new Shape[] { a, b }, out string error);
            Assert.Equal("", error);
            RectangleF bounds = path.GetBounds();
            // The path bounds are rounded before comparing, since the merged outline may carry
            // float error; the two squares together run from x 0 to 60 and from y -60 to 0.
            Assert.Equal(new RectangleF(0, -60, 60, 60), new RectangleF((float)System.Math.Round(bounds.X), (float)System.Math.Round(bounds.Y), (float)System.Math.Round(bounds.Width), (float)System.Math.Round(bounds.Height)));
            Assert.True(path.IsVisible(30, -30)); // the overlap
            Assert.False(path.IsVisible(50, -10)); // the corner which neither covers

            // Circles of radius 20 centred 30 apart span x -20 to 50, a width of 70.
            path = Ant.MergeShapes(new Shape[] { new Circle(new PointF(0, 0), 20), new Circle(new PointF(30, 0), 20) }, out error);
            Assert.Equal("", error);
            Assert.Equal(70, path.GetBounds().Width, 0);
            Assert.True(path.IsVisible(15, 0));
            // (15,19) is about 24.2 from both centres, in the notch between the circles, so it
            // lies outside the outline.
            Assert.False(path.IsVisible(15, 19));
        }

        [Fact]
        public void MergeRefusesSeparateShapesAndMeasures()
        {
            RectangleShape a = new RectangleShape(new RectangleF(0, -40, 40, 40));
            RectangleShape apart = new RectangleShape(new RectangleF(100, -40, 40, 40));
            // Squares 60 apart do not overlap, so no path is returned and the error gives the
            // reason as a code; a Ruler is refused the same way with a different code.
            Assert.Null(Ant.MergeShapes(new Shape[] { a, apart }, out string error));
            Assert.Equal("Merge_ShapeNotIncluded", error);
            Assert.Null(Ant.MergeShapes(new Shape[] { a, new Ruler() }, out error));
            Assert.Equal("Merge_DisallowedShape", error);
        }
    }
}
