/*
 * Models an ellipse drawn by dragging a rectangle, stored as four corner vertices and drawn as the
 * ellipse inscribed in them. Start fixes the first corner, Float redraws the rectangle as the
 * pointer moves, and Choose or Complete finishes it only if both sides reach MINSIZE. CreatePath
 * maps a unit circle onto the corner parallelogram, so rotated or sheared corners still give the
 * right curve. Dragging a corner keeps the opposite corner and the side directions fixed. The side
 * midpoints act as both snap targets and sockets, with the centre as one more.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace Splash
{
    /// <summary>
    /// An ellipse, dragged out by its bounding rectangle.  The vertices are the four corners of the rectangle (in order round
    /// it), which stay a parallelogram when the shape is rotated or stretched; the ellipse is the one which fits within them
    /// </summary>
    public class Ellipse : Filled
    {
        /// <summary>
        /// The smallest width and height, in data units, accepted on completion; a thinner drag is
        /// rejected.
        /// </summary>
        private const float MINSIZE = 2;
        /// <summary>The corner at which the user started dragging</summary>
        private PointF m_Start;

        public Ellipse()
        { }

        /// <summary>
        /// A shape built from bounds has all four vertices defined, unlike one begun by Start.
        /// </summary>
        public Ellipse(RectangleF bounds)
        {
            SetCorners(bounds);
            m_DefinedVertices = 4;
        }

        public override Shapes ShapeCode => Shapes.Ellipse;

        protected override LineLogics LineLogic => LineLogics.Custom;

        protected override int FixedVerticesLength() => 4;

        public override List<Prompt> GetPrompts()
        {
            return new List<Prompt>
            {
                new Prompt(ShapeVerbs.Choose, "Ellipse_Choose", "Ellipse_Choose"),
                new Prompt(ShapeVerbs.Cancel, "CancelAll", "CancelAll")
            };
        }

        public override string StatusInformation(bool ongoing)
        {
            // Width is the length of side 0 to 1 and height of side 1 to 2, so the figures stay
            // right after rotation.
            return Strings.Item("Info_Width") + ": " + Measures.FormatLength(Geometry.DistanceBetween(Vertices[0], Vertices[1])) + ", " + Strings.Item("Info_Height") + ": " + Measures.FormatLength(Geometry.DistanceBetween(Vertices[1], Vertices[2]));
        }

        private void SetCorners(RectangleF rectangle)
        {
            // Corners run top-left, top-right, bottom-right, bottom-left; DoGrabMove, CreatePath
            // and StatusInformation rely on this order round the shape. The cached path is dropped
            // so it is rebuilt from the new corners.
            m_Vertices = new List<PointF> { rectangle.Location, new PointF(rectangle.Right, rectangle.Top), new PointF(rectangle.Right, rectangle.Bottom), new PointF(rectangle.Left, rectangle.Bottom) };
            DiscardPath();
        }

        #region Verbs
        public override VerbResult Start(ClickPosition position)
        {
            base.Start(position);
            m_Start = position.Snapped;
            // A zero-size rectangle at the snapped point keeps four vertices from the start, so
            // the path and centre code can index all four.
            SetCorners(new RectangleF(m_Start, SizeF.Empty));
            m_DefinedVertices = 1;
            return VerbResult.Continuing;
        }

        public override VerbResult Float(ClickPosition position)
        {
            // RectangleFromPoints works from whichever corner the pointer is at, so dragging up or
            // to the left also gives a valid rectangle.
            SetCorners(Geometry.RectangleFromPoints(m_Start, position.Snapped));
            return VerbResult.Continuing;
        }

        public override VerbResult Choose(ClickPosition position)
        {
            return Complete(position);
        }

        public override VerbResult Complete(ClickPosition position)
        {
            // For example, a drag from (10,10) to (11,30) gives width 1, below MINSIZE, so it is
            // Rejected and the shape carries on following the pointer.
            RectangleF rectangle = Geometry.RectangleFromPoints(m_Start, position.Snapped);
            if (rectangle.Width < MINSIZE || rectangle.Height < MINSIZE)
                return VerbResult.Rejected;
            SetCorners(rectangle);
            m_DefinedVertices = 4;
            return VerbResult.Completed;
        }

        public override VerbResult CompleteRetrospective()
        {
            // Checked against the current bounds, since there is no final click position when
            // creation ends this way.
            return Bounds.Width < MINSIZE || Bounds.Height < MINSIZE ? VerbResult.Rejected : VerbResult.Completed;
        }

        public override VerbResult Cancel(ClickPosition position)
        {
            // A finished ellipse ignores Cancel; one still being drawn is destroyed.
            return Status == StatusValues.Complete ? VerbResult.Unchanged : VerbResult.Destroyed;
        }
        #endregion

        /// <summary>The ellipse fitting the unit square, mapped onto the parallelogram of the vertices</summary>
        protected override void CreatePath()
        {
            // With fewer than four vertices the path stays empty instead of failing on a missing
            // index.
            m_Path = new GraphicsPath();
            if (Vertices.Count < 4)
                return;
            m_Path.AddEllipse(0, 0, 1, 1);
            SizeF across = Geometry.VectorTo(Vertices[0], Vertices[1]);
            SizeF down = Geometry.VectorTo(Vertices[0], Vertices[3]);
            // The matrix sends (1,0) to side 0 to 1, (0,1) to side 0 to 3, and the origin to
            // vertex 0; for corners (10,20), (40,20), (40,60), (10,60) the unit ellipse becomes
            // the one filling 10 to 40 by 20 to 60.
            using (Matrix matrix = new Matrix(across.Width, across.Height, down.Width, down.Height, Vertices[0].X, Vertices[0].Y))
                m_Path.Transform(matrix);
        }

        /// <summary>
        /// The midpoint of the diagonal from vertex 0 to 2, which is also the centre of the
        /// inscribed ellipse.
        /// </summary>
        public override PointF Centre => Vertices.Count < 4 ? PointF.Empty : Geometry.MidPoint(Vertices[0], Vertices[2]);

        public override IEnumerable<PointF> GetSamplePoints()
        {
            // The side midpoints are where the inscribed ellipse touches the parallelogram.
            for (int i = 0; i < 4; i++)
                yield return Geometry.MidPoint(Vertices[i], Vertices[(i + 1) % 4]);
        }

        /// <summary>A corner moves with the opposite corner fixed, keeping the directions of the sides</summary>
        protected internal override void DoGrabMove(GrabMovement move)
        {
            // Only single-vertex grabs of corners 0 to 3 are handled here; any other grab uses the
            // base behaviour.
            if (move.GrabType != GrabTypes.SingleVertex || move.ShapeIndex < 0 || move.ShapeIndex > 3)
            {
                base.DoGrabMove(move);
                return;
            }
            int index = move.ShapeIndex;
            PointF opposite = Vertices[(index + 2) % 4];
            SizeF sideA = Geometry.VectorTo(opposite, Vertices[(index + 1) % 4]);
            SizeF sideB = Geometry.VectorTo(opposite, Vertices[(index + 3) % 4]);
            SizeF target = Geometry.VectorTo(opposite, move.Current.Snapped);
            // The target offset is written as a times sideA plus b times sideB and solved by
            // Cramer's rule; for example opposite (0,0), sideA (10,0), sideB (0,5) and target
            // (20,10) give a determinant of 50, a = 2 and b = 2, so the adjacent corners move to
            // (20,0) and (0,10).
            float determinant = sideA.Width * sideB.Height - sideA.Height * sideB.Width;
            // A zero determinant means the two sides are parallel, so there is no solution and the
            // corner stays where it was.
            if (determinant == 0)
                return;
            float a = (target.Width * sideB.Height - target.Height * sideB.Width) / determinant;
            float b = (sideA.Width * target.Height - sideA.Height * target.Width) / determinant;
            Vertices[(index + 1) % 4] = opposite + Geometry.MultiplyBy(sideA, a);
            Vertices[(index + 3) % 4] = opposite + Geometry.MultiplyBy(sideB, b);
            Vertices[index] = move.Current.Snapped;
            DiscardPath();
        }

        public override List<Target> GenerateTargets(UserSocket floating)
        {
            // One centre target and four side-midpoint targets, the midpoints typed as Vertex so
            // that keyboard jumping offers them.
            List<Target> list = new List<Target> { new Target(this, Centre, Target.Types.Centre, floating, Target.Priorities.Vertex, Sx.PI / 2) };
            foreach (PointF point in GetSamplePoints())
                list.Add(new Target(this, point, Target.Types.Vertex, floating, Target.Priorities.Vertex, Sx.PI / 2));
            return list;
        }

        public override List<Socket> GetSockets()
        {
            // Socket 0 is the centre and sockets 1 to 4 are the side midpoints in corner order, so
            // socket indices must stay in this order.
            List<Socket> list = new List<Socket> { new Socket(this, 0, Centre) };
            int index = 1;
            foreach (PointF point in GetSamplePoints())
                list.Add(new Socket(this, index++, point));
            return list;
        }
    }
}
