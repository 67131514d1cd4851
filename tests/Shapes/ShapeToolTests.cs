/*
 * Exercises each drawing and measuring tool the way the editor drives it, then checks what ends up
 * on the page, on the screen or in a saved file. Create makes a shape from its tool code and feeds
 * it the given points: Start first, then Float followed by Choose, or Complete for the last point,
 * all under one Transaction. It then records the shape, adds it and stores that transaction, so
 * undo and saving both see the shape. Tests that need the real view use Mouse, which converts page
 * points through Client into the fixture view's client pixels and sends a move, a press and a
 * release. Other tests run menu verbs through VerbTestSupport.Perform.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Splash.Functions;
using Xunit;

namespace Splash.Tests
{
    /// <summary>The measuring and drawing tools, each used as the editor uses them: Start, Float, Choose/Complete on a page</summary>
    [Collection("App")]
    public class ShapeToolTests
    {
        /// <summary>
        /// Held for its view, which At, Client and Mouse use, and for its Folder, where files are
        /// saved.
        /// </summary>
        private readonly AppFixture m_Fixture;

        public ShapeToolTests(AppFixture fixture)
        {
            m_Fixture = fixture;
        }

        private static Page NewPage()
        {
            Globals.Root.AddNewDocument(new Document(false));
            return Globals.Root.CurrentPage;
        }

        private ClickPosition At(Page page, float x, float y, Transaction transaction = null)
        {
            // The transaction is set only when the caller passes one; Create passes it to Start,
            // Choose and Complete but not to Float.
            return new ClickPosition(new PointF(x, y), page, 1, Shape.SnapModes.Off, Shape.SnapModes.Off, m_Fixture.View, ClickPosition.Sources.Mouse) { Transaction = transaction };
        }

        /// <summary>Creates the shape by clicking the points in turn (the last with Complete), and puts it on the page</summary>
        private T Create<T>(Page page, Shape.Shapes tool, params PointF[] points) where T : Shape
        {
            Transaction transaction = new Transaction();
            T shape = (T)Shape.CreateShape(tool);
            // Status and Parent are set before the first click, as for a shape being drawn on this
            // page.
            shape.Status = Shape.StatusValues.Creating;
            shape.Parent = page;
            Assert.Equal(Shape.VerbResult.Continuing, shape.Start(At(page, points[0].X, points[0].Y, transaction)));
            for (int i = 1; i < points.Length; i++)
            {
                shape.Float(At(page, points[i].X, points[i].Y));
                // Every point but the last is chosen and must leave the shape Continuing, and the
                // last point completes it. With three points, that is Start at the first, Choose
                // at the second and Complete at the third.
                Shape.VerbResult result = i < points.Length - 1 ? shape.Choose(At(page, points[i].X, points[i].Y, transaction)) : shape.Complete(At(page, points[i].X, points[i].Y, transaction));
                Assert.Equal(i < points.Length - 1 ? Shape.VerbResult.Continuing : Shape.VerbResult.Completed, result);
            }
            // The creation is recorded and the shape added under the same transaction. That
            // transaction is then stored as the document's latest step, so undo and saving both
            // include the shape.
            transaction.Create(shape);
            page.AddNew(shape, transaction);
            Globals.Root.StoreNewTransaction(transaction);
            return shape;
        }

        private static PointF P(float x, float y) => new PointF(x, y);

        /// <summary>
        /// Page coordinates become the view's client pixels, rounded to a whole Point.
        /// </summary>
        private Point Client(PointF point) => Geometry.ToPoint(m_Fixture.View.DataToClient(point));

        /// <summary>Presses the mouse at the first point, moves it through the others and releases it at the last (as a click if there is only one)</summary>
        private void Mouse(params PointF[] points)
        {
            // The pointer is moved before the press so the view sees it over the first point; with
            // a single point, the press and the release fall on the same place, making a click.
            m_Fixture.View.MouseMoveAt(Client(points[0]));
            m_Fixture.View.MouseDownAt(Client(points[0]), MouseButtons.Left, 1);
            foreach (PointF point in points.Skip(1))
                m_Fixture.View.MouseMoveAt(Client(point));
            m_Fixture.View.MouseUpAt(Client(points.Last()), MouseButtons.Left);
        }

        [Fact]
        public void BasicShapesAreBuiltFromTheirClicksAndKeptInTheDocument()
        {
            Page page = NewPage();
            // The first two clicks give a side 30 long on y -10, and the third picks the side
            // below it. The square therefore covers y -40 to -10, as the bounds check after the
            // list requires.
            Create<Square>(page, Shape.Shapes.Square, P(10, -10), P(40, -10), P(30, -20));
            Create<Triangle>(page, Shape.Shapes.Triangle, P(50, -10), P(90, -10), P(70, -40));
            Create<IrregularPolygon>(page, Shape.Shapes.IrregularPolygon, P(100, -10), P(140, -10), P(120, -50));
            Create<Circle>(page, Shape.Shapes.Circle, P(30, -80), P(50, -80));
            Create<Ellipse>(page, Shape.Shapes.Ellipse, P(60, -70), P(100, -90));
            Create<Semicircle>(page, Shape.Shapes.Semicircle, P(130, -80), P(150, -80), P(130, -90));
            Create<OrthogonalRectangle>(page, Shape.Shapes.OrthogonalRectangle, P(160, -70), P(190, -90));
            Assert.Equal(new RectangleF(10, -40, 30, 30), page.Shapes.First().Bounds);
            // Built by hand to test a refusal: its third click at (50,-100) lies on the line
            // through the first two.
            Square flat = new Square { Parent = page };
            flat.Start(At(page, 10, -100));
            flat.Choose(At(page, 40, -100));
            Assert.Equal(Shape.VerbResult.Rejected, flat.Choose(At(page, 50, -100))); // no side chosen yet

            string file = System.IO.Path.Combine(m_Fixture.Folder, "shapes.splash");
            // Saved and reloaded, the page must list the same shapes in the same order, each with
            // its code and bounds.
            Globals.Root.CurrentDocument.SaveFile(file);
            Assert.Equal(page.Shapes.Select(s => s.ShapeCode + " " + s.Bounds), Document.FromFile(file).Page(0).Shapes.Select(s => s.ShapeCode + " " + s.Bounds));
        }

        [Fact]
        public void ProtractorMeasuresTheAngleOfThreeClicks()
        {
            Page page = NewPage();
            // The third point lies 60 from the first at 60 degrees, at x 100 + 30 and y -100 less
            // about 52; Value is turned into degrees before comparing.
            Protractor protractor = Create<Protractor>(page, Shape.Shapes.Protractor, P(100, -100), P(160, -100), P(100 + 60 * (float)Math.Cos(Math.PI / 3), -100 - 60 * (float)Math.Sin(Math.PI / 3)));
            Assert.Equal(60, Geometry.Degrees(protractor.Value), 1);
            // a second protractor replaces the first, which was never made permanent
            Create<Protractor>(page, Shape.Shapes.Protractor, P(50, -50), P(80, -50), P(50, -80));
            Assert.Single(page.Shapes.OfType<Protractor>());
            Assert.Equal(90, Geometry.Degrees(page.Shapes.OfType<Protractor>().Single().Value), 1);
            // taken all the way round, either way, back to the base line it measures the whole turn
            foreach (int turn in new[] { 1, -1 })
            {
                Protractor round = (Protractor)Shape.CreateShape(Shape.Shapes.Protractor);
                round.Status = Shape.StatusValues.Creating;
                round.Parent = page;
                round.Start(At(page, 100, -100));
                Assert.Equal(Shape.VerbResult.Continuing, round.Choose(At(page, 160, -100)));
                // For turn 1, the float runs through 30, 120, 210 and 300 degrees on one side of
                // the base. Turn -1 mirrors those points to the other side, so the protractor
                // follows the whole sweep before Complete returns to the base.
                foreach (int degrees in new[] { 30, 120, 210, 300 })
                    round.Float(At(page, 100 + 60 * (float)Math.Cos(Geometry.Radians(degrees)), -100 - turn * 60 * (float)Math.Sin(Geometry.Radians(degrees))));
                // Completing on the base point (160,-100) itself must give the whole 360 degrees
                // rather than 0.
                Assert.Equal(Shape.VerbResult.Completed, round.Complete(At(page, 160, -100)));
                Assert.Equal(360, Geometry.Degrees(round.Value), 1);
            }
        }

        [Fact]
        public void ASelectedProtractorIsPainted()
        {
            Page page = NewPage();
            // Nothing is asserted after drawing: the test passes if painting the view with a
            // selected protractor finishes without an exception.
            page.SelectOnly(Create<Protractor>(page, Shape.Shapes.Protractor, P(100, -100), P(160, -100), P(100, -160)));
            using (Bitmap bitmap = new Bitmap(m_Fixture.View.Width, m_Fixture.View.Height))
                m_Fixture.View.DrawToBitmap(bitmap, new Rectangle(Point.Empty, bitmap.Size));
        }

        [Fact]
        public void AnInfiniteLineIsSeenOnTheScreen()
        {
            Page page = NewPage();
            // The line runs through (40,-100) and (120,-160). (80,-130) is their midpoint, while
            // (80,-110) lies 20 higher in y and off the line.
            Create<InfiniteLine>(page, Shape.Shapes.InfiniteLine, P(40, -100), P(120, -160));
            // Refresh draws the view at once, so the screen already holds the line when it is read
            // back.
            m_Fixture.View.Refresh();
            // read back from the screen, on which the view draws its window: dark on the line, and not beside it
            bool Dark(PointF point)
            {
                // A 9 by 9 block of screen pixels is copied, centred on the point with 4 pixels on
                // each side. In the check, index % 9 is the column and index / 9 the row, and any
                // pixel with brightness under 0.5 counts as dark.
                Point centre = m_Fixture.View.PointToScreen(Client(point));
                using (Bitmap seen = new Bitmap(9, 9))
                {
                    using (Graphics graphics = Graphics.FromImage(seen))
                        graphics.CopyFromScreen(centre.X - 4, centre.Y - 4, 0, 0, seen.Size);
                    return Enumerable.Range(0, 81).Any(index => seen.GetPixel(index % 9, index / 9).GetBrightness() < 0.5f);
                }
            }
            Assert.True(Dark(P(80, -130)));
            Assert.False(Dark(P(80, -110)));
        }

        [Fact]
        public void AngleLabelMarksTheAngleAndSquaresARightAngle()
        {
            Page page = NewPage();
            // With the first click as the corner, these arms to (120,-100) and (110,-110) make 45
            // degrees. The second label's arms, to (70,-50) and (50,-70), make 90 degrees.
            AngleLabel label = Create<AngleLabel>(page, Shape.Shapes.AngleLabel, P(100, -100), P(120, -100), P(110, -110));
            Assert.False(label.Ninety);
            AngleLabel right = Create<AngleLabel>(page, Shape.Shapes.AngleLabel, P(50, -50), P(70, -50), P(50, -70));
            Assert.True(right.Ninety);
            Assert.True(right.Bounds.Contains(P(69, -69))); // the corner of the square mark
        }

        [Fact]
        public void PieOfThreeSlicesWithItsProtractorClosesTheCircleAndThePageDuplicates()
        {
            Page page = NewPage();
            // This user setting makes the pie tool show a protractor; the finally block clears it
            // and returns to the selector, so later tests start with neither.
            Config.UserUser.Write("Pie_Protractor", true);
            try
            {
                m_Fixture.View.EffectiveTool = Shape.Shapes.Pie;
                // The first click sets the centre and brings up the protractor.
                Mouse(P(100, -100));
                Assert.Single(page.Shapes.OfType<Protractor>());
                // Three clicks, each 50 from the centre at (100,-100), mark the edges of the
                // slices.
                foreach (PointF point in new[] { P(100, -150), P(150, -100), P(100, -50) })
                    Mouse(point);
                m_Fixture.View.MouseMoveAt(Client(P(60, -110)));
                // A press with a click count of 2 ends the pie. The slices must then be on the
                // page with distinct IDs, and the protractor must be gone.
                m_Fixture.View.MouseDownAt(Client(P(60, -110)), MouseButtons.Left, 2);
                m_Fixture.View.MouseUpAt(Client(P(60, -110)), MouseButtons.Left);
                List<Pie> slices = page.Shapes.OfType<Pie>().ToList();
                Assert.Equal(3, slices.Count);
                Assert.Equal(3, slices.Select(slice => slice.ID).Distinct().Count());
                Assert.Empty(page.Shapes.OfType<Protractor>());
                // the last slice ends where the first began, so together they cover the circle
                RectangleF union = Geometry.UnionRectangles(slices.Select(s => s.Bounds));
                // A radius of 50 gives bounds of 100 by 100 for the whole circle.
                Assert.Equal(100, union.Width, 0);
                Assert.Equal(100, union.Height, 0);
                // Duplicating the page must leave three slices on the page that is current
                // afterwards.
                VerbTestSupport.Perform(Codes.PageDuplicate);
                Assert.Equal(3, Globals.Root.CurrentPage.Shapes.OfType<Pie>().Count());
            }
            finally
            {
                Config.UserUser.Write("Pie_Protractor", false);
                m_Fixture.View.EffectiveTool = Shape.Shapes.Selector;
            }
        }

        [Fact]
        public void AxisOnGraphPaperCountsTheSquaresAndGrowsWithIncrement()
        {
            Page page = NewPage();
            // Graph paper is set so that the axis counts in its squares.
            page.Paper = Paper.CreateNew(Paper.Papers.Graph, page.Paper);
            page.Paper.SetIntervals(5, 5, 2);
            Axis axis = Create<Axis>(page, Shape.Shapes.Axis, P(20, -20), P(120, -20));
            Assert.Equal(10, axis.EndValue); // 100mm of 10mm major squares
            Assert.Equal(10, axis.NumberTicks);
            // Increment raises the end value by one while the axis keeps its length.
            Assert.Equal(Shape.VerbResult.Continuing, axis.OtherVerb(At(page, 0, 0), Codes.Increment));
            Assert.Equal(11, axis.EndValue);
            Assert.Equal(11, axis.NumberTicks);
            Assert.Equal(100, axis.TickSpacing * axis.NumberTicks, 2); // the ticks close up to fit the same line
            Assert.Equal(0, NumberTests.Ink(axis, new RectangleF(125, -20, 10, 8), m_Fixture.View)); // and none is drawn past its end
            Axis tooShort = new Axis();
            // An axis only 10 long is refused: Complete reports Destroyed.
            tooShort.Start(At(page, 20, -60));
            Assert.Equal(Shape.VerbResult.Destroyed, tooShort.Complete(At(page, 30, -60)));
        }
    
        [Fact]
        public void CurlyBracketFlipsToTheOtherSide()
        {
            Page page = NewPage();
            CurlyBracket bracket = Create<CurlyBracket>(page, Shape.Shapes.CurlyBracket, P(20, -50), P(80, -50));
            RectangleF before = bracket.Bounds;
            // Increment on a bracket moves its tip to the other side of its line.
            Assert.Equal(Shape.VerbResult.Continuing, bracket.OtherVerb(At(page, 0, 0), Codes.Increment));
            RectangleF after = bracket.Bounds;
            Assert.Equal(before.Height, after.Height, 2);
            Assert.NotEqual(before.Top, after.Top, 2); // the tip now points the other way

            // flipped across its line, a bracket points the other way within the same bounds (the upright one drawn downwards,
            // which points the other way from the line between its ends as they were drawn)
            CurlyBracket upright = Create<CurlyBracket>(page, Shape.Shapes.CurlyBracket, P(120, -80), P(120, -20));
            // The horizontal bracket is flipped vertically and the upright one horizontally, each
            // through the verb acting on the selection; rounded to whole units, their bounds must
            // not change.
            foreach ((CurlyBracket flipped, Codes code) in new[] { (bracket, Codes.FlipVertical), (upright, Codes.FlipHorizontal) })
            {
                before = flipped.Bounds;
                page.SelectOnly(flipped);
                VerbTestSupport.Perform(code);
                Assert.Equal(Rectangle.Round(before), Rectangle.Round(flipped.Bounds));
            }
        }

        [Fact]
        public void AMovedCurlyBracketTakesItsTipWithIt()
        {
            Page page = NewPage();
            CurlyBracket bracket = Create<CurlyBracket>(page, Shape.Shapes.CurlyBracket, P(20, -50), P(80, -50));
            RectangleF before = bracket.Bounds;
            m_Fixture.View.EffectiveTool = Shape.Shapes.Selector;
            // Dragged with the selector from its line at (50,-50) to (50,-100), the bracket moves
            // 50 down in y. The checks after the drag require its tip to move with it, keeping the
            // height.
            Mouse(P(50, -50), P(50, -70), P(50, -100));
            Assert.Equal(before.Height, bracket.Bounds.Height, 1);
            Assert.Equal(before.Top - 50, bracket.Bounds.Top, 1);
        }

        [Fact]
        public void TidiedAxisAndCurlyBracketWorkOutTheirShapeAgain()
        {
            Page page = NewPage();
            page.Paper = Paper.CreateNew(Paper.Papers.Graph, page.Paper);
            Axis axis = Create<Axis>(page, Shape.Shapes.Axis, P(23, -20), P(117, -20));
            CurlyBracket bracket = Create<CurlyBracket>(page, Shape.Shapes.CurlyBracket, P(23, -47), P(77, -47));
            page.SelectOnly(new Shape[] { axis, bracket });
            // The ends at 23, 117 and 77 and the bracket's line at y -47 are all off the grid, and
            // tidying must bring the bracket to the 20, 80 and -50 asserted below.
            VerbTestSupport.Perform(Codes.TidyGrid);
            Assert.Equal(100, axis.TickSpacing * axis.NumberTicks, 2); // the ticks spread over the axis's new length
            Assert.Equal(new RectangleF(20, -50, 60, 7), bracket.Bounds); // the tip is 7mm from a 60mm bracket
        }

        [Fact]
        public void MarkersOfEachTypeAreDrawn()
        {
            Page page = NewPage();
            // Each marker type is tried in turn; for a marker, Start alone completes it.
            foreach (Marker.MarkerStyleC.Types type in Enum.GetValues(typeof(Marker.MarkerStyleC.Types)))
            {
                Marker marker = (Marker)Shape.CreateShape(Shape.Shapes.Marker);
                Assert.Equal(Shape.VerbResult.Completed, marker.Start(At(page, 40, -40)));
                marker.SetStyleParameter(Parameters.MarkerType, (int)type, Shape.StyleBase.Reason.UserChanged);
                using (Bitmap bitmap = new Bitmap(20, 20))
                using (Graphics graphics = Graphics.FromImage(bitmap))
                {
                    // The shift by (-30,50) puts the page point (40,-40) at pixel (10,10) of the
                    // 20 by 20 bitmap. The summed alpha of that pixel and two pixels near it must
                    // then be non-zero.
                    graphics.TranslateTransform(-30, 50);
                    using (NetCanvas canvas = new NetCanvas(graphics))
                        marker.Draw(canvas, 1, 1, null, InvalidationBuffer.NotApplicable);
                    Assert.NotEqual(0, bitmap.GetPixel(10, 10).A + bitmap.GetPixel(12, 10).A + bitmap.GetPixel(10, 8).A);
                }
            }
            // selecting the next shape from the keyboard takes the pointer to the marker's point
            foreach (PointF point in new[] { P(40, -40), P(80, -60) })
            {
                Marker marker = (Marker)Shape.CreateShape(Shape.Shapes.Marker);
                marker.Start(At(page, point.X, point.Y));
                page.AddNew(marker, null);
            }
            // In keyboard mode, selecting the next shape takes the first marker and moves the
            // mouse pointer to its point, converted to screen coordinates; the mode is turned off
            // again afterwards.
            m_Fixture.View.ActionUsingKeyboard = true;
            VerbTestSupport.Perform(Codes.SelectNext);
            Assert.Equal(m_Fixture.View.PointToScreen(Client(P(40, -40))), Cursor.Position);
            m_Fixture.View.ActionUsingKeyboard = false;
        }

        [Fact]
        public void EraserDeletesTheShapeClickedThenErasesPixels()
        {
            Page page = NewPage();
            Line line = Create<Line>(page, Shape.Shapes.Line, P(20, -100), P(120, -100));
            Eraser eraser = (Eraser)Shape.CreateShape(Shape.Shapes.Eraser);
            eraser.Parent = page;
            eraser.Start(At(page, 70, -100));
            eraser.Float(At(page, 70, -100));
            // Floating over the line marks it as the shape the eraser would delete.
            Assert.Equal(line, page.FadeShape);
            // Choosing deletes the line and returns Substitute; the line leaves the page and the
            // mark is cleared.
            Assert.Equal(Shape.VerbResult.Substitute, eraser.Choose(At(page, 70, -100)));
            Assert.DoesNotContain(line, page.Shapes);
            Assert.Null(page.FadeShape);

            // Once the page has a pixel layer filled with opaque black, the eraser clears pixels
            // instead of deleting shapes.
            page.StartPixelDrawing(null);
            using (Graphics graphics = Graphics.FromImage(page.Pixels))
                graphics.Clear(Color.Black);
            eraser = (Eraser)Shape.CreateShape(Shape.Shapes.Eraser);
            eraser.Parent = page;
            eraser.Start(At(page, 70, -100));
            Transaction transaction = new Transaction();
            // The erasing continues while pressed. The pixel at the click becomes transparent,
            // while one 40 pixels to its right stays opaque.
            Assert.Equal(Shape.VerbResult.Continuing, eraser.Choose(At(page, 70, -100, transaction)));
            PointF erased = page.PixelCoordinate(P(70, -100));
            Assert.Equal(0, page.Pixels.GetPixel((int)erased.X, (int)erased.Y).A);
            Assert.Equal(255, page.Pixels.GetPixel((int)erased.X + 40, (int)erased.Y).A);
            transaction.Undo(); // the page keeps the pixels from before the erasing
            Assert.Equal(255, page.Pixels.GetPixel((int)erased.X, (int)erased.Y).A);
        }

        [Fact]
        public void CopiesAreDraggedOffAShapeStackUntilEmptyAndDeletedOnesGoBack()
        {
            Page page = NewPage();
            Transaction transaction = new Transaction();
            // A stack holding a circle of radius 10 at (50,-50), with Original set to 2; Available
            // comes back to 2 once every copy is returned.
            ShapeStack stack = new ShapeStack(new Circle(P(50, -50), 10)) { Original = 2 };
            page.AddNew(stack, transaction);
            m_Fixture.View.EffectiveTool = Shape.Shapes.Selector;
            // Dragging off the stack leaves a copy near (100,-50) with its own ID, while the
            // stack's content stays at (50,-50).
            Mouse(P(50, -50), P(80, -50), P(100, -50));
            Shape first = page.Shapes.Last();
            Assert.Equal(Shape.Shapes.Circle, first.ShapeCode);
            Assert.InRange(Geometry.Centre(first.Bounds).X, 99, 101);
            Assert.Equal(P(50, -50), Geometry.Centre(stack.Content.Bounds));
            Assert.NotEqual(stack.Content.ID, first.ID);
            // A second drag takes the other copy, leaving none available.
            Mouse(P(50, -50), P(50, -80), P(50, -100));
            Assert.Equal(0, stack.Available);
            Mouse(P(50, -50), P(50, -130)); // nothing left to pull
            // Only the stack and the two copies are on the page.
            Assert.Equal(3, page.Shapes.Count());
            Mouse(P(100, -50), P(70, -50), P(52, -50)); // dropped back onto the stack
            Assert.Equal(1, stack.Available);
            // Returned to the stack, the copy leaves the page and one copy is available again.
            Assert.Equal(2, page.Shapes.Count());
            // A click selects the remaining copy at (50,-100), and deleting it also sends it back,
            // so only the stack is left, holding both copies.
            Mouse(P(50, -100));
            Globals.PerformAction(Verb.Find(Codes.Delete));
            Assert.Equal(2, stack.Available);
            Assert.Same(stack, page.Shapes.Single());
        }
    }
}
