/*
 * Records drawing calls as elements of an SVG document held in memory, whose user units are
 * millimetres, and writes it to a file with Save. Shapes and lines are turned into a GraphicsPath,
 * converted to SVG path data and written with their paint and the current transform as attributes,
 * so no transform groups are created. Every transform call pushes the previous matrix, which
 * EndTransform pops. Each IntersectClip opens a g element that stays open until RestoreClip or
 * Save. Text is placed line by line from the font size, and images are embedded as base64 PNG
 * data.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;

namespace Splash
{
    /// <summary>
    /// Canvas writing an SVG document (in mm).  Fills which are not plain colours are written as the nearest plain colour
    /// (gradients as their first colour, hatching as its foreground, textures as grey); images are embedded as PNG
    /// </summary>
    public class SvgCanvas : Canvas
    {
        /// <summary>
        /// XmlWriter writes into this buffer until Save, which is the only place it reaches a file.
        /// </summary>
        private readonly StringBuilder m_Output = new StringBuilder();
        private readonly XmlWriter m_Writer;
        private readonly SizeF m_Size;
        /// <summary>
        /// The matrix applied to each element as it is written; it is not applied to the
        /// coordinates themselves.
        /// </summary>
        private Matrix m_Transform = new Matrix();
        /// <summary>
        /// Holds the matrix in force before each transform call, one entry per call, so each call
        /// is undone by one EndTransform.
        /// </summary>
        private readonly Stack<Matrix> m_Transforms = new Stack<Matrix>();
        /// <summary>
        /// Counts g elements opened by IntersectClip and not yet closed, so Save can close them
        /// before closing the root.
        /// </summary>
        private int m_OpenClips;
        private readonly Stack<int> m_Clips = new Stack<int>();
        /// <summary>
        /// Gives each clipPath a distinct id (clip0, clip1...) for the url reference of its group.
        /// </summary>
        private int m_NextID;

        /// <param name="size">The size of the drawing, in mm</param>
        public SvgCanvas(SizeF size)
        {
            m_Size = size;
            m_Writer = XmlWriter.Create(m_Output, new XmlWriterSettings { Indent = true, OmitXmlDeclaration = false });
            m_Writer.WriteStartElement("svg", "http://www.w3.org/2000/svg");
            m_Writer.WriteAttributeString("version", "1.1");
            // width and height are in mm while the viewBox has the same numbers, so one user unit
            // is one millimetre.
            m_Writer.WriteAttributeString("width", Number(size.Width) + "mm");
            m_Writer.WriteAttributeString("height", Number(size.Height) + "mm");
            m_Writer.WriteAttributeString("viewBox", "0 0 " + Number(size.Width) + " " + Number(size.Height));
        }

        /// <summary>Completes the document and writes it to the file</summary>
        public void Save(string file)
        {
            // Each open clip group must be closed first, or the root end element would close a g
            // element instead of the svg element.
            while (m_OpenClips > 0)
            {
                m_Writer.WriteEndElement();
                m_OpenClips--;
            }
            m_Writer.WriteEndElement();
            m_Writer.Flush();
            // XmlWriter over a StringBuilder declares utf-16, so the declaration is changed to
            // match the UTF-8 bytes actually written.
            File.WriteAllText(file, m_Output.ToString().Replace("encoding=\"utf-16\"", "encoding=\"utf-8\""), Encoding.UTF8);
        }

        /// <summary>
        /// Invariant culture keeps '.' as the decimal point in every locale, and at most three
        /// decimals are kept: 12.34567 becomes "12.346" and 5 becomes "5".
        /// </summary>
        private static string Number(float value) => value.ToString("0.###", CultureInfo.InvariantCulture);

        /// <summary>
        /// Only RGB is written here; alpha is written separately as fill-opacity or stroke-opacity.
        /// </summary>
        private static string Colour(Color colour) => "#" + colour.R.ToString("x2") + colour.G.ToString("x2") + colour.B.ToString("x2");

        #region Strokes and fills
        /// <summary>
        /// Colour and width are fixed when the stroke is created, while dash, cap and join settings
        /// can be changed afterwards and are read by WritePaint.
        /// </summary>
        private class SvgStroke : Stroke
        {
            private readonly Color m_Colour;
            private readonly float m_Width;

            public SvgStroke(Color colour, float width)
            {
                m_Colour = colour;
                m_Width = width;
            }

            public override Color Color => m_Colour;
            public override float Width => m_Width;
            public override float[] DashPattern { get; set; }
            public override DashStyle DashStyle { get; set; } = DashStyle.Solid;
            public override LineCap EndCap { get; set; } = LineCap.Flat;
            public override LineJoin LineJoin { get; set; } = LineJoin.Miter;
            public override float MiterLimit { get; set; } = 10;
        }

        private class SvgFill : Fill
        {
            public readonly Color Colour;

            public SvgFill(Color colour)
            {
                Colour = colour;
            }

            /// <summary>
            /// Any alpha below 255 counts as transparent, including partial transparency.
            /// </summary>
            public override bool IsTransparent => Colour.A < 255;
        }

        public override Stroke CreateStroke(Color colour, float width = 1) => new SvgStroke(colour, width);
        public override Fill CreateFill(Color colour) => new SvgFill(colour);
        /// <summary>
        /// Gradient, texture and hatch fills are reduced to one plain colour, since SvgFill holds
        /// only a colour.
        /// </summary>
        public override Fill CreateLinearGradientFill(PointF A, PointF B, Color colA, Color colB) => new SvgFill(colA);
        public override Fill CreateTextureBrush(SharedImage image, float scale) => new SvgFill(Color.Gray);
        public override Fill CreateHatchBrush(Color foreground, Color background, Shape.FillStyleC.Patterns pattern) => new SvgFill(foreground);
        public override Fill CreateRadialGradientBrush(PointF centre, float radius, Color centreColour, Color edgeColour, RectangleF bounds) => new SvgFill(centreColour);
        public override Fill WhiteBrush => new SvgFill(Color.White);
        public override Fill BlackBrush => new SvgFill(Color.Black);
        public override Fill BlueBrush => new SvgFill(Color.Blue);

        /// <summary>Writes the attributes of the stroke and fill, and the current transform, on the element just started</summary>
        private void WritePaint(Stroke stroke, Fill fill)
        {
            // A fill that is not an SvgFill, or whose alpha is 0, is written as fill="none".
            if (fill is SvgFill svgFill && svgFill.Colour.A > 0)
            {
                m_Writer.WriteAttributeString("fill", Colour(svgFill.Colour));
                if (svgFill.Colour.A < 255)
                    m_Writer.WriteAttributeString("fill-opacity", Number(svgFill.Colour.A / 255f));
            }
            else
                m_Writer.WriteAttributeString("fill", "none");
            // Without a stroke, or with a fully transparent one, no stroke attributes are written,
            // so the element has no outline.
            if (stroke != null && stroke.Color.A > 0)
            {
                m_Writer.WriteAttributeString("stroke", Colour(stroke.Color));
                m_Writer.WriteAttributeString("stroke-width", Number(stroke.Width));
                if (stroke.Color.A < 255)
                    m_Writer.WriteAttributeString("stroke-opacity", Number(stroke.Color.A / 255f));
                // Dash lengths are multiples of the stroke width, so they are scaled here. A Dash
                // stroke 0.5 mm wide gives "1.5 0.5".
                float[] dashes = stroke.DashStyle == DashStyle.Custom ? stroke.DashPattern : DashesFor(stroke.DashStyle);
                if (dashes != null)
                    m_Writer.WriteAttributeString("stroke-dasharray", string.Join(" ", dashes.Select(dash => Number(dash * stroke.Width))));
                // Join and cap styles not named here fall back to miter and butt.
                m_Writer.WriteAttributeString("stroke-linejoin", stroke.LineJoin == LineJoin.Round ? "round" : stroke.LineJoin == LineJoin.Bevel ? "bevel" : "miter");
                m_Writer.WriteAttributeString("stroke-linecap", stroke.EndCap == LineCap.Round ? "round" : stroke.EndCap == LineCap.Square ? "square" : "butt");
            }
            // The transform is written on every element, so an element stays correct wherever it
            // ends up in the document.
            WriteTransform();
        }

        /// <summary>
        /// Returns null for Solid and any other style not listed, and then no dasharray is written.
        /// </summary>
        private static float[] DashesFor(DashStyle style)
        {
            switch (style)
            {
                case DashStyle.Dash: return new float[] { 3, 1 };
                case DashStyle.Dot: return new float[] { 1, 1 };
                case DashStyle.DashDot: return new float[] { 3, 1, 1, 1 };
                case DashStyle.DashDotDot: return new float[] { 3, 1, 1, 1, 1, 1 };
            }
            return null;
        }

        private void WriteTransform()
        {
            // An identity transform is left out, keeping plain elements free of a needless
            // attribute.
            if (m_Transform.IsIdentity)
                return;
            float[] e = m_Transform.Elements;
            // Matrix.Elements is m11, m12, m21, m22, dx, dy, which is the a b c d e f order that
            // SVG matrix() expects.
            m_Writer.WriteAttributeString("transform", "matrix(" + string.Join(" ", e.Select(Number)) + ")");
        }
        #endregion

        #region Properties and transformations
        /// <summary>
        /// 25.4 dots per inch is one dot per millimetre, the same as the document's user unit.
        /// </summary>
        public override float DpiX => 25.4f;
        public override float DpiY => 25.4f;

        private void PushTransform()
        {
            // A clone is pushed because the matrix is changed in place by the calls that follow.
            m_Transforms.Push(m_Transform.Clone());
        }

        public override void TranslateTransform(float x, float y, MatrixOrder order = MatrixOrder.Prepend)
        {
            PushTransform();
            m_Transform.Translate(x, y, order);
        }

        public override void RotateTransform(float degrees, MatrixOrder order = MatrixOrder.Prepend)
        {
            PushTransform();
            m_Transform.Rotate(degrees, order);
        }

        public override void ScaleTransform(float x, float y, MatrixOrder order = MatrixOrder.Prepend)
        {
            PushTransform();
            m_Transform.Scale(x, y, order);
        }

        public override void MultiplyTransform(Matrix matrix, MatrixOrder order = MatrixOrder.Prepend)
        {
            PushTransform();
            m_Transform.Multiply(matrix, order);
        }

        public override void EndTransform()
        {
            // An EndTransform with nothing pushed is ignored, leaving the current transform as it
            // is.
            if (m_Transforms.Count > 0)
                m_Transform = m_Transforms.Pop();
        }

        /// <summary>
        /// Clipping is written into the SVG rather than tracked here, so a very large fixed
        /// rectangle is reported.
        /// </summary>
        public override RectangleF ClipBounds => new RectangleF(-100000, -100000, 200000, 200000);

        public override void IntersectClip(RectangleF rect)
        {
            GraphicsPath path = new GraphicsPath();
            path.AddRectangle(rect);
            IntersectClip(path);
        }

        public override void IntersectClip(GraphicsPath path)
        {
            // The clipPath is written before the group that uses it, as SVG requires an id to
            // exist where its url reference is resolved.
            string id = "clip" + m_NextID++;
            m_Writer.WriteStartElement("clipPath");
            m_Writer.WriteAttributeString("id", id);
            m_Writer.WriteStartElement("path");
            m_Writer.WriteAttributeString("d", PathData(path));
            // The clip shape gets the current transform, so it lines up with elements drawn under
            // the same transform.
            WriteTransform();
            m_Writer.WriteEndElement();
            m_Writer.WriteEndElement();
            // This group stays open, so every element written until RestoreClip is clipped. Nested
            // groups intersect their clips.
            m_Writer.WriteStartElement("g");
            m_Writer.WriteAttributeString("clip-path", "url(#" + id + ")");
            m_OpenClips++;
            m_Clips.Push(m_OpenClips);
        }

        public override void RestoreClip()
        {
            // A RestoreClip without a matching IntersectClip is ignored, so it cannot close the
            // root element.
            if (m_Clips.Count == 0)
                return;
            m_Clips.Pop();
            m_Writer.WriteEndElement();
            m_OpenClips--;
        }
        #endregion

        #region Text
        public override void DrawString(string text, Font font, Fill fill, PointF start, StringFormat format = null)
        {
            // The width of 100000 effectively means no wrapping, so the measured size is that of
            // the text as given.
            SizeF size = MeasureString(text, font, 100000, format);
            DrawString(text, font, fill, new RectangleF(start, size), format);
        }

        public override void DrawString(string text, Font font, Fill fill, RectangleF layoutRect, StringFormat format)
        {
            // Point sizes are converted to mm: 12 pt is 12 × 25.4 / 72 ≈ 4.23 mm. Other units are
            // used as they are.
            float size = font.Unit == GraphicsUnit.Point ? font.Size * 25.4f / 72 : font.Size;
            // Each line becomes its own text element, since SVG text does not break lines on '\n'.
            string[] lines = text.Replace("\r", "").Split('\n');
            float lineHeight = size * 1.15f;
            string anchor = format?.Alignment == StringAlignment.Center ? "middle" : format?.Alignment == StringAlignment.Far ? "end" : "start";
            // The anchor point follows the alignment: the middle, the right edge or the left edge
            // of the layout rectangle.
            float x = anchor == "middle" ? layoutRect.X + layoutRect.Width / 2 : anchor == "end" ? layoutRect.Right : layoutRect.X;
            for (int index = 0; index < lines.Length; index++)
            {
                m_Writer.WriteStartElement("text");
                m_Writer.WriteAttributeString("x", Number(x));
                // SVG places text by its baseline, taken as 0.9 of the size below the top. Each
                // further line is 1.15 × size lower, so with 4.23 mm the second line is at Y +
                // 4.87 + 3.81.
                m_Writer.WriteAttributeString("y", Number(layoutRect.Y + lineHeight * index + size * 0.9f));
                m_Writer.WriteAttributeString("font-family", font.FontFamily.Name);
                m_Writer.WriteAttributeString("font-size", Number(size));
                if (font.Bold)
                    m_Writer.WriteAttributeString("font-weight", "bold");
                if (font.Italic)
                    m_Writer.WriteAttributeString("font-style", "italic");
                if (font.Underline)
                    m_Writer.WriteAttributeString("text-decoration", "underline");
                m_Writer.WriteAttributeString("text-anchor", anchor);
                // A null stroke means the text is filled only.
                WritePaint(null, fill);
                m_Writer.WriteString(lines[index]);
                m_Writer.WriteEndElement();
            }
        }

        public override SizeF MeasureString(string text, Font font, float width = 100000, StringFormat format = null) => MeasurementInstance.MeasureString(text, font, width, format);

        public override SizeF MeasureString(string text, Font font, float width, StringFormat format, out int charsFitted, out int lines) => MeasurementInstance.MeasureString(text, font, width, format, out charsFitted, out lines);

        public override RectangleF MeasureTextExact(string text, Font font, RectangleF bounds, StringFormat format, int includeCharacters = int.MaxValue, bool ignoreRenderHintDiff = false)
            => MeasurementInstance.MeasureTextExact(text, font, bounds, format, includeCharacters, ignoreRenderHintDiff);
        #endregion

        #region Drawing
        /// <summary>The SVG path data of the path</summary>
        private static string PathData(GraphicsPath path)
        {
            if (path.PointCount == 0)
                return "";
            PointF[] points = path.PathPoints;
            byte[] types = path.PathTypes;
            StringBuilder data = new StringBuilder();
            for (int index = 0; index < points.Length; index++)
            {
                // The mask strips flag bits such as CloseSubpath, leaving only Start, Line or
                // Bezier.
                PathPointType type = (PathPointType)(types[index] & (byte)PathPointType.PathTypeMask);
                if (type == PathPointType.Start)
                    data.Append("M");
                else if (type == PathPointType.Bezier && index + 2 < points.Length)
                {
                    data.Append("C");
                    for (int control = 0; control < 2; control++, index++)
                        data.Append(Number(points[index].X)).Append(',').Append(Number(points[index].Y)).Append(' ');
                }
                else
                    data.Append("L");
                data.Append(Number(points[index].X)).Append(',').Append(Number(points[index].Y)).Append(' ');
                // The close flag is read from the end point of the segment, which is the current
                // index even after a Bezier advanced it.
                if ((types[index] & (byte)PathPointType.CloseSubpath) != 0)
                    data.Append("Z ");
            }
            // Trim removes the trailing space left after the last coordinate or Z.
            return data.ToString().Trim();
        }

        public override void Path(GraphicsPath path, Stroke stroke = null, Fill fill = null)
        {
            m_Writer.WriteStartElement("path");
            m_Writer.WriteAttributeString("d", PathData(path));
            // GDI+ Alternate filling is the even-odd rule. Winding needs no attribute, because
            // nonzero is the SVG default.
            if (path.FillMode == FillMode.Alternate)
                m_Writer.WriteAttributeString("fill-rule", "evenodd");
            WritePaint(stroke, fill);
            m_Writer.WriteEndElement();
        }

        private void WithPath(Action<GraphicsPath> add, Stroke stroke, Fill fill)
        {
            // The temporary path is disposed once its data has been written.
            using (GraphicsPath path = new GraphicsPath())
            {
                add(path);
                Path(path, stroke, fill);
            }
        }

        public override void DrawArc(RectangleF bounds, float startAngle, float sweepAngle, Stroke stroke = null) => WithPath(path => path.AddArc(bounds, startAngle, sweepAngle), stroke, null);
        public override void DrawBezier(PointF pt0, PointF pt1, PointF pt2, PointF pt3, Stroke stroke) => WithPath(path => path.AddBezier(pt0, pt1, pt2, pt3), stroke, null);
        public override void DrawLine(float x1, float y1, float x2, float y2, Stroke stroke) => DrawLine(new PointF(x1, y1), new PointF(x2, y2), stroke);
        public override void DrawLine(PointF ptA, PointF ptB, Stroke stroke) => WithPath(path => path.AddLine(ptA, ptB), stroke, null);
        public override void DrawLines(PointF[] points, Stroke stroke) => WithPath(path => path.AddLines(points), stroke, null);
        public override void Ellipse(RectangleF rct, Stroke stroke = null, Fill fill = null) => WithPath(path => path.AddEllipse(rct), stroke, fill);
        /// <summary>
        /// A pie is filled only, so no stroke is passed.
        /// </summary>
        public override void FillPie(RectangleF bounds, float startAngle, float sweepAngle, Fill fill = null) => WithPath(path => path.AddPie(bounds.X, bounds.Y, bounds.Width, bounds.Height, startAngle, sweepAngle), null, fill);
        public override void Polygon(PointF[] points, Stroke stroke, Fill fill) => WithPath(path => path.AddPolygon(points), stroke, fill);
        public override void Rectangle(RectangleF rct, Stroke stroke = null, Fill fill = null) => WithPath(path => path.AddRectangle(rct), stroke, fill);

        private void WriteImage(Image image, RectangleF destination, RectangleF source)
        {
            // Only the source part of the image is copied into a bitmap of that size, truncated to
            // whole pixels and at least 1 × 1, so the embedded PNG holds just what is shown.
            using (Bitmap part = new Bitmap(Math.Max(1, (int)source.Width), Math.Max(1, (int)source.Height)))
            {
                using (Graphics gr = Graphics.FromImage(part))
                    gr.DrawImage(image, new RectangleF(0, 0, part.Width, part.Height), source, GraphicsUnit.Pixel);
                using (MemoryStream stream = new MemoryStream())
                {
                    part.Save(stream, ImageFormat.Png);
                    m_Writer.WriteStartElement("image");
                    m_Writer.WriteAttributeString("x", Number(destination.X));
                    m_Writer.WriteAttributeString("y", Number(destination.Y));
                    m_Writer.WriteAttributeString("width", Number(destination.Width));
                    m_Writer.WriteAttributeString("height", Number(destination.Height));
                    // none stretches the image to the destination exactly, as GDI+ DrawImage does.
                    m_Writer.WriteAttributeString("preserveAspectRatio", "none");
                    m_Writer.WriteAttributeString("href", "data:image/png;base64," + Convert.ToBase64String(stream.ToArray()));
                    WriteTransform();
                    m_Writer.WriteEndElement();
                }
            }
        }

        private static RectangleF WholeImage(Image image) => new RectangleF(0, 0, image.Width, image.Height);

        public override void DrawImage(MemoryImage image, RectangleF destination, ImageAttributes attributes = null)
        {
            Image net = image.GetNetImage();
            WriteImage(net, destination, WholeImage(net));
        }

        public override void DrawImage(string resourceName, string resourceName2, int preferredSize, RectangleF destination, ImageAttributes attributes = null)
        {
            Image net = GUIUtilities.VariableSizeImage(resourceName, resourceName2, preferredSize);
            // If no image is found for the resource names, nothing is written.
            if (net != null)
                WriteImage(net, destination, WholeImage(net));
        }

        public override void DrawImage(MemoryImage image, RectangleF destination, RectangleF rctSource, ImageAttributes attributes = null) => WriteImage(image.GetNetImage(), destination, rctSource);

        public override void DrawImage(string resourceName, string resourceName2, int preferredSize, RectangleF destination, RectangleF source, ImageAttributes attributes = null)
        {
            Image net = GUIUtilities.VariableSizeImage(resourceName, resourceName2, preferredSize);
            if (net != null)
                WriteImage(net, destination, source);
        }

        /// <summary>The destination points are the top left, top right and bottom left corners of the image</summary>
        public override void DrawImage(MemoryImage image, PointF[] destinationPoints, RectangleF source, ImageAttributes attributes = null)
        {
            PointF A = destinationPoints[0], B = destinationPoints[1], C = destinationPoints[2];
            // This maps the unit square onto the parallelogram A, B, C. With A (10,20), B (50,20)
            // and C (10,50), the image covers 40 × 30 mm from (10,20).
            using (Matrix matrix = new Matrix(new RectangleF(0, 0, 1, 1), new[] { A, B, C }))
            {
                // The matrix is prepended to the current transform, so the unit square is mapped
                // first and then placed by the transform already in force. EndTransform restores
                // the previous transform afterwards.
                MultiplyTransform(matrix);
                WriteImage(image.GetNetImage(), new RectangleF(0, 0, 1, 1), source);
                EndTransform();
            }
        }
        #endregion
    }
}
