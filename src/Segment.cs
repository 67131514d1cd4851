using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Text;

namespace Splash
{
    /// <summary>
    /// A piece of one shape's outline between two intersections (or an intersection and the end of a part of the outline),
    /// in the direction of travel: either a straight line (2 points) or chained cubic Bezier curves (1 + 3n points).
    /// The Ant joins segments together to trace round the outside of overlapping shapes
    /// </summary>
    public class Segment
    {
        public Shape Shape { get; private set; }
        public PointF[] Points { get; private set; }
        /// <summary>The part of the shape's outline, as used for Intersection.Index</summary>
        public int Index { get; private set; }
        /// <summary>Whether this follows the shape's outline forwards or backwards</summary>
        public bool Forward { get; private set; }
        /// <summary>The intersection at EndPoint, if any</summary>
        public Intersection EndIntersection { get; set; }

        /// <summary>Creates a straight segment from one point to another</summary>
        public Segment(Shape shape, PointF from, PointF to, int index, bool forward, Intersection endIntersection)
            : this(shape, new[] { from, to }, index, forward, endIntersection)
        {
        }

        /// <summary>Creates a segment through the given points: 2 for a line, else 1 + 3n Bezier points</summary>
        public Segment(Shape shape, PointF[] points, int index, bool forward, Intersection endIntersection)
        {
            Shape = shape;
            Points = points;
            Index = index;
            Forward = forward;
            EndIntersection = endIntersection;
        }

        public bool IsLine
        { get { return Points.Length == 2; } }

        public bool IsBezier
        { get { return !IsLine; } }

        public PointF EndPoint
        { get { return Points[Points.Length - 1]; } }

        /// <summary>The direction of travel as the segment leaves its first point</summary>
        public float StartAngle
        {
            get
            {
                for (int i = 1; i < Points.Length; i++)
                {
                    if (!Geometry.ApproxEqual(Points[0], Points[i]))
                        return Geometry.VectorAngle(Points[0], Points[i]);
                }
                return 0;
            }
        }

        /// <summary>The direction of travel as the segment arrives at its end point</summary>
        public float EndAngle
        {
            get
            {
                for (int i = Points.Length - 2; i >= 0; i--)
                {
                    if (!Geometry.ApproxEqual(Points[i], EndPoint))
                        return Geometry.VectorAngle(Points[i], EndPoint);
                }
                return 0;
            }
        }

        /// <summary>True if other ends where this does</summary>
        public bool EndMatches(Segment other)
        {
            return Geometry.ApproxEqual(EndPoint, other.EndPoint);
        }

        /// <summary>True if other covers the same points in the opposite direction</summary>
        public bool EqualButOpposite(Segment other)
        {
            if (other == null || other.Points.Length != Points.Length)
                return false;
            for (int i = 0; i < Points.Length; i++)
            {
                if (!Geometry.ApproxEqual(Points[i], other.Points[Points.Length - 1 - i]))
                    return false;
            }
            return true;
        }

        /// <summary>True if other is the same part of the same shape's outline, in the same direction</summary>
        public override bool Equals(object obj)
        {
            Segment other = obj as Segment;
            if (other == null || other.Shape != Shape || other.Points.Length != Points.Length)
                return false;
            for (int i = 0; i < Points.Length; i++)
            {
                if (!Geometry.ApproxEqual(Points[i], other.Points[i]))
                    return false;
            }
            return true;
        }

        public override int GetHashCode()
        {
            return Shape == null ? Points.Length : Shape.GetHashCode();
        }

        public void Draw(Graphics gr, Pen pen)
        {
            if (IsLine)
                gr.DrawLine(pen, Points[0], Points[1]);
            else
                gr.DrawBeziers(pen, Points);
        }

        public void Diagnostic(StringBuilder output)
        {
            output.Append(IsLine ? "Line " : "Curve ");
            foreach (PointF point in Points)
                output.Append("(").Append(point.X.ToString("0.###")).Append(", ").Append(point.Y.ToString("0.###")).Append(") ");
            output.Append(Forward ? "forward" : "backward").Append(" in ").Append(Shape?.GetHashCode().ToString("x")).Append(" [").Append(Index).Append("]");
            if (EndIntersection != null)
                output.Append(" to ").Append(EndIntersection);
            output.AppendLine();
        }

        /// <summary>The shapes whose outlines the segments follow, each once</summary>
        public static List<Shape> GetInvolvedShapes(IEnumerable<Segment> segments)
        {
            return segments.Select(s => s.Shape).Distinct().ToList();
        }

        /// <summary>A closed path following the segments in order</summary>
        public static GraphicsPath CreatePathFromSegments(IEnumerable<Segment> segments)
        {
            GraphicsPath path = new GraphicsPath();
            foreach (Segment segment in segments)
            {
                if (segment.IsLine)
                    path.AddLine(segment.Points[0], segment.Points[1]);
                else
                    path.AddBeziers(segment.Points);
            }
            path.CloseFigure();
            return path;
        }
    }
}
