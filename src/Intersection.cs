using System;
using System.Collections.Generic;
using System.Drawing;

namespace Splash
{
    /// <summary>
    /// A point where the outlines of two shapes (or two parts of one shape) cross, shared by both shapes.
    /// For each shape it records which part of the outline (index) and where along that part (parameter).
    /// An intersection with no second shape is a termination: the end of one part of a shape's outline.
    /// Also holds the routines which find crossings between lines, circles and Bezier curves.
    /// </summary>
    public class Intersection
    {
        public PointF Position { get; private set; }
        public Shape ShapeA { get; private set; }
        public int IndexA { get; private set; }
        public float ParameterA { get; private set; }
        public Shape ShapeB { get; private set; }
        public int IndexB { get; private set; }
        public float ParameterB { get; private set; }
        /// <summary>How sure the routine which found this was that the outlines really cross here; 1 is certain</summary>
        public float Certainty { get; private set; }

        public Intersection(PointF position, Shape a, int aIndex, float aParameter, Shape b, int bIndex, float bParameter, float certainty)
        {
            Position = position;
            ShapeA = a;
            IndexA = aIndex;
            ParameterA = aParameter;
            ShapeB = b;
            IndexB = bIndex;
            ParameterB = bParameter;
            Certainty = certainty;
        }

        /// <summary>Creates a termination: the end of part index of shape's outline</summary>
        public Intersection(PointF position, Shape shape, int index, float parameter) : this(position, shape, index, parameter, null, 0, 0, 1)
        {
        }

        public bool Termination
        { get { return ShapeB == null; } }

        public bool ContainsShape(Shape shape)
        {
            return shape != null && (shape == ShapeA || shape == ShapeB);
        }

        /// <summary>The other shape involved (null for a termination); for a self-intersection this is the same shape</summary>
        public Shape OtherShape(Shape shape)
        {
            return shape == ShapeA ? ShapeB : ShapeA;
        }

        /// <summary>The part of the given shape's outline on which this lies (-1 if the shape is not involved)</summary>
        public int Index(Shape shape)
        {
            if (shape == ShapeA)
                return IndexA;
            if (shape == ShapeB)
                return IndexB;
            return -1;
        }

        public float Parameter(Shape shape)
        {
            if (shape == ShapeA)
                return ParameterA;
            if (shape == ShapeB)
                return ParameterB;
            return 0;
        }

        public void SetParameter(float parameter, Shape shape)
        {
            if (shape == ShapeA)
                ParameterA = parameter;
            else if (shape == ShapeB)
                ParameterB = parameter;
        }

        /// <summary>
        /// Where a shape crosses itself, Index and Parameter always give the first part (A); the copy returned here has
        /// A and B exchanged so that they give the other part.  Any other intersection is returned unchanged
        /// </summary>
        public Intersection FlipSameShape()
        {
            if (ShapeA != ShapeB)
                return this;
            return new Intersection(Position, ShapeB, IndexB, ParameterB, ShapeA, IndexA, ParameterA, Certainty);
        }

        public override string ToString()
        {
            return "(" + Position.X.ToString("0.###") + ", " + Position.Y.ToString("0.###") + ") [" + IndexA + "]" + (Termination ? " termination" : " x [" + IndexB + "]");
        }

        #region Lines and circles
        /// <summary>Tolerance on the parameter along a line (0 to 1) when deciding if a crossing is within the line</summary>
        private const double PARAMETEREPSILON = 0.00001;
        /// <summary>Distance within which a line or circle just touching a circle counts as meeting it once</summary>
        private const double TOUCHING = 0.001;

        /// <summary>Where the line segments AB and CD cross, or PointF.Empty if they do not</summary>
        public static PointF Line_LineIntersection(PointF A, PointF B, PointF C, PointF D)
        {
            return Line_LineIntersection(A, B, false, C, D, false, false, false, out _, out _);
        }

        /// <summary>
        /// Where line AB crosses line CD, or PointF.Empty if they do not (or are parallel).  Each line is a segment unless it is
        /// extended to an infinite line; ignoreEnd excludes a crossing at that segment's end point (B or D), so that lines joined
        /// end to start do not report a crossing at the join twice.  parameterAB and parameterCD give the position along each
        /// line (0 at its start, 1 at its end)
        /// </summary>
        public static PointF Line_LineIntersection(PointF A, PointF B, bool ignoreEndAB, PointF C, PointF D, bool ignoreEndCD, bool extendAB, bool extendCD, out float parameterAB, out float parameterCD)
        {
            parameterAB = 0;
            parameterCD = 0;
            double rX = B.X - A.X, rY = B.Y - A.Y;
            double sX = D.X - C.X, sY = D.Y - C.Y;
            double denominator = rX * sY - rY * sX;
            double scale = Math.Sqrt((rX * rX + rY * rY) * (sX * sX + sY * sY));
            if (scale == 0 || Math.Abs(denominator) <= scale * 1E-9)
                return PointF.Empty;
            double acX = C.X - A.X, acY = C.Y - A.Y;
            double t = (acX * sY - acY * sX) / denominator;
            double u = (acX * rY - acY * rX) / denominator;
            if (!extendAB && !ParameterWithinLine(t, ignoreEndAB))
                return PointF.Empty;
            if (!extendCD && !ParameterWithinLine(u, ignoreEndCD))
                return PointF.Empty;
            parameterAB = (float)t;
            parameterCD = (float)u;
            return new PointF((float)(A.X + t * rX), (float)(A.Y + t * rY));
        }

        private static bool ParameterWithinLine(double t, bool ignoreEnd)
        {
            if (t < -PARAMETEREPSILON)
                return false;
            if (ignoreEnd)
                return t < 1 - PARAMETEREPSILON;
            return t <= 1 + PARAMETEREPSILON;
        }

        /// <summary>
        /// Where the line segment AB crosses the circle: none, one or two points (one where the line just touches the circle).
        /// angleSeparation is set to the angle (0 to PI/2) at which the line crosses the circle; ignoreEnd excludes a crossing at B
        /// </summary>
        public static List<PointF> Circle_LineIntersection(PointF centre, float radius, PointF A, PointF B, bool ignoreEnd, ref float angleSeparation)
        {
            List<PointF> results = new List<PointF>();
            double dX = B.X - A.X, dY = B.Y - A.Y;
            double lengthSquared = dX * dX + dY * dY;
            if (lengthSquared == 0)
                return results;
            double length = Math.Sqrt(lengthSquared);
            // parameter of the foot of the perpendicular from the centre
            double foot = ((centre.X - A.X) * dX + (centre.Y - A.Y) * dY) / lengthSquared;
            double footX = A.X + foot * dX - centre.X, footY = A.Y + foot * dY - centre.Y;
            double distance = Math.Sqrt(footX * footX + footY * footY);
            if (distance > radius + TOUCHING)
                return results;
            double halfChord = Math.Sqrt(Math.Max(0, (double)radius * radius - distance * distance));
            angleSeparation = radius > 0 ? (float)Math.Asin(Math.Min(1, halfChord / radius)) : 0;
            double[] parameters;
            if (halfChord < TOUCHING)
                parameters = new[] { foot };
            else
                parameters = new[] { foot - halfChord / length, foot + halfChord / length };
            foreach (double t in parameters)
            {
                if (ParameterWithinLine(t, ignoreEnd))
                    results.Add(new PointF((float)(A.X + t * dX), (float)(A.Y + t * dY)));
            }
            return results;
        }

        /// <summary>
        /// Where two circles cross: null if they do not meet (or are concentric), else one point (touching) or two.
        /// angleSeparation is set to the angle (0 to PI/2) at which they cross
        /// </summary>
        public static PointF[] Circle_CircleIntersection(PointF centreA, float radiusA, PointF centreB, float radiusB, ref float angleSeparation)
        {
            double dX = centreB.X - centreA.X, dY = centreB.Y - centreA.Y;
            double distance = Math.Sqrt(dX * dX + dY * dY);
            if (distance < TOUCHING)
                return null;
            if (distance > radiusA + radiusB + TOUCHING || distance < Math.Abs(radiusA - radiusB) - TOUCHING)
                return null;
            // distance from A along the line of centres to the chord joining the crossings
            double along = ((double)radiusA * radiusA - (double)radiusB * radiusB + distance * distance) / (2 * distance);
            double halfChord = Math.Sqrt(Math.Max(0, (double)radiusA * radiusA - along * along));
            double unitX = dX / distance, unitY = dY / distance;
            double midX = centreA.X + along * unitX, midY = centreA.Y + along * unitY;
            double cosine = ((double)radiusA * radiusA + (double)radiusB * radiusB - distance * distance) / (2.0 * radiusA * radiusB);
            angleSeparation = (float)Math.Acos(Math.Min(1, Math.Abs(cosine)));
            if (halfChord < TOUCHING)
                return new[] { new PointF((float)midX, (float)midY) };
            return new[] {
                new PointF((float)(midX - halfChord * unitY), (float)(midY + halfChord * unitX)),
                new PointF((float)(midX + halfChord * unitY), (float)(midY - halfChord * unitX)) };
        }
        #endregion

        #region Bezier curves
        /// <summary>A crossing of two curves: the parameter on each (0 to 1) and the depth of clipping at which it was found</summary>
        public class BezierParameterPair
        {
            /// <summary>Parameter on the first curve</summary>
            public float Tp { get; private set; }
            /// <summary>Parameter on the second curve (or line)</summary>
            public float Tq { get; private set; }
            public int Recursion { get; private set; }

            public BezierParameterPair(float tp, float tq, int recursion)
            {
                Tp = tp;
                Tq = tq;
                Recursion = recursion;
            }

            public float Certainty
            { get { return CertaintyFromDepth(Recursion); } }
        }

        private const int MAXIMUMRECURSION = 64;
        /// <summary>Limits the work on one pair of curves (overlapping curves would otherwise split without end)</summary>
        private const int MAXIMUMSTEPS = 4000;
        /// <summary>Size below which a piece of curve is taken as a point</summary>
        private const double CLIPTOLERANCE = 0.0001;

        /// <summary>1 for a crossing found straight away, falling towards 0 the more clipping and splitting it needed</summary>
        public static float CertaintyFromDepth(int recursion)
        {
            return Math.Max(0, 1 - (float)recursion / MAXIMUMRECURSION);
        }

        /// <summary>The crossings of the cubic Bezier Q with the line segment AB; Tp is on Q and Tq along AB</summary>
        public static List<BezierParameterPair> Bezier_LineIntersection(PointF[] Q, PointF A, PointF B)
        {
            if (A.Equals(B))
                return new List<BezierParameterPair>();
            SizeF third = Geometry.MultiplyBy(Geometry.VectorTo(A, B), 1f / 3);
            return FatClip(Q, new[] { A, A + third, B - third, B });
        }

        /// <summary>
        /// The crossings of the cubic Bezier curves P and Q (four points each), by Bezier clipping: each curve in turn is cut down
        /// to the part which lies within the "fat line" (the band containing the other curve), and where that removes little the
        /// larger curve is split in half, until both pieces are tiny.  Tp is on P and Tq on Q
        /// </summary>
        public static List<BezierParameterPair> FatClip(PointF[] P, PointF[] Q)
        {
            ClipContext context = new ClipContext { OriginalP = P };
            Clip(ToCurve(P), 0, 1, ToCurve(Q), 0, 1, false, 0, context);
            return context.Results;
        }

        private class ClipContext
        {
            public PointF[] OriginalP;
            public readonly List<BezierParameterPair> Results = new List<BezierParameterPair>();
            public readonly List<PointF> Positions = new List<PointF>();
            public int Steps;
        }

        /// <summary>Clips p (which is the part pStart..pEnd of its original curve) against the fat line of q.
        /// swapped means p is part of the original Q rather than the original P</summary>
        private static void Clip(double[] p, double pStart, double pEnd, double[] q, double qStart, double qEnd, bool swapped, int depth, ClipContext context)
        {
            if (depth > MAXIMUMRECURSION || ++context.Steps > MAXIMUMSTEPS)
                return;
            if (!BoundsOverlap(p, q))
                return;
            double pSize = Extent(p), qSize = Extent(q);
            if (pSize < CLIPTOLERANCE && qSize < CLIPTOLERANCE)
            {
                double pT = (pStart + pEnd) / 2, qT = (qStart + qEnd) / 2;
                AddResult(context, swapped ? qT : pT, swapped ? pT : qT, depth);
                return;
            }
            double tMin, tMax;
            if (!ClipRange(p, q, out tMin, out tMax))
                return;
            if (tMin > 0 || tMax < 1)
            {
                p = SubCurve(p, tMin, tMax);
                double length = pEnd - pStart;
                pEnd = pStart + tMax * length;
                pStart = pStart + tMin * length;
                pSize = Extent(p);
            }
            if (tMax - tMin > 0.8)
            {
                // clipping removed little: split the larger curve in two and try each half
                double[] left, right;
                if (pSize >= qSize)
                {
                    SplitCurve(p, 0.5, out left, out right);
                    double middle = (pStart + pEnd) / 2;
                    Clip(q, qStart, qEnd, left, pStart, middle, !swapped, depth + 1, context);
                    Clip(q, qStart, qEnd, right, middle, pEnd, !swapped, depth + 1, context);
                }
                else
                {
                    SplitCurve(q, 0.5, out left, out right);
                    double middle = (qStart + qEnd) / 2;
                    Clip(p, pStart, pEnd, left, qStart, middle, swapped, depth + 1, context);
                    Clip(p, pStart, pEnd, right, middle, qEnd, swapped, depth + 1, context);
                }
            }
            else
                Clip(q, qStart, qEnd, p, pStart, pEnd, !swapped, depth + 1, context);
        }

        /// <summary>Adds the crossing unless one has already been found at (nearly) the same place</summary>
        private static void AddResult(ClipContext context, double tp, double tq, int depth)
        {
            PointF position = Bezier.GetPoint(context.OriginalP, (float)tp);
            foreach (PointF existing in context.Positions)
            {
                if (Geometry.ApproxEqual(existing, position))
                    return;
            }
            context.Positions.Add(position);
            context.Results.Add(new BezierParameterPair((float)tp, (float)tq, depth));
        }

        /// <summary>
        /// Finds the range of parameter on p within which p can be inside the fat line of q (using the convex hull of p's
        /// control points).  Returns false if there is none.  If q is a single point the whole of p is returned
        /// </summary>
        private static bool ClipRange(double[] p, double[] q, out double tMin, out double tMax)
        {
            tMin = 0;
            tMax = 1;
            // the line through q's ends, or if they coincide, from the start to the furthest control point
            double lineX = q[6] - q[0], lineY = q[7] - q[1];
            bool throughEnds = true;
            if (Math.Sqrt(lineX * lineX + lineY * lineY) < 1E-9)
            {
                throughEnds = false;
                for (int i = 1; i <= 2; i++)
                {
                    double x = q[2 * i] - q[0], y = q[2 * i + 1] - q[1];
                    if (x * x + y * y > lineX * lineX + lineY * lineY)
                    {
                        lineX = x;
                        lineY = y;
                    }
                }
                if (Math.Sqrt(lineX * lineX + lineY * lineY) < 1E-9)
                    return true;
            }
            double length = Math.Sqrt(lineX * lineX + lineY * lineY);
            double a = -lineY / length, b = lineX / length, c = -(a * q[0] + b * q[1]);
            double d1 = a * q[2] + b * q[3] + c, d2 = a * q[4] + b * q[5] + c, d3 = a * q[6] + b * q[7] + c;
            double minimum = Math.Min(0, Math.Min(d1, Math.Min(d2, d3)));
            double maximum = Math.Max(0, Math.Max(d1, Math.Max(d2, d3)));
            if (throughEnds)
            {
                // the curve lies within 3/4 of its control point distances if they are on one side, else 4/9
                double factor = d1 * d2 > 0 ? 0.75 : 4.0 / 9;
                minimum *= factor;
                maximum *= factor;
            }
            minimum -= 1E-9;
            maximum += 1E-9;

            double[] distance = new double[4];
            for (int i = 0; i <= 3; i++)
                distance[i] = a * p[2 * i] + b * p[2 * i + 1] + c;
            // the hull of the points (i/3, distance[i]) within the band: its extremes are control points within the band, or
            // where the lines between pairs of control points cross the band edges
            double low = double.MaxValue, high = double.MinValue;
            for (int i = 0; i <= 3; i++)
            {
                if (distance[i] >= minimum && distance[i] <= maximum)
                {
                    low = Math.Min(low, i / 3.0);
                    high = Math.Max(high, i / 3.0);
                }
                for (int j = i + 1; j <= 3; j++)
                {
                    foreach (double edge in new[] { minimum, maximum })
                    {
                        if ((distance[i] - edge) * (distance[j] - edge) < 0)
                        {
                            double t = (i + (edge - distance[i]) / (distance[j] - distance[i]) * (j - i)) / 3;
                            low = Math.Min(low, t);
                            high = Math.Max(high, t);
                        }
                    }
                }
            }
            if (low > high)
                return false;
            tMin = Math.Max(0, low);
            tMax = Math.Min(1, high);
            return true;
        }

        private static double[] ToCurve(PointF[] points)
        {
            return new double[] { points[0].X, points[0].Y, points[1].X, points[1].Y, points[2].X, points[2].Y, points[3].X, points[3].Y };
        }

        /// <summary>Splits the curve at t by de Casteljau's construction</summary>
        private static void SplitCurve(double[] curve, double t, out double[] left, out double[] right)
        {
            left = new double[8];
            right = new double[8];
            for (int axis = 0; axis <= 1; axis++)
            {
                double p0 = curve[axis], p1 = curve[2 + axis], p2 = curve[4 + axis], p3 = curve[6 + axis];
                double p01 = p0 + (p1 - p0) * t, p12 = p1 + (p2 - p1) * t, p23 = p2 + (p3 - p2) * t;
                double p012 = p01 + (p12 - p01) * t, p123 = p12 + (p23 - p12) * t;
                double p0123 = p012 + (p123 - p012) * t;
                left[axis] = p0;
                left[2 + axis] = p01;
                left[4 + axis] = p012;
                left[6 + axis] = p0123;
                right[axis] = p0123;
                right[2 + axis] = p123;
                right[4 + axis] = p23;
                right[6 + axis] = p3;
            }
        }

        /// <summary>The part of the curve between parameters from and to</summary>
        private static double[] SubCurve(double[] curve, double from, double to)
        {
            double[] left, right;
            if (to < 1)
                SplitCurve(curve, to, out curve, out right);
            if (from > 0)
            {
                if (to <= 0)
                    return new[] { curve[0], curve[1], curve[0], curve[1], curve[0], curve[1], curve[0], curve[1] };
                SplitCurve(curve, from / to, out left, out curve);
            }
            return curve;
        }

        /// <summary>The larger of the width and height of the box around the control points</summary>
        private static double Extent(double[] curve)
        {
            double minX = Math.Min(Math.Min(curve[0], curve[2]), Math.Min(curve[4], curve[6]));
            double maxX = Math.Max(Math.Max(curve[0], curve[2]), Math.Max(curve[4], curve[6]));
            double minY = Math.Min(Math.Min(curve[1], curve[3]), Math.Min(curve[5], curve[7]));
            double maxY = Math.Max(Math.Max(curve[1], curve[3]), Math.Max(curve[5], curve[7]));
            return Math.Max(maxX - minX, maxY - minY);
        }

        private static bool BoundsOverlap(double[] p, double[] q)
        {
            for (int axis = 0; axis <= 1; axis++)
            {
                double pMin = double.MaxValue, pMax = double.MinValue, qMin = double.MaxValue, qMax = double.MinValue;
                for (int i = 0; i <= 3; i++)
                {
                    pMin = Math.Min(pMin, p[2 * i + axis]);
                    pMax = Math.Max(pMax, p[2 * i + axis]);
                    qMin = Math.Min(qMin, q[2 * i + axis]);
                    qMax = Math.Max(qMax, q[2 * i + axis]);
                }
                if (pMin > qMax + CLIPTOLERANCE || qMin > pMax + CLIPTOLERANCE)
                    return false;
            }
            return true;
        }
        #endregion
    }
}
