using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace Splash
{
    /// <summary>
    /// Point, vector, angle and rectangle calculations.  Angles are in radians, measured clockwise
    /// on the page from straight up (so 0 is up, PI/2 is right, PI is down), normally in [0, 2PI).
    /// </summary>
    public static class Geometry
    {
        /// <summary>Points closer than this in both X and Y are treated as the same point</summary>
        public const float NEGLIGIBLE = 0.01f;

        #region Points and vectors
        public static bool ApproxEqual(PointF A, PointF B)
        {
            return Math.Abs(A.X - B.X) < NEGLIGIBLE && Math.Abs(A.Y - B.Y) < NEGLIGIBLE;
        }

        public static SizeF VectorTo(PointF A, PointF B)
        {
            return new SizeF(B.X - A.X, B.Y - A.Y);
        }

        public static float Length(SizeF vector)
        {
            return (float)Math.Sqrt(vector.Width * vector.Width + vector.Height * vector.Height);
        }

        public static float DistanceBetween(PointF A, PointF B)
        {
            return Length(VectorTo(A, B));
        }

        /// <summary>A quick distance (the sum of the X and Y differences) which is never less than the true distance</summary>
        public static float DirtyDistance(PointF A, PointF B)
        {
            return Math.Abs(B.X - A.X) + Math.Abs(B.Y - A.Y);
        }

        public static PointF MidPoint(PointF A, PointF B)
        {
            return new PointF((A.X + B.X) / 2, (A.Y + B.Y) / 2);
        }

        public static SizeF MultiplyBy(SizeF vector, float factor)
        {
            return new SizeF(vector.Width * factor, vector.Height * factor);
        }

        /// <summary>The vector in the same direction with the given length (reversed if length is negative); a zero vector stays zero</summary>
        public static SizeF ChangeLength(SizeF vector, float length)
        {
            float current = Length(vector);
            if (current == 0)
                return vector;
            return MultiplyBy(vector, length / current);
        }

        /// <summary>The vector turned through a right angle: clockwise on the page if direction is positive, anticlockwise if negative</summary>
        public static SizeF Perpendicular(SizeF vector, int direction)
        {
            return new SizeF(-vector.Height * direction, vector.Width * direction);
        }

        /// <summary>The vector turned clockwise on the page by angle (radians)</summary>
        public static SizeF RotateBy(SizeF vector, float angle)
        {
            double cos = Math.Cos(angle);
            double sin = Math.Sin(angle);
            return new SizeF((float)(vector.Width * cos - vector.Height * sin), (float)(vector.Width * sin + vector.Height * cos));
        }

        /// <summary>The vector of the given length pointing at the given angle</summary>
        public static SizeF ScalarToVector(float length, float angle)
        {
            return new SizeF((float)(length * Math.Sin(angle)), (float)(-length * Math.Cos(angle)));
        }

        /// <summary>+1 if going A, B, C turns clockwise on the page, -1 if anticlockwise, 0 if straight</summary>
        public static int TurnDirection(PointF A, PointF B, PointF C)
        {
            return TurnDirection(VectorTo(A, B), VectorTo(B, C));
        }

        /// <summary>+1 if vector second is clockwise on the page from first (by less than 180 degrees), -1 if anticlockwise, 0 if parallel</summary>
        public static int TurnDirection(SizeF first, SizeF second)
        {
            return Math.Sign(first.Width * second.Height - first.Height * second.Width);
        }

        public static Point ToPoint(PointF point)
        {
            return Point.Round(point);
        }
        #endregion

        #region Lines
        /// <summary>The distance of P from the infinite line through A and B (from A if A and B coincide)</summary>
        public static float DistancePointToLine(PointF A, PointF B, PointF P)
        {
            float length = DistanceBetween(A, B);
            if (length == 0)
                return DistanceBetween(A, P);
            return Math.Abs((B.X - A.X) * (A.Y - P.Y) - (A.X - P.X) * (B.Y - A.Y)) / length;
        }

        /// <summary>True if P lies on the infinite line through A and B, within NEGLIGIBLE</summary>
        public static bool PointApproxOnLine(PointF A, PointF B, PointF P)
        {
            return DistancePointToLine(A, B, P) < NEGLIGIBLE;
        }

        /// <summary>
        /// The point on the line segment AB closest to P.  Where the perpendicular from P falls beyond
        /// an end this gives that end, or PointF.Empty if emptyIfBeyondEnds
        /// </summary>
        public static PointF ClosestPointOnLineLimited(PointF A, PointF B, PointF P, bool emptyIfBeyondEnds)
        {
            SizeF line = VectorTo(A, B);
            float lengthSquared = line.Width * line.Width + line.Height * line.Height;
            if (lengthSquared == 0)
                return A;
            float t = ((P.X - A.X) * line.Width + (P.Y - A.Y) * line.Height) / lengthSquared;
            if (t < 0 || t > 1)
            {
                if (emptyIfBeyondEnds)
                    return PointF.Empty;
                t = t < 0 ? 0 : 1;
            }
            return A + MultiplyBy(line, t);
        }
        #endregion

        #region Angles
        public static float Degrees(float radians)
        {
            return (float)(radians * 180 / Math.PI);
        }

        public static float Radians(float degrees)
        {
            return (float)(degrees * Math.PI / 180);
        }

        /// <summary>The direction of the vector; 0 for a zero vector</summary>
        public static float VectorAngle(SizeF vector)
        {
            if (vector.Width == 0 && vector.Height == 0)
                return 0;
            return NormaliseAngle((float)Math.Atan2(vector.Width, -vector.Height));
        }

        public static float VectorAngle(PointF A, PointF B)
        {
            return VectorAngle(VectorTo(A, B));
        }

        /// <summary>The angle in [0, 2PI)</summary>
        public static float NormaliseAngle(float angle)
        {
            const double FULL = 2 * Math.PI;
            double result = angle % FULL;
            if (result < 0)
                result += FULL;
            if ((float)result >= (float)FULL)
                result = 0;
            return (float)result;
        }

        /// <summary>The angle in (-PI, PI]</summary>
        public static float NormaliseAnglePlusMinus180(float angle)
        {
            float result = NormaliseAngle(angle);
            if (result > (float)Math.PI)
                result -= (float)(2 * Math.PI);
            return result;
        }

        /// <summary>
        /// The sweep from start round to end: clockwise in [0, 2PI), or if anticlockwise, the anticlockwise
        /// sweep as a negative angle in (-2PI, 0]
        /// </summary>
        public static float AngleBetween(float start, float end, bool anticlockwise)
        {
            if (anticlockwise)
                return -NormaliseAngle(start - end);
            return NormaliseAngle(end - start);
        }

        /// <summary>The smaller difference between the two directions, in [0, PI]</summary>
        public static float AbsoluteAngularDifference(float A, float B)
        {
            return Math.Abs(NormaliseAnglePlusMinus180(A - B));
        }

        /// <summary>The angle in degrees as .Net measures them (clockwise from the X axis), as used by AddArc, FillPie and gradient brushes</summary>
        public static float DotNetAngle(float angle)
        {
            return Degrees(angle) - 90;
        }

        /// <summary>The snap step in radians; a step of zero or less uses the configured Snap_Angle (degrees)</summary>
        private static float SnapStep(float stepDegrees)
        {
            if (stepDegrees <= 0)
                stepDegrees = Globals.Root.CurrentConfig.ReadInteger(Config.Snap_Angle, Config.Snap_Angle_Default);
            return Radians(stepDegrees);
        }

        /// <summary>
        /// Moves point onto the nearest line from origin whose direction is a multiple of the snap step
        /// (the foot of the perpendicular from point to that line).  A step of zero or less uses the configured Snap_Angle
        /// </summary>
        public static PointF AngleSnapPoint(PointF point, PointF origin, float stepDegrees = -1)
        {
            SizeF vector = VectorTo(origin, point);
            if (vector.IsEmpty)
                return point;
            float step = SnapStep(stepDegrees);
            float angle = (float)(Math.Round(VectorAngle(vector) / step) * step);
            SizeF unit = ScalarToVector(1, angle);
            return origin + MultiplyBy(unit, vector.Width * unit.Width + vector.Height * unit.Height);
        }

        /// <summary>
        /// Snaps a vertex lying between neighbours A and B so that both of its lines are at multiples of the configured
        /// snap angle: the crossing of the snapped line from A and the snapped line from B.  If those lines are parallel
        /// the point is only snapped against the nearer neighbour, or is returned unchanged if requireBoth
        /// </summary>
        public static PointF AngleSnapFromTwoPoints(PointF point, PointF A, PointF B, bool requireBoth)
        {
            PointF fromA = AngleSnapPoint(point, A);
            PointF fromB = AngleSnapPoint(point, B);
            if (!ApproxEqual(fromA, A) && !ApproxEqual(fromB, B))
            {
                PointF crossing = Intersection.Line_LineIntersection(A, fromA, false, B, fromB, false, true, true, out _, out _);
                if (!crossing.IsEmpty)
                    return crossing;
            }
            if (requireBoth)
                return point;
            return DistanceBetween(point, A) <= DistanceBetween(point, B) ? fromA : fromB;
        }
        #endregion

        #region Rectangles and sizes
        public static PointF Centre(RectangleF rectangle)
        {
            return new PointF(rectangle.X + rectangle.Width / 2, rectangle.Y + rectangle.Height / 2);
        }

        public static PointF MiddleLeft(RectangleF rectangle)
        {
            return new PointF(rectangle.Left, rectangle.Y + rectangle.Height / 2);
        }

        public static PointF MiddleRight(RectangleF rectangle)
        {
            return new PointF(rectangle.Right, rectangle.Y + rectangle.Height / 2);
        }

        public static PointF TopRight(RectangleF rectangle)
        {
            return new PointF(rectangle.Right, rectangle.Top);
        }

        public static PointF BottomLeft(RectangleF rectangle)
        {
            return new PointF(rectangle.Left, rectangle.Bottom);
        }

        /// <summary>The square of side 2 * radius centred on centre</summary>
        public static RectangleF RectangleFromPoint(PointF centre, float radius)
        {
            return new RectangleF(centre.X - radius, centre.Y - radius, radius * 2, radius * 2);
        }

        /// <summary>The rectangle with opposite corners A and B, in either order</summary>
        public static RectangleF RectangleFromPoints(PointF A, PointF B)
        {
            return RectangleF.FromLTRB(Math.Min(A.X, B.X), Math.Min(A.Y, B.Y), Math.Max(A.X, B.X), Math.Max(A.Y, B.Y));
        }

        /// <summary>Enlarges rectangle to include other; RectangleF.Empty on either side counts as nothing</summary>
        public static void Extend(ref RectangleF rectangle, RectangleF other)
        {
            if (other.Equals(RectangleF.Empty))
                return;
            if (rectangle.Equals(RectangleF.Empty))
                rectangle = other;
            else
                rectangle = RectangleF.Union(rectangle, other);
        }

        /// <summary>Enlarges rectangle to include point; an empty rectangle becomes the point</summary>
        public static void Extend(ref RectangleF rectangle, PointF point)
        {
            if (rectangle.Equals(RectangleF.Empty))
                rectangle = new RectangleF(point, SizeF.Empty);
            else
                rectangle = RectangleF.FromLTRB(Math.Min(rectangle.Left, point.X), Math.Min(rectangle.Top, point.Y), Math.Max(rectangle.Right, point.X), Math.Max(rectangle.Bottom, point.Y));
        }

        /// <summary>The union of all the rectangles (and initial, if given), ignoring RectangleF.Empty</summary>
        public static RectangleF UnionRectangles(IEnumerable<RectangleF> rectangles, RectangleF initial = default(RectangleF))
        {
            RectangleF result = initial;
            foreach (RectangleF rectangle in rectangles)
                Extend(ref result, rectangle);
            return result;
        }

        public static RectangleF UnionPoints(IEnumerable<PointF> points)
        {
            float left = float.MaxValue, top = float.MaxValue, right = float.MinValue, bottom = float.MinValue;
            foreach (PointF point in points)
            {
                left = Math.Min(left, point.X);
                top = Math.Min(top, point.Y);
                right = Math.Max(right, point.X);
                bottom = Math.Max(bottom, point.Y);
            }
            if (left > right)
                return RectangleF.Empty;
            return RectangleF.FromLTRB(left, top, right, bottom);
        }

        /// <summary>The bounds of the rectangle once transformed</summary>
        public static RectangleF TransformRectangle(Matrix matrix, RectangleF rectangle)
        {
            PointF[] corners = { rectangle.Location, TopRight(rectangle), BottomLeft(rectangle), new PointF(rectangle.Right, rectangle.Bottom) };
            matrix.TransformPoints(corners);
            return UnionPoints(corners);
        }

        /// <summary>The smallest whole-number rectangle containing the rectangle</summary>
        public static Rectangle ToRectangle(RectangleF rectangle)
        {
            return Rectangle.FromLTRB((int)Math.Floor(rectangle.Left), (int)Math.Floor(rectangle.Top), (int)Math.Ceiling(rectangle.Right), (int)Math.Ceiling(rectangle.Bottom));
        }

        public static float SmallestDimension(SizeF size)
        {
            return Math.Min(size.Width, size.Height);
        }

        /// <summary>The larger width and the larger height of the two</summary>
        public static SizeF Max(SizeF A, SizeF B)
        {
            return new SizeF(Math.Max(A.Width, B.Width), Math.Max(A.Height, B.Height));
        }

        /// <summary>Swaps width and height (e.g. portrait to landscape)</summary>
        public static SizeF Flip(SizeF size)
        {
            return new SizeF(size.Height, size.Width);
        }
        #endregion
    }

    /// <summary>
    /// Extension methods on the System.Drawing types
    /// </summary>
    public static class GeometryExtensions
    {
        public static RectangleF ToRectangleF(this Rectangle rectangle)
        {
            return rectangle;
        }

        /// <summary>The same rectangle with any negative width or height turned round so that both are positive</summary>
        public static RectangleF Normalise(this RectangleF rectangle)
        {
            return Geometry.RectangleFromPoints(rectangle.Location, new PointF(rectangle.Right, rectangle.Bottom));
        }
    }
}
