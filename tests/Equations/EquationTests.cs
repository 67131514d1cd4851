using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Splash.Equations;
using Splash.Functions;
using Xunit;

namespace Splash.Tests
{
    /// <summary>The equation editor (J12): typed through the view's keys and the equation verbs, edited, drawn, saved and loaded</summary>
    [Collection("App")]
    public class EquationTests : IDisposable
    {
        private readonly AppFixture m_Fixture;
        /// <summary>Each equation is started further down the page, clear of the others</summary>
        private static float g_NextY = 20;

        public EquationTests(AppFixture fixture)
        {
            m_Fixture = fixture;
            fixture.Reset();
        }

        public void Dispose()
        {
            Key(Keys.Escape);
            m_Fixture.View.EffectiveTool = Shape.Shapes.Selector;
        }

        #region Helpers
        /// <summary>Clicks on the page with the equation tool; the new equation has the caret</summary>
        private Equation Start()
        {
            EditableView view = m_Fixture.View;
            view.EffectiveTool = Shape.Shapes.Equation;
            PointF click = view.DataToClient(new PointF(20, g_NextY - view.CurrentPage.Size.Height));
            g_NextY += 25;
            var args = new MouseEventArgs(MouseButtons.Left, 1, (int)click.X, (int)click.Y, 0);
            Raise("OnMouseDown", args);
            Raise("OnMouseUp", args);
            return Assert.IsType<Equation>(Shape.CaretShape);
        }

        private void Raise(string method, EventArgs args)
        {
            typeof(Control).GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(m_Fixture.View, new object[] { args });
        }

        private void Key(Keys key, int times = 1)
        {
            for (int count = 0; count < times; count++)
                Raise("OnKeyDown", new KeyEventArgs(key));
        }

        /// <summary>Types the characters; a backspace is its key followed by its character, as Windows sends it</summary>
        private void Type(string text)
        {
            foreach (char ch in text)
            {
                var down = new KeyEventArgs(Keys.Back);
                if (ch == '\b')
                    Raise("OnKeyDown", down);
                if (!down.SuppressKeyPress)
                    Raise("OnKeyPress", new KeyPressEventArgs(ch));
            }
        }

        private static void Verb(Codes code)
        {
            Globals.PerformAction(Functions.Verb.Find(code));
        }

        /// <summary>The parts of the equation as its diagnostic lists them, without their positions</summary>
        private static string Describe(Equation equation)
        {
            var output = new StringBuilder();
            equation.Diagnostic(output);
            return string.Join("|", output.ToString().Split('\n').Where(line => Regex.IsMatch(line, "^[0-9]+:")).Select(line => Regex.Replace(line, @" \{X=.*$", "")));
        }
        #endregion

        [Fact]
        public void TypeDrawSaveAndLoad()
        {
            Equation equation = Start();
            Type("x=(a+b)");
            Verb(Codes.EquationPower);
            Type("2");
            Key(Keys.Right);
            Type("+");
            Verb(Codes.EquationDivide);
            Type("1");
            Key(Keys.Down);
            Type("2");
            Key(Keys.Right);
            Verb(Codes.EquationRoot);
            Type("y");
            Key(Keys.Right);
            Globals.PerformAction(new MatrixAction(2, 2, '('));
            Type("1");
            Key(Keys.Right);
            Type("2");
            Key(Keys.Down);
            Type("4");
            Key(Keys.Left, 2);
            Type("3");
            string typed = Describe(equation);
            Assert.Equal("0: \"x=\" Standard parent=- children=1|1: ( parent=0 children=2,14,15|2: \"+\" Standard parent=1 children=3|"
                + "3: Divide parent=2 children=4,12,13|4: Root parent=3 children=5,11|5: ( parent=4 children=-,6,-|6: Matrix parent=5 children=-,7,8,9,10|"
                + "7: \"1\" Standard parent=6 children=-|8: \"2\" Standard parent=6 children=-|9: \"3\" Standard parent=6 children=-|10: \"4\" Standard parent=6 children=-|"
                + "11: \"y\" Standard parent=4 children=-|12: \"1\" Standard parent=3 children=-|13: \"2\" Standard parent=3 children=-|"
                + "14: \"a+b\" Standard parent=1 children=-|15: \"2\" Standard parent=1 children=-", typed);

            int dark = NumberTests.Ink(equation, equation.Bounds, m_Fixture.View);
            Assert.True(dark > 100, "drawn " + dark);

            string file = Path.Combine(m_Fixture.Folder, "Equation.splash");
            Globals.Root.CurrentDocument.SaveFile(file);
            Equation loaded = Document.FromFile(file).Pages.SelectMany(page => page.Shapes).OfType<Equation>().Single(shape => shape.ID == equation.ID);
            Assert.Equal(typed, Describe(loaded));
        }

        [Fact]
        public void ArrowsStopOnceAtEachPosition()
        {
            Equation equation = Start();
            Type("ab");
            Verb(Codes.EquationDivide);
            Type("1");
            Key(Keys.Down);
            Type("2");
            Key(Keys.Right);
            Type("c");
            Key(Keys.Home);
            // before a, before b, after b, then into the numerator (not before the fraction, where the caret would look the same)
            Key(Keys.Right, 3);
            Type("9");
            // out of the numerator to after the fraction, then into the text after it
            Key(Keys.Right, 2);
            Type("d");
            // back to the start of that text, then into the end of the denominator
            Key(Keys.Left, 2);
            Type("8");
            Assert.Equal("0: \"ab\" Standard parent=- children=1|1: Divide parent=0 children=2,3,4|2: \"dc\" Standard parent=1 children=-|3: \"91\" Standard parent=1 children=-|4: \"28\" Standard parent=1 children=-", Describe(equation));
        }

        [Fact]
        public void AClickInAnEquationPutsTheCaretThere()
        {
            Equation equation = Start();
            Type("abcd");
            Key(Keys.Escape);
            RectangleF bounds = equation.Bounds;
            PointF click = m_Fixture.View.DataToClient(new PointF(bounds.X + bounds.Width / 2, bounds.Y + bounds.Height / 2)); // between b and c
            var args = new MouseEventArgs(MouseButtons.Left, 1, (int)click.X, (int)click.Y, 0);
            Raise("OnMouseDown", args);
            Raise("OnMouseUp", args);
            Type("x");
            Assert.Equal("0: \"abxcd\" Standard parent=- children=-", Describe(equation));
        }

        [Fact]
        public void BackspaceAndSelection()
        {
            Equation equation = Start();
            Type("x(ab");
            Key(Keys.Left, 2);
            // at the start of the contents: the brackets go, keeping the contents
            Type("\b");
            Assert.Equal("0: \"xab\" Standard parent=- children=-", Describe(equation));
            Key(Keys.Right | Keys.Shift, 2);
            Verb(Codes.EquationSquareBracket);
            Type("z");
            Assert.Equal("0: \"x\" Standard parent=- children=1|1: [ parent=0 children=2,3,-|2: \"z\" Standard parent=1 children=-|3: \"ab\" Standard parent=1 children=-", Describe(equation));
            // a selection running out of the brackets takes all of them; typing replaces it
            Key(Keys.Left | Keys.Shift, 3);
            Type("w");
            Assert.Equal("0: \"xw\" Standard parent=- children=-", Describe(equation));
            // a selection from the end of some text takes none of that text
            Verb(Codes.EquationRoot);
            Type("1");
            Key(Keys.Right);
            Key(Keys.Home);
            Key(Keys.Right, 2);
            Key(Keys.Right | Keys.Shift, 2);
            Type("v");
            Assert.Equal("0: \"xwv\" Standard parent=- children=-", Describe(equation));
            // an empty denominator cannot be deleted while the numerator has something in it
            Verb(Codes.EquationDivide);
            Type("1");
            Key(Keys.Down);
            Type("\b\b");
            Assert.Contains("Divide", Describe(equation));
            // a limit which began the equation is taken away by a backspace before the first of its letters, leaving the equation empty
            equation = Start();
            Verb(Codes.EquationLimit);
            Type("x");
            Key(Keys.Left);
            Type("\b");
            Assert.Equal("0: \"\" Standard parent=- children=-", Describe(equation));
            Type("y");
            Assert.Equal("0: \"y\" Standard parent=- children=-", Describe(equation));
        }

        [Fact]
        public void MatrixRowsAndColumns()
        {
            Equation equation = Start();
            Globals.PerformAction(new MatrixAction(1, 1, '['));
            Type("1");
            Equation.GlobalVerb(Codes.AddColumn, new Transaction());
            Type("2");
            Equation.GlobalVerb(Codes.AddRow, new Transaction());
            Type("4");
            Assert.Equal(4, Regex.Matches(Describe(equation), "parent=1 ").Count);
            Equation.GlobalVerb(Codes.RemoveColumn, new Transaction());
            Assert.Equal(Shape.VerbResult.Continuing, equation.DoGlobalVerb(Codes.RemoveRow, new Transaction()));
            Assert.Equal("0: [ parent=- children=-,1,-|1: Matrix parent=0 children=-,2|2: \"1\" Standard parent=1 children=-", Describe(equation));
            // the last row and column stay
            Assert.Equal(Shape.VerbResult.Unchanged, equation.DoGlobalVerb(Codes.RemoveRow, new Transaction()));
            Assert.Equal(Shape.VerbResult.Unchanged, equation.DoGlobalVerb(Codes.RemoveColumn, new Transaction()));
        }

        [Fact]
        public void ModulusBarsAreNoHeavierThanBrackets()
        {
            int[] ink = new[] { Codes.EquationModulus, Codes.EquationSquareBracket }.Select(code =>
            {
                Equation equation = Start();
                Verb(code);
                Type("b");
                Key(Keys.Escape);
                return NumberTests.Ink(equation, equation.Bounds, m_Fixture.View);
            }).ToArray();
            Assert.True(ink[0] < ink[1], string.Join(" ", ink));
        }

        [Fact]
        public void LargerTextIsLaidOutAgain()
        {
            Equation equation = Start();
            // long enough that one size step widens it by whole millimetres, in which the text is measured under Mono
            Type("abcdefghijklmnopqrst");
            float width = equation.Bounds.Width;
            Verb(Codes.TextLarger);
            Assert.True(equation.Bounds.Width > width, width + " " + equation.Bounds.Width);
            // the caret is drawn at its place in the text laid out again
            PointF drawn = Shape.Caret.Location;
            Shape.Caret.CalculateCoordinates();
            Assert.Equal(Shape.Caret.Location, drawn);
        }

        [Fact]
        public void CodesWithoutTheCodesFile()
        {
            Equation equation = Start();
            Type("a#sq");
            // the code box is open (and empty, as the codes are not shipped): the letters are not typed into the equation
            Assert.Equal("0: \"a\" Standard parent=- children=-", Describe(equation));
            Key(Keys.Escape);
            Type("##b");
            Assert.Equal("0: \"a#b\" Standard parent=- children=-", Describe(equation));
        }

        [Fact]
        public void VerbsUndoAndNewLine()
        {
            Equation equation = Start();
            Type("a");
            Verb(Codes.EquationDivide);
            Verb(Codes.Undo);
            Assert.Equal("0: \"a\" Standard parent=- children=-", Describe(equation));
            Key(Keys.Enter);
            Equation next = Assert.IsType<Equation>(Shape.CaretShape);
            Assert.NotSame(equation, next);
            Assert.True(next.Bounds.Top > equation.Bounds.Top);
        }
    }
}
