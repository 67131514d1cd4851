using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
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

        [Fact]
        public void JigsawFromAPngGivesShuffledPiecesWhichSnapBackTogether()
        {
            string file = Path.Combine(m_Fixture.Folder, "picture.png");
            using (Bitmap picture = new Bitmap(300, 200))
            {
                using (Graphics graphics = Graphics.FromImage(picture))
                    graphics.Clear(Color.CornflowerBlue);
                picture.Save(file, ImageFormat.Png);
            }
            AnswerDialogs(
                open =>
                {
                    ComboBox name = open.Controls.OfType<ComboBox>().First(box => box.DropDownStyle != ComboBoxStyle.DropDownList);
                    name.Text = file;
                    open.Controls.OfType<Button>().First(button => button.Text == "Open").PerformClick();
                },
                options => ((Button)options.AcceptButton).PerformClick());
            Activities.EnsureAllActivitiesLoaded();
            Assert.Contains(Activities.All, activity => activity.ActivityID.Equals(Activities.JigsawID));
            m_Fixture.Editor.StartActivity(Activities.JigsawID);
            Document created = Globals.Root.CurrentDocument;
            Assert.Equal(Activities.JigsawID, created.ActivityID);
            List<Jigsaw.Piece> pieces = created.Page(0).Shapes.OfType<Jigsaw.Piece>().ToList();
            Assert.Equal(12, pieces.Count); // 3 lines of pieces, and 4 columns for the proportions of the picture
            Page page = created.Page(0);
            Assert.All(pieces, piece => Assert.Single(piece.ExpandSelectionWhenSingleSelected(page, Shape.Shapes.JigsawSelector)));

            // move a piece so that one of its sockets meets the matching socket of another piece
            foreach (Jigsaw.Piece piece in pieces)
                foreach (UserSocket socket in piece.GetPointsWhichSnapWhenMoving())
                {
                    Target target = pieces.Where(other => other != piece).SelectMany(other => other.GenerateTargets(socket)).FirstOrDefault();
                    if (target == null)
                        continue;
                    piece.ApplyTransformation(new TransformMove(Geometry.VectorTo(socket.Centre, target.Position)));
                    page.UpdateIntersectionsWith(piece, false);
                    List<Shape> joined = piece.ExpandSelectionWhenSingleSelected(page, Shape.Shapes.JigsawSelector);
                    Assert.Contains(target.Shape, joined);
                    Assert.Null(piece.ExpandSelectionWhenSingleSelected(page, Shape.Shapes.Selector));
                    return;
                }
            Assert.True(false, "no sockets match");
        }
    }
}
