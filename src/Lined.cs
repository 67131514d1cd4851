/*
 * Defines a shape made of a list of vertices, with an outline path built only when needed, and a
 * filled subclass that adds an interior style. Creation works in steps: Start places a fixed
 * vertex and a floating one, Float moves the floating one, and FixVertex fixes it and adds a new
 * floating vertex. Every change to the vertices is followed by DiscardPath, and EnsurePath
 * rebuilds the path and bounds on next use. Load and Save read and write the base data, the line
 * style and the vertices in that order, and Filled adds its fill style after them.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;

namespace Splash
{
    /// <summary>
    /// A shape drawn with a line, defined by a list of vertices.  During creation the vertices up to m_DefinedVertices
    /// have been chosen, and the last one follows the mouse
    /// </summary>
    public abstract partial class Lined : Shape
    {
        /// <summary>How the lines of a shape are checked for intersections and drawn</summary>
        public enum LineLogics
        {
            /// <summary>The vertices are joined by straight lines, not closed</summary>
            Open,
            /// <summary>The vertices are joined by straight lines, closed</summary>
            Closed,
            /// <summary>The shape does its own thing</summary>
            Custom
        }

        /// <summary>
        /// A public field, because ApplyTransformation scales its Width by reference.
        /// </summary>
        public LineStyleC LineStyle = new LineStyleC();

        /// <summary>
        /// Methods that change this list call DiscardPath afterwards.
        /// </summary>
        protected List<PointF> m_Vertices = new List<PointF>();
        /// <summary>
        /// The live list; changing it through this property does not discard the cached path.
        /// </summary>
        public List<PointF> Vertices => m_Vertices;

        /// <summary>The number of vertices chosen so far during creation</summary>
        protected int m_DefinedVertices;

        /// <summary>The outline, created from the vertices when needed (see CreatePath)</summary>
        protected GraphicsPath m_Path;

        /// <summary>When true shapes are drawn as outlines only</summary>
        public static bool WireFrame = false;

        /// <summary>
        /// Filled overrides this with Closed.
        /// </summary>
        protected virtual LineLogics LineLogic => LineLogics.Open;

        /// <summary>True if the outline is closed</summary>
        protected virtual bool Closed() => LineLogic == LineLogics.Closed;

        #region Vertices and path
        /// <summary>The number of vertices that the complete shape has (or -1 if any number)</summary>
        protected virtual int FixedVerticesLength() => -1;

        /// <summary>
        /// The last fixed vertex, or PointF.Empty before any vertex is fixed.
        /// </summary>
        protected PointF LastDefined => m_DefinedVertices > 0 ? m_Vertices[m_DefinedVertices - 1] : PointF.Empty;

        /// <summary>Fixes the floating vertex and adds a new floating one after it</summary>
        protected void FixVertex()
        {
            // After Start there are 2 vertices with 1 defined. FixVertex makes 2 defined and 3
            // vertices, the new floating one a copy of the one just fixed.
            m_DefinedVertices++;
            SetLength(m_DefinedVertices + 1);
            DiscardPath();
        }

        /// <summary>Sets the number of vertices, copying the last to make new ones</summary>
        protected virtual void SetLength(int length)
        {
            // Shortening removes vertices from the end. Lengthening repeats the last vertex, or
            // uses PointF.Empty when the list is empty.
            while (m_Vertices.Count > length)
                m_Vertices.RemoveAt(m_Vertices.Count - 1);
            while (m_Vertices.Count < length)
                m_Vertices.Add(m_Vertices.Count > 0 ? m_Vertices[m_Vertices.Count - 1] : PointF.Empty);
        }

        protected void DiscardPath()
        {
            // The bounds are cleared as well, so they are recalculated from the new vertices.
            m_Path?.Dispose();
            m_Path = null;
            m_Bounds = RectangleF.Empty;
        }

        protected virtual void CreatePath()
        {
            // Subclasses can override this to build a path other than straight lines.
            m_Path = GetLinearPath(m_Vertices, Closed());
        }

        protected void EnsurePath(bool forceRecreate)
        {
            if (m_Path == null || forceRecreate)
                CreatePath();
        }

        /// <summary>A path of straight lines through the points</summary>
        public static GraphicsPath GetLinearPath(List<PointF> points, bool closed)
        {
            // Fewer than two points give an empty path.
            GraphicsPath path = new GraphicsPath();
            if (points.Count > 1)
                path.AddLines(points.ToArray());
            // Only more than two points are closed, so a closed shape with two vertices is a
            // single line, as LineCount counts it.
            if (closed && points.Count > 2)
                path.CloseFigure();
            return path;
        }
        #endregion

        #region Verbs
        public override VerbResult Start(ClickPosition position)
        {
            m_Vertices.Clear();
            // The first vertex is fixed and the second is the floating one, both at the click to
            // start with.
            m_Vertices.Add(position.Snapped);
            m_Vertices.Add(position.Snapped);
            m_DefinedVertices = 1;
            DiscardPath();
            return VerbResult.Continuing;
        }

        /// <summary>Moves the floating vertex (the first undefined one) to the mouse</summary>
        public override VerbResult Float(ClickPosition position)
        {
            // No floating vertex, or no movement, reports Unchanged and keeps the cached path.
            if (m_DefinedVertices >= m_Vertices.Count)
                return VerbResult.Unchanged;
            if (m_Vertices[m_DefinedVertices].Equals(position.Snapped))
                return VerbResult.Unchanged;
            m_Vertices[m_DefinedVertices] = position.Snapped;
            DiscardPath();
            return VerbResult.Continuing;
        }

        public override PointF DoSnapAngle(PointF newPoint)
        {
            // The angle is snapped relative to the last fixed vertex, or not at all before one
            // exists.
            if (m_DefinedVertices < 1)
                return newPoint;
            return Geometry.AngleSnapPoint(newPoint, LastDefined);
        }
        #endregion

        #region Bounds, transformation, hit testing
        protected override RectangleF CalculateBounds()
        {
            if (m_Vertices.Count == 0)
                return RectangleF.Empty;
            EnsurePath(false);
            // A single vertex makes an empty path, so the bounds are a zero-size rectangle at that
            // vertex.
            if (m_Path.PointCount == 0)
                return new RectangleF(m_Vertices[0], SizeF.Empty);
            return m_Path.GetBounds();
        }

        public override RectangleF RefreshBounds(bool withShadow = false)
        {
            return RefreshBoundsFromBounds(this, withShadow, -1);
        }

        /// <summary>The bounds of the shape enlarged by the line width (or the given width if not negative) and highlight</summary>
        public static RectangleF RefreshBoundsFromBounds(Shape shape, bool withShadow, float width)
        {
            RectangleF bounds = shape.Bounds;
            if (width < 0)
                width = (shape as Lined)?.LineStyle?.Width ?? 1;
            // Example: width 2 gives extra = 1 + HIGHLIGHTEXTRAWIDTH + 1 on every side.
            float extra = width / 2 + GraphicsUtilities.HIGHLIGHTEXTRAWIDTH + 1;
            bounds.Inflate(extra, extra);
            if (withShadow)
            {
                // The shadow offset enlarges only the right and bottom edges, and the X offset is
                // used for both.
                bounds.Width += GraphicsUtilities.SHADOWXOFFSET;
                bounds.Height += GraphicsUtilities.SHADOWXOFFSET;
            }
            return bounds;
        }

        public override void ApplyTransformation(Transformation transformation)
        {
            for (int i = 0; i < m_Vertices.Count; i++)
            {
                PointF point = m_Vertices[i];
                transformation.TransformPoint(ref point);
                m_Vertices[i] = point;
            }
            if (LineStyle != null)
                transformation.TransformScalar(ref LineStyle.Width);
            DiscardPath();
        }

        public override PointF Centre
        {
            get
            {
                if (m_Vertices.Count == 0)
                    return PointF.Empty;
                // The mean of the vertices, not the centre of the bounds: (0,0), (4,0) and (4,4)
                // give about (2.67, 1.33).
                return new PointF(m_Vertices.Average(point => point.X), m_Vertices.Average(point => point.Y));
            }
        }

        public override bool HitTestDetailed(PointF click, float scale, bool treatAsFilled)
        {
            EnsurePath(false);
            // The hit band is the wider of the line width and 4 screen pixels: at scale 2 with
            // width 1 it is 2.
            float tolerance = Math.Max(LineStyle?.Width ?? 1, 4 / scale);
            using (Pen pen = new Pen(Color.Black, tolerance))
            {
                if (m_Path.IsOutlineVisible(click, pen))
                    return true;
            }
            // The interior counts only when the caller asks for it to.
            return treatAsFilled && m_Path.IsVisible(click);
        }
        #endregion

        #region Grab spots and targets
        public override List<GrabSpot> GetGrabSpots(float scale)
        {
            List<GrabSpot> list = new List<GrabSpot>();
            // Vertex grab spots exist only when scaling is allowed. Each spot carries its vertex
            // index, which DoGrabMove reads.
            if ((Allows & AllowedActions.TransformScale) != 0)
                for (int i = 0; i < m_Vertices.Count; i++)
                    list.Add(new GrabSpot(this, GrabTypes.SingleVertex, m_Vertices[i], i));
            return list;
        }

        protected internal override void DoGrabMove(GrabMovement move)
        {
            // Only vertex grabs with a valid index move a vertex here; every other grab goes to
            // the base class.
            if (move.GrabType == GrabTypes.SingleVertex && move.ShapeIndex >= 0 && move.ShapeIndex < m_Vertices.Count)
            {
                m_Vertices[move.ShapeIndex] = move.Current.Snapped;
                DiscardPath();
            }
            else
                base.DoGrabMove(move);
        }

        /// <summary>Targets at the vertices and on the lines between them</summary>
        protected List<Target> GenerateTargetsDefault(UserSocket floating, bool closed)
        {
            List<Target> list = new List<Target>();
            for (int i = 0; i < m_Vertices.Count; i++)
                list.Add(new Target(this, m_Vertices[i], Target.Types.Vertex, floating, Target.Priorities.Vertex, (float)Math.PI / 2) { ShapeIndex = i });
            // Line targets may be null when the floating point is beyond a line's ends, so only
            // those that exist are added.
            int lines = closed ? m_Vertices.Count : m_Vertices.Count - 1;
            for (int i = 0; i < lines; i++)
            {
                Target target = GenerateTargetOnOneLine(this, floating, m_Vertices[i], m_Vertices[(i + 1) % m_Vertices.Count], i);
                if (target != null)
                    list.Add(target);
            }
            return list;
        }

        public override List<Target> GenerateTargets(UserSocket floating)
        {
            return GenerateTargetsDefault(floating, Closed());
        }

        /// <summary>A target at the nearest point on the line AB to the floating point (null if it is beyond the ends)</summary>
        public static Target GenerateTargetOnOneLine(Shape shape, UserSocket floating, PointF A, PointF B, int index)
        {
            // Limiting to the line gives PointF.Empty when the nearest point would lie beyond A or
            // B.
            PointF closest = Geometry.ClosestPointOnLineLimited(A, B, floating.Centre, true);
            if (closest.IsEmpty)
                return null;
            // The target's angle follows the direction of the line from A to B.
            return new Target(shape, closest, Target.Types.Line, floating, Target.Priorities.Standard, Geometry.VectorAngle(A, B)) { ShapeIndex = index };
        }

        /// <summary>Draws the highlight of a target on a line: the line itself from A to B</summary>
        public static void DrawLineTargetGivenPoints(Canvas gr, Stroke pen, float activePhase, PointF position, PointF A, PointF B)
        {
            // The Canvas overload draws the whole line, as the Graphics overload does.
            gr.DrawLine(A, B, pen);
        }
        #endregion

        #region Drawing
        protected override void PrepareDraw(DrawResources resources)
        {
            DefaultPrepareLineDraw(resources, LineStyle);
        }

        protected override void InternalDraw(Canvas gr, DrawResources resources)
        {
            InternalDrawFromPath(gr, resources);
        }

        protected void InternalDrawFromPath(Canvas gr, DrawResources resources)
        {
            EnsurePath(false);
            // In wireframe mode the brush is dropped, except when drawing to the NotApplicable
            // buffer.
            if (resources.MainPen != null || resources.MainBrush != null)
                gr.Path(m_Path, resources.MainPen, WireFrame && resources.Buffer != InvalidationBuffer.NotApplicable ? null : resources.MainBrush);
        }
        #endregion

        #region Styles
        public override StyleBase StyleObjectForParameter(Parameters parameter, bool applyingDefault = false)
        {
            switch (parameter)
            {
                // The line settings map to LineStyle; any other parameter is passed to the base
                // class.
                case Parameters.LineColour:
                case Parameters.LineWidth:
                case Parameters.LinePattern:
                    return LineStyle;
            }
            return base.StyleObjectForParameter(parameter, applyingDefault);
        }
        #endregion

        #region Data
        public override void Load(DataReader reader)
        {
            base.Load(reader);
            // The order must match Save: base data, line style, then vertices.
            LineStyle = LineStyleC.Read(reader);
            m_Vertices = reader.ReadListPoints();
            // Every loaded vertex counts as defined, so a loaded shape is complete.
            m_DefinedVertices = m_Vertices.Count;
            DiscardPath();
        }

        public override void Save(DataWriter writer)
        {
            base.Save(writer);
            LineStyle.Write(writer);
            writer.Write(m_Vertices);
        }

        public override void CopyFrom(Datum other, CopyDepth depth, Mapping mapID)
        {
            base.CopyFrom(other, depth, mapID);
            Lined lined = (Lined)other;
            // Copying the style and the list keeps the two shapes from sharing them.
            LineStyle = lined.LineStyle.Clone();
            m_Vertices = new List<PointF>(lined.m_Vertices);
            m_DefinedVertices = lined.m_DefinedVertices;
            DiscardPath();
        }

        /// <summary>True if the other is the same kind of shape with the same outline, closed or not (the styles are not compared)</summary>
        public override bool IdenticalTo(Datum other, bool checkStyles = true)
        {
            if (!base.IdenticalTo(other, checkStyles))
                return false;
            Lined lined = (Lined)other;
            EnsurePath(false);
            lined.EnsurePath(false);
            // Path point types are compared with the CloseSubpath bit (0x80) masked off, so open
            // and closed outlines can match. Points must be exactly equal.
            return m_Path.PointCount == lined.m_Path.PointCount && (m_Path.PointCount == 0 || m_Path.PathTypes.Select(type => type & 0x7f).SequenceEqual(lined.m_Path.PathTypes.Select(type => type & 0x7f)) && m_Path.PathPoints.SequenceEqual(lined.m_Path.PathPoints));
        }
        #endregion

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                DiscardPath();
            base.Dispose(disposing);
        }
    }

    /// <summary>
    /// A lined shape which also has an interior, drawn with its fill style
    /// </summary>
    public abstract partial class Filled : Lined
    {
        /// <summary>
        /// Read after the line data in Load and written after it in Save.
        /// </summary>
        public FillStyleC FillStyle = new FillStyleC();

        protected override LineLogics LineLogic => LineLogics.Closed;

        public override AllowedActions Allows => base.Allows | AllowedActions.Fill;

        /// <summary>Sets the main brush from the fill style</summary>
        public static void DefaultPrepareFillDraw(FillStyleC fillStyle, DrawResources resources, bool hasText)
        {
            // A null style or zero alpha leaves the brush unset.
            if (fillStyle == null || resources.FillAlpha <= 0)
                return;
            resources.MainBrush = fillStyle.CreateFill(resources.Graphics, resources.FillAlpha, resources.Scale);
        }

        protected override void PrepareDraw(DrawResources resources)
        {
            base.PrepareDraw(resources);
            // The line pen is prepared first and the fill brush after it.
            DefaultPrepareFillDraw(FillStyle, resources, false);
        }

        public override bool HitTestDetailed(PointF click, float scale, bool treatAsFilled)
        {
            // Any fill pattern makes the interior hittable, even one with a transparent colour,
            // which IsFilled would not count.
            return base.HitTestDetailed(click, scale, treatAsFilled || FillStyle.Pattern != FillStyleC.Patterns.Empty);
        }

        public override StyleBase StyleObjectForParameter(Parameters parameter, bool applyingDefault = false)
        {
            switch (parameter)
            {
                case Parameters.FillColour:
                case Parameters.FillPattern:
                    return FillStyle;
            }
            return base.StyleObjectForParameter(parameter, applyingDefault);
        }

        public override void Load(DataReader reader)
        {
            base.Load(reader);
            // The texture is stored only as an id here, because shared images are found after
            // loading.
            FillStyle = FillStyleC.Read(reader, out m_TextureID);
        }

        public override void Save(DataWriter writer)
        {
            base.Save(writer);
            FillStyle.Write(writer);
        }

        /// <summary>
        /// Read by Load and resolved in UpdateReferencesObjectsCreated.
        /// </summary>
        private Guid m_TextureID;

        public override void UpdateReferencesObjectsCreated(Document document, DataReader reader)
        {
            base.UpdateReferencesObjectsCreated(document, reader);
            // An empty id means there is no texture.
            if (!m_TextureID.Equals(Guid.Empty))
                FillStyle.Texture = document.FindSharedImage(m_TextureID);
        }

        public override void CopyFrom(Datum other, CopyDepth depth, Mapping mapID)
        {
            base.CopyFrom(other, depth, mapID);
            // A new style object, so the copy does not share its fill with the original.
            FillStyle = new FillStyleC();
            FillStyle.CopyFrom(((Filled)other).FillStyle);
        }
    }
}
