using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;

namespace Splash
{
    /// <summary>
    /// How to draw lines; created by a Canvas for drawing on that canvas
    /// </summary>
    public abstract class Stroke : IDisposable
    {
        public abstract Color Color { get; }
        public abstract float Width { get; }
        public abstract float[] DashPattern { get; set; }
        public abstract DashStyle DashStyle { get; set; }
        public abstract LineCap EndCap { get; set; }
        public abstract LineJoin LineJoin { get; set; }
        public abstract float MiterLimit { get; set; }

        public virtual void Dispose()
        { }
    }

    /// <summary>
    /// How to fill areas; created by a Canvas for drawing on that canvas
    /// </summary>
    public abstract class Fill : IDisposable
    {
        public abstract bool IsTransparent { get; }

        public virtual void Dispose()
        { }
    }

    /// <summary>
    /// A drawing surface: the screen, a bitmap, a printer (NetCanvas), or a PDF file (PDFCanvas).  Shapes draw only through this
    /// </summary>
    public abstract class Canvas : IDisposable
    {
        #region Object creation
        public abstract Stroke CreateStroke(Color colour, float width = 1);

        /// <summary>A stroke with the colour made the given amount transparent (alpha 255 leaves it unchanged)</summary>
        public Stroke CreateStroke(Color colour, float width, int alpha)
        {
            return CreateStroke(Color.FromArgb(alpha * colour.A / 255, colour), width);
        }

        public abstract Fill CreateFill(Color colour);
        public abstract Fill CreateLinearGradientFill(PointF A, PointF B, Color colA, Color colB);
        public abstract Fill CreateTextureBrush(SharedImage image, float scale);
        public abstract Fill CreateHatchBrush(Color foreground, Color background, Shape.FillStyleC.Patterns pattern);
        public abstract Fill CreateRadialGradientBrush(PointF centre, float radius, Color centreColour, Color edgeColour, RectangleF bounds);
        public abstract Fill WhiteBrush { get; }
        public abstract Fill BlackBrush { get; }
        public abstract Fill BlueBrush { get; }
        #endregion

        #region Properties
        public abstract float DpiX { get; }
        public abstract float DpiY { get; }
        public virtual GraphicsUnit PageUnit { get; set; } = GraphicsUnit.Pixel;
        /// <summary>False if text cannot be measured on this canvas (use MeasurementInstance instead)</summary>
        public virtual bool SupportsTextMeasurement => true;
        #endregion

        #region Transformations
        public abstract void TranslateTransform(float x, float y, MatrixOrder order = MatrixOrder.Prepend);
        public abstract void RotateTransform(float degrees, MatrixOrder order = MatrixOrder.Prepend);
        public abstract void ScaleTransform(float x, float y, MatrixOrder order = MatrixOrder.Prepend);
        public abstract void MultiplyTransform(Matrix matrix, MatrixOrder order = MatrixOrder.Prepend);
        /// <summary>Reverts the transform to that before the previous transform call</summary>
        public abstract void EndTransform();
        #endregion

        #region Clipping
        public abstract RectangleF ClipBounds { get; }
        public abstract void IntersectClip(RectangleF rect);
        public abstract void IntersectClip(GraphicsPath path);
        /// <summary>Reverts the most recent IntersectClip</summary>
        public abstract void RestoreClip();
        #endregion

        #region Groups
        /// <summary>Marks the start of a group of drawing operations which belong together (ignored by most canvases)</summary>
        public virtual void StartGroup()
        { }

        public virtual void EndGroup()
        { }
        #endregion

        #region Text
        public abstract void DrawString(string text, Font font, Fill fill, PointF start, StringFormat format = null);
        public abstract void DrawString(string text, Font font, Fill fill, RectangleF layoutRect, StringFormat format);
        public abstract SizeF MeasureString(string text, Font font, float width = 100000, StringFormat format = null);
        public abstract SizeF MeasureString(string text, Font font, float width, StringFormat format, out int charsFitted, out int lines);
        /// <summary>The exact area covered by the ink of the text (or the first includeCharacters of it)</summary>
        public abstract RectangleF MeasureTextExact(string text, Font font, RectangleF bounds, StringFormat format, int includeCharacters = int.MaxValue, bool ignoreRenderHintDiff = false);

        private static NetCanvas g_MeasurementInstance;

        /// <summary>A canvas which can be used to measure text when no other is available</summary>
        public static Canvas MeasurementInstance
        {
            get
            {
                if (g_MeasurementInstance == null)
                    g_MeasurementInstance = new NetCanvas(NetCanvas.DummyGraphics, false);
                return g_MeasurementInstance;
            }
        }
        #endregion

        #region Drawing
        public abstract void DrawArc(RectangleF bounds, float startAngle, float sweepAngle, Stroke stroke = null);
        public abstract void DrawBezier(PointF pt0, PointF pt1, PointF pt2, PointF pt3, Stroke stroke);
        public abstract void DrawLine(float x1, float y1, float x2, float y2, Stroke stroke);
        public abstract void DrawLine(PointF ptA, PointF ptB, Stroke stroke);
        public abstract void DrawLines(PointF[] points, Stroke stroke);
        public abstract void Ellipse(RectangleF rct, Stroke stroke = null, Fill fill = null);
        public abstract void FillPie(RectangleF bounds, float startAngle, float sweepAngle, Fill fill = null);
        public abstract void Path(GraphicsPath path, Stroke stroke = null, Fill fill = null);
        public abstract void Polygon(PointF[] points, Stroke stroke, Fill fill);
        public abstract void Rectangle(RectangleF rct, Stroke stroke = null, Fill fill = null);

        public void Rectangle(float x, float y, float width, float height, Stroke stroke = null, Fill fill = null)
        {
            Rectangle(new RectangleF(x, y, width, height), stroke, fill);
        }

        public abstract void DrawImage(MemoryImage image, RectangleF destination, ImageAttributes attributes = null);
        public abstract void DrawImage(string resourceName, string resourceName2, int preferredSize, RectangleF destination, ImageAttributes attributes = null);
        public abstract void DrawImage(MemoryImage image, RectangleF destination, RectangleF rctSource, ImageAttributes attributes = null);
        public abstract void DrawImage(string resourceName, string resourceName2, int preferredSize, RectangleF destination, RectangleF source, ImageAttributes attributes = null);
        public abstract void DrawImage(MemoryImage image, PointF[] destinationPoints, RectangleF source, ImageAttributes attributes = null);
        #endregion

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        { }
    }
}
