/*
 * Defines a straight line shape with exactly two vertices, and a subclass that keeps its direction
 * to fixed angle steps. Drawing it ends through Choose, which goes straight to Complete; Complete
 * takes the snapped click as the end point. Sockets expose both ends and the midpoint. Cut finds
 * where the scissors segment crosses the line with Intersection.Line_LineIntersection and returns
 * two clones, each with one end moved to that point. Orthogonal snaps the end point and any
 * dragged vertex to angle steps measured from the other vertex, and does not allow cutting.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

namespace Splash
{
    /// <summary>
    /// A straight line between two points (Vertices[0] and [1]): the first click places the start and the second the end
    /// </summary>
    public class Line : Lined
    {
        public Line()
        { }

        public Line(PointF start, PointF end)
        {
            Vertices.Add(start);
            Vertices.Add(end);
            // Records that both vertices are already defined, so a line built in code needs no
            // clicks.
            m_DefinedVertices = 2;
        }

        public override Shapes ShapeCode => Shapes.Line;

        protected override LineLogics LineLogic => LineLogics.Open;

        protected override int FixedVerticesLength() => 2;

        public override AllowedActions Allows => base.Allows | AllowedActions.Arrowheads | AllowedActions.AllowModifyEndPoints | AllowedActions.CanReverse | AllowedActions.CanIntersect;

        public PointF StartPoint => Vertices[0];

        public PointF EndPoint => Vertices[1];

        public bool IsVertical => Math.Abs(Vertices[0].X - Vertices[1].X) < Geometry.NEGLIGIBLE;

        public bool IsHorizontal => Math.Abs(Vertices[0].Y - Vertices[1].Y) < Geometry.NEGLIGIBLE;

        public bool IsOrthogonal => IsVertical || IsHorizontal;

        public override List<Prompt> GetPrompts()
        {
            return new List<Prompt>
            {
                new Prompt(ShapeVerbs.Choose, "Line_Choose", "Line_Choose"),
                new Prompt(ShapeVerbs.Cancel, "CancelAll", "CancelAll")
            };
        }

        public override string StatusInformation(bool ongoing)
        {
            return Strings.Item("Info_Length") + ": " + Measures.FormatLength(Geometry.DistanceBetween(Vertices[0], Vertices[1]));
        }

        #region Verbs
        /// <summary>
        /// A second click finishes the line at once; there is no intermediate step.
        /// </summary>
        public override VerbResult Choose(ClickPosition position)
        {
            return Complete(position);
        }

        public override VerbResult Complete(ClickPosition position)
        {
            // A click at (nearly) the start point is refused, because it would give a line of no
            // length.
            if (Geometry.ApproxEqual(position.Snapped, Vertices[0]))
                return VerbResult.Rejected;
            Vertices[1] = position.Snapped;
            m_DefinedVertices = 2;
            // The path built from the old end point must not be kept.
            DiscardPath();
            return VerbResult.Completed;
        }

        /// <summary>
        /// Checks the vertices already placed instead of a click, applying the same no-length rule.
        /// </summary>
        public override VerbResult CompleteRetrospective()
        {
            if (Geometry.ApproxEqual(Vertices[0], Vertices[1]))
                return VerbResult.Rejected;
            m_DefinedVertices = 2;
            return VerbResult.Completed;
        }

        public override VerbResult Cancel(ClickPosition position)
        {
            // Cancelling leaves a finished line untouched; a line still being drawn is destroyed.
            return Status == StatusValues.Complete ? VerbResult.Unchanged : VerbResult.Destroyed;
        }
        #endregion

        public override List<UserSocket> GetPointsWhichSnapWhenMoving()
        {
            return new List<UserSocket> { UserSocket.CreateForPoint(Vertices[0]), UserSocket.CreateForPoint(Vertices[1]) };
        }

        public override List<Socket> GetSockets()
        {
            return new List<Socket>
            {
                new Socket(this, SocketRoles.EndPoint1, Vertices[0]),
                new Socket(this, SocketRoles.EndPoint2, Vertices[1]),
                new Socket(this, SocketRoles.MidPoint, Geometry.MidPoint(Vertices[0], Vertices[1]))
            };
        }

        /// <summary>The two parts of the line either side of the point where the scissors cross it</summary>
        public override List<Shape> Cut(Scissors scissors, Transaction transaction)
        {
            PointF cut = Intersection.Line_LineIntersection(Vertices[0], Vertices[1], scissors.CutStart, scissors.CutEnd);
            // No crossing, or parallel lines, gives PointF.Empty. A crossing at either end is
            // refused, since one piece would have no length.
            if (cut.IsEmpty || Geometry.ApproxEqual(cut, Vertices[0]) || Geometry.ApproxEqual(cut, Vertices[1]))
                return null;
            List<Shape> pieces = new List<Shape>();
            // For i = 0 the piece's end becomes the cut, and for i = 1 its start does. For
            // example, (0,0)-(10,0) cut at (4,0) gives (0,0)-(4,0) and (4,0)-(10,0).
            for (int i = 0; i <= 1; i++)
            {
                Line piece = (Line)Clone(Mapping.Ignore);
                transaction.Create(piece);
                piece.Vertices[1 - i] = cut;
                piece.DiscardPath();
                pieces.Add(piece);
            }
            return pieces;
        }
    }

    /// <summary>
    /// A line whose direction snaps to a multiple of the angular step (right angles, or the angles of isometric paper)
    /// </summary>
    public class Orthogonal : Line
    {
        public override Shapes ShapeCode => Shapes.Orthogonal;

        /// <summary>The step (radians) of the angles to which the line is kept</summary>
        protected virtual float GetAngularStep(Page page)
        {
            // With no page the step is PI/2. It is PI/6 (30°) on isometric paper.
            return page?.Paper is IsometricPaper ? Sx.PI / 6 : Sx.PI / 2;
        }

        private void SnapDirection(ClickPosition position)
        {
            // The direction is measured from the start vertex, and the step is converted to
            // degrees for AngleSnapPoint.
            position.Snapped = Geometry.AngleSnapPoint(position.Snapped, Vertices[0], Geometry.Degrees(GetAngularStep(position.Page)));
        }

        public override VerbResult Float(ClickPosition position)
        {
            SnapDirection(position);
            return base.Float(position);
        }

        public override VerbResult Complete(ClickPosition position)
        {
            SnapDirection(position);
            return base.Complete(position);
        }

        protected internal override void DoGrabMove(GrabMovement move)
        {
            // Only single-vertex drags of vertex 0 or 1 are snapped. The direction is taken from
            // the opposite vertex, which stays where it is.
            if (move.GrabType == GrabTypes.SingleVertex && move.ShapeIndex >= 0 && move.ShapeIndex <= 1)
            {
                PointF other = Vertices[1 - move.ShapeIndex];
                move.Current.Snapped = Geometry.AngleSnapPoint(move.Current.Snapped, other, Geometry.Degrees(GetAngularStep(move.Page)));
            }
            base.DoGrabMove(move);
        }

        /// <summary>
        /// Does nothing, so the base angle snap is not applied on top of the step snap in
        /// DoGrabMove.
        /// </summary>
        public override void DoGrabAngleSnap(GrabMovement move)
        {
        }

        protected override void PrepareDraw(DrawResources resources)
        {
            base.PrepareDraw(resources);
            DefaultPrepareDrawForText(resources);
        }

        /// <summary>A line kept to the angular steps is not cut into pieces</summary>
        public override List<Shape> Cut(Scissors scissors, Transaction transaction) => null;
    }
}
