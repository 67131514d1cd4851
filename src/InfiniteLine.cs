/*
 * Models an unbounded straight line from two defining points, Vertices[0] and Vertices[1], plus
 * two far ends, Vertices[2] and Vertices[3], which SetExtendedLine places 10000 units beyond each
 * defining point. Start adds the two far-end slots, and every step that can move the defining
 * points (Complete, Float, Tidy, DoGrabMove) then calls SetExtendedLine so the far ends follow.
 * Drawing, hit-testing, path building, labels, sockets and all intersection work use only the far
 * ends. Segments and intersections treat the whole span from Vertices[2] to Vertices[3] as a
 * single part with index 2, and Cut builds two new lines from the scissors crossing.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace Splash
{
    /// <summary>
    /// Keeps four vertices: the two user-placed points first, then the two computed far ends.
    /// </summary>
    public class InfiniteLine : Line
    {
        public override Shape.Shapes ShapeCode => Shape.Shapes.InfiniteLine;

        protected override PointF[] LineLabelGetPoints()
        {
            return new[] {Vertices[2], Vertices[3]};
        }

        public override string StatusInformation(bool ongoing) => "";

        /// <summary>
        /// The far ends are always derived, so the end points cannot be edited directly.
        /// </summary>
        public override Shape.AllowedActions Allows => base.Allows & ~Shape.AllowedActions.AllowModifyEndPoints;

        protected override int FixedVerticesLength() => 4;

        protected override Lined.LineLogics LineLogic => Lined.LineLogics.Custom;

        /// <summary>
        /// Vertices[2] and [3] start as copies of the defining points so the list reaches the fixed
        /// length of 4 before SetExtendedLine first writes them.
        /// </summary>
        public override Shape.VerbResult Start(ClickPosition position)
        {
            var Result = base.Start(position);
            Vertices.Add(Vertices[0]);
            Vertices.Add(Vertices[1]);
            return Result;
        }

        /// <summary>
        /// Accepts the second click only after exactly one point has been defined. Clearing
        /// m_Bounds lets the bounds be worked out again for the new far ends.
        /// </summary>
        public override Shape.VerbResult Complete(ClickPosition position)
        {
            if (m_DefinedVertices != 1)
                return Shape.VerbResult.Unexpected;
            Vertices[1] = position.Snapped;
            m_DefinedVertices = 2;
            m_Bounds = RectangleF.Empty;
            SetExtendedLine();
            return Shape.VerbResult.Completed;
        }

        public override Shape.VerbResult Float(ClickPosition position)
        {
            var Result = base.Float(position);
            SetExtendedLine();
            return Result;
        }

        public override Shape.VerbResult OtherVerb(ClickPosition position, Functions.Codes code)
        {
            return Shape.VerbResult.Unexpected;
        }

        /// <summary>
        /// Cancelling while the line is being placed discards the shape.
        /// </summary>
        public override Shape.VerbResult Cancel(ClickPosition position)
        {
            return Shape.VerbResult.Destroyed;
        }

        /// <summary>
        /// Worked example: points (0,0) and (3,4) give the vector (3,4) of length 5, scaled to
        /// (6000,8000), so the far ends become (-6000,-8000) and (6003,8004). Coincident points
        /// have no direction, so the far ends simply copy them. Because both ends move by the same
        /// V, the midpoint of the far ends equals the midpoint of the defining points.
        /// </summary>
        private void SetExtendedLine()
        {
            if (Geometry.ApproxEqual(Vertices[0], Vertices[1]))
            {
                Vertices[2] = Vertices[0];
                Vertices[3] = Vertices[1];
            }
            else
            {
                var V = Geometry.ChangeLength(Geometry.VectorTo(Vertices[0], Vertices[1]), 10000.0F);
                Vertices[2] = Vertices[0] - V;
                Vertices[3] = Vertices[1] + V;
            }
        }

        protected override void InternalDraw(Canvas gr, Shape.DrawResources resources)
        {
            if (resources.MainPen != null)
            {
                // A degenerate line would draw nothing, so a half-unit horizontal stroke keeps it
                // visible.
                if (Geometry.ApproxEqual(Vertices[2], Vertices[3]))
                    gr.DrawLine(new PointF(Vertices[0].X - 0.25F, Vertices[0].Y),
                        new PointF(Vertices[1].X + 0.25F, Vertices[1].Y), resources.MainPen);
                else
                    gr.DrawLine(Vertices[2], Vertices[3], resources.MainPen);
            }
        }

        public override void Load(DataReader reader)
        {
            base.Load(reader);
            // A loaded line is always treated as fully placed.
            m_DefinedVertices = 2;
        }

        public override bool HitTestDetailed(PointF ptClick, float scale, bool treatAsFilled)
        {
            var distance = Geometry.DistancePointToLine(Vertices[2], Vertices[3], ptClick);
            // The tolerance is the pen width plus two screen units converted by scale, so a width
            // of 1 at scale 2 accepts clicks closer than 2.
            return distance < LineStyle.Width + 2.0F / scale;
        }

        protected override void CreatePath()
        {
            m_Path = Lined.GetLinearPath(new[] {Vertices[2], Vertices[3]}.ToList(), false);
        }

        public override bool Tidy(Shape.SnapModes mode, Page page)
        {
            var Ans = base.Tidy(mode, page);
            SetExtendedLine();
            return Ans;
        }

        protected internal override void DoGrabMove(Shape.GrabMovement move)
        {
            base.DoGrabMove(move);
            SetExtendedLine();
        }

        /// <summary>
        /// Only the defining points snap while moving, because the far ends always lie well away
        /// from anything on the page.
        /// </summary>
        public override List<UserSocket> GetPointsWhichSnapWhenMoving()
        {
            return new List<UserSocket>
            {
                UserSocket.CreateForPoint(Vertices[0]), UserSocket.CreateForPoint(Vertices[1])
            };
        }

        public override bool ContainsSegment(Segment segment) => false; // no access to ends

        /// <summary>
        /// Break the shape into parts for greater precision when getting the
        /// snap intersections of shapes.
        /// </summary>
        public override Segment GetSegment(Intersection fromIntersection, bool forward)
        {
            m_DefinedVertices = 4;
            // Stops at the far end in the direction of travel, since the line has no length beyond
            // Vertices[3] forward or Vertices[2] backward.
            if (fromIntersection.Index(this) == 2 & forward && Geometry.ApproxEqual(fromIntersection.Position, Vertices[3]))
                return null; // nothing more that way
            if (fromIntersection.Index(this) == 2 & !forward && Geometry.ApproxEqual(fromIntersection.Position, Vertices[2]))
                return null; // nothing more that way
            return GetSegmentUsingLine(fromIntersection, forward);
        }

        private Segment GetSegmentUsingLine(Intersection fromIX, bool forward)
        {
            // Any index other than 2 returns null, because the whole line is a single part
            // numbered 2.
            var Index = fromIX.Index(this);
            if (Index != 2)
                return null;
            // Forward walks towards Vertices[3] and backward towards Vertices[2]. The swap makes P
            // the far end in the direction of travel.
            var From = 3;
            var To = 2;
            if (!forward)
                Utilities.Swap(ref To, ref From);
            var P = Vertices[From];
            if (Geometry.ApproxEqual(P, fromIX.Position))
                return null; // zero length line
            // P starts at that far end and is passed by ref, so the segment runs from fromIX to
            // wherever P stands after this call. EndIX is the intersection it returns.
            var EndIX = FindLineSegmentIntersection(Index, fromIX.Position, ref P);
            if (!fromIX.Termination && Geometry.ApproxEqual(fromIX.Position, P))
                return null; // zero length segment so none.
            return new Segment(this, fromIX.Position, P, Index, forward, EndIX);
        }

        /// <summary>
        /// The far ends are passed as part 2 with parameter 0, matching the index that GetSegment
        /// expects.
        /// </summary>
        public override void CheckIntersectionsWith(Shape shape) => shape.CheckIntersectionsWithLine(this, 2, 0.0F, Vertices[2], Vertices[3], false);

        public override void CheckIntersectionsWithLine(Shape shape, int shapeIndex, float shapeParameter, PointF A, PointF B, bool ignoreEnd)
        {
            DefaultCheckIntersectionBetweenLines(shape, Vertices[2], Vertices[3], true, 2, 0.0F, A, B, ignoreEnd, shapeIndex, shapeParameter);
        }

        public override void CheckIntersectionsWithBezier(Shape shape, int shapeIndex, PointF[] Q)
        {
            DefaultCheckOneLineWithBezier(Vertices[2], Vertices[3], 2, shape, shapeIndex, Q, false);
        }

        /// <summary>
        /// The end sockets sit at the far ends, not at the defining points.
        /// </summary>
        public override List<Shape.Socket> GetSockets()
        {
            return new List<Shape.Socket>
            {
                new Shape.Socket(this, Shape.SocketRoles.EndPoint1, Vertices[2]),
                new Shape.Socket(this, Shape.SocketRoles.EndPoint2, Vertices[3]),
                new Shape.Socket(this, Shape.SocketRoles.MidPoint,
                    Geometry.MidPoint(Vertices[2], Vertices[3]))
            };
        }

        /// <summary>
        /// The scissors line is crossed with the extended line, so a cut counts even if it falls
        /// outside the two defining points. Each piece is a full copy of this line with one
        /// defining point moved to the cut point, Vertices[0] in the first piece and Vertices[1] in
        /// the second, together with the far end beyond it, so each piece stops at the cut; its
        /// other defining point is put the same distance from the cut along the piece. Each is
        /// registered with the transaction before copying, and its bounds are cleared so they are
        /// computed again.
        /// </summary>
        public override List<Shape> Cut(Scissors scissors, Transaction transaction)
        {
            var CutPoint = Intersection.Line_LineIntersection(Vertices[2], Vertices[3], scissors.CutStart, scissors.CutEnd);
            var Along = Geometry.VectorTo(Vertices[0], Vertices[1]);
            var Ans = new List<Shape>();
            for (var i = 0; i <= 1; ++i)
            {
                var L = new InfiniteLine();
                transaction.Create(L);
                L.CopyFrom(this, Datum.CopyDepth.Duplicate, new Mapping());
                L.Vertices[i] = CutPoint;
                L.Vertices[i + 2] = CutPoint;
                L.Vertices[1 - i] = i == 0 ? CutPoint + Along : CutPoint - Along;
                L.m_Bounds = RectangleF.Empty;
                Ans.Add(L);
            }

            return Ans;
        }
    }
}
