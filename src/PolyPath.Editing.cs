using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using Splash.Functions;

namespace Splash
{
    /// <summary>
    /// Editing the path point by point (see the VertexChange verbs).  Targets on the path identify a vertex by the index of
    /// its point in the path, and a line by the index of the vertex at its start
    /// </summary>
    public partial class PolyPath
    {
        public PolyPath()
        { }

        /// <summary>A path shape with a copy of the outline given</summary>
        public PolyPath(GraphicsPath path)
        {
            m_Path = (GraphicsPath)path.Clone();
            FillStyle.Pattern = FillStyleC.Patterns.Empty;
        }

        private const byte TYPEMASK = (byte)PathPointType.PathTypeMask;
        private const byte CLOSE = (byte)PathPointType.CloseSubpath;
        private const byte BEZIER = (byte)PathPointType.Bezier;
        private const byte LINE = (byte)PathPointType.Line;
        private const byte START = (byte)PathPointType.Start;

        /// <summary>One part of the outline, from the vertex at Start to the vertex at End (which is the first of the figure for the part which closes it)</summary>
        private struct Segment
        {
            public int Start;
            public int End;
            public bool Bezier;
            public bool Closing;
        }

        private List<PointF> m_EditPoints;
        private List<byte> m_EditTypes;

        private void StartEdit()
        {
            CreatePath();
            m_EditPoints = m_Path.PointCount == 0 ? new List<PointF>() : m_Path.PathPoints.ToList();
            m_EditTypes = m_Path.PointCount == 0 ? new List<byte>() : m_Path.PathTypes.ToList();
            // a straight line back to the start, before the figure is closed, is the same as the closing line
            for (int index = m_EditPoints.Count - 1; index > 0; index--)
                if (m_EditTypes[index] == (LINE | CLOSE) && (m_EditTypes[index - 1] & CLOSE) == 0 && Geometry.ApproxEqual(m_EditPoints[index], m_EditPoints[FigureStartOf(index)]))
                {
                    m_EditPoints.RemoveAt(index);
                    m_EditTypes.RemoveAt(index);
                    m_EditTypes[index - 1] |= CLOSE;
                }
        }

        private void EndEdit()
        {
            m_Path.Dispose();
            m_Path = new GraphicsPath(m_EditPoints.ToArray(), m_EditTypes.ToArray());
            m_EditPoints = null;
            m_EditTypes = null;
            DiscardBounds();
        }

        /// <summary>The parts of the outline (m_EditPoints must be set)</summary>
        private List<Segment> Segments()
        {
            List<Segment> list = new List<Segment>();
            int figureStart = 0;
            int index = 0;
            while (index < m_EditPoints.Count)
            {
                if ((m_EditTypes[index] & TYPEMASK) == START)
                    figureStart = index;
                bool last = index + 1 >= m_EditPoints.Count || (m_EditTypes[index + 1] & TYPEMASK) == START;
                if (last)
                {
                    if ((m_EditTypes[index] & CLOSE) != 0 && index > figureStart && !Geometry.ApproxEqual(m_EditPoints[index], m_EditPoints[figureStart]))
                        list.Add(new Segment { Start = index, End = figureStart, Closing = true });
                    index++;
                }
                else if ((m_EditTypes[index + 1] & TYPEMASK) == BEZIER && index + 3 < m_EditPoints.Count)
                {
                    list.Add(new Segment { Start = index, End = index + 3, Bezier = true });
                    index += 3;
                }
                else
                {
                    list.Add(new Segment { Start = index, End = index + 1 });
                    index++;
                }
            }
            return list;
        }

        /// <summary>The indices of the points which are vertices (rather than Bezier control points)</summary>
        private IEnumerable<int> VertexIndices(List<Segment> segments)
        {
            HashSet<int> vertices = new HashSet<int>();
            foreach (Segment segment in segments)
            {
                vertices.Add(segment.Start);
                vertices.Add(segment.End);
            }
            for (int index = 0; index < m_EditPoints.Count; index++)
                if ((m_EditTypes[index] & TYPEMASK) == START)
                    vertices.Add(index);
            return vertices.OrderBy(index => index);
        }

        private PointF[] BezierPoints(Segment segment) => new[] { m_EditPoints[segment.Start], m_EditPoints[segment.Start + 1], m_EditPoints[segment.Start + 2], m_EditPoints[segment.End] };

        private PointF SegmentMiddle(Segment segment) => segment.Bezier ? Bezier.GetPoint(BezierPoints(segment), 0.5f) : Geometry.MidPoint(m_EditPoints[segment.Start], m_EditPoints[segment.End]);

        /// <summary>The targets which the user can select for editing: every vertex, and the middle of every line</summary>
        private List<Target> GeneratePathTargets(UserSocket floating)
        {
            StartEdit();
            List<Segment> segments = Segments();
            List<Target> list = VertexIndices(segments).Select(index => new Target(this, m_EditPoints[index], Target.Types.Vertex, floating, Target.Priorities.Vertex, (float)Math.PI / 2) { ShapeIndex = index }).ToList();
            foreach (Segment segment in segments)
                list.Add(new Target(this, SegmentMiddle(segment), Target.Types.Line, floating, Target.Priorities.Standard, Geometry.VectorAngle(m_EditPoints[segment.Start], m_EditPoints[segment.End])) { ShapeIndex = segment.Start });
            m_EditPoints = null;
            m_EditTypes = null;
            return list;
        }

        #region Vertex verbs
        public override bool VertexVerbApplicable(Codes code, Target target)
        {
            if (target?.Shape != this)
                return false;
            StartEdit();
            try
            {
                List<Segment> segments = Segments();
                Segment line = segments.FirstOrDefault(segment => segment.Start == target.ShapeIndex);
                bool isLine = target.Type == Target.Types.Line && segments.Any(segment => segment.Start == target.ShapeIndex);
                List<Segment> adjacent = segments.Where(segment => segment.Start == target.ShapeIndex || segment.End == target.ShapeIndex).ToList();
                switch (code)
                {
                    case Codes.AddVertex:
                        return isLine;
                    case Codes.ConvertToLine:
                        return isLine && line.Bezier;
                    case Codes.ConvertToBezier:
                        return isLine && !line.Bezier;
                    case Codes.RemoveVertex:
                        // the figure must keep at least one line (two for a closed figure)
                        int figureSegments = segments.Count(segment => FigureStartOf(segment.Start) == FigureStartOf(target.ShapeIndex));
                        bool closed = segments.Any(segment => segment.Closing && segment.End == FigureStartOf(target.ShapeIndex));
                        return adjacent.Count > 0 && figureSegments > (closed ? 2 : 1);
                    case Codes.SmoothVertex:
                        return adjacent.Count == 2 && !adjacent.Any(segment => segment.Closing);
                    case Codes.CornerVertex:
                        return adjacent.Count == 2 && !adjacent.Any(segment => segment.Closing) && adjacent.Any(segment => segment.Bezier);
                }
                return false;
            }
            finally
            {
                m_EditPoints = null;
                m_EditTypes = null;
            }
        }

        private int FigureStartOf(int index)
        {
            while (index > 0 && (m_EditTypes[index] & TYPEMASK) != START)
                index--;
            return index;
        }

        public override VerbResult OtherVerb(ClickPosition position, Codes code)
        {
            Target target = position.Page?.SelectedPath;
            if (target == null || !VertexVerbApplicable(code, target))
                return base.OtherVerb(position, code);
            StartEdit();
            List<Segment> segments = Segments();
            int index = target.ShapeIndex;
            VerbResult result = VerbResult.Continuing;
            switch (code)
            {
                case Codes.AddVertex:
                    AddVertex(segments.First(segment => segment.Start == index), position.Exact);
                    break;
                case Codes.ConvertToLine:
                    Segment bezier = segments.First(segment => segment.Start == index);
                    m_EditPoints.RemoveRange(bezier.Start + 1, 2);
                    m_EditTypes.RemoveRange(bezier.Start + 1, 2);
                    if (!bezier.Closing)
                        m_EditTypes[bezier.Start + 1] = (byte)(LINE | (m_EditTypes[bezier.Start + 1] & CLOSE));
                    break;
                case Codes.ConvertToBezier:
                    ConvertToBezier(segments.First(segment => segment.Start == index));
                    break;
                case Codes.RemoveVertex:
                    RemoveVertex(index);
                    break;
                case Codes.SmoothVertex:
                case Codes.CornerVertex:
                    // both lines at the vertex must be curves: straight ones are converted first (the one before moves the vertex on by its two new points)
                    ConvertToBezier(segments.First(segment => segment.Start == index));
                    if (ConvertToBezier(Segments().First(segment => segment.End == index)))
                        index += 2;
                    segments = Segments();
                    Segment before = segments.First(segment => segment.End == index);
                    Segment after = segments.First(segment => segment.Start == index);
                    int controlBefore = before.Start + 2;
                    int controlAfter = index + 1;
                    PointF vertex = m_EditPoints[index];
                    if (code == Codes.SmoothVertex)
                    {
                        SizeF direction = Geometry.VectorTo(m_EditPoints[controlBefore], m_EditPoints[controlAfter]);
                        if (Geometry.Length(direction) < Geometry.NEGLIGIBLE)
                            direction = Geometry.VectorTo(m_EditPoints[before.Start], m_EditPoints[after.End]);
                        PointF smoothBefore = vertex - Geometry.ChangeLength(direction, Geometry.DistanceBetween(vertex, m_EditPoints[controlBefore]));
                        PointF smoothAfter = vertex + Geometry.ChangeLength(direction, Geometry.DistanceBetween(vertex, m_EditPoints[controlAfter]));
                        if (Geometry.ApproxEqual(smoothBefore, m_EditPoints[controlBefore]) && Geometry.ApproxEqual(smoothAfter, m_EditPoints[controlAfter]))
                            result = VerbResult.Unchanged;
                        m_EditPoints[controlBefore] = smoothBefore;
                        m_EditPoints[controlAfter] = smoothAfter;
                    }
                    else
                    {
                        PointF cornerBefore = vertex + Geometry.MultiplyBy(Geometry.VectorTo(vertex, m_EditPoints[before.Start]), 1 / 3f);
                        PointF cornerAfter = vertex + Geometry.MultiplyBy(Geometry.VectorTo(vertex, m_EditPoints[after.End]), 1 / 3f);
                        if (Geometry.ApproxEqual(cornerBefore, m_EditPoints[controlBefore]) && Geometry.ApproxEqual(cornerAfter, m_EditPoints[controlAfter]))
                            result = VerbResult.Unchanged;
                        m_EditPoints[controlBefore] = cornerBefore;
                        m_EditPoints[controlAfter] = cornerAfter;
                    }
                    break;
            }
            EndEdit();
            position.Page.SelectedPath = null;
            return result;
        }

        /// <summary>Inserts a vertex in the line at the point on it nearest to the point given</summary>
        private void AddVertex(Segment segment, PointF point)
        {
            int insert = segment.Closing ? segment.Start + 1 : segment.End;
            if (!segment.Bezier)
            {
                PointF onLine = Geometry.ClosestPointOnLineLimited(m_EditPoints[segment.Start], m_EditPoints[segment.End], point, false);
                InsertPoints(insert, new[] { onLine }, LINE, segment.Closing);
                return;
            }
            PointF[] Q = BezierPoints(segment);
            float t = Enumerable.Range(1, 99).Select(step => step / 100f).OrderBy(step => Geometry.DirtyDistance(Bezier.GetPoint(Q, step), point)).First();
            // de Casteljau: the two halves of the curve
            PointF A = Lerp(Q[0], Q[1], t), B = Lerp(Q[1], Q[2], t), C = Lerp(Q[2], Q[3], t);
            PointF D = Lerp(A, B, t), E = Lerp(B, C, t);
            PointF F = Lerp(D, E, t);
            m_EditPoints[segment.Start + 1] = A;
            m_EditPoints[segment.Start + 2] = D;
            InsertPoints(segment.Start + 3, new[] { F, E, C }, BEZIER, false);
        }

        private static PointF Lerp(PointF A, PointF B, float t) => new PointF(A.X + (B.X - A.X) * t, A.Y + (B.Y - A.Y) * t);

        /// <summary>Inserts points of one type; if atEndOfClosed the close marker moves from the point before to the last inserted</summary>
        private void InsertPoints(int index, PointF[] points, byte type, bool atEndOfClosed)
        {
            byte close = 0;
            if (atEndOfClosed)
            {
                close = CLOSE;
                m_EditTypes[index - 1] = (byte)(m_EditTypes[index - 1] & ~CLOSE);
            }
            m_EditPoints.InsertRange(index, points);
            m_EditTypes.InsertRange(index, points.Select((point, i) => (byte)(type | (i == points.Length - 1 ? close : 0))));
        }

        /// <summary>Makes the straight line a curve (with the control points a third of the way along); false if it already was</summary>
        private bool ConvertToBezier(Segment segment)
        {
            if (segment.Bezier)
                return false;
            PointF A = m_EditPoints[segment.Start], B = m_EditPoints[segment.End];
            if (segment.Closing)
                InsertPoints(segment.Start + 1, new[] { Lerp(A, B, 1 / 3f), Lerp(A, B, 2 / 3f), B }, BEZIER, true);
            else
            {
                m_EditTypes[segment.End] = (byte)(BEZIER | (m_EditTypes[segment.End] & CLOSE));
                InsertPoints(segment.Start + 1, new[] { Lerp(A, B, 1 / 3f), Lerp(A, B, 2 / 3f) }, BEZIER, false);
            }
            return true;
        }

        private void RemoveVertex(int index)
        {
            List<Segment> segments = Segments();
            Segment? before = segments.Where(segment => segment.End == index).Cast<Segment?>().FirstOrDefault();
            Segment? after = segments.Where(segment => segment.Start == index).Cast<Segment?>().FirstOrDefault();
            bool closed = (m_EditTypes[index] & CLOSE) != 0;
            if (before.HasValue && after.HasValue && before.Value.Bezier && after.Value.Bezier && !after.Value.Closing && !before.Value.Closing)
            {
                // (a, c1, c2, v) + (v, d1, d2, b) becomes (a, c1, d2, b)
                m_EditPoints.RemoveRange(index - 1, 3);
                m_EditTypes.RemoveRange(index - 1, 3);
                return;
            }
            // otherwise curves either side become straight, and the vertex is removed
            if (after.HasValue && after.Value.Bezier && !after.Value.Closing)
            {
                m_EditPoints.RemoveRange(index + 1, 2);
                m_EditTypes.RemoveRange(index + 1, 2);
                m_EditTypes[index + 1] = (byte)(LINE | (m_EditTypes[index + 1] & CLOSE));
            }
            if (before.HasValue && before.Value.Bezier && !before.Value.Closing)
            {
                m_EditPoints.RemoveRange(before.Value.Start + 1, 2);
                m_EditTypes.RemoveRange(before.Value.Start + 1, 2);
                index -= 2;
            }
            byte type = m_EditTypes[index];
            m_EditPoints.RemoveAt(index);
            m_EditTypes.RemoveAt(index);
            if ((type & TYPEMASK) == START && index < m_EditTypes.Count)
                m_EditTypes[index] = (byte)(START | (m_EditTypes[index] & CLOSE));
            else if (closed && index > 0)
                m_EditTypes[index - 1] = (byte)(m_EditTypes[index - 1] | CLOSE);
        }
        #endregion
    }
}
