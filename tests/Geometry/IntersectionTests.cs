/*
 * Checks the routines of Intersection on shapes built by hand: segment with segment, circle with
 * segment, circle with circle, two cubic Béziers by fat clipping, and a Bézier with a line. Most
 * tests check a crossing from both sides. Points must lie on both circumferences, or the returned
 * parameters must give the same point on each curve through Bezier.GetPoint. Float results are
 * compared through Near rather than exactly.
 */
using System;
using System.Drawing;
using System.Linq;
using Xunit;

namespace Splash.Tests
{
    public class IntersectionTests
    {
        /// <summary>
        /// The default tolerance of 0.01 allows for float rounding in computed crossings; e.g.
        /// (11.004, 1) is near (11, 1).
        /// </summary>
        private static bool Near(PointF a, PointF b, float tolerance = 0.01f) => Geometry.DistanceBetween(a, b) < tolerance;

        [Fact]
        public void LinesJoinedEndToStartReportACrossingAtTheJoinOnce()
        {
            PointF A = new PointF(1, 1), B = new PointF(11, 1), C = new PointF(11, 11);
            // The cut runs from (6,6) in direction (10,-10), so at parameter 0.5 it reaches
            // (11,1), which is B.
            PointF cutStart = new PointF(6, 6), cutEnd = new PointF(16, -4); // passes through B
            // With these flags the crossing at the end of A-B is not reported, while the same
            // point at the start of B-C is, so a path through the join counts it once.
            var first = Intersection.Line_LineIntersection(A, B, true, cutStart, cutEnd, false, false, false, out _, out _);
            var second = Intersection.Line_LineIntersection(B, C, true, cutStart, cutEnd, false, false, false, out float t, out float u);
            Assert.True(first.IsEmpty);
            Assert.True(Near(B, second));
            // t is the parameter along B-C and is 0 because the crossing is at B itself.
            Assert.Equal(0, t, 3);
            Assert.Equal(0.5, u, 3);
            // A line at y = 2 never meets A-B at y = 1, so the result is empty.
            Assert.True(Intersection.Line_LineIntersection(A, B, new PointF(1, 2), new PointF(11, 2)).IsEmpty); // parallel
            // The extended lines would meet at (12,1), but that is past B at x = 11, so it is
            // outside the segment.
            Assert.True(Intersection.Line_LineIntersection(A, B, new PointF(12, 0), new PointF(12, 2)).IsEmpty); // beyond B
        }

        [Fact]
        public void CircleAndLineMeetOnlyOnTheCircleAndWithinTheSegment()
        {
            PointF centre = new PointF(10, 10);
            float angle = 0;
            // The chord y = 13 is 3 from the centre, so it meets the radius-5 circle 4 either
            // side: at (6,13) and (14,13).
            var chord = Intersection.Circle_LineIntersection(centre, 5, new PointF(0, 13), new PointF(20, 13), false, ref angle);
            Assert.Equal(2, chord.Count);
            Assert.All(chord, p => Assert.Equal(5, Geometry.DistanceBetween(centre, p), 3));
            // The angle returned has sine 0.8, the half-chord 4 over the radius 5.
            Assert.Equal(Math.Asin(0.8), angle, 3);
            // From the centre to (20,10) the segment leaves the circle once, at (15,10).
            Assert.Single(Intersection.Circle_LineIntersection(centre, 5, centre, new PointF(20, 10), false, ref angle));
            // The only crossing, (15,10), is the segment's end, which the true flag excludes.
            Assert.Empty(Intersection.Circle_LineIntersection(centre, 5, centre, new PointF(15, 10), true, ref angle)); // only at the ignored end
            // The line y = 15 touches the top of the circle at (10,15). The half-chord is 0, so
            // the angle is 0.
            Assert.Single(Intersection.Circle_LineIntersection(centre, 5, new PointF(0, 15), new PointF(20, 15), false, ref angle)); // touching
            Assert.Equal(0, angle, 1);
        }

        [Fact]
        public void CirclesCrossOnBothCircumferences()
        {
            PointF a = new PointF(0, 0), b = new PointF(8, 0);
            float angle = 0;
            // Centres 8 apart with radii 5 meet at x = 4, y = ±3 (3-4-5 triangle).
            var points = Intersection.Circle_CircleIntersection(a, 5, b, 5, ref angle);
            Assert.Equal(2, points.Length);
            Assert.All(points, p => Assert.Equal(5, Geometry.DistanceBetween(a, p), 3));
            Assert.All(points, p => Assert.Equal(5, Geometry.DistanceBetween(b, p), 3));
            // Identical circles have no finite set of crossings and give null, as do circles 20
            // apart (over 5 + 5).
            Assert.Null(Intersection.Circle_CircleIntersection(a, 5, a, 5, ref angle));
            Assert.Null(Intersection.Circle_CircleIntersection(a, 5, new PointF(20, 0), 5, ref angle));
        }

        [Fact]
        public void FatClipFindsEveryCrossingOfTwoCurvesWithMatchingParameters()
        {
            PointF[] P = { new PointF(0, 0), new PointF(33, 60), new PointF(66, -60), new PointF(100, 0) };
            PointF[] Q = { new PointF(0, 30), new PointF(40, -90), new PointF(70, 90), new PointF(100, -20) };
            // Sorting by Tp puts the crossings in order along P, so pairs[1] is the middle one.
            var pairs = Intersection.FatClip(P, Q).OrderBy(p => p.Tp).ToList();
            Assert.Equal(3, pairs.Count);
            Assert.True(Near(new PointF(51.12f, -1.347f), Bezier.GetPoint(P, pairs[1].Tp)));
            // Each pair must name the same point on both curves: P at Tp and Q at Tq.
            Assert.All(pairs, p => Assert.True(Near(Bezier.GetPoint(P, p.Tp), Bezier.GetPoint(Q, p.Tq))));
        }

        [Fact]
        public void BezierAndLineCrossingsAreFoundWithTheLineParameter()
        {
            PointF[] Q = { new PointF(0, 0), new PointF(33, 60), new PointF(66, -60), new PointF(100, 0) };
            PointF A = new PointF(-10, 0), B = new PointF(110, 0); // crosses at x = 0, 50 and 100
            var pairs = Intersection.Bezier_LineIntersection(Q, A, B);
            Assert.Equal(3, pairs.Count);
            foreach (var pair in pairs)
            {
                // Tq is the parameter along A→B. The crossing at x = 0 has Tq = 10/120, giving A +
                // (120,0)·(1/12) = (0,0).
                PointF onLine = A + Geometry.MultiplyBy(Geometry.VectorTo(A, B), pair.Tq);
                Assert.True(Near(Bezier.GetPoint(Q, pair.Tp), onLine));
                Assert.True(pair.Certainty > 0.5f);
            }
            // At t = 0.5 this curve's height is 0.375·10 + 0.375·10 = 7.5, so the line y = 7.5
            // only touches its top.
            var touching = Intersection.Bezier_LineIntersection(new[] { new PointF(0, 0), new PointF(10, 10), new PointF(20, 10), new PointF(30, 0) }, new PointF(0, 7.5f), new PointF(30, 7.5f));
            Assert.Single(touching);
            // A touching point is reported with lower certainty than any clean crossing found
            // above.
            Assert.True(touching[0].Certainty < pairs.Min(p => p.Certainty));
        }
    }
}
