/*
 * Defines a full circle and a semicircle. The circle stores its centre and one point on its
 * circumference, and derives its radius, path, sample points, sockets and snapping targets from
 * those two vertices. The semicircle reuses the arc's placement and angles, forces the sweep to
 * exactly half a turn on the chosen side, and adds the diameter as a second part of its outline.
 * That second part takes part in intersection tests, in segment walking from the arc onto the
 * diameter and back, and in filling.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;

namespace Splash
{
    /// <summary>
    /// A circle: Vertices[0] is the centre and Vertices[1] a point on the circumference.  The first click places the centre
    /// and the second sets the radius
    /// </summary>
    public class Circle : Circular
    {
        public Circle()
        { }

        /// <summary>
        /// The radius point is put directly to the right of the centre, and setting
        /// m_DefinedVertices to 2 marks both vertices as placed, so the circle is complete without
        /// any clicks.
        /// </summary>
        public Circle(PointF centre, float radius)
        {
            Vertices.Add(centre);
            Vertices.Add(new PointF(centre.X + radius, centre.Y));
            m_DefinedVertices = 2;
        }

        public override Shapes ShapeCode => Shapes.Circle;

        /// <summary>
        /// With fewer than two vertices the radius is 0, so an unplaced circle draws nothing.
        /// </summary>
        public override float Radius => Vertices.Count < 2 ? 0 : Geometry.DistanceBetween(Vertices[0], Vertices[1]);

        public override PointF Centre => Vertices.Count > 0 ? Vertices[0] : PointF.Empty;

        protected override int FixedVerticesLength() => 2;

        public override List<Prompt> GetPrompts()
        {
            return new List<Prompt>
            {
                new Prompt(ShapeVerbs.Choose, "Circle_Choose", "Circle_Choose"),
                new Prompt(ShapeVerbs.Cancel, "CancelAll", "CancelAll")
            };
        }

        #region Verbs
        public override VerbResult Choose(ClickPosition position)
        {
            Float(position);
            // The click position is applied first, and then the circle tries to complete at once,
            // so a single Choose on the second point finishes it.
            return CompleteRetrospective();
        }

        public override VerbResult Complete(ClickPosition position)
        {
            return Choose(position);
        }

        public override VerbResult CompleteRetrospective()
        {
            // A second point on or next to the centre gives a negligible radius and is refused,
            // which leaves the circle still being placed.
            if (Radius < Geometry.NEGLIGIBLE)
                return VerbResult.Rejected;
            m_DefinedVertices = 2;
            return VerbResult.Completed;
        }

        public override VerbResult Cancel(ClickPosition position)
        {
            // Cancelling leaves a finished circle as it is and throws away one still being placed.
            return Status == StatusValues.Complete ? VerbResult.Unchanged : VerbResult.Destroyed;
        }
        #endregion

        #region Outline
        public override bool IntersectionAcceptable(PointF intersection) => true;

        protected override PointF[] GetPathForArc()
        {
            using (GraphicsPath path = new GraphicsPath())
            {
                path.AddEllipse(CircleRectangle());
                return path.PathPoints;
            }
        }

        protected override void CreatePath()
        {
            m_Path = new GraphicsPath();
            // With radius 0 the path stays empty rather than holding a zero-sized ellipse.
            if (Radius > 0)
                m_Path.AddEllipse(CircleRectangle());
        }

        public override IEnumerable<PointF> GetSamplePoints()
        {
            // Four samples at angles 0, π/2, π and 3π/2 around the circumference.
            return new[] { 0, 1, 2, 3 }.Select(quarter => PointAtAngle(quarter * Sx.PI / 2));
        }

        /// <summary>The circumference from the intersection clockwise (forward) or anticlockwise to the next intersection, or all the way round if there is none</summary>
        public override Segment GetSegment(Intersection fromIntersection, bool forward)
        {
            // A circle has only part 0, its circumference; a segment starting on any other part,
            // or on a zero circle, gives null.
            if (fromIntersection.Index(this) != 0 || Radius <= 0)
                return null;
            int direction = forward ? 1 : -1;
            float from = Geometry.VectorAngle(Centre, fromIntersection.Position);
            Intersection end = null;
            float best = float.MaxValue;
            foreach (Intersection intersection in m_Intersections.Where(intersection => intersection.Index(this) == 0))
            {
                float angle = Geometry.VectorAngle(Centre, intersection.Position);
                // along is the angle swept from the start to this intersection in the walking
                // direction. The smallest one above 0.0001 wins, which skips the starting
                // intersection itself, whose sweep is about 0.
                float along = Geometry.AngleBetween(forward ? from : angle, forward ? angle : from, false);
                if (along > 0.0001f && along < best)
                {
                    best = along;
                    end = intersection;
                }
            }
            PointF[] points;
            // With no other intersection on the circle, the segment goes a full turn and ends at a
            // new intersection at the starting position.
            if (end == null)
            {
                using (GraphicsPath path = new GraphicsPath())
                {
                    // GraphicsPath works in degrees, so the start angle is converted; the sweep is
                    // +360 forwards and -360 backwards.
                    path.AddArc(CircleRectangle(), Geometry.DotNetAngle(from), 360 * direction);
                    points = path.PathPoints;
                }
                end = new Intersection(fromIntersection.Position, this, 0, 0);
            }
            else
                points = GetPathPointsForArc(from, Geometry.VectorAngle(Centre, end.Position), direction);
            return new Segment(this, points, 0, forward, end);
        }
        #endregion

        #region Grab spots and targets
        public override List<GrabSpot> GetGrabSpots(float scale)
        {
            return new List<GrabSpot>
            {
                new GrabSpot(this, GrabTypes.Move, Vertices[0], 0),
                new GrabSpot(this, GrabTypes.Radius, Vertices[1], Vertices[0], 1)
            };
        }

        protected internal override void DoGrabMove(GrabMovement move)
        {
            if (move.GrabType == GrabTypes.Radius)
            {
                // Dragging the radius handle onto the centre is ignored, because it would give a
                // zero radius.
                if (Geometry.ApproxEqual(move.Current.Snapped, Vertices[0]))
                    return;
                Vertices[1] = move.Current.Snapped;
                // The stored path is thrown away so that it is rebuilt with the new radius.
                DiscardPath();
            }
            else
                base.DoGrabMove(move);
        }

        public override List<Target> GenerateTargets(UserSocket floating)
        {
            List<Target> list = new List<Target> { new Target(this, Centre, Target.Types.Centre, floating, Target.Priorities.Vertex, Sx.PI / 2) };
            // The centre is always a target. A line target is added only when the floating item is
            // away from the centre, because otherwise there is no angle to project along. That
            // target lies on the circumference toward the floating item, with its direction turned
            // π/2 from that angle.
            if (Radius > 0 && !Geometry.ApproxEqual(floating.Centre, Centre))
            {
                float angle = Geometry.VectorAngle(Centre, floating.Centre);
                list.Add(new Target(this, PointAtAngle(angle), Target.Types.Line, floating, Target.Priorities.Standard, Geometry.NormaliseAngle(angle + Sx.PI / 2)) { ShapeIndex = -1 });
            }
            return list;
        }

        public override void DrawLineTarget(Target target, Graphics gr, Pen pn, int activePhase)
        {
            gr.DrawEllipse(pn, CircleRectangle());
        }

        public override List<Socket> GetSockets()
        {
            // Socket 0 is the centre, and sockets 1 to 4 are the quarter points starting at angle
            // 0.
            List<Socket> list = new List<Socket> { new Socket(this, 0, Centre) };
            for (int quarter = 0; quarter < 4; quarter++)
                list.Add(new Socket(this, quarter + 1, PointAtAngle(quarter * Sx.PI / 2)));
            return list;
        }
        #endregion
    }

    /// <summary>
    /// Half of a circle, closed by its diameter: placed like an arc (centre, then one end of the diameter) and then the side on
    /// which it lies is chosen.  The arc is part 0 of the outline and the diameter part 1
    /// </summary>
    public class Semicircle : Arc
    {
        public override Shapes ShapeCode => Shapes.Semicircle;

        public override AllowedActions Allows => base.Allows | AllowedActions.Fill;

        /// <summary>
        /// The semicircle can only be filled once its side has been chosen (m_Direction is
        /// non-zero) and it has a visible fill.
        /// </summary>
        public override bool IsFilled => m_Direction != 0 && FillStyle.Pattern != FillStyleC.Patterns.Empty && FillStyle.Colour.A > 0;

        public override VerbResult Float(ClickPosition position)
        {
            VerbResult result = base.Float(position);
            if (m_DefinedVertices >= 2 && m_Direction != 0)
            {
                // The end angle is forced to be half a turn from the start on the chosen side. For
                // example, a start of 0 with direction 1 gives an end of π, and direction -1 gives
                // -π before normalising.
                m_EndAngle = Geometry.NormaliseAngle(m_StartAngle + Sx.PI * m_Direction);
                SetPointsFromAngles();
            }
            return result;
        }

        protected override void CreatePath()
        {
            base.CreatePath();
            // Closing the figure adds the diameter back to the start, but only once the side is
            // chosen.
            if (m_DefinedVertices >= 2 && m_Direction != 0)
                m_Path.CloseFigure();
        }

        protected override void PrepareDraw(DrawResources resources)
        {
            base.PrepareDraw(resources);
            // The fill is prepared as well as the outline, using this shape's FillStyle.
            Filled.DefaultPrepareFillDraw(FillStyle, resources, false);
        }

        protected internal override void DoGrabMove(GrabMovement move)
        {
            base.DoGrabMove(move);
            if (move.GrabType == GrabTypes.SingleVertex && Vertices.Count > 2)
            {
                // both ends of the diameter move together
                if (move.ShapeIndex == 2)
                    m_StartAngle = Geometry.NormaliseAngle(m_EndAngle - Sx.PI * m_Direction);
                // Moving vertex 2 first recomputes the start angle from the end. Every
                // single-vertex move then derives the end from the start, so the sweep stays
                // exactly π.
                m_EndAngle = Geometry.NormaliseAngle(m_StartAngle + Sx.PI * m_Direction);
                SetPointsFromAngles();
            }
        }

        #region Intersections and segments
        public override void CheckIntersectionsWith(Shape shape)
        {
            switch (shape.ShapeCode)
            {
                case Shapes.Circle:
                case Shapes.Arc:
                case Shapes.Semicircle:
                case Shapes.Pie:
                    // With circular shapes the arc is tested as a circle, and the diameter, part 1
                    // from Vertices[2] to Vertices[1], is passed as a line for the other shape to
                    // test.
                    CheckIntersectionsWithCircular((Circular)shape);
                    shape.CheckIntersectionsWithLine(this, 1, 0, Vertices[2], Vertices[1], false);
                    break;
                case Shapes.Marker:
                    break;
                default:
                    // Other shapes are asked to test against this one, which calls back into the
                    // line and Bezier overloads below.
                    shape.CheckIntersectionsWith(this);
                    break;
            }
        }

        public override void CheckIntersectionsWithLine(Shape shape, int shapeIndex, float shapeParameter, PointF ptA, PointF ptB, bool ignoreEnd)
        {
            base.CheckIntersectionsWithLine(shape, shapeIndex, shapeParameter, ptA, ptB, ignoreEnd);
            // The diameter is tested as part 1 only once the third vertex exists.
            if (Vertices.Count > 2)
                DefaultCheckIntersectionBetweenLines(shape, Vertices[2], Vertices[1], true, 1, 0, ptA, ptB, ignoreEnd, shapeIndex, shapeParameter);
        }

        public override void CheckIntersectionsWithBezier(Shape shape, int shapeIndex, PointF[] Q)
        {
            base.CheckIntersectionsWithBezier(shape, shapeIndex, Q);
            if (Vertices.Count > 2)
                DoCheckIntersectionsLineWithBezier(shape, shapeIndex, Q, Vertices[2], Vertices[1], 1);
        }

        /// <summary>Forwards, the arc (part 0) leads onto the diameter (part 1) from its end to its start, which leads back onto the arc</summary>
        public override Segment GetSegment(Intersection fromIntersection, bool forward)
        {
            if (fromIntersection.Index(this) == 0)
            {
                Segment arc = GetSegmentInArc(fromIntersection, forward);
                if (arc == null)
                    return GetSegment(new Intersection(fromIntersection.Position, this, 1, 0), forward);
                if (arc.EndIntersection == null)
                    arc.EndIntersection = new Intersection(arc.EndPoint, this, 1, 0);
                return arc;
            }
            if (fromIntersection.Index(this) != 1 || Vertices.Count < 3)
                return null;
            // Forwards, the diameter is walked toward Vertices[1]; backwards, toward Vertices[2].
            PointF to = forward ? Vertices[1] : Vertices[2];
            // An intersection found along the diameter shortens to and becomes the end. Otherwise
            // the segment runs to the diameter's end and hands over to the arc, part 0.
            Intersection end = FindLineSegmentIntersection(1, fromIntersection.Position, ref to) ?? new Intersection(to, this, 0, 0);
            if (Geometry.ApproxEqual(fromIntersection.Position, to))
                return fromIntersection.Termination ? null : GetSegment(end, forward);
            return new Segment(this, fromIntersection.Position, to, 1, forward, end);
        }

        public override IEnumerable<PointF> GetSamplePoints()
        {
            return base.GetSamplePoints().Concat(new[] { Centre });
        }
        #endregion
    }
}
