using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace Splash
{
    /// <summary>
    /// A circular shape drawn over only part of the circle: Vertices[0] is the centre, Vertices[1] the point at the start angle
    /// and Vertices[2] the point at the end angle.  The arc runs from the start angle to the end angle with the angle increasing
    /// if m_Direction is 1 (clockwise on the page) or decreasing if it is -1; 0 while it is not yet decided
    /// </summary>
    public abstract class PartCircle : Circular
    {
        protected float m_Radius;
        protected float m_StartAngle;
        protected float m_EndAngle;
        protected int m_Direction;

        public override float Radius => m_Radius;

        public override PointF Centre => Vertices.Count > 0 ? Vertices[0] : PointF.Empty;

        /// <summary>True if the angle is within the arc from start to end in the direction given</summary>
        public static bool ArcIncludes(float start, float end, int direction, float angle)
        {
            const float TOLERANCE = 0.0001f;
            if (direction >= 0)
                return Geometry.AngleBetween(start, angle, false) <= Geometry.AngleBetween(start, end, false) + TOLERANCE
                    || Geometry.AngleBetween(angle, start, false) < TOLERANCE;
            return Geometry.AngleBetween(end, angle, false) <= Geometry.AngleBetween(end, start, false) + TOLERANCE
                || Geometry.AngleBetween(angle, end, false) < TOLERANCE;
        }

        /// <summary>The sweep of the arc (always positive)</summary>
        protected float Sweep => m_Direction >= 0 ? Geometry.AngleBetween(m_StartAngle, m_EndAngle, false) : Geometry.AngleBetween(m_EndAngle, m_StartAngle, false);

        public override bool IntersectionAcceptable(PointF intersection)
        {
            return ArcIncludes(m_StartAngle, m_EndAngle, m_Direction, Geometry.VectorAngle(Centre, intersection));
        }

        protected override PointF[] GetPathForArc()
        {
            return GetPathPointsForArc(m_StartAngle, m_EndAngle, m_Direction);
        }

        /// <summary>The point halfway round the arc</summary>
        protected PointF MidArcPoint()
        {
            return PointAtAngle(m_StartAngle + Sweep / 2 * (m_Direction >= 0 ? 1 : -1));
        }

        /// <summary>Places Vertices[1] and [2] from the radius and angles</summary>
        protected void SetPointsFromAngles()
        {
            Vertices[1] = PointAtAngle(m_StartAngle);
            if (Vertices.Count > 2)
                Vertices[2] = PointAtAngle(m_EndAngle);
            DiscardPath();
        }

        /// <summary>Works out the radius and angles from the vertices</summary>
        protected void SetInformation()
        {
            m_Radius = Geometry.DistanceBetween(Vertices[0], Vertices[1]);
            m_StartAngle = Geometry.VectorAngle(Vertices[0], Vertices[1]);
            m_EndAngle = Vertices.Count > 2 ? Geometry.VectorAngle(Vertices[0], Vertices[2]) : m_StartAngle;
            DiscardPath();
        }

        public override void ApplyTransformation(Transformation transformation)
        {
            base.ApplyTransformation(transformation);
            transformation.TransformDirection(ref m_Direction);
            if (Vertices.Count >= 2)
                SetInformation();
        }

        /// <summary>
        /// The part of the arc from the intersection, forwards (towards the end angle) or backwards, as far as the next intersection
        /// (its EndIntersection) or the end of the arc (no EndIntersection); null if the arc goes no further that way
        /// </summary>
        protected Segment GetSegmentInArc(Intersection fromIntersection, bool forward)
        {
            int direction = forward ? m_Direction : -m_Direction;
            if (direction == 0)
                return null;
            float from = Geometry.VectorAngle(Centre, fromIntersection.Position);
            float limit = forward ? m_EndAngle : m_StartAngle;
            float available = Geometry.AngleBetween(direction > 0 ? from : limit, direction > 0 ? limit : from, false);
            if (available < 0.0001f || available > Sweep + 0.0001f)
                return null;
            Intersection end = null;
            float best = available;
            foreach (Intersection intersection in m_Intersections.Where(intersection => intersection.Index(this) == 0))
            {
                float angle = Geometry.VectorAngle(Centre, intersection.Position);
                float along = Geometry.AngleBetween(direction > 0 ? from : angle, direction > 0 ? angle : from, false);
                if (along > 0.0001f && along < best)
                {
                    best = along;
                    end = intersection;
                }
            }
            float to = end == null ? limit : Geometry.VectorAngle(Centre, end.Position);
            PointF[] points = GetPathPointsForArc(from, to, direction);
            if (points.Length < 4)
                return null;
            return new Segment(this, points, 0, forward, end);
        }

        public override IEnumerable<PointF> GetSamplePoints()
        {
            return new[] { PointAtAngle(m_StartAngle), MidArcPoint(), PointAtAngle(m_EndAngle) };
        }

        public override void Load(DataReader reader)
        {
            base.Load(reader);
            m_Direction = reader.ReadInt32();
            if (Vertices.Count >= 2)
                SetInformation();
        }

        public override void Save(DataWriter writer)
        {
            base.Save(writer);
            writer.Write(m_Direction);
        }

        public override void CopyFrom(Datum other, CopyDepth depth, Mapping mapID)
        {
            base.CopyFrom(other, depth, mapID);
            PartCircle circle = (PartCircle)other;
            m_Radius = circle.m_Radius;
            m_StartAngle = circle.m_StartAngle;
            m_EndAngle = circle.m_EndAngle;
            m_Direction = circle.m_Direction;
        }
    }
}
