using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Globalization;
using System.Linq;

namespace Splash.PDF
{
    /// <summary>
    /// Matrix, rectangle and point calculations used by the PDF engine
    /// </summary>
    public static class Geometry
    {
        /// <summary>
        /// The bounds of the rectangle after transformation
        /// </summary>
        public static RectangleF TransformRectangle(this Matrix matrix, RectangleF rectangle)
        {
            PointF[] corners = { rectangle.Location, new PointF(rectangle.Right, rectangle.Top), new PointF(rectangle.Right, rectangle.Bottom), new PointF(rectangle.Left, rectangle.Bottom) };
            matrix.TransformPoints(corners);
            float left = corners.Min(p => p.X), top = corners.Min(p => p.Y);
            return new RectangleF(left, top, corners.Max(p => p.X) - left, corners.Max(p => p.Y) - top);
        }

        /// <summary>
        /// The inverse of the matrix; a matrix which cannot be inverted gives the identity
        /// </summary>
        public static Matrix GetInverse(this Matrix matrix)
        {
            Matrix inverse = matrix.Clone();
            if (!inverse.IsInvertible)
                return new Matrix();
            inverse.Invert();
            return inverse;
        }

        /// <summary>
        /// A new matrix: the product of this and other, in the given order
        /// </summary>
        public static Matrix MultiplyBy(this Matrix matrix, Matrix other, MatrixOrder order)
        {
            Matrix result = matrix.Clone();
            result.Multiply(other, order);
            return result;
        }

        public static RectangleF MultiplyBy(this RectangleF rectangle, float factor)
        {
            return new RectangleF(rectangle.X * factor, rectangle.Y * factor, rectangle.Width * factor, rectangle.Height * factor);
        }

        public static SizeF MultiplyBy(this SizeF size, float factor)
        {
            return new SizeF(size.Width * factor, size.Height * factor);
        }

        public static PointF MultiplyBy(PointF point, float factor)
        {
            return new PointF(point.X * factor, point.Y * factor);
        }

        /// <summary>
        /// The single scale factor nearest to the matrix's scaling (the square root of its determinant)
        /// </summary>
        public static float ApproxSingleScale(this Matrix matrix)
        {
            float[] e = matrix.Elements;
            return (float)Math.Sqrt(Math.Abs(e[0] * e[3] - e[1] * e[2]));
        }

        public static float Area(this RectangleF rectangle)
        {
            return rectangle.Width * rectangle.Height;
        }

        public static bool IsZeroSize(this Rectangle rectangle)
        {
            return rectangle.Width <= 0 || rectangle.Height <= 0;
        }

        public static Rectangle ToRectangle(this RectangleF rectangle)
        {
            return Rectangle.Round(rectangle);
        }

        public static SizeF VectorTo(PointF from, PointF to)
        {
            return new SizeF(to.X - from.X, to.Y - from.Y);
        }

        /// <summary>
        /// The square enclosing a circle of the given centre and radius
        /// </summary>
        public static RectangleF RectangleFromPoint(PointF centre, float radius)
        {
            return new RectangleF(centre.X - radius, centre.Y - radius, radius * 2, radius * 2);
        }

        #region Forwarded to the program's Geometry (for the PDF import, which sees this class first)
        public static bool ApproxEqual(this PointF A, PointF B) => Splash.Geometry.ApproxEqual(A, B);
        public static bool ApproxEqual(this PointF A, PointF B, float tolerance) => Math.Abs(A.X - B.X) < tolerance && Math.Abs(A.Y - B.Y) < tolerance;
        public static float DistanceBetween(PointF A, PointF B) => Splash.Geometry.DistanceBetween(A, B);
        public static float DirtyDistance(PointF A, PointF B) => Splash.Geometry.DirtyDistance(A, B);
        public static float VectorAngle(SizeF vector) => Splash.Geometry.VectorAngle(vector);
        public static float AngleBetween(float start, float end, bool anticlockwise) => Splash.Geometry.AngleBetween(start, end, anticlockwise);
        public static PointF BottomLeft(RectangleF rectangle) => Splash.Geometry.BottomLeft(rectangle);
        public static PointF Centre(this RectangleF rectangle) => Splash.Geometry.Centre(rectangle);
        public static RectangleF UnionRectangles(IEnumerable<RectangleF> rectangles) => Splash.Geometry.UnionRectangles(rectangles);
        #endregion

        /// <summary>
        /// True if the point is within the rectangle, or outside it by no more than the tolerance
        /// </summary>
        public static bool ContainsApprox(this RectangleF rectangle, PointF point, float tolerance)
        {
            return point.X >= rectangle.Left - tolerance && point.X <= rectangle.Right + tolerance && point.Y >= rectangle.Top - tolerance && point.Y <= rectangle.Bottom + tolerance;
        }

        /// <summary>
        /// True if the inner rectangle is within the outer one, or outside it by no more than the tolerance
        /// </summary>
        public static bool ContainsApprox(RectangleF outer, RectangleF inner, float tolerance)
        {
            return ContainsApprox(outer, inner.Location, tolerance) && ContainsApprox(outer, new PointF(inner.Right, inner.Bottom), tolerance);
        }

        /// <summary>
        /// The matrix which, applied before space, has the effect of applying transform after it (so that transform,
        /// given in the coordinates that space maps to, can be made within the coordinates that space maps from)
        /// </summary>
        public static Matrix ChangeSpace(Matrix transform, Matrix space)
        {
            Matrix result = space.Clone();
            result.Multiply(transform, MatrixOrder.Append);
            result.Multiply(space.GetInverse(), MatrixOrder.Append);
            return result;
        }

        /// <summary>
        /// The corners of the rectangle which would be its top left, top right and bottom left if it had positive size,
        /// as used by Graphics.DrawImage (the rectangle may be given with a negative width or height to mirror it)
        /// </summary>
        public static PointF[] GetThreePoints(RectangleF rectangle)
        {
            return new[] { rectangle.Location, new PointF(rectangle.X + rectangle.Width, rectangle.Y), new PointF(rectangle.X, rectangle.Y + rectangle.Height) };
        }

        public static string ToStringUseful(this Matrix matrix)
        {
            return "[" + string.Join(" ", matrix.Elements.Select(e => e.ToString("0.###", CultureInfo.InvariantCulture))) + "]";
        }
    }
}
