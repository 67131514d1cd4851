using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace Splash.Tests
{
    [Collection("App")]
    public class JigsawTests
    {
        private readonly AppFixture m_Fixture;

        public JigsawTests(AppFixture fixture)
        {
            m_Fixture = fixture;
        }

        /// <summary>Answers the modal dialogs as they open, in turn, through their own controls</summary>
        private static void AnswerDialogs(params Action<Form>[] answers)
        {
            Queue<Action<Form>> queue = new Queue<Action<Form>>(answers);
            EventHandler idle = null;
            idle = (sender, e) =>
            {
                Form dialog = Application.OpenForms.Cast<Form>().FirstOrDefault(form => form.Modal && form.Visible);
                if (dialog == null || queue.Count == 0)
                    return;
                queue.Dequeue()(dialog);
                if (queue.Count == 0)
                    Application.Idle -= idle;
            };
            Application.Idle += idle;
        }

        /// <summary>Answers the file dialog with a new picture, 300 x 200 pixels</summary>
        private void OpenPicture(Form open)
        {
            string file = Path.Combine(m_Fixture.Folder, "picture.png");
            using (Bitmap picture = new Bitmap(300, 200))
            {
                using (Graphics graphics = Graphics.FromImage(picture))
                    graphics.Clear(Color.CornflowerBlue);
                picture.Save(file, ImageFormat.Png);
            }
            ComboBox name = open.Controls.OfType<ComboBox>().First(box => box.DropDownStyle != ComboBoxStyle.DropDownList);
            name.Text = file;
            open.Controls.OfType<Button>().First(button => button.Text == "Open").PerformClick();
        }

        /// <summary>Types the numbers into the boxes in turn (over what they held) as the keyboard does, each followed by Tab</summary>
        private static void TypeInto(NumericUpDown[] boxes, params string[] numbers)
        {
            for (int index = 0; index < numbers.Length; index++)
            {
                TextBox text = boxes[index].Controls.OfType<TextBox>().Single();
                text.Focus();
                text.SelectAll();
                foreach (char character in numbers[index])
                    typeof(Control).GetMethod("WndProc", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(text, new object[] { Message.Create(text.Handle, 0x102, (IntPtr)character, IntPtr.Zero) }); // WM_CHAR
                Application.DoEvents();
                boxes[index].FindForm().SelectNextControl(text, true, true, true, true);
                Application.DoEvents();
            }
        }

        [Fact]
        public void JigsawFromAPngGivesShuffledPiecesWhichSnapBackTogether()
        {
            AnswerDialogs(OpenPicture, options => ((Button)options.AcceptButton).PerformClick());
            Activities.EnsureAllActivitiesLoaded();
            Assert.Contains(Activities.All, activity => activity.ActivityID.Equals(Activities.JigsawID));
            m_Fixture.Editor.StartActivity(Activities.JigsawID);
            Document created = Globals.Root.CurrentDocument;
            Assert.Equal(Activities.JigsawID, created.ActivityID);
            List<Jigsaw.Piece> pieces = created.Page(0).Shapes.OfType<Jigsaw.Piece>().ToList();
            Assert.Equal(12, pieces.Count); // 3 lines of pieces, and 4 columns for the proportions of the picture
            Page page = created.Page(0);
            Assert.All(pieces, piece => Assert.Single(piece.ExpandSelectionWhenSingleSelected(page, Shape.Shapes.JigsawSelector)));

            // the jigsaw's own selector is offered; with it a piece dragged near its place snaps there and joins its neighbour
            Assert.Contains(Shape.Shapes.JigsawSelector, ((ctrToolsPalette)m_Fixture.Editor.PaletteContent(Parameters.Tool)).ToolsShown);
            m_Fixture.Editor.ChangeTool(Shape.Shapes.JigsawSelector);
            EditableView view = m_Fixture.View;
            Point Client(PointF point) => Geometry.ToPoint(view.DataToClient(point));
            void Drag(PointF from, SizeF by)
            {
                view.MouseDownAt(Client(from), MouseButtons.Left, 1);
                for (int step = 1; step <= 4; step++)
                    view.MouseMoveAt(Client(from + Geometry.MultiplyBy(by, step / 4f)));
                view.MouseUpAt(Client(from + by), MouseButtons.Left);
            }
            // a point of the piece not covered by another (the pieces are shuffled, and may overlap)
            PointF? Grip(Shape shape)
            {
                RectangleF bounds = shape.Bounds;
                return Enumerable.Range(0, 81).Select(index => (PointF?)new PointF(bounds.X + bounds.Width * (index % 9 + 1) / 10, bounds.Y + bounds.Height * (index / 9 + 1) / 10))
                    .FirstOrDefault(point => page.HitTestAll(point.Value, view.PixelsPerUnit, Shape.Shapes.Any, false, false).FirstOrDefault() == shape);
            }
            Jigsaw.Piece piece = pieces.First(candidate => Grip(candidate).HasValue); // one not wholly covered by the others
            UserSocket socket = piece.GetPointsWhichSnapWhenMoving().First();
            Target target = pieces.Where(other => other != piece).SelectMany(other => other.GenerateTargets(socket)).Single();
            foreach (Jigsaw.Piece other in pieces.Where(other => other != piece && other != target.Shape))
                other.ApplyTransformation(new TransformMove(1000, 0)); // the others, which lie at random, out of the way
            Drag(Grip(piece).Value, Geometry.VectorTo(socket.Centre, target.Position) + new SizeF(1, 1));
            Assert.Contains(target.Shape, piece.ExpandSelectionWhenSingleSelected(page, Shape.Shapes.JigsawSelector));
            // and the joined pieces are dragged together, by the piece just dragged (without snapping to the other pieces, which lie at random)
            created.SnapMode = Shape.SnapModes.Off;
            PointF before = piece.Bounds.Location, partnerBefore = target.Shape.Bounds.Location;
            Drag(Grip(piece).Value, new SizeF(0, 20));
            SizeF moved = Geometry.VectorTo(partnerBefore, target.Shape.Bounds.Location);
            Assert.InRange(moved.Height, 15, 25);
            Assert.Equal(moved.Height, piece.Bounds.Top - before.Y, 2);
            Assert.Contains(target.Shape, piece.ExpandSelectionWhenSingleSelected(page, Shape.Shapes.JigsawSelector)); // still joined
            m_Fixture.Editor.ChangeTool(Shape.Shapes.Selector);
        }

        [Fact]
        public void JigsawOfTheNumbersTyped()
        {
            AnswerDialogs(OpenPicture, options =>
            {
                NumericUpDown[] boxes = options.Controls.OfType<NumericUpDown>().ToArray();
                TypeInto(boxes, "20", "20");
                ((Button)options.AcceptButton).PerformClick(); // refused: too many pieces
                TypeInto(boxes, "3", "2");
                ((Button)options.AcceptButton).PerformClick();
                if (options.DialogResult != DialogResult.OK)
                    options.DialogResult = DialogResult.Cancel; // refused again
            });
            Activities.EnsureAllActivitiesLoaded();
            m_Fixture.Editor.StartActivity(Activities.JigsawID);
            Assert.Equal(6, Globals.Root.CurrentDocument.Page(0).Shapes.OfType<Jigsaw.Piece>().Count());
        }
    }
}
