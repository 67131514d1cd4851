/*
 * Exercises number lines, number arc lines and number grids by sending clicks and keys to the view
 * shared through AppFixture, with page coordinates mapped to client points by Client. The
 * constructor gives each test a fresh document with snapping off, the selector tool, an ordinary
 * user and grid auto-move off. The App collection shares Globals.Root, and tests such as
 * Assert.Single(Page.Shapes) rely on starting empty. Field reads non-public fields by reflection
 * to check counts and values. Ink renders a shape into a bitmap to show something was drawn. Modal
 * dialogs are answered by handlers set up before the action that opens them.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Splash.Functions;
using Xunit;

namespace Splash.Tests
{
    /// <summary>Number lines, number arc lines and number grids, through the view's mouse and key handling</summary>
    [Collection("App")]
    public class NumberTests
    {
        private readonly AppFixture m_Fixture;

        public NumberTests(AppFixture fixture)
        {
            m_Fixture = fixture;
            // A new document per test keeps shapes from earlier tests off the current page.
            Globals.Root.AddNewDocument(new Document(false) { SnapMode = Shape.SnapModes.Off });
            View.EffectiveTool = Shape.Shapes.Selector;
            Globals.Root.User = Users.User;
            NumberGrid.AutoMove = NumberGrid.AutoMoves.Off;
        }

        private EditableView View => m_Fixture.View;
        private Page Page => View.CurrentPage;

        /// <summary>
        /// DataToClient maps page coordinates to the view's client pixels, as the mouse methods
        /// expect.
        /// </summary>
        private Point Client(float x, float y) => Geometry.ToPoint(View.DataToClient(new PointF(x, y)));

        /// <summary>
        /// The move comes first, as with a real mouse, then down and up at the same point. Passing
        /// clicks = 2 reports a double-click.
        /// </summary>
        private void Click(float x, float y, int clicks = 1)
        {
            View.MouseMoveAt(Client(x, y));
            View.MouseDownAt(Client(x, y), MouseButtons.Left, clicks);
            View.MouseUpAt(Client(x, y), MouseButtons.Left);
        }

        private void Press(Keys key, char ch = '\0') => View.DoKey(key, ch, false);

        /// <summary>Presses the key of each character (digits, space, Return and Backspace by their keys, others as characters only)</summary>
        private void Type(string text)
        {
            // E.g. '5' → Keys.D0 + 5 = Keys.D5, ' ' → Space, '\r' → Return, '\b' → Back. '+' goes
            // as Keys.None with the character '+'.
            foreach (char ch in text)
                Press(ch >= '0' && ch <= '9' ? Keys.D0 + (ch - '0') : ch == ' ' ? Keys.Space : ch == '\r' ? Keys.Return : ch == '\b' ? Keys.Back : Keys.None, ch);
        }

        private static T Field<T>(object target, string name) => (T)target.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(target);

        /// <summary>
        /// Two clicks with the tool draw a line from x = 20 to x = 120 at y = -100.
        /// </summary>
        private NumberLine CreateNumberLine()
        {
            View.EffectiveTool = Shape.Shapes.NumberLine;
            Click(20, -100);
            Click(120, -100);
            View.Refresh(); // measures the numbers, which sets the height of the line
            return Assert.IsType<NumberLine>(Assert.Single(Page.Shapes));
        }

        /// <summary>
        /// The count is the private m_Value passed through ToPublic.
        /// </summary>
        private static float Counted(NumberLine line) => line.ToPublic(Field<float>(line, "m_Value"));

        [Fact]
        public void NumberLineCountsWithKeysAndClicksAndKeepsItsCountWhenSaved()
        {
            NumberLine line = CreateNumberLine();
            Assert.Equal(Shape.Shapes.Selector, View.EffectiveTool);
            Assert.Equal(120, line.Vertices[1].X, 0);
            // Speech and sound are switched on so counting runs with them. The finally removes
            // both settings so other tests are unaffected.
            Config.UserUser.Write(Config.Use_Speech, true);
            Config.UserUser.Write(Config.NumberLine_Sound, true);
            try
            {
                // Two spaces count to 2. Typing 5 then a space gives 6, Backspace goes back to 5,
                // and Alt+Right counts on to 6.
                Type("  ");
                Assert.Equal(2, Counted(line));
                Type("5 ");
                Assert.Equal(6, Counted(line));
                Type("\b");
                Assert.Equal(5, Counted(line));
                Press(Keys.Alt | Keys.Right);
                Assert.Equal(6, Counted(line));
            }
            finally
            {
                Config.UserUser.RemoveValue(Config.Use_Speech);
                Config.UserUser.RemoveValue(Config.NumberLine_Sound);
            }

            float interval = Field<float>(line, "m_IntervalWidth");
            View.EffectiveTool = Shape.Shapes.NumberLine;
            // A click three intervals from the start at x = 20 sets the count to 3 on the existing
            // line rather than adding a shape.
            Click(20 + 3 * interval, -100);
            Assert.Equal(3, Counted(line));
            Assert.Single(Page.Shapes);

            // Saving and loading must keep the count, the vertices and the numbers.
            string file = Path.Combine(m_Fixture.Folder, "numberline.splash");
            Globals.Root.CurrentDocument.SaveFile(file);
            NumberLine loaded = Assert.IsType<NumberLine>(Document.FromFile(file).Page(0).Shapes.Single());
            Assert.Equal(3, Counted(loaded));
            Assert.Equal(line.Vertices, loaded.Vertices);
            Assert.Equal(line.Numbers, loaded.Numbers);

            Click(60, -250); // away from the line a new one starts
            Assert.IsType<NumberLine>(View.OngoingShape);
        }

        [Fact]
        public void TheSettingsDialogChangesTheStartAndStepOfCounting()
        {
            NumberLine line = CreateNumberLine();
            Assert.Null(line.DoubleClickText()); // pupils cannot change the settings
            Globals.Root.User = Users.Teacher;
            // released is set between the button's down and up, so the answer can tell whether the
            // dialog came up before the release. DoEvents lets pending messages run.
            bool released = false, openedReleased = false;
            ModalDialogs.Answer(() =>
            {
                View.MouseDownAt(Client(50, -100), MouseButtons.Left, 2);
                released = true;
                View.MouseUpAt(Client(50, -100), MouseButtons.Left);
                Application.DoEvents();
            }, dialog =>
            {
                openedReleased = released; // a dialog opened while the button is down takes its release
                ((NumericUpDown)dialog.Controls["nudStart"]).Value = 10;
                ((NumericUpDown)dialog.Controls["nudStep"]).Value = 2;
                ((TextBox)dialog.Controls["txtHighlight"]).Text = "12,x";
                dialog.AcceptButton.PerformClick(); // refused: not a list of numbers
                ((TextBox)dialog.Controls["txtHighlight"]).Text = "14, 12";
                dialog.AcceptButton.PerformClick();
            });
            Assert.True(openedReleased);
            // The start is held times 100: 10 → 1000.
            Assert.Equal(1000, line.StartNumbersAt100);
            // The accepted highlight "14, 12" is kept in ascending order.
            Assert.Equal(new[] { 12, 14 }, line.Highlight);
            Type(" ");
            // Start 10 with step 2: one count gives 12.
            Assert.Equal(12, Counted(line));
            View.DoShapeVerb(Codes.Decrement, ClickPosition.Sources.Keyboard);
            Type("  ");
            // After Decrement the two counts go 12 → 10 → 8.
            Assert.Equal(8, Counted(line));
        }

        [Fact]
        public void ACopyOfTheLineKeepsTheNumberOfIntervalsSet()
        {
            NumberLine line = CreateNumberLine();
            Globals.Root.User = Users.Teacher;
            // The handler must be set before the double-click, because the modal dialog blocks
            // until answered.
            AnswerDialog(dialog =>
            {
                ((TextBox)dialog.Controls["txtNumbers"]).Text = "5";
                dialog.AcceptButton.PerformClick();
            });
            Globals.PerformAction(Verb.Find(Codes.DoubleClick));
            Globals.Root.User = Users.User;
            // Five intervals were typed into the settings.
            Assert.Equal(5, line.LastInterval);
            Globals.PerformAction(Verb.Find(Codes.PageDuplicate));
            Assert.Equal(5, Assert.IsType<NumberLine>(Page.Shapes.Single()).LastInterval); // not spaced as a line fitting its length
        }

        [Fact]
        public void CountingStopsAtZeroWhenNegativeNumbersAreNotAllowed()
        {
            NumberLine line = CreateNumberLine();
            line.NoNegative = true;
            // Counting down from 0 with NoNegative stays at 0 and keeps direction 1.
            View.DoShapeVerb(Codes.CountDownOne, ClickPosition.Sources.Keyboard);
            Assert.Equal(0, Counted(line));
            Assert.Equal(1, line.Direction);
            View.DoShapeVerb(Codes.CountUpOne, ClickPosition.Sources.Keyboard);
            View.DoShapeVerb(Codes.Decrement, ClickPosition.Sources.Keyboard);
            // Up one gives 1. After Decrement the two counts go 1 → 0 and then stop at 0, with
            // direction now -1.
            Type("  ");
            Assert.Equal(0, Counted(line));
            Assert.Equal(-1, line.Direction);
        }

        /// <summary>The number of dark pixels within the area (of the page) when the shape is drawn</summary>
        internal static int Ink(Shape shape, RectangleF area, EditableView view)
        {
            // The bitmap is four times the area's size: a 100 × 5 area becomes 400 × 20 pixels.
            using (Bitmap bitmap = new Bitmap((int)area.Width * 4, (int)area.Height * 4))
            using (Graphics graphics = Graphics.FromImage(bitmap))
            {
                graphics.Clear(Color.White);
                graphics.ScaleTransform(4, 4);
                // With the default prepend order, points are translated first, then scaled, so the
                // area's corner lands at the bitmap's origin.
                graphics.TranslateTransform(-area.X, -area.Y);
                using (NetCanvas canvas = new NetCanvas(graphics))
                    shape.Draw(canvas, 4, 4, view, InvalidationBuffer.Base);
                // Pixels are walked row by row: x = index % width, y = index / width. Those with
                // brightness below 0.5 count as ink.
                return Enumerable.Range(0, bitmap.Width * bitmap.Height).Count(index => bitmap.GetPixel(index % bitmap.Width, index / bitmap.Width).GetBrightness() < 0.5f);
            }
        }

        [Fact]
        public void NumbersArcLabelsAndEquationCharactersAreDrawn()
        {
            NumberLine line = CreateNumberLine();
            // This band from y = -97.5 to -92.5 lies just below the line at y = -100.
            Assert.True(Ink(line, new RectangleF(20, -97.5f, 100, 5), View) > 100); // the numbers under the ticks
            View.EffectiveTool = Shape.Shapes.NumberArcLine;
            Click(20, -150);
            Click(140, -150);
            // Ctrl+Space starts an arc at the line's start, the click ends it at x = 50, and the
            // Returns step through its labels.
            Press(Keys.Control | Keys.Space, ' ');
            Click(50, -150);
            Type("\r\r+2\r");
            Assert.True(Ink(Page.Shapes.Last(), new RectangleF(20, -170, 40, 9), View) > 20); // the label above the arc
            View.EffectiveTool = Shape.Shapes.Equation;
            Click(20, -50);
            Type("12");
            // The caret shape is the equation being typed with "12".
            Assert.True(Ink(Shape.CaretShape, Shape.CaretShape.Bounds, View) > 20);
        }

        /// <summary>Answers the modal dialog when it opens</summary>
        private static void AnswerDialog(Action<Form> answer)
        {
            EventHandler idle = null;
            idle = (sender, e) =>
            {
                // The first visible modal form is answered.
                Form dialog = Application.OpenForms.Cast<Form>().FirstOrDefault(form => form.Modal && form.Visible);
                if (dialog == null)
                    return;
                // The handler removes itself before answering so it answers only one dialog. It is
                // declared null first so the lambda can refer to itself.
                Application.Idle -= idle;
                answer(dialog);
            };
            Application.Idle += idle;
        }

        private NumberArcLine CreateArcLine()
        {
            View.EffectiveTool = Shape.Shapes.NumberArcLine;
            // The arc line runs from x = 20 to x = 140 at y = -100.
            Click(20, -100);
            Click(140, -100);
            return Assert.IsType<NumberArcLine>(Assert.Single(Page.Shapes));
        }

        [Fact]
        public void ArcsAreAddedAlongTheArcLineAndLabelled()
        {
            NumberArcLine line = CreateArcLine();
            // Return starts typing the labels, each Return moves on to the next; an arc after another shares its first label
            foreach ((float end, string labels) in new[] { (50f, "\r3\r+2\r5\r"), (70f, "\r+3\r8\r"), (100f, "\r+4\r12\r") })
            {
                // Ctrl+Space starts an arc where the last ended (or at the start of the line)
                Press(Keys.Control | Keys.Space, ' ');
                Assert.NotNull(View.OngoingShape);
                Click(end, -100);
                Assert.Null(View.OngoingShape);
                Type(labels);
            }
            List<Shape> arcs = line.DirectContents.ToList();
            Assert.Equal(3, arcs.Count);
            // Each arc starts where the last ended: 20–50, 50–70, 70–100.
            Assert.Equal(new[] { 20.0, 50, 70 }, arcs.Select(arc => Math.Round(Field<PointF[]>(arc, "Vertices")[0].X)));
            Assert.Equal(new[] { 50.0, 70, 100 }, arcs.Select(arc => Math.Round(Field<PointF[]>(arc, "Vertices")[1].X)));
            // Labels are joined with spaces. Later arcs begin with an empty shared label, which
            // gives the leading space.
            Assert.Equal(new[] { "3 +2 5", " +3 8", " +4 12" }, arcs.Select(arc => string.Join(" ", arc.Text.Fragments.Select(f => f.Text))));
            Assert.Null(Shape.CaretShape);
            // The arc line is drawn with its arcs, so a failure while drawing fails the test.
            View.Refresh();
        }

        [Fact]
        public void AfterItsSettingsTheArcLineStartsArcsAtItsStartNumber()
        {
            NumberArcLine line = CreateArcLine();
            AnswerDialog(dialog =>
            {
                ((CheckBox)dialog.Controls["chkUseNumbers"]).Checked = true;
                ((NumericUpDown)dialog.Controls["nudStart"]).Value = 10;
                dialog.AcceptButton.PerformClick();
            });
            Globals.PerformAction(Verb.Find(Codes.DoubleClick));
            Assert.Equal(1000, line.StartNumbersAt100);
            Press(Keys.Space, ' ');
            Assert.NotNull(View.OngoingShape);
            // Space starts an arc at the line's first tick, which is the start number 10.
            Assert.Equal(line.Vertices[0].X, Field<PointF[]>(View.OngoingShape, "Vertices")[0].X, 1); // at the first tick, 10
            Click(60, -100);
            Assert.Single(line.DirectContents);
            // The bounds start near the line's left end at x = 20 rather than at the page corner.
            Assert.InRange(line.RefreshBounds().Left, 10, 20); // not stretched to the corner of the page
            // with numbers there are no end labels: each arc takes its own label
            Type("\r+2\r");
            Press(Keys.Control | Keys.Space, ' ');
            Click(100, -100);
            Type("\r+3\r");
            // The second fragment of each arc holds the label typed for it.
            Assert.Equal(new[] { "+2", "+3" }, line.DirectContents.Select(arc => arc.Text.Fragments.ElementAt(1).Text));
        }

        [Fact]
        public void TheArcLineWithNumbersIsBoundedByTheLineAndItsNumbersAndSelectedByABox()
        {
            NumberArcLine line = CreateArcLine();
            AnswerDialog(dialog =>
            {
                ((CheckBox)dialog.Controls["chkUseNumbers"]).Checked = true;
                dialog.AcceptButton.PerformClick();
            });
            Globals.PerformAction(Verb.Find(Codes.DoubleClick));
            Press(Keys.Space, ' ');
            Click(60, -100);
            Press(Keys.Control | Keys.Space, ' ');
            Click(100, -100);
            View.Refresh(); // measures the numbers
            Assert.Equal(2, line.DirectContents.Count());
            // Height within 20–60 shows the numbers under the line are included in the bounds.
            Assert.InRange(line.Bounds.Height, 20, 60);
            Page.DeselectAll();
            // The drag from (5,-135) to (155,-55) encloses the line from x = 20 to 140 and its
            // numbers below.
            View.MouseDownAt(Client(5, -135), MouseButtons.Left, 1);
            View.MouseMoveAt(Client(80, -100));
            View.MouseMoveAt(Client(155, -55));
            View.MouseUpAt(Client(155, -55), MouseButtons.Left);
            Assert.True(Page.IsShapeSelected(line));
        }

        [Fact]
        public void AnArcEndingBeyondTheLineIsNotCreated()
        {
            NumberArcLine line = CreateArcLine();
            Press(Keys.Control | Keys.Space, ' ');
            // x = 160 is beyond the line's end at 140, so the arc stays unfinished until Escape
            // cancels it.
            Click(160, -100);
            Assert.NotNull(View.OngoingShape);
            Press(Keys.Escape);
            Assert.Null(View.OngoingShape);
            Assert.False(line.HasContents);
        }

        /// <summary>
        /// Cells are found by their top-left corner. Each cell is 10 × 10.
        /// </summary>
        private NumberGrid Cell(float x, float y) => Page.Shapes.OfType<NumberGrid>().Single(grid => grid.Bounds.Location == new PointF(x, y));

        [Fact]
        public void AColumnAdditionIsTypedIntoCellsWhichMoveOnByThemselves()
        {
            View.EffectiveTool = Shape.Shapes.NumberGrid;
            CheckBox right = (CheckBox)m_Fixture.Editor.PaletteContent(PalettePurpose.Specials.Number).Controls.Find("chkRight", true).Single();
            // OnClick is called through reflection to act on the checkbox as a user's click would.
            typeof(Control).GetMethod("OnClick", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(right, new object[] { EventArgs.Empty });
            Assert.Equal(NumberGrid.AutoMoves.Right, NumberGrid.AutoMove);
            Assert.True(right.Checked);
            // (12,-188) lies in the cell whose corner is (10,-190).
            Click(12, -188);
            Type("47");
            // With auto-move to the right, each digit moves on a cell. Shift+Enter goes to the
            // next row, back at the first column.
            Press(Keys.Shift | Keys.Enter);
            Type("35");
            Press(Keys.Shift | Keys.Enter);
            Type(";1;82");
            Assert.Equal(new[] { 4, 7, 3, 5, 8, 2 }, new[] { Cell(10, -190), Cell(20, -190), Cell(10, -180), Cell(20, -180), Cell(10, -170), Cell(20, -170) }.Select(grid => grid.Value));
            // After ";1;82" the third row holds 8 and 2, and its first cell keeps a carry of 1.
            Assert.Equal(1, Field<int>(Cell(10, -170), "m_CarryValue"));
            NumberGrid next = Assert.IsType<NumberGrid>(View.OngoingShape);
            // After the last digit an empty cell waits to the right at x = 30.
            Assert.Equal(new RectangleF(30, -170, 10, 10), next.Bounds);
            Assert.False(next.HasContent());
            View.Refresh();
        }

        [Fact]
        public void WithoutAutoMoveDigitsBuildANumberAndADigitCanBeCrossedOut()
        {
            View.EffectiveTool = Shape.Shapes.NumberGrid;
            Click(52, -152);
            Type("1234");
            NumberGrid grid = Cell(50, -160);
            // After four digits the value is 123, so the fourth digit is not added.
            Assert.Equal(123, grid.Value);
            Type("\b");
            Assert.Equal(12, grid.Value);
            Type("/9");
            // "/9" puts the new value 9 ahead of the 12 it crosses out.
            Assert.Equal(new[] { 9, 12 }, Field<int[]>(grid, "Values"));
            Type("//"); // at most three levels
            Assert.Equal(3, Field<int[]>(grid, "Values").Length);

            Press(Keys.Escape);
            // Clicking inside an existing cell edits it. Backspace drops one level, leaving two.
            Click(52, -152); // back into the same cell, which is edited rather than added again
            Type("\b");
            Press(Keys.Return);
            Assert.Same(grid, Assert.Single(Page.Shapes));
            Assert.Equal(2, Field<int[]>(grid, "Values").Length);
            Press(Keys.Right); // from the finished cell to a new one beside it
            // Right moves from the finished cell to a new one at x = 60 beside it.
            Assert.Equal(new RectangleF(60, -160, 10, 10), Assert.IsType<NumberGrid>(View.OngoingShape).Bounds);
            Press(Keys.Escape);
            Globals.PerformAction(Verb.Find(Codes.Undo));
            // Undo brings back the three levels from before the edit.
            Assert.Equal(3, Field<int[]>(grid, "Values").Length);
        }

        [Fact]
        public void ACellTurnsIntoAnEquationWhichTakesTheKeys()
        {
            View.EffectiveTool = Shape.Shapes.NumberGrid;
            Click(72, -132);
            Assert.IsType<NumberGrid>(View.OngoingShape);
            // The equation verb applies while a cell is being typed into. Performing it replaces
            // the cell, and typed keys go to the equation.
            Assert.True(Verb.Find(Codes.NGEquationFraction).IsApplicable());
            Globals.Root.PerformAction(Verb.Find(Codes.NGEquationFraction));
            Assert.Null(View.OngoingShape);
            Type("3");
            Equations.Equation equation = Assert.IsType<Equations.Equation>(Assert.Single(Page.Shapes)); // in place of the cell
            Assert.Contains("3", equation.Text.Fragments.Select(fragment => fragment.Text));
        }
    }
}
