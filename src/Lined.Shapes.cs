/*
 * Keeps a shape's straight lines in step with its vertex list, and uses them to snap vertices,
 * offer sockets and targets, and find crossings with other shapes. Line-based methods share
 * m_Vertices and loop over LineCount, joining vertex i to vertex (i + 1) mod count, so the closing
 * line of a closed shape joins the last vertex back to the first. Crossings are recorded in
 * m_Intersections, usually on both shapes, before GetSegment and FindLineSegmentIntersection read
 * them back to walk along the outline. Any method that moves a vertex calls DiscardPath so the
 * cached outline and bounds are rebuilt.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;

namespace Splash
{
    public abstract partial class Lined
    {
        /// <summary>Distance within which Tidy snaps a vertex to a target on another shape</summary>
        private const float SHAPESNAPDISTANCE = 3;

        /// <summary>The number of straight lines joining the vertices (0 if the shape draws its own outline)</summary>
        protected int LineCount
        {
            get
            {
                // Open: 4 vertices give 3 lines. Closed: 4 vertices give 4 lines, but 2 vertices
                // give 1 line, not the same line twice. Custom gives 0, so every line loop below
                // does nothing for such shapes.
                switch (LineLogic)
                {
                    case LineLogics.Open:
                        return Math.Max(0, m_Vertices.Count - 1);
                    case LineLogics.Closed:
                        return m_Vertices.Count > 2 ? m_Vertices.Count : Math.Max(0, m_Vertices.Count - 1);
                    default:
                        return 0;
                }
            }
        }

        /// <summary>The outline of the shape</summary>
        internal GraphicsPath GetPath()
        {
            // Returns the cached path itself, unlike CopyPath; the caller must not dispose it, and
            // DiscardPath may dispose it later.
            EnsurePath(false);
            return m_Path;
        }

        /// <summary>The two points between which a label is placed along the shape (for LabelPositions.Line)</summary>
        protected virtual PointF[] LineLabelGetPoints()
        {
            // Needs at least one vertex; with one vertex both points coincide.
            return new[] { m_Vertices[0], m_Vertices[m_Vertices.Count - 1] };
        }

        /// <summary>The rectangle enclosing the vertices only</summary>
        protected RectangleF BoundsOfVertices()
        {
            return Geometry.UnionPoints(m_Vertices);
        }

        public override IEnumerable<PointF> GetSamplePoints()
        {
            // Returns the live list rather than a copy.
            return m_Vertices;
        }

        #region Tidying
        public override bool Tidy(SnapModes mode, Page page)
        {
            // Tidies every vertex.
            return TidyVertices(mode, page, m_Vertices.Count - 1);
        }

        /// <summary>Snaps the vertices up to and including index last to the grid, to angles from the previous vertex, or to other shapes</summary>
        protected virtual bool TidyVertices(SnapModes modes, Page page, int last)
        {
            bool changed = false;
            // Checking Count as well keeps an overlarge last in range; a negative last tidies
            // nothing.
            for (int i = 0; i <= last && i < m_Vertices.Count; i++)
            {
                PointF point = m_Vertices[i];
                switch (modes)
                {
                    case SnapModes.Grid:
                        point = page.Paper.SnapPoint2(point);
                        break;
                    // The previous vertex has already been tidied in this pass, so angle snaps
                    // build on each other along the shape.
                    case SnapModes.Angle:
                        if (i > 0)
                            point = Geometry.AngleSnapPoint(point, m_Vertices[i - 1]);
                        break;
                    case SnapModes.Shape:
                        point = SnapToOtherShapes(point, page);
                        break;
                }
                // Writing only changed points means the path is discarded only when something
                // actually moved.
                if (!point.Equals(m_Vertices[i]))
                {
                    m_Vertices[i] = point;
                    changed = true;
                }
            }
            if (changed)
                DiscardPath();
            return changed;
        }

        private PointF SnapToOtherShapes(PointF point, Page page)
        {
            // Asks every other shape on the page for targets around a socket at this point. It
            // keeps the nearest target within SHAPESNAPDISTANCE, or returns the point unchanged if
            // there is none.
            UserSocket socket = UserSocket.CreateForPoint(point);
            Target best = null;
            foreach (Shape shape in page.Shapes)
            {
                if (shape == this)
                    continue;
                // A shape returning null targets is treated as having none.
                foreach (Target target in shape.GenerateTargets(socket) ?? new List<Target>())
                {
                    // Targets at distances 2 and 2.5 give the one at 2; two at distance 2 give the
                    // higher priority one; one at 3.5 is never used.
                    if (target.Distance <= SHAPESNAPDISTANCE && (best == null || target.Distance < best.Distance || target.Distance == best.Distance && target.Priority > best.Priority))
                        best = target;
                }
            }
            return best?.Position ?? point;
        }
        #endregion

        #region Sockets and targets
        /// <summary>Sockets at the vertices and, withArcs, at the middle of each line between them</summary>
        protected List<Socket> DefaultGetSockets(bool closed, bool withArcs)
        {
            // Vertex sockets take indices 0 to n-1 and midpoint sockets follow from n. For a
            // closed triangle the midpoints are 3, 4 and 5, and 5 lies between vertices 2 and 0
            // through the modulo.
            List<Socket> list = new List<Socket>();
            for (int i = 0; i < m_Vertices.Count; i++)
                list.Add(new Socket(this, i, m_Vertices[i]));
            if (withArcs)
            {
                // An open shape with no vertices gives -1 lines, so the loop does not run.
                int lines = closed ? m_Vertices.Count : m_Vertices.Count - 1;
                for (int i = 0; i < lines; i++)
                    list.Add(new Socket(this, m_Vertices.Count + i, Geometry.MidPoint(m_Vertices[i], m_Vertices[(i + 1) % m_Vertices.Count])));
            }
            return list;
        }

        /// <summary>As the other form, but giving null if one of the existing targets is already at that point</summary>
        public static Target GenerateTargetOnOneLine(Shape shape, UserSocket floating, PointF A, PointF B, List<Target> targets, int index)
        {
            Target target = GenerateTargetOnOneLine(shape, floating, A, B, index);
            // Drops line targets that coincide with an existing target, such as the closest point
            // on a line landing on a vertex target.
            if (target == null || targets.Any(existing => Geometry.ApproxEqual(existing.Position, target.Position)))
                return null;
            return target;
        }

        public static void DrawLineTargetGivenPoints(Graphics gr, Pen pn, int activePhase, PointF position, PointF A, PointF B)
        {
            // Highlights the whole line; the phase and target position do not affect the drawing.
            gr.DrawLine(pn, A, B);
        }

        public override void DrawLineTarget(Target target, Graphics gr, Pen pn, int activePhase)
        {
            int lines = LineCount;
            // The modulo lets target index n-1 on a closed shape draw the closing line. Targets
            // that are not lines, or whose index is past LineCount, go to the base class.
            if (target.Type == Target.Types.Line && target.ShapeIndex >= 0 && target.ShapeIndex < lines)
                DrawLineTargetGivenPoints(gr, pn, activePhase, target.Position, m_Vertices[target.ShapeIndex], m_Vertices[(target.ShapeIndex + 1) % m_Vertices.Count]);
            else
                base.DrawLineTarget(target, gr, pn, activePhase);
        }
        #endregion

        #region Drawing
        /// <summary>Marks the centre of the shape with a small cross, if the settings ask for centres to be shown</summary>
        protected void DrawCentre(Canvas gr, DrawResources resources)
        {
            // No cross is drawn without a main pen, while highlighting, or when the buffer is
            // NotApplicable.
            if (resources.MainPen == null || resources.Highlight || resources.Buffer == InvalidationBuffer.NotApplicable)
                return;
            if (!Globals.Root.CurrentConfig.ReadBoolean(Config.Display_Centres, false))
                return;
            PointF centre = Centre;
            // Each arm reaches 1.5 units either side of the centre. The stroke is at most 0.3
            // wide, however thick the shape's line is.
            float size = 1.5f;
            using (Stroke pen = gr.CreateStroke(resources.MainPen.Color, Math.Min(resources.MainPen.Width, 0.3f)))
            {
                gr.DrawLine(centre.X - size, centre.Y, centre.X + size, centre.Y, pen);
                gr.DrawLine(centre.X, centre.Y - size, centre.X, centre.Y + size, pen);
            }
        }

        /// <summary>Draws the arrowheads at the ends of an open shape.  Lined keeps no arrowhead style, so there are none to draw</summary>
        protected void DrawArrowheads(DrawResources resources)
        { }
        #endregion

        #region Intersections
        public override void CheckIntersectionsWith(Shape shape)
        {
            int lines = LineCount;
            for (int i = 0; i < lines; i++)
                shape.CheckIntersectionsWithLine(this, i, 0, m_Vertices[i], m_Vertices[(i + 1) % m_Vertices.Count], Closed() || i < lines - 1);
        }

        public override void CheckIntersectionsWithLine(Shape shape, int shapeIndex, float shapeParameter, PointF ptA, PointF ptB, bool ignoreEnd)
        {
            int lines = LineCount;
            // The reverse direction: one line of the other shape is tested against each of ours,
            // and each crossing found is stored on both shapes.
            for (int i = 0; i < lines; i++)
                DefaultCheckIntersectionBetweenLines(shape, m_Vertices[i], m_Vertices[(i + 1) % m_Vertices.Count], Closed() || i < lines - 1, i, 0, ptA, ptB, ignoreEnd, shapeIndex, shapeParameter);
        }

        public override void CheckIntersectionsWithBezier(Shape shape, int shapeIndex, PointF[] Q)
        {
            int lines = LineCount;
            for (int i = 0; i < lines; i++)
                DefaultCheckOneLineWithBezier(m_Vertices[i], m_Vertices[(i + 1) % m_Vertices.Count], i, shape, shapeIndex, Q, Closed() || i < lines - 1);
        }

        public override void CheckIntersectionsWithSelf()
        {
            int lines = LineCount;
            // Only lines at least two apart are tested, since neighbours always meet at their
            // shared vertex. A self-crossing is added once, to this shape's list only.
            for (int i = 0; i < lines; i++)
                for (int j = i + 2; j < lines; j++)
                {
                    // Closed quadrilateral: 4 lines give the pairs (0,2) and (1,3); (0,3) is
                    // skipped because they share vertex 0.
                    if (Closed() && i == 0 && j == lines - 1)
                        continue; // adjacent through the closing line
                    // i + 1 needs no modulo because i is below j, so i + 1 is always a valid
                    // vertex.
                    PointF crossing = Intersection.Line_LineIntersection(m_Vertices[i], m_Vertices[i + 1], true, m_Vertices[j], m_Vertices[(j + 1) % m_Vertices.Count], true, false, false, out float parameterI, out float parameterJ);
                    if (!crossing.IsEmpty)
                        m_Intersections.Add(new Intersection(crossing, this, i, parameterI, this, j, parameterJ, 1));
                }
        }

        /// <summary>Records any crossing of this shape's line AB (part index) with the line CD of the other shape</summary>
        protected void DefaultCheckIntersectionBetweenLines(Shape shape, PointF A, PointF B, bool ignoreEndAB, int index, float parameter, PointF C, PointF D, bool ignoreEndCD, int shapeIndex, float shapeParameter)
        {
            // An empty result point means there was no crossing.
            PointF crossing = Intersection.Line_LineIntersection(A, B, ignoreEndAB, C, D, ignoreEndCD, false, false, out float parameterAB, out float parameterCD);
            if (crossing.IsEmpty)
                return;
            // Each part's parameter offset is added to the local one, so callers can give a
            // starting parameter for a part.
            Intersection intersection = new Intersection(crossing, this, index, parameter + parameterAB, shape, shapeIndex, shapeParameter + parameterCD, 1);
            m_Intersections.Add(intersection);
            shape.AddIntersection(intersection);
        }

        /// <summary>Records any crossing of this shape's line AB (part index) with the Bezier curve Q of the other shape</summary>
        protected void DefaultCheckOneLineWithBezier(PointF A, PointF B, int index, Shape shape, int shapeIndex, PointF[] Q, bool ignoreEnd)
        {
            List<Intersection.BezierParameterPair> results = Intersection.Bezier_LineIntersection(Q, A, B);
            foreach (Intersection.BezierParameterPair pair in results)
            {
                // Drops crossings at the very end of the line (Tq above 0.9999), where the next
                // line's check will find them.
                if (ignoreEnd && pair.Tq > 0.9999f)
                    continue;
                // The point is taken on the curve at Tp. Tq is stored for this line and Tp for the
                // other shape, together with the solver's certainty.
                Intersection intersection = new Intersection(Bezier.GetPoint(Q, pair.Tp), this, index, pair.Tq, shape, shapeIndex, pair.Tp, pair.Certainty);
                m_Intersections.Add(intersection);
                shape.AddIntersection(intersection);
            }
        }

        /// <summary>
        /// The intersection on line lineIndex of this shape which is nearest to from going towards to (not at from itself); to is moved
        /// to that intersection.  Null, leaving to unchanged, if there is none
        /// </summary>
        protected Intersection FindLineSegmentIntersection(int lineIndex, PointF from, ref PointF to)
        {
            // This is the direction of travel. A zero-length move finds nothing and leaves to
            // unchanged.
            SizeF direction = Geometry.VectorTo(from, to);
            float length = Geometry.Length(direction);
            if (length == 0)
                return null;
            Intersection best = null;
            float bestDistance = float.MaxValue;
            foreach (Intersection intersection in m_Intersections)
            {
                Intersection candidate = intersection;
                // A self-crossing names this shape on both sides. When its A index is not
                // lineIndex, the FlipSameShape copy is tested instead, so the crossing can still
                // match through its other index.
                if (intersection.ShapeA == this && intersection.ShapeB == this && intersection.IndexA != lineIndex)
                    candidate = intersection.FlipSameShape();
                if (candidate.Index(this) != lineIndex)
                    continue;
                SizeF offset = Geometry.VectorTo(from, candidate.Position);
                // Projects the crossing onto the direction of travel. Example: from (0,0) to
                // (10,0), a crossing at (4,1) gives along = 4.
                float along = (offset.Width * direction.Width + offset.Height * direction.Height) / length;
                // Only crossings strictly ahead of from, not at from and not past to, are kept,
                // each with NEGLIGIBLE tolerance.
                if (along <= Geometry.NEGLIGIBLE || along > length + Geometry.NEGLIGIBLE || Geometry.ApproxEqual(from, candidate.Position))
                    continue;
                if (along < bestDistance)
                {
                    bestDistance = along;
                    best = candidate;
                }
            }
            if (best != null)
                to = best.Position;
            return best;
        }

        public override Segment GetSegment(Intersection fromIntersection, bool forward)
        {
            int lines = LineCount;
            // Walks the line that the starting intersection lies on, forwards towards its end
            // vertex or backwards towards its start vertex.
            int index = fromIntersection.Index(this);
            if (index < 0 || index >= lines)
                return null;
            PointF to = forward ? m_Vertices[(index + 1) % m_Vertices.Count] : m_Vertices[index];
            Intersection endIntersection = FindLineSegmentIntersection(index, fromIntersection.Position, ref to);
            if (endIntersection == null)
            {
                int next = forward ? index + 1 : index - 1;
                if (Closed())
                    next = (next + lines) % lines;
                endIntersection = new Intersection(to, this, next, 0);
            }
            if (Geometry.ApproxEqual(fromIntersection.Position, to))
                return fromIntersection.Termination ? null : GetSegment(endIntersection, forward);
            return new Segment(this, fromIntersection.Position, to, index, forward, endIntersection);
        }

        public override bool ContainsSegment(Segment segment)
        {
            // Only straight segments can match. A match needs both ends on one and the same line
            // of this shape.
            if (!segment.IsLine)
                return false;
            int lines = LineCount;
            for (int i = 0; i < lines; i++)
            {
                PointF A = m_Vertices[i];
                PointF B = m_Vertices[(i + 1) % m_Vertices.Count];
                if (OnLine(A, B, segment.Points[0]) && OnLine(A, B, segment.Points[1]))
                    return true;
            }
            return false;
        }

        private static bool OnLine(PointF A, PointF B, PointF P)
        {
            return Geometry.ApproxEqual(Geometry.ClosestPointOnLineLimited(A, B, P, false), P);
        }
        #endregion
    }

    public abstract partial class Filled
    {
        /// <summary>
        /// A fill counts only with a pattern and a colour whose alpha is not zero.
        /// </summary>
        public override bool IsFilled => FillStyle.Pattern != FillStyleC.Patterns.Empty && FillStyle.Colour.A > 0;
    }
}
