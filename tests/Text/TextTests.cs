/*
 * Exercises text editing through EditableView the way a user would. Click turns data coordinates
 * into client points and feeds them through mouse move, down and up. Characters and keys go
 * through DoKey. Xunit builds a new instance per test, so the constructor gives each test a new
 * document with the Selector tool. Reopened saves the document and loads it back, showing that
 * typed text survives a round trip. The tests cover text lines, labels on lines, table cells,
 * protection, the size and bold verbs, and the formatting of lengths from settings.
 */
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Splash.Functions;
using Xunit;

namespace Splash.Tests
{
    /// <summary>Text lines, labels and table cells typed into through the view's key handling</summary>
    [Collection("App")]
    public class TextTests
    {
        private readonly AppFixture m_Fixture;

        public TextTests(AppFixture fixture)
        {
            m_Fixture = fixture;
            // Each test gets its own new current document, so shapes from earlier tests are not on
            // the page.
            Globals.Root.AddNewDocument(new Document(false));
            View.EffectiveTool = Shape.Shapes.Selector;
        }

        private EditableView View => m_Fixture.View;
        private Page Page => View.CurrentPage;

        /// <summary>
        /// DataToClient gives float client coordinates, and Geometry.ToPoint turns them into the
        /// integer Point that the mouse methods take.
        /// </summary>
        private Point Client(float x, float y) => Geometry.ToPoint(View.DataToClient(new PointF(x, y)));

        private void Click(float x, float y, int clicks = 1)
        {
            View.MouseMoveAt(Client(x, y));
            View.MouseDownAt(Client(x, y), MouseButtons.Left, clicks);
            View.MouseUpAt(Client(x, y), MouseButtons.Left);
            Application.DoEvents(); // a double click acts once the button is released
        }

        private void Type(string text)
        {
            // Each character is sent as a typed char with Keys.None. Its return value is not
            // checked, unlike in Key.
            foreach (char ch in text)
                View.DoKey(Keys.None, ch, true);
        }

        /// <summary>
        /// Asserts that DoKey reports the key as handled, so an ignored Back, arrow or Enter fails
        /// at that step.
        /// </summary>
        private void Key(Keys key) => Assert.True(View.DoKey(key, '\0', false));

        private Page Reopened()
        {
            // Every call overwrites the same file, so only the last saved state is read back.
            string file = Path.Combine(m_Fixture.Folder, "text.splash");
            Globals.Root.CurrentDocument.SaveFile(file);
            return Document.FromFile(file).Page(0);
        }

        [Fact]
        public void TextLineIsTypedIntoWithBackspaceArrowsAndSelection()
        {
            View.EffectiveTool = Shape.Shapes.TextLine;
            Click(20, -200);
            TextLine line = Assert.IsType<TextLine>(Shape.CaretShape);
            // Worked trace: "Helo wrldd" becomes "Helo wrld" after Back. Three Lefts put the caret
            // after "w", and typing "o" gives "Helo world". Home and two Rights put the caret
            // after "He", and typing "l" gives "Hello world".
            Type("Helo wrldd");
            Key(Keys.Back);
            Key(Keys.Left);
            Key(Keys.Left);
            Key(Keys.Left);
            Type("o");
            Key(Keys.Home);
            Key(Keys.Right);
            Key(Keys.Right);
            Type("l");
            Assert.Equal("Hello world", line.LabelText);
            Key(Keys.End);
            // Two Shift+Left presses select "ld", which typing "k" replaces, giving "Hello work".
            Key(Keys.Shift | Keys.Left);
            Key(Keys.Shift | Keys.Left);
            Type("k");
            Assert.Equal("Hello work", line.LabelText);
            Key(Keys.Enter);
            Type("two");
            // Up moves to the first fragment at about the caret's horizontal position, offset 3 or
            // 4 below the end of "two".
            Key(Keys.Up);
            Assert.Equal(0, Shape.Caret.FragmentIndex);
            Assert.InRange(Shape.Caret.CharacterOffset, 3, 4); // below the end of "two"
            Assert.Equal("Hello work\r\ntwo", line.LabelText);
            Assert.Equal(2, line.Text.Fragments.Count);
            // Two lines of text must make the shape taller than one and a half single-line
            // heights.
            Assert.True(line.Bounds.Height > TextEngineHeight(line) * 1.5f);

            // Undo takes back only the last typed character, so "two" becomes "tw", both in memory
            // and after reopening.
            Globals.PerformAction(Verb.Find(Codes.Undo));
            Assert.Equal("Hello work\r\ntw", line.LabelText);
            Assert.Equal("Hello work\r\ntw", Reopened().Shapes.OfType<TextLine>().Single().LabelText);
        }

        private static float TextEngineHeight(Shape shape) => Shape.TextEngine.LineHeight(shape.TextStyle);

        [Fact]
        public void EmptyTextLineIsRemovedWhenTheCaretLeavesAndBackspaceAtTheStartDoesNothing()
        {
            View.EffectiveTool = Shape.Shapes.TextLine;
            Click(20, -200);
            Shape first = Shape.CaretShape;
            // Passes if Back reports nothing done, or if it did act but the text stayed empty.
            Assert.False(View.DoKey(Keys.Back, '\0', false) && first.LabelText != "");
            // Clicking elsewhere with the TextLine tool starts a new line there and removes the
            // empty first one, leaving a single shape.
            Click(100, -100);
            Assert.DoesNotContain(first, Page.Shapes);
            Assert.Single(Page.Shapes);
        }

        [Fact]
        public void DoubleClickingALineAddsALabelAboveIt()
        {
            View.EffectiveTool = Shape.Shapes.Line;
            Click(20, -200);
            Click(120, -200);
            View.EffectiveTool = Shape.Shapes.Selector;
            Shape line = Page.Shapes.Single();
            // A double click at x 70, the midpoint of the line drawn from 20 to 120, starts a
            // label on the line itself instead of a new shape.
            Click(70, -200, 2);
            Assert.Same(line, Shape.CaretShape);
            Type("AB");
            Assert.Equal("AB", line.LabelText);
            RectangleF text = line.CalculateTextBounds(false);
            // The label is centred on x 70 to one decimal place, and its bottom lies within half a
            // unit of the line's y of -200.
            Assert.Equal(70, text.X + text.Width / 2, 1);
            Assert.InRange(text.Bottom, -200.5f, -199.5f);
            Key(Keys.Escape);
            Assert.Null(Shape.CaretShape);
            Assert.Equal("AB", Reopened().Shapes.Single().LabelText);
        }

        [Fact]
        public void SelectingAnotherShapeEndsTheTypingSoThatDeleteRemovesThatShape()
        {
            View.EffectiveTool = Shape.Shapes.Rectangle;
            // With the Rectangle tool, three clicks at (20,-100), (80,-100) and (80,-50) draw a
            // rectangle reaching x 20.
            Click(20, -100);
            Click(80, -100);
            Click(80, -50);
            View.EffectiveTool = Shape.Shapes.TextLine;
            Click(20, -200);
            Shape line = Shape.CaretShape;
            Type("Hi");
            View.EffectiveTool = Shape.Shapes.Selector;
            // The click at (20,-75) falls on the rectangle's edge at x 20. It selects the
            // rectangle and ends typing into the text line.
            Click(20, -75);
            Assert.Null(Shape.CaretShape);
            // Delete then removes the rectangle and leaves only the text line, with its text
            // intact.
            Key(Keys.Delete);
            Assert.Same(line, Assert.Single(Page.Shapes));
            Assert.Equal("Hi", line.LabelText);
        }

        [Fact]
        public void TextSizeAndBoldChangeFromTheirVerbs()
        {
            View.EffectiveTool = Shape.Shapes.TextLine;
            Click(20, -200);
            Shape line = Shape.CaretShape;
            Type("Big");
            float width = line.Bounds.Width;
            float size = line.TextStyle.Size;
            Globals.PerformAction(Verb.Find(Codes.TextLarger));
            Globals.PerformAction(Verb.Find(Codes.ToggleBold));
            Assert.True(line.TextStyle.Size > size);
            Assert.True((line.TextStyle.Style & FontStyle.Bold) != 0);
            // The larger bold text must widen the line's bounds.
            Assert.True(line.Bounds.Width > width);
            // A single Undo reverses only the bold toggle; the size is not checked afterwards.
            Globals.PerformAction(Verb.Find(Codes.Undo));
            Assert.Equal(FontStyle.Regular, line.TextStyle.Style);
        }

        [Fact]
        public void TableCellIsTypedInto()
        {
            View.EffectiveTool = Shape.Shapes.Table;
            Click(20, -200);
            // Dragging from (20,-200) to (110,-170) with the Table tool creates a table that must
            // have three rows.
            Click(110, -170);
            View.EffectiveTool = Shape.Shapes.Selector;
            Table table = Assert.IsType<Table>(Page.Shapes.Single());
            Assert.Equal(3, table.Rows);
            // The double click lands in the cell that Cell(2, 1) returns, and typing goes into a
            // CellText shape in that cell.
            Click(75, -175, 2);
            Assert.IsType<CellText>(Shape.CaretShape);
            Type("42");
            Assert.Equal("42", table.Cell(2, 1).DirectContents.Single().LabelText);
            RectangleF text = Shape.CaretShape.Bounds;
            // The centre of the caret shape's bounds must lie inside that cell, so the text is
            // placed within the cell.
            Assert.True(table.Cell(2, 1).Bounds.Contains(Geometry.Centre(text)));
            Table reopened = Reopened().Shapes.OfType<Table>().Single();
            Assert.Equal("42", reopened.Cell(2, 1).DirectContents.Single().LabelText);
        }

        [Fact]
        public void ProtectedTextCannotBeTyped()
        {
            View.EffectiveTool = Shape.Shapes.TextLine;
            Click(20, -200);
            Shape line = Shape.CaretShape;
            Type("a");
            // Text protection only takes effect while Globals.Root.Protect is on. The old value is
            // restored in finally.
            line.Protect = Shape.ProtectOptions.Text;
            bool protect = Globals.Root.Protect;
            Globals.Root.Protect = true;
            try
            {
                Type("b");
                Assert.Equal("a", line.LabelText);
            }
            finally
            {
                Globals.Root.Protect = protect;
            }
        }

        [Fact]
        public void LengthsAreFormattedInTheUnitsAndScaleOfTheSettings()
        {
            // Units and scale are written into the document's settings, then applied by raising
            // SettingsChanged.
            Config settings = Globals.Root.CurrentDocument.GetCreateBothSettings();
            settings.Write(Config.Units, (int)Measures.Units.cm);
            settings.Write(Config.Measure_Scale, 2f);
            Globals.Notify(Globals.Notifications.SettingsChanged);
            // A length of 25 at a scale of 2 is 50 mm, shown as "5 cm" in cm units.
            Assert.Equal("5 cm", Measures.FormatLength(25));
            settings.Write(Config.Units, (int)Measures.Units.GridSquare);
            Globals.Notify(Globals.Notifications.SettingsChanged);
            // With grid squares chosen, the same length falls back to millimetres while the page
            // has plain paper.
            Assert.Equal("50 mm", Measures.FormatLength(25)); // plain paper has no squares
            Page.Paper = Paper.CreateNew(Paper.Papers.Square, Page.Paper);
            // On square paper the same length is 2.5 squares, formatted here without a unit.
            Assert.Equal("2.5", Measures.FormatLengthWithoutUnits(25));
            // π/2 radians is formatted as "90°".
            Assert.Equal("90°", Measures.FormatAngle((float)System.Math.PI / 2));
        }
    }
}
