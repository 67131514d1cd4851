/*
 * Handles shapes built from a centre and a radius: it finds where they cross circles, arcs, lines
 * and Bezier curves, and builds their arc outlines. Circle and arc pairs are solved directly.
 * Lines go through a circle–line routine. Curves are tested against each cubic segment of this
 * shape's own outline. Every accepted crossing becomes one Intersection object that is added to
 * both shapes' lists, so both sides share it. Subclasses supply the radius, an acceptance test
 * that limits crossings to the part of the circle they actually draw, and the outline points.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

namespace Splash
{
    /// <summary>
    /// Minimal Shape base: it offers no grab spots (null rather than an empty list), and Load and
    /// Save only defer to the base class.
    /// </summary>
    public abstract class AbstractShape : Shape
    {
        public override List<GrabSpot> GetGrabSpots(float scale)
        {
            return null;
        }

        public override void Load(DataReader reader)
        {
            base.Load(reader);
        }

        public override void Save(DataWriter writer)
        {
            base.Save(writer);
        }
    }

    //Circular shapes that can be Filled.
    public abstract class Circular : Filled
    {
        protected Circular() { }

        public override AllowedActions Allows
        {
            // Since & binds tighter than |, this reads as (base & ~ChangeLevel) | Tidy:
            // ChangeLevel is always removed and Tidy is always added, whatever the base allows.
            get { return base.Allows & ~AllowedActions.ChangeLevel | AllowedActions.Tidy; }
        }

        protected override LineLogics LineLogic
        {
            get { return LineLogics.Custom; }

        }

        public abstract float Radius { get; }

        /// <summary>
        /// Only circle and arc pairs are solved here; text lines and markers are skipped entirely,
        /// and every other kind calls back into the other shape with this one as the argument, so
        /// that shape's own routine records the crossings.
        /// </summary>
        public override void CheckIntersectionsWith(Shape shape)
        {
            switch (shape.ShapeCode)
            {
                case Shapes.Circle:
                case Shapes.Arc:
                    CheckIntersectionsWithCircular((Circular)shape);
                    break;
                case Shapes.Splatter:
                case Shapes.Semicircle:
                case Shapes.Pie:
                case Shapes.Ant:
                    shape.CheckIntersectionsWith(this);

                    break;
                case Shapes.Ellipse:
                    shape.CheckIntersectionsWith(this);
                    break;
                case Shapes.TextLine:
                case Shapes.Marker:

                    break;
                default:
                    shape.CheckIntersectionsWith(this);
                    break;
            }
        }

        
        protected void CheckIntersectionsWithCircular(Circular shape)
        {
            float angleSeparation = 0;
            // Up to the two circle–circle crossings come back, and angleSeparation is filled by
            // ref; it goes into the last Intersection argument, the slot the Bezier routines fill
            // with a certainty.
            PointF[] intersections = Intersection.Circle_CircleIntersection(Centre, Radius, shape.Centre, shape.Radius, ref angleSeparation);
            if (intersections != null)
            {
                for (int i = 0; i <= intersections.Length - 1; i++)
                {
                    PointF pos = intersections[i];
                    // A point counts only if both circular shapes accept it, for example when both
                    // are partial arcs; both parameters are left at 0 so IntersectionAngle can
                    // fill them in later.
                    if (IntersectionAcceptable(pos) && shape.IntersectionAcceptable(pos))
                    {
                        Intersection intersection = new Intersection(pos, this, 0, 0, shape, 0, 0, angleSeparation);
                        m_Intersections.Add(intersection);
                        shape.AddIntersection(intersection);
                    }
                }
            }
        }

        /// <summary>
        /// This finds all the intersection of a Circular including a set of points that are not on the circumference but agreed to be
        /// an intersection as they are in-line with the circumference and both ends are within the circumference.
        /// </summary>
        /// <param name="shape">The Shape with which to test for intersections</param>
        /// <param name="A">Start of straight line segment</param>
        /// <param name="B">End of straight line segment</param>
        /// <param name="ignoreEnd">Ignore intersections at the end, used when multiple lines in sequence are being checked to avoid duplications</param>
        public override void CheckIntersectionsWithLine(Shape shape, int shapeIndex, float shapeParameter, PointF A, PointF B, bool ignoreEnd)
        {
            float angleSeparation = 0;
            List<PointF> results = Intersection.Circle_LineIntersection(Centre, Radius, A, B, ignoreEnd, ref angleSeparation);
            if (results == null || results.Count == 0)
                return;

            foreach (PointF pos in results)
            {
                // Only this shape's acceptance test is applied; the line's own index and parameter
                // are stored on the Intersection for the other shape.
                if (IntersectionAcceptable(pos))
                {
                    Intersection intersection = new Intersection(pos, this, 0, 0, shape, shapeIndex, shapeParameter, angleSeparation);
                    m_Intersections.Add(intersection);
                    shape.AddIntersection(intersection);
                }
            }
        }

        public override void CheckIntersectionsWithBezier(Shape shape, int shapeIndex, PointF[] Q)
        {
            // The outline is read as chained cubic Beziers sharing end points, so a 7-point path
            // gives segments 0–3 and 3–6, with the loop running for n = 0 and n = 3.
            PointF[] pathPoints = GetPathForArc();
            int n = 0;
            // One buffer is reused for every segment; its contents are overwritten on the next
            // pass, after that segment's results have been used.
            PointF[] Qq = new PointF[4];
            for (n = 0; n <= (pathPoints.Length - 4); n += 3)
            {
                Qq[0] = pathPoints[n];
                Qq[1] = pathPoints[n + 1];
                Qq[2] = pathPoints[n + 2];
                Qq[3] = pathPoints[n + 3];
                List<Intersection.BezierParameterPair> results = Intersection.FatClip(Qq, Q);
                if (results != null && results.Count > 0)
                {
                    foreach (Intersection.BezierParameterPair pair in results)
                    {
                        // Tp is the parameter on this arc's segment and fixes the position, while
                        // Tq is stored for the curve owner; this shape's own parameter stays 0.
                        PointF pos = Bezier.GetPoint(Qq, pair.Tp);
                        if (IntersectionAcceptable(pos))
                        {
                            float certainty = Intersection.CertaintyFromDepth(pair.Recursion);
                            Intersection intersection = new Intersection(pos, this, 0, 0, shape, shapeIndex, pair.Tq, certainty);
                            m_Intersections.Add(intersection);
                            shape.AddIntersection(intersection);
                        }
                    }
                }
            }
        }

        protected void DoCheckIntersectionsLineWithBezier(Shape shape, int shapeIndex, PointF[] Q, PointF A, PointF B, int lineIndex)
        {
            //This finds parameters Tp and Tq of intersections between a Bezier segment and a Line.
            List<Intersection.BezierParameterPair> results = Intersection.Bezier_LineIntersection(Q, A, B);
            if (results != null && results.Count > 0)
            {
                foreach (Intersection.BezierParameterPair pair in results)
                {
                    float tp = pair.Tp;
                    PointF pos = Bezier.GetPoint(Q, tp);
                    // Here Q belongs to the other shape, so tp goes onto that shape's entry, while
                    // this shape records lineIndex with parameter 0; no acceptance test is applied
                    // in this routine.
                    Intersection intersection = new Intersection(pos, this, lineIndex, 0, shape, shapeIndex, tp, Intersection.CertaintyFromDepth(pair.Recursion));
                    m_Intersections.Add(intersection);
                    shape.AddIntersection(intersection);
                }
            }
        }

        /// <summary>
        /// Does nothing at this level; subclasses that have straight edges override it.
        /// </summary>
        internal virtual void CheckStraightsAgainCircular(Circular circular)
        {
        }

        /// <summary>
        /// Gets the angle of an intersection about the centre.
        /// It gets the angle lazily
        /// </summary>
        /// <param name="intersection"></param>
        protected float IntersectionAngle(Intersection intersection)
        {
            // A stored parameter of 0 means the angle has not been computed yet, so a crossing
            // lying exactly at angle 0 is simply recomputed on each call and cached again.
            float angle = intersection.Parameter(this);
            if (angle == 0)
            {
                angle = Geometry.VectorAngle(Centre, intersection.Position);
                intersection.SetParameter(angle, this);
            }
            return angle;
        }

        protected PointF[] GetPathPointsForArc(float startAngle, float endAngle, int direction)
        {
            // Equal angles give an empty outline, never a full circle.
            if (startAngle == endAngle)
            {
                return new PointF[0];
            }
            else
            {
                PointF[] results;
                // The using block disposes the path; PathPoints returns its own array, so results
                // stay valid after disposal.
                using (System.Drawing.Drawing2D.GraphicsPath path = new System.Drawing.Drawing2D.GraphicsPath())
                {
                    // Direction 1 sweeps from start to end. Any other value sweeps from end to
                    // start, then reverses the points, so the output still runs in the requested
                    // direction.
                    if (direction == 1)
                    {
                        // AddArc takes degrees measured from the x-axis in screen orientation,
                        // hence the conversion of the start angle and of the sweep.
                        path.AddArc(CircleRectangle(), Geometry.DotNetAngle(startAngle), Geometry.Degrees(Geometry.AngleBetween(startAngle, endAngle, false)));
                        results = path.PathPoints;
                    }
                    else
                    {
                        path.AddArc(CircleRectangle(), Geometry.DotNetAngle(endAngle), Geometry.Degrees(Geometry.AngleBetween(endAngle, startAngle, false)));
                        var r2 = path.PathPoints;
                        Array.Reverse(r2);
                        results = r2;
                    }
                }
                return results;
            }
        }

        /// <summary>
        /// Relevant angles are those at which the position affecting parameters change.
        /// </summary>
        /// <returns></returns>
        public override float[] GetRelevantAngles()
        {
            return null;
        }

        protected RectangleF CircleRectangle()
        {
            PointF P = Centre;
            float r = Radius;
            // The circle's bounding square; for example, centre (10, 20) with radius 5 gives x 5,
            // y 15, width 10, height 10.
            return new RectangleF(P.X - r, P.Y - r, r * 2, r * 2);
        }
        public override string StatusInformation(bool ongoing)
        {
            // The ongoing flag is ignored; the text is the looked-up label followed by the
            // formatted radius.
            return Strings.Item("Info_Radius", false) + ": " + Measures.FormatLength(Radius);
        }

        public override bool ContainsSegment(Segment segment)
        {
            // A straight segment can never lie on a circle.
            if (segment.IsLine)
                return false;

            float r = Radius;
            foreach (PointF p in segment.Points)
            {
                // Every control point must be within 0.05 of the radius; with r = 10, a distance
                // of 10.04 passes and 10.06 fails.
                if (Math.Abs(Geometry.DistanceBetween(Centre, p) - r) > 0.05F)// extremely lenient check due to low precision of old splash file format
                    return false;
            }

            // Points 0 and 3 are the curve ends, so both ends must fall on the drawn part of the
            // shape.
            if (!IntersectionAcceptable(segment.Points[0]))
                return false;

            if (!IntersectionAcceptable(segment.Points[3]))
                return false;

            return true;
        }

        protected PointF PointAtAngle(float angle)
        {
            // Moves the radius length from the centre in the given angle's direction.
            return Centre + Geometry.ScalarToVector(Radius, angle);
        }

        /// <summary>
        ///  Check if the intersection is acceptable for this shape.
        /// </summary>
        /// <param name="intersection"></param>
        /// <returns></returns>
        public abstract bool IntersectionAcceptable(PointF intersection);
        /// <summary>
        /// Must return 1 + 3k points forming chained cubic Beziers, because
        /// CheckIntersectionsWithBezier steps through them three at a time.
        /// </summary>
        protected abstract PointF[] GetPathForArc();

    }
}
