/*
 * Implements Canvas on a GDI+ Graphics passed in by the caller. Strokes and fills wrap a Pen or
 * Brush in private classes, and the drawing methods unwrap them with PenOf and BrushOf, which give
 * null for strokes or fills of any other kind. Every transform call pushes the saved graphics
 * state, and every clip change pushes the previous clip; EndTransform and RestoreClip pop these,
 * so the calls must pair in reverse order. A line is cut to the visible area before it is drawn.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;

namespace Splash
{
    /// <summary>
    /// Canvas drawing through a GDI+ Graphics: the screen, bitmaps and printers
    /// </summary>
    public class NetCanvas : Canvas
    {
        protected Graphics gr;
        public readonly bool IsPrinting;
        /// <summary>
        /// Holds one saved state per transform call; EndTransform pops them.
        /// </summary>
        private readonly Stack<GraphicsState> m_Transforms = new Stack<GraphicsState>();
        /// <summary>
        /// Holds the clip in force before each IntersectClip, for RestoreClip.
        /// </summary>
        private readonly Stack<Region> m_Clips = new Stack<Region>();

        public NetCanvas(Graphics graphics, bool isPrinting = false)
        {
            gr = graphics;
            IsPrinting = isPrinting;
        }

        /// <summary>The GDI+ object on which this draws</summary>
        public Graphics Underlying => gr;

        /// <summary>
        /// Created on first use and then kept in a static field shared by all canvases.
        /// </summary>
        private static Graphics g_Dummy;

        /// <summary>A graphics object not attached to any display, for measuring</summary>
        public static Graphics DummyGraphics
        {
            get
            {
                if (g_Dummy == null)
                    g_Dummy = Graphics.FromImage(new Bitmap(1, 1));
                return g_Dummy;
            }
        }

        #region Strokes and fills
        private class NetStroke : Stroke
        {
            public readonly Pen Pen;

            public NetStroke(Pen pen)
            {
                Pen = pen;
            }

            public override Color Color => Pen.Color;
            public override float Width => Pen.Width;

            public override float[] DashPattern
            {
                // Returns an array only for a Custom style; preset dash styles report null.
                get { return Pen.DashStyle == DashStyle.Custom ? Pen.DashPattern : null; }
                set
                {
                    // A null pattern makes the line solid; in GDI+, setting DashPattern also
                    // switches the pen to the Custom style.
                    if (value == null)
                        Pen.DashStyle = DashStyle.Solid;
                    else
                        Pen.DashPattern = value;
                }
            }

            public override DashStyle DashStyle
            {
                get { return Pen.DashStyle; }
                set { Pen.DashStyle = value; }
            }

            public override LineCap EndCap
            {
                get { return Pen.EndCap; }
                set
                {
                    // Setting the cap applies it to both ends of the line; the getter reads only
                    // the end cap.
                    Pen.EndCap = value;
                    Pen.StartCap = value;
                }
            }

            public override LineJoin LineJoin
            {
                get { return Pen.LineJoin; }
                set { Pen.LineJoin = value; }
            }

            public override float MiterLimit
            {
                get { return Pen.MiterLimit; }
                set { Pen.MiterLimit = value; }
            }

            public override void Dispose() => Pen.Dispose();
        }

        private class NetFill : Fill
        {
            public readonly Brush Brush;
            /// <summary>
            /// True for the system-wide brushes from Brushes, which Dispose must leave alone
            /// because the whole program shares them.
            /// </summary>
            private readonly bool m_Shared;

            public NetFill(Brush brush, bool shared = false)
            {
                Brush = brush;
                m_Shared = shared;
            }

            /// <summary>
            /// Only a solid brush with alpha below 255 counts as transparent; gradient, texture and
            /// hatch fills always report false.
            /// </summary>
            public override bool IsTransparent => Brush is SolidBrush solid ? solid.Color.A < 255 : false;

            public override void Dispose()
            {
                if (!m_Shared)
                    Brush.Dispose();
            }
        }

        private static Pen PenOf(Stroke stroke) => (stroke as NetStroke)?.Pen;
        private static Brush BrushOf(Fill fill) => (fill as NetFill)?.Brush;

        public override Stroke CreateStroke(Color colour, float width = 1) => new NetStroke(new Pen(colour, width));

        public override Fill CreateFill(Color colour) => new NetFill(new SolidBrush(colour));

        public override Fill CreateLinearGradientFill(PointF A, PointF B, Color colA, Color colB)
        {
            // Equal points give a gradient with no direction, so a solid fill of the first colour
            // is used instead.
            if (A.Equals(B))
                return CreateFill(colA);
            return new NetFill(new LinearGradientBrush(A, B, colA, colB));
        }

        public override Fill CreateTextureBrush(SharedImage image, float scale)
        {
            // The image is tiled, scaled by the same factor in both directions.
            TextureBrush brush = new TextureBrush(image.GetNetImage(), WrapMode.Tile);
            brush.ScaleTransform(scale, scale);
            return new NetFill(brush);
        }

        public override Fill CreateHatchBrush(Color foreground, Color background, Shape.FillStyleC.Patterns pattern)
        {
            return new NetFill(new HatchBrush((HatchStyle)pattern, foreground, background));
        }

        public override Fill CreateRadialGradientBrush(PointF centre, float radius, Color centreColour, Color edgeColour, RectangleF bounds)
        {
            GraphicsPath path = new GraphicsPath();
            // The gradient runs from the centre colour at the centre to the edge colour on a
            // circle of the given radius.
            path.AddEllipse(centre.X - radius, centre.Y - radius, radius * 2, radius * 2);
            PathGradientBrush brush = new PathGradientBrush(path)
            {
                CenterPoint = centre,
                CenterColor = centreColour,
                SurroundColors = new[] { edgeColour }
            };
            return new NetFill(brush);
        }

        /// <summary>
        /// These are marked as shared, so disposing them leaves the system brushes intact.
        /// </summary>
        private static readonly Fill g_White = new NetFill(Brushes.White, true);
        private static readonly Fill g_Black = new NetFill(Brushes.Black, true);
        private static readonly Fill g_Blue = new NetFill(Brushes.Blue, true);
        public override Fill WhiteBrush => g_White;
        public override Fill BlackBrush => g_Black;
        public override Fill BlueBrush => g_Blue;
        #endregion

        #region Properties
        public override float DpiX => gr.DpiX;
        public override float DpiY => gr.DpiY;

        public override GraphicsUnit PageUnit
        {
            get { return gr.PageUnit; }
            set { gr.PageUnit = value; }
        }
        #endregion

        #region Transformations
        public override void TranslateTransform(float x, float y, MatrixOrder order = MatrixOrder.Prepend)
        {
            // Each transform saves the state before it, so EndTransform undoes exactly one call; a
            // translate followed by a rotate needs two EndTransform calls.
            m_Transforms.Push(gr.Save());
            gr.TranslateTransform(x, y, order);
        }

        public override void RotateTransform(float degrees, MatrixOrder order = MatrixOrder.Prepend)
        {
            m_Transforms.Push(gr.Save());
            gr.RotateTransform(degrees, order);
        }

        public override void ScaleTransform(float x, float y, MatrixOrder order = MatrixOrder.Prepend)
        {
            m_Transforms.Push(gr.Save());
            gr.ScaleTransform(x, y, order);
        }

        public override void MultiplyTransform(Matrix matrix, MatrixOrder order = MatrixOrder.Prepend)
        {
            m_Transforms.Push(gr.Save());
            gr.MultiplyTransform(matrix, order);
        }

        public override void EndTransform()
        {
            // With nothing left to pop, the transform is reset to identity.
            if (m_Transforms.Count > 0)
                gr.Restore(m_Transforms.Pop());
            else
                gr.ResetTransform();
        }
        #endregion

        #region Clipping
        public override RectangleF ClipBounds => gr.ClipBounds;

        public override void IntersectClip(RectangleF rect)
        {
            // The current clip is saved before narrowing it, so RestoreClip can undo this one
            // step.
            m_Clips.Push(gr.Clip);
            gr.IntersectClip(rect);
        }

        public override void IntersectClip(GraphicsPath path)
        {
            m_Clips.Push(gr.Clip);
            gr.SetClip(path, CombineMode.Intersect);
        }

        public override void RestoreClip()
        {
            // An unmatched RestoreClip removes all clipping.
            if (m_Clips.Count > 0)
                gr.Clip = m_Clips.Pop();
            else
                gr.ResetClip();
        }
        #endregion

        #region Text
        public override void DrawString(string text, Font font, Fill fill, PointF start, StringFormat format = null)
        {
            // A null fill draws in black, and a null format uses GenericDefault.
            gr.DrawString(text, font, BrushOf(fill) ?? Brushes.Black, start, format ?? StringFormat.GenericDefault);
        }

        public override void DrawString(string text, Font font, Fill fill, RectangleF layoutRect, StringFormat format)
        {
            gr.DrawString(text, font, BrushOf(fill) ?? Brushes.Black, layoutRect, format ?? StringFormat.GenericDefault);
        }

        public override SizeF MeasureString(string text, Font font, float width = 100000, StringFormat format = null)
        {
            // A height of 100000 leaves the height effectively unbounded; the default width does
            // the same, so text wraps only when a width is given.
            return gr.MeasureString(text, font, new SizeF(width, 100000), format ?? StringFormat.GenericDefault);
        }

        public override SizeF MeasureString(string text, Font font, float width, StringFormat format, out int charsFitted, out int lines)
        {
            return gr.MeasureString(text, font, new SizeF(width, 100000), format ?? StringFormat.GenericDefault, out charsFitted, out lines);
        }

        public override RectangleF MeasureTextExact(string text, Font font, RectangleF bounds, StringFormat format, int includeCharacters = int.MaxValue, bool ignoreRenderHintDiff = false)
        {
            // Empty text, or a count of characters of zero or less, gives an empty rectangle at
            // the corner of the bounds.
            if (string.IsNullOrEmpty(text))
                return new RectangleF(bounds.Location, SizeF.Empty);
            int length = System.Math.Min(includeCharacters, text.Length);
            if (length <= 0)
                return new RectangleF(bounds.Location, SizeF.Empty);
            // The format is cloned because setting the measurable ranges changes it; a null format
            // measures with GenericTypographic.
            StringFormat measureFormat = (StringFormat)(format ?? StringFormat.GenericTypographic).Clone();
            // One range covers the first characters; for example, "Hello" with includeCharacters 3
            // measures "Hel".
            measureFormat.SetMeasurableCharacterRanges(new[] { new CharacterRange(0, length) });
            Region[] regions = gr.MeasureCharacterRanges(text, font, bounds, measureFormat);
            RectangleF result = regions.Length > 0 ? regions[0].GetBounds(gr) : RectangleF.Empty;
            // The regions and the cloned format are disposed once the bounds have been read.
            foreach (Region region in regions)
                region.Dispose();
            measureFormat.Dispose();
            return result;
        }
        #endregion

        #region Drawing
        public override void DrawArc(RectangleF bounds, float startAngle, float sweepAngle, Stroke stroke = null)
        {
            // Nothing is drawn without a stroke, or when the bounds have zero width or height.
            if (stroke != null && bounds.Width > 0 && bounds.Height > 0)
                gr.DrawArc(PenOf(stroke), bounds, startAngle, sweepAngle);
        }

        public override void DrawBezier(PointF pt0, PointF pt1, PointF pt2, PointF pt3, Stroke stroke)
        {
            if (stroke != null)
                gr.DrawBezier(PenOf(stroke), pt0, pt1, pt2, pt3);
        }

        public override void DrawLine(float x1, float y1, float x2, float y2, Stroke stroke)
        {
            DrawLine(new PointF(x1, y1), new PointF(x2, y2), stroke);
        }

        public override void DrawLine(PointF ptA, PointF ptB, Stroke stroke)
        {
            // Nothing is drawn when no part of the line, once cut to the visible area, remains.
            if (stroke != null && ClipToDrawnArea(ref ptA, ref ptB, stroke.Width))
                gr.DrawLine(PenOf(stroke), ptA, ptB);
        }

        /// <summary>
        /// Cuts the line to the area being drawn (widened by the pen), of which alone a part is seen; under Mono a line drawn on
        /// a window is dropped when its ends lie far beyond that area.  False if no part of the line lies within it
        /// </summary>
        private bool ClipToDrawnArea(ref PointF ptA, ref PointF ptB, float width)
        {
            RectangleF area = gr.VisibleClipBounds;
            // The visible area is widened by the pen width plus 1, so a thick line that ends just
            // outside it still shows its edge.
            area.Inflate(width + 1, width + 1);
            if (area.Contains(ptA) && area.Contains(ptB))
                return true;
            // each edge limits the range of the line's parameter (0 at A, 1 at B) within the area
            float dx = ptB.X - ptA.X, dy = ptB.Y - ptA.Y, start = 0, end = 1;
            // For each edge (left, right, top, bottom), outwards is how fast the parameter moves
            // out across that edge, and inside is how far A lies within it.
            float[] outwards = { -dx, dx, -dy, dy };
            float[] inside = { ptA.X - area.Left, area.Right - ptA.X, ptA.Y - area.Top, area.Bottom - ptA.Y };
            for (int edge = 0; edge < 4; edge++)
            {
                // A line parallel to an edge misses the area entirely if A lies outside that edge.
                if (outwards[edge] == 0)
                {
                    if (inside[edge] < 0)
                        return false;
                }
                else if (outwards[edge] < 0)
                    start = System.Math.Max(start, inside[edge] / outwards[edge]);
                else
                    end = System.Math.Min(end, inside[edge] / outwards[edge]);
            }
            // An empty range means the line misses the area.
            if (start > end)
                return false;
            // The original A is kept because ptA is replaced before ptB is computed from it.
            PointF from = ptA;
            ptA = new PointF(from.X + dx * start, from.Y + dy * start);
            ptB = new PointF(from.X + dx * end, from.Y + dy * end);
            return true;
        }

        public override void DrawLines(PointF[] points, Stroke stroke)
        {
            // Lines need at least two points.
            if (stroke != null && points.Length > 1)
                gr.DrawLines(PenOf(stroke), points);
        }

        public override void Ellipse(RectangleF rct, Stroke stroke = null, Fill fill = null)
        {
            // Fill comes before the outline, so the outline is drawn on top.
            if (fill != null)
                gr.FillEllipse(BrushOf(fill), rct);
            if (stroke != null)
                gr.DrawEllipse(PenOf(stroke), rct);
        }

        public override void FillPie(RectangleF bounds, float startAngle, float sweepAngle, Fill fill = null)
        {
            if (fill != null && bounds.Width > 0 && bounds.Height > 0)
                gr.FillPie(BrushOf(fill), bounds.X, bounds.Y, bounds.Width, bounds.Height, startAngle, sweepAngle);
        }

        public override void Path(GraphicsPath path, Stroke stroke = null, Fill fill = null)
        {
            if (fill != null)
                gr.FillPath(BrushOf(fill), path);
            if (stroke != null)
                gr.DrawPath(PenOf(stroke), path);
        }

        public override void Polygon(PointF[] points, Stroke stroke, Fill fill)
        {
            // Fewer than two points draw nothing.
            if (points.Length < 2)
                return;
            if (fill != null)
                gr.FillPolygon(BrushOf(fill), points);
            if (stroke != null)
                gr.DrawPolygon(PenOf(stroke), points);
        }

        public override void Rectangle(RectangleF rct, Stroke stroke = null, Fill fill = null)
        {
            // The rectangle is normalised so one dragged up or to the left still draws; for
            // example, X 10 with Width -4 becomes X 6 with Width 4.
            RectangleF normal = RectangleF.FromLTRB(System.Math.Min(rct.Left, rct.Right), System.Math.Min(rct.Top, rct.Bottom), System.Math.Max(rct.Left, rct.Right), System.Math.Max(rct.Top, rct.Bottom));
            if (fill != null)
                gr.FillRectangle(BrushOf(fill), normal);
            if (stroke != null)
                gr.DrawRectangle(PenOf(stroke), normal.X, normal.Y, normal.Width, normal.Height);
        }

        public override void DrawImage(MemoryImage image, RectangleF destination, ImageAttributes attributes = null)
        {
            // A null image, or one with no data, draws nothing; otherwise the whole image is the
            // source.
            Image net = image?.GetNetImage();
            if (net != null)
                DrawNetImage(net, destination, new RectangleF(0, 0, net.Width, net.Height), attributes);
        }

        public override void DrawImage(string resourceName, string resourceName2, int preferredSize, RectangleF destination, ImageAttributes attributes = null)
        {
            Image net = GUIUtilities.VariableSizeImage(resourceName, resourceName2, preferredSize);
            if (net != null)
                DrawNetImage(net, destination, new RectangleF(0, 0, net.Width, net.Height), attributes);
        }

        public override void DrawImage(MemoryImage image, RectangleF destination, RectangleF rctSource, ImageAttributes attributes = null)
        {
            Image net = image?.GetNetImage();
            if (net != null)
                DrawNetImage(net, destination, rctSource, attributes);
        }

        public override void DrawImage(string resourceName, string resourceName2, int preferredSize, RectangleF destination, RectangleF source, ImageAttributes attributes = null)
        {
            Image net = GUIUtilities.VariableSizeImage(resourceName, resourceName2, preferredSize);
            if (net != null)
                DrawNetImage(net, destination, source, attributes);
        }

        public override void DrawImage(MemoryImage image, PointF[] destinationPoints, RectangleF source, ImageAttributes attributes = null)
        {
            Image net = image?.GetNetImage();
            // Draws onto the given destination points through DrawImageOnto instead of
            // DrawNetImage.
            if (net != null)
                gr.DrawImageOnto(net, destinationPoints, source, attributes);
        }

        private void DrawNetImage(Image image, RectangleF destination, RectangleF source, ImageAttributes attributes)
        {
            gr.DrawImage(image, destination, source, attributes);
        }
        #endregion

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }
    }
}
