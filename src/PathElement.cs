using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace Splash
{
    /// <summary>
    /// One part of a GraphicsPath: the start of a figure, or a line or Bezier curve from the previous point
    /// </summary>
    public class PathElement
    {
        /// <summary>The point where the element starts, followed by the further points (the end of a line; two control points and the end of a curve)</summary>
        public readonly PointF[] Points;
        public readonly bool IsStart;
        public readonly bool IsBezier;
        /// <summary>True for the line which closes a figure back to its start</summary>
        public readonly bool IsClosing;

        private PathElement(PointF[] points, bool isStart, bool isBezier, bool isClosing)
        {
            Points = points;
            IsStart = isStart;
            IsBezier = isBezier;
            IsClosing = isClosing;
        }

        public bool IsLine => !IsStart && !IsBezier;

        /// <summary>The number of points after the first</summary>
        public int FurtherPoints => Points.Length - 1;

        public PointF Endpoint => Points[Points.Length - 1];

        /// <summary>True if the element goes nowhere (a line or curve whose points all coincide)</summary>
        public bool IsDegenerate
        {
            get
            {
                if (IsStart)
                    return false;
                foreach (PointF point in Points)
                    if (!Geometry.ApproxEqual(point, Points[0]))
                        return false;
                return true;
            }
        }

        /// <summary>
        /// The elements of the path in order: each figure gives a start element followed by its lines and curves
        /// </summary>
        /// <param name="omitClosingLines">If false, a closed figure gives a line back to its start (unless it ends there already)</param>
        /// <param name="omitDegenerate">If true, lines and curves going nowhere are left out</param>
        public static IEnumerable<PathElement> WithinPath(GraphicsPath path, bool omitClosingLines = false, bool omitDegenerate = false)
        {
            if (path.PointCount == 0)
                yield break;
            PointF[] points = path.PathPoints;
            byte[] types = path.PathTypes;
            PointF figureStart = PointF.Empty;
            for (int index = 0; index < points.Length; index++)
            {
                PathElement element;
                PathPointType type = (PathPointType)(types[index] & (byte)PathPointType.PathTypeMask);
                if (type == PathPointType.Start)
                {
                    figureStart = points[index];
                    element = new PathElement(new[] { points[index] }, true, false, false);
                }
                else if (type == PathPointType.Bezier && index + 2 < points.Length)
                {
                    element = new PathElement(new[] { points[index - 1], points[index], points[index + 1], points[index + 2] }, false, true, false);
                    index += 2;
                }
                else
                    element = new PathElement(new[] { points[index - 1], points[index] }, false, false, false);
                if (!omitDegenerate || !element.IsDegenerate)
                    yield return element;
                if ((types[index] & (byte)PathPointType.CloseSubpath) != 0 && !omitClosingLines && !Geometry.ApproxEqual(points[index], figureStart))
                    yield return new PathElement(new[] { points[index], figureStart }, false, false, true);
            }
        }

        /// <summary>
        /// The length of all the lines and curves in the path (curves are measured along their control points, which is never shorter than the curve)
        /// </summary>
        public static float ApproxPathLength(GraphicsPath path)
        {
            float length = 0;
            foreach (PathElement element in WithinPath(path))
                for (int index = 0; index < element.FurtherPoints; index++)
                    length += Geometry.DistanceBetween(element.Points[index], element.Points[index + 1]);
            return length;
        }
    }
}
