/*
 * Checks the Geometry helpers for angles. Angles run clockwise from up, with y increasing
 * downward, so the direction to the right is π/2. They are converted to GDI+ arc angles for
 * drawing. The tests also cover snapping a point to angle steps around an origin and growing a
 * bounding rectangle that starts empty.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using Xunit;

namespace Splash.Tests
{
    public class AngleTests
    {
        [Fact]
        public void AnglesRunClockwiseFromUpAndMatchDotNetArcs()
        {
            PointF centre = new PointF(10, 10);
            Assert.Equal(Math.PI / 2, Geometry.VectorAngle(centre, new PointF(20, 10)), 4);
            Assert.Equal(Math.PI, Geometry.VectorAngle(centre, new PointF(10, 20)), 4);
            // A clockwise sweep from 5.5 to 0.5 passes zero and is 2π − 5.5 + 0.5 = 2π − 5.
            float start = 5.5f, end = 0.5f; // sweep passes through up
            float sweep = Geometry.AngleBetween(start, end, false);
            Assert.Equal(2 * Math.PI - 5, sweep, 4);
            using (GraphicsPath path = new GraphicsPath())
            {
                // Both ends of the arc GDI+ builds from DotNetAngle and the sweep in degrees must
                // lie within 0.01 of the points at radius 10 at the start and end angles.
                path.AddArc(Geometry.RectangleFromPoint(centre, 10), Geometry.DotNetAngle(start), Geometry.Degrees(sweep));
                PointF[] points = path.PathPoints;
                Assert.True(Geometry.DistanceBetween(centre + Geometry.ScalarToVector(10, start), points[0]) < 0.01f);
                Assert.True(Geometry.DistanceBetween(centre + Geometry.ScalarToVector(10, end), points[points.Length - 1]) < 0.01f);
            }
            // 0.1 and 2π − 0.1 are 0.2 apart across zero, not 2π − 0.2.
            Assert.Equal(0.2, Geometry.AbsoluteAngularDifference(0.1f, (float)(2 * Math.PI) - 0.1f), 4);
            Assert.Equal(1, Geometry.TurnDirection(new PointF(0, 0), new PointF(10, 0), new PointF(10, 10))); // right, then down: clockwise
        }

        [Fact]
        public void AngleSnapMovesThePointOntoTheNearestStepFromTheOrigin()
        {
            PointF origin = new PointF(5, 5);
            Assert.True(Geometry.DistanceBetween(new PointF(15, 5), Geometry.AngleSnapPoint(new PointF(15, 6), origin, 15)) < 0.001f);
            // A point at 40° from the origin, with 15° steps, goes to the nearest step, 45°.
            PointF snapped = Geometry.AngleSnapPoint(origin + Geometry.ScalarToVector(10, Geometry.Radians(40)), origin, 15);
            Assert.Equal(Geometry.Radians(45), Geometry.VectorAngle(origin, snapped), 4);
            Assert.Equal(origin, Geometry.AngleSnapPoint(origin, origin, 15));
        }

        [Fact]
        public void ExtendTreatsAnEmptyRectangleAsNothing()
        {
            // The empty start rectangle and the empty one added later do not count, so the result
            // spans only (5,5,2,2) and the point (10,3).
            RectangleF bounds = RectangleF.Empty;
            Geometry.Extend(ref bounds, new RectangleF(5, 5, 2, 2));
            Geometry.Extend(ref bounds, RectangleF.Empty);
            Geometry.Extend(ref bounds, new PointF(10, 3));
            Assert.Equal(RectangleF.FromLTRB(5, 3, 10, 7), bounds);
        }
    }
}
