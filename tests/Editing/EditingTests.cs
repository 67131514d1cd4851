/*
 * Drives the shared application's main view with simulated mouse presses, moves and releases and
 * with key presses, then checks the current page's shapes, selection, bounds, undo history,
 * pointer position and toolbar. Positions are given in page data units and turned into client
 * pixels through the view, so the helpers Click, Drag and CreateLine work at any zoom. xunit
 * builds a new instance for every test, and the constructor resets the shared fixture first, so
 * each test starts with no shapes and the selector tool. Tests that change user settings remove
 * them in finally blocks and notify again, so later tests see the defaults.
 */
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Splash.Functions;
using Xunit;

namespace Splash.Tests
{
    /// <summary>Creating, selecting, moving, deleting shapes and undoing it all, through the view's mouse and key handling</summary>
    [Collection("App")]
    public class EditingTests
    {
        /// <summary>
        /// The one fixture that xunit creates for the whole "App" collection and passes to every
        /// test class in it.
        /// </summary>
        private readonly AppFixture m_Fixture;

        public EditingTests(AppFixture fixture)
        {
            m_Fixture = fixture;
            // Reset leaves a blank document with the pupil as user. The document added next snaps
            // to the grid, so the clicked positions are expected to land exactly, e.g. clicks at
            // (20,-200) and (80,-150) give bounds 20,-200,60,50.
            fixture.Reset();
            Globals.Root.AddNewDocument(new Document(false) { SnapMode = Shape.SnapModes.Grid });
            // The paper is replaced with square paper made from the current one. The nudging test
            // reads its step size from this paper.
            Page.Paper = Paper.CreateNew(Paper.Papers.Square, Page.Paper);
            View.EffectiveTool = Shape.Shapes.Selector;
        }

        private EditableView View => m_Fixture.View;
        private Page Page => View.CurrentPage;

        /// <summary>
        /// Mouse events take whole pixels, so the client position from DataToClient is converted to
        /// a Point.
        /// </summary>
        private Point Client(float x, float y) => Geometry.ToPoint(View.DataToClient(new PointF(x, y)));

        /// <summary>
        /// The pointer is moved before the press so that the view already has the position. A
        /// clicks value of 2 makes it a double click.
        /// </summary>
        private void Click(float x, float y, int clicks = 1)
        {
            View.MouseMoveAt(Client(x, y));
            View.MouseDownAt(Client(x, y), MouseButtons.Left, clicks);
            View.MouseUpAt(Client(x, y), MouseButtons.Left);
            Application.DoEvents(); // a double click acts once the button is released
        }

        /// <summary>
        /// Unlike Click there is no move before the press. Two moves, through the midpoint and then
        /// to the end, let the view see the pointer travel while the button is down.
        /// </summary>
        private void Drag(PointF from, PointF to)
        {
            View.MouseDownAt(Client(from.X, from.Y), MouseButtons.Left, 1);
            View.MouseMoveAt(Client((from.X + to.X) / 2, (from.Y + to.Y) / 2));
            View.MouseMoveAt(Client(to.X, to.Y));
            View.MouseUpAt(Client(to.X, to.Y), MouseButtons.Left);
        }

        /// <summary>
        /// The line is taken to be the last shape on the page. It is left selected, which the later
        /// tests rely on for moving, deleting and transforming.
        /// </summary>
        private Shape CreateLine(float x1, float y1, float x2, float y2)
        {
            View.EffectiveTool = Shape.Shapes.Line;
            Click(x1, y1);
            Click(x2, y2);
            View.EffectiveTool = Shape.Shapes.Selector;
            return Page.Shapes.Last();
        }

        /// <summary>
        /// After the first click a shape is ongoing and has prompts. Moving the pointer fills the
        /// status text, which the editor shows in lblInfo next to the visible prompts panel. The
        /// second click finishes the line and selects it; from (20,-200) to (80,-150) it has width
        /// 60 and height 50.
        /// </summary>
        [Fact]
        public void ClicksWithALineToolCreateALineWithPrompts()
        {
            View.EffectiveTool = Shape.Shapes.Line;
            Click(20, -200);
            Assert.NotNull(View.OngoingShape);
            Assert.NotEmpty(View.Prompts);
            View.MouseMoveAt(Client(80, -150));
            Assert.NotEqual("", View.StatusText);
            Label info = ModalDialogs.Find<Label>(m_Fixture.Editor, "lblInfo");
            Assert.True(info.Visible && ModalDialogs.Find<Control>(m_Fixture.Editor, "pnlPrompts").Visible);
            Assert.Equal(View.StatusText, info.Text);
            Click(80, -150);
            Assert.Null(View.OngoingShape);
            Shape line = Assert.Single(Page.Shapes);
            Assert.True(Page.IsShapeSelected(line));
            Assert.Equal(new RectangleF(20, -200, 60, 50), line.Bounds);
        }

        /// <summary>
        /// The first two clicks give one side, from x 20 to 80. The third sets the far side at y
        /// -150, giving height 50.
        /// </summary>
        [Fact]
        public void ThreeClicksWithTheRectangleToolCreateARectangle()
        {
            View.EffectiveTool = Shape.Shapes.Rectangle;
            Click(20, -200);
            Click(80, -200);
            Click(80, -150);
            Assert.Null(View.OngoingShape);
            Assert.Equal(new RectangleF(20, -200, 60, 50), Assert.Single(Page.Shapes).Bounds);
        }

        /// <summary>
        /// The drag runs from the bottom right corner to the top left, yet the bounds still start
        /// at (20,-200). A point on the left edge hits the rectangle, while x 90, outside it, does
        /// not.
        /// </summary>
        [Fact]
        public void TheOrthogonalRectangleIsDraggedOutAndTooSmallARectangleIsRefused()
        {
            View.EffectiveTool = Shape.Shapes.OrthogonalRectangle;
            Drag(new PointF(80, -150), new PointF(20, -200));
            Assert.Null(View.OngoingShape);
            Shape rectangle = Assert.Single(Page.Shapes);
            Assert.Equal(new RectangleF(20, -200, 60, 50), rectangle.Bounds);
            Assert.True(rectangle.HitTestDetailed(new PointF(20, -180), 1, false));
            Assert.False(rectangle.HitTestDetailed(new PointF(90, -180), 1, false));

            // Both clicks are at y -100, so the rectangle would have no height. The shape stays
            // ongoing and no second shape is added.
            Click(100, -100);
            Click(140, -100);
            Assert.NotNull(View.OngoingShape);
            Assert.Single(Page.Shapes);
        }

        [Fact]
        public void TheArcToolPromptsForItsFirstPointBeforeAnyClick()
        {
            View.EffectiveTool = Shape.Shapes.Arc;
            Assert.Contains(View.Prompts, prompt => prompt.ShortText == "Arc_Choose1");
            Assert.DoesNotContain(View.Prompts, prompt => prompt.ShortText == "Arc_Choose2");
        }

        /// <summary>
        /// The second line starts at (40,-200), the midpoint of the first line. Each line still
        /// needs its own undo.
        /// </summary>
        [Fact]
        public void EachUndoRemovesALineThoughOneWasStartedOnTheOther()
        {
            CreateLine(20, -200, 60, -200);
            View.EffectiveTool = Shape.Shapes.Line;
            Click(40, -200);
            Click(40, -150);
            Assert.Equal(2, Page.Shapes.Count());
            Globals.PerformAction(Verb.Find(Codes.Undo));
            Globals.PerformAction(Verb.Find(Codes.Undo));
            Assert.Empty(Page.Shapes);
        }

        [Fact]
        public void ALabelAddedByDoubleClickIsUndoneAfterItsText()
        {
            Shape line = CreateLine(20, -200, 60, -200);
            // A double click on the middle of the selected line starts editing its label.
            Click(40, -200, 2);
            View.SimulateKey('a');
            Assert.Equal("a", line.LabelText);
            // The first undo takes back the typing and leaves an empty label. The second removes
            // the label itself, so LabelText is null again.
            Globals.PerformAction(Verb.Find(Codes.Undo));
            Assert.Equal("", line.LabelText);
            Globals.PerformAction(Verb.Find(Codes.Undo));
            Assert.Null(line.LabelText);
        }

        [Fact]
        public void EnterCompletesAPolylineAndEscAbandonsALine()
        {
            // The three points are kept when Enter ends the polyline. Escape then drops a line
            // that has only its first point, so the page still has just the polyline.
            View.EffectiveTool = Shape.Shapes.PolyLine;
            Click(20, -200);
            Click(60, -200);
            Click(60, -150);
            Assert.True(View.DoKey(Keys.Enter, '\0', false));
            Assert.Null(View.OngoingShape);
            Assert.Equal(Shape.Shapes.PolyLine, Assert.Single(Page.Shapes).ShapeCode);

            View.EffectiveTool = Shape.Shapes.Line;
            Click(100, -100);
            Assert.True(View.DoKey(Keys.Escape, '\0', false));
            Assert.Null(View.OngoingShape);
            Assert.Single(Page.Shapes);
        }

        [Fact]
        public void OneClickWithTheEraserDeletesTheLineUnderIt()
        {
            CreateLine(20, -200, 60, -200);
            View.EffectiveTool = Shape.Shapes.Eraser;
            Click(40, -200);
            Assert.Empty(Page.Shapes);
        }

        /// <summary>
        /// A second click on the first point is not taken as the end. The line stays ongoing and
        /// nothing is added to the page.
        /// </summary>
        [Fact]
        public void ClickingTheSamePointTwiceIsRefusedAndTheLineContinues()
        {
            View.EffectiveTool = Shape.Shapes.Line;
            Click(50, -50);
            Click(50, -50);
            Assert.NotNull(View.OngoingShape);
            Assert.Empty(Page.Shapes);
        }

        [Fact]
        public void ShapesAreSelectedByClickAndBoxAndMovedByDraggingAndNudging()
        {
            Shape first = CreateLine(20, -200, 60, -200);
            Shape second = CreateLine(20, -100, 60, -100);
            // This point is clear of both lines, so the click clears the selection.
            Click(150, -250);
            Assert.Equal(0, Page.SelectedCount);
            Click(40, -200);
            Assert.Equal(new[] { first }, Page.SelectedShapes);
            // The box from (10,-210) to (70,-90) encloses both lines, at y -200 and -100.
            Drag(new PointF(10, -210), new PointF(70, -90));
            Assert.Equal(2, Page.SelectedCount);

            Click(40, -100);
            // Dragging the second line by (10,20) moves only that line; the first line keeps its
            // bounds.
            Drag(new PointF(40, -100), new PointF(50, -80));
            Assert.Equal(new RectangleF(30, -80, 40, 0), second.Bounds);
            Assert.Equal(new RectangleF(20, -200, 40, 0), first.Bounds);

            // Right arrow nudges the selection by one snap step, so x goes from 30 to 30 plus that
            // step.
            float step = Page.Paper.ScalarSnapStep(0, false);
            Assert.True(View.DoKey(Keys.Right, '\0', false));
            Assert.Equal(30 + step, second.Bounds.X, 3);
        }

        [Fact]
        public void DraggingAVertexChangesTheLine()
        {
            Shape line = CreateLine(20, -200, 60, -200);
            // Only the end at (60,-200) moves, to y -160, so the bounds grow to 40 by 40 with the
            // other end fixed.
            Drag(new PointF(60, -200), new PointF(60, -160));
            Assert.Equal(new RectangleF(20, -200, 40, 40), line.Bounds);
        }

        [Fact]
        public void DeleteMoveAndCreateAreUndoneAndRedone()
        {
            Shape line = CreateLine(20, -200, 60, -200);
            // The line is dragged down from its middle by 50, to y -150, so the history holds
            // create, move, delete.
            Drag(new PointF(40, -200), new PointF(40, -150));
            Assert.True(View.DoKey(Keys.Delete, '\0', false));
            Assert.Empty(Page.Shapes);

            // Ctrl+Z, Ctrl+Y and the Undo and Redo verbs all act on the same history. The undo
            // steps restore the same Shape object in reverse order, and redo reapplies them
            // forward.
            Assert.True(View.DoKey(Keys.Control | Keys.Z, '\0', false));
            Assert.Same(line, Assert.Single(Page.Shapes));
            Assert.True(View.DoKey(Keys.Control | Keys.Z, '\0', false));
            Assert.Equal(-200, line.Bounds.Y);
            Globals.PerformAction(Verb.Find(Codes.Undo));
            Assert.Empty(Page.Shapes);

            Globals.PerformAction(Verb.Find(Codes.Redo));
            Assert.Same(line, Assert.Single(Page.Shapes));
            Assert.True(View.DoKey(Keys.Control | Keys.Y, '\0', false));
            Assert.Equal(-150, line.Bounds.Y);
        }

        [Fact]
        public void TransformationToolsRotateMirrorAndCopyTheSelection()
        {
            View.EffectiveTool = Shape.Shapes.TransformRotate;
            Drag(new PointF(60, -200), new PointF(40, -180));
            // Nothing is selected, so the rotate drag makes nothing and the page stays empty.
            Assert.Empty(Page.Shapes); // nothing selected: refused

            Shape line = CreateLine(20, -200, 60, -200);
            View.EffectiveTool = Shape.Shapes.TransformRotate;
            Drag(new PointF(60, -200), new PointF(40, -180));
            // The selected line turns a quarter turn about its midpoint (40,-200) and stands from
            // y -220 to -180. Bounds are rounded because the rotation leaves small float errors.
            Assert.Equal(new Rectangle(40, -220, 0, 40), Rectangle.Round(line.Bounds));
            Globals.PerformAction(Verb.Find(Codes.Undo));
            Assert.Equal(new RectangleF(20, -200, 40, 0), line.Bounds);

            Page.SelectOnly(line);
            View.EffectiveTool = Shape.Shapes.TransformMirror;
            // Mirroring in the horizontal line at y -150 takes y -200 to -100.
            Drag(new PointF(0, -150), new PointF(100, -150));
            Assert.Equal(new Rectangle(20, -100, 40, 0), Rectangle.Round(line.Bounds));

            Globals.WindowsRoot.WindowsEditor.SetCopyMoveMode(true);
            View.EffectiveTool = Shape.Shapes.TransformMoveVH;
            // The drag moves by (2,50), but the copy is expected at x 20, so the 2 unit horizontal
            // part is dropped. Copy mode is switched off before the assertion, so a failure cannot
            // leave it on for later tests.
            Drag(new PointF(40, -100), new PointF(42, -50));
            Globals.WindowsRoot.WindowsEditor.SetCopyMoveMode(false);
            Assert.Equal(new[] { new Rectangle(20, -100, 40, 0), new Rectangle(20, -50, 40, 0) }, Page.Shapes.Select(shape => Rectangle.Round(shape.Bounds)));
        }

        [Fact]
        public void DeleteNeedsASelectionAndEscRestoresADraggedShape()
        {
            Shape line = CreateLine(20, -200, 60, -200);
            Page.DeselectAll();
            // With nothing selected the verb is not applicable, and DoKey returns false for the
            // Delete key.
            Assert.False(Verb.Find(Codes.Delete).IsApplicable());
            Assert.False(View.DoKey(Keys.Delete, '\0', false));

            Click(40, -200);
            // The button is still down when Escape is pressed, so the line has followed the
            // pointer to y -120. Escape puts it back at -200 and the release that follows does not
            // move it. Only the creation is left in the history.
            View.MouseDownAt(Client(40, -200), MouseButtons.Left, 1);
            View.MouseMoveAt(Client(40, -120));
            Assert.Equal(-120, line.Bounds.Y, 3);
            Assert.True(View.DoKey(Keys.Escape, '\0', false));
            View.MouseUpAt(Client(40, -120), MouseButtons.Left);
            Assert.Equal(-200, line.Bounds.Y, 3);
            Assert.Single(Globals.Root.CurrentDocument.UndoTransactions);
        }

        [Fact]
        public void UndoWhileDrawingOnlyCompletesTheShape()
        {
            CreateLine(20, -250, 60, -250);
            View.EffectiveTool = Shape.Shapes.PolyLine;
            Click(20, -200);
            Click(60, -200);
            Click(60, -150);
            // Undo while the polyline is being drawn finishes it instead of undoing the earlier
            // line, so both shapes remain.
            Globals.PerformAction(Verb.Find(Codes.Undo));
            Assert.Null(View.OngoingShape);
            Assert.Equal(2, Page.Shapes.Count());
        }

        [Fact]
        public void ThePointerIsSteppedAndJumpedToTheShapesFromTheKeyboard()
        {
            CreateLine(20, -200, 60, -200);
            View.MouseMoveAt(Client(20, -200));
            // F9 is bound to Jump0 just for this key press, and SettingsChanged makes the view
            // read the binding. The binding is removed right after, before anything is asserted.
            Config.UserCurrent.Write(Config.KeyKey(Keys.F9), AppliedConfig.KeyValueFor(Verb.Find(Codes.Jump0)));
            Globals.Notify(Globals.Notifications.SettingsChanged);
            // From the line's start (20,-200) the jump goes to its other end (60,-200).
            Assert.True(View.DoKey(Keys.F9, '\0', false));
            Config.UserCurrent.RemoveValue(Config.KeyKey(Keys.F9));
            Globals.Notify(Globals.Notifications.SettingsChanged);
            Assert.Equal(Client(60, -200), View.CursorPositionLocalAction);
            View.Refresh();
            Globals.PerformAction(Verb.Find(Codes.MouseLargeStep));
            Globals.PerformAction(Verb.Find(Codes.Down));
            // After MouseLargeStep, Down moves the pointer 25 client pixels, with no shape to jump
            // to.
            Assert.Equal(Client(60, -200) + new Size(0, 25), View.CursorPositionLocalAction);

            Config.UserCurrent.Write(Config.Display_Jumps, (int)Config.JumpTargetMode.Directional);
            try
            {
                // In directional mode Left jumps back to the line's start. Pressed again, with no
                // target further left, it takes a plain 25 pixel step.
                Globals.PerformAction(Verb.Find(Codes.Left));
                Assert.Equal(Client(20, -200), View.CursorPositionLocalAction);
                Globals.PerformAction(Verb.Find(Codes.Left)); // no target that way: a step
                Assert.Equal(Client(20, -200) - new Size(25, 0), View.CursorPositionLocalAction);
            }
            finally
            {
                Config.UserCurrent.RemoveValue(Config.Display_Jumps);
            }
        }

        [Fact]
        public void TheToolbarShowsTheVerbsWhichTheSettingsInclude()
        {
            // By default Undo is on the toolbar and Delete is not.
            Assert.NotNull(m_Fixture.Editor.Toolbar.Items["tbUndo"]);
            Assert.Null(m_Fixture.Editor.Toolbar.Items["tbDelete"]);
            Config.UserCurrent.Write(Config.ToolbarIncludeKey(Codes.Delete), true);
            Config.UserCurrent.Write(Config.ToolbarIncludeKey(Codes.Undo), false);
            try
            {
                Globals.Notify(Globals.Notifications.SettingsChanged);
                Assert.Null(m_Fixture.Editor.Toolbar.Items["tbUndo"]);
                ToolStripItem delete = m_Fixture.Editor.Toolbar.Items["tbDelete"];
                // Delete is disabled with nothing selected and enabled once CreateLine leaves the
                // new line selected. Clicking it deletes the line.
                Assert.False(delete.Enabled);
                CreateLine(20, -200, 60, -200);
                Assert.True(delete.Enabled);
                delete.PerformClick();
                Assert.Empty(Page.Shapes);
            }
            finally
            {
                Config.UserCurrent.RemoveValue(Config.ToolbarIncludeKey(Codes.Delete));
                Config.UserCurrent.RemoveValue(Config.ToolbarIncludeKey(Codes.Undo));
                Globals.Notify(Globals.Notifications.SettingsChanged);
            }
        }
    }
}
