using System.Drawing;

namespace Splash
{
    /// <summary>
    /// Cubic Bezier curves, given as four points: start, two control points and end
    /// </summary>
    public static class Bezier
    {
        /// <summary>The point at parameter t (0 at the start, 1 at the end) of the curve Q[0]..Q[3]</summary>
        public static PointF GetPoint(PointF[] Q, float t)
        {
            float u = 1 - t;
            float a = u * u * u;
            float b = 3 * u * u * t;
            float c = 3 * u * t * t;
            float d = t * t * t;
            return new PointF(a * Q[0].X + b * Q[1].X + c * Q[2].X + d * Q[3].X, a * Q[0].Y + b * Q[1].Y + c * Q[2].Y + d * Q[3].Y);
        }
    }
}
