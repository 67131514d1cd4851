/*
 * Shows one page of a document in a Windows Forms control and converts between data coordinates
 * and client pixels. DisplayPage sets which page's ShapeChanged event is followed, refits the zoom
 * and repaints. The zoom and m_Origin feed PixelsPerUnit, DataToClient, ClientToData and
 * ApplyDataTransform, which all use the same scale and offset, so painting and coordinate
 * conversion agree. OnPaint draws the paper, then the page's background and shapes through a
 * NetCanvas, then DrawOverPage for derived views.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace Splash
{
    /// <summary>
    /// A control which displays one page of a document.  Data coordinates (mm, see Page) are converted to the client area
    /// using the zoom: at zoom 1 one millimetre of the page is one millimetre on the screen
    /// </summary>
    public partial class StaticView : Control
    {
        protected Document m_Document;
        protected Page m_Page;
        /// <summary>
        /// Only the Zoom setter clamps this to at least 0.05; ZoomToFit writes it directly with the
        /// fitted value.
        /// </summary>
        private float m_Zoom = 1;
        /// <summary>The client position of the top left of the usable area of the page</summary>
        protected PointF m_Origin;

        /// <summary>Space around the page, pixels</summary>
        protected const int BORDER = 8;

        public StaticView()
        {
            // Double buffering with all painting in WM_PAINT avoids flicker, and ResizeRedraw
            // repaints after ZoomToFit runs in OnResize, since ZoomToFit itself does not
            // invalidate.
            SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.UserPaint | ControlStyles.ResizeRedraw | ControlStyles.Selectable, true);
            BackColor = Color.DarkGray;
        }

        public Page CurrentPage => m_Page;
        public Document CurrentDocument => m_Document;

        /// <summary>Shows the page of the document</summary>
        public virtual void DisplayPage(Page page, Document document)
        {
            // The handler is removed from the old page first, so a page that is no longer shown
            // does not keep invalidating this view.
            if (m_Page != null)
                m_Page.ShapeChanged -= Page_ShapeChanged;
            m_Page = page;
            m_Document = document;
            if (m_Page != null)
                m_Page.ShapeChanged += Page_ShapeChanged;
            // Refitting also recalculates m_Origin, which every coordinate conversion depends on.
            ZoomToFit();
            Invalidate();
        }

        private void Page_ShapeChanged(Shape shape, Shape.ChangeAffects affected, RectangleF area)
        {
            // An empty area means the change cannot be located, so the whole control is repainted.
            if (area.IsEmpty)
                InvalidateAll(InvalidationBuffer.All);
            else
                InvalidateData(area, InvalidationBuffer.All, false);
        }

        #region Coordinates
        public float Zoom
        {
            get { return m_Zoom; }
            set
            {
                // Changing the zoom moves the page's position, so the origin must be recalculated
                // before anything is converted or drawn.
                m_Zoom = Math.Max(0.05f, value);
                CalculateOrigin();
                Invalidate();
            }
        }

        /// <summary>Pixels per data unit</summary>
        public float PixelsPerUnit => m_Zoom * GraphicsUtilities.SystemDPI / 25.4f;

        /// <summary>Sets the zoom so that the whole page fits in the control</summary>
        public void ZoomToFit()
        {
            // Without a page, or with a client area no larger than the two borders, no sensible
            // zoom exists, so the previous zoom and origin are kept.
            if (m_Page == null || m_Page.PhysicalSize.Width <= 0 || ClientSize.Width <= BORDER * 2 || ClientSize.Height <= BORDER * 2)
                return;
            float perUnit = GraphicsUtilities.SystemDPI / 25.4f;
            // The smaller of the two ratios makes the whole page fit. At 96 dpi perUnit is about
            // 3.78; an A4 page (210 × 297 mm) in an 800 × 600 control gives 784 / 793.7 ≈ 0.99
            // across and 584 / 1122.5 ≈ 0.52 down, so the zoom is 0.52.
            m_Zoom = Math.Min((ClientSize.Width - BORDER * 2) / (m_Page.PhysicalSize.Width * perUnit), (ClientSize.Height - BORDER * 2) / (m_Page.PhysicalSize.Height * perUnit));
            CalculateOrigin();
        }

        private void CalculateOrigin()
        {
            if (m_Page == null)
                return;
            float scale = PixelsPerUnit;
            // This centres the page but never places it closer than BORDER to the edge; when
            // zoomed in further than fits, the page starts at BORDER. For example, 800 − 210 ×
            // 0.52 × 3.78 ≈ 387, giving left ≈ 193.5.
            float left = Math.Max(BORDER, (ClientSize.Width - m_Page.PhysicalSize.Width * scale) / 2);
            float top = Math.Max(BORDER, (ClientSize.Height - m_Page.PhysicalSize.Height * scale) / 2);
            // m_Origin sits inside the margin, so data X 0 is the left edge of the usable area,
            // not of the paper.
            m_Origin = new PointF(left + m_Page.Margin * scale, top + m_Page.Margin * scale);
        }

        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            ZoomToFit();
        }

        public PointF DataToClient(PointF point)
        {
            float scale = PixelsPerUnit;
            // Adding the page height means a data Y of minus the page height maps to m_Origin.Y,
            // and data Y 0 maps to one page height further down.
            float height = m_Page?.Size.Height ?? 0;
            return new PointF(m_Origin.X + point.X * scale, m_Origin.Y + (point.Y + height) * scale);
        }

        public RectangleF DataToClient(RectangleF rectangle)
        {
            PointF topLeft = DataToClient(rectangle.Location);
            float scale = PixelsPerUnit;
            return new RectangleF(topLeft, new SizeF(rectangle.Width * scale, rectangle.Height * scale));
        }

        public PointF ClientToData(PointF point)
        {
            float scale = PixelsPerUnit;
            float height = m_Page?.Size.Height ?? 0;
            // This is the exact inverse of DataToClient, so the two round trip apart from float
            // rounding.
            return new PointF((point.X - m_Origin.X) / scale, (point.Y - m_Origin.Y) / scale - height);
        }

        /// <summary>The screen rectangle covered by the shape</summary>
        public Rectangle ShapeBounds(Shape shape, bool screenCoordinates)
        {
            // The data rectangle is converted as a whole and then rounded to whole pixels.
            Rectangle client = Rectangle.Round(DataToClient(shape.Bounds));
            return screenCoordinates ? RectangleToScreen(client) : client;
        }

        /// <summary>The part of the page visible, in data coordinates</summary>
        public RectangleF ViewableArea()
        {
            // The two client corners are converted back to data, so the result can extend beyond
            // the page when the page does not fill the control.
            PointF topLeft = ClientToData(PointF.Empty);
            PointF bottomRight = ClientToData(new PointF(ClientSize.Width, ClientSize.Height));
            return RectangleF.FromLTRB(topLeft.X, topLeft.Y, bottomRight.X, bottomRight.Y);
        }
        #endregion

        #region Invalidation
        /// <summary>Marks the area (data coordinates) for redrawing</summary>
        public void InvalidateData(RectangleF area, InvalidationBuffer buffer, bool andUpdate = false)
        {
            if (area.IsEmpty)
                return;
            RectangleF client = DataToClient(area);
            // The two pixels of padding cover rounding to whole pixels and anti-aliased edges that
            // fall just outside the area.
            client.Inflate(2, 2);
            Invalidate(Rectangle.Round(client));
            if (andUpdate)
                Update();
        }

        public void InvalidateAll(InvalidationBuffer buffer)
        {
            Invalidate();
        }
        #endregion

        #region Drawing
        /// <summary>Sets the transform so that the canvas draws in data coordinates</summary>
        protected void ApplyDataTransform(Graphics gr)
        {
            float scale = PixelsPerUnit;
            // The translation and scale are the same as in DataToClient, so anything drawn in data
            // coordinates lands where DataToClient would place it.
            gr.TranslateTransform(m_Origin.X, m_Origin.Y + (m_Page?.Size.Height ?? 0) * scale);
            gr.ScaleTransform(scale, scale);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            e.Graphics.Clear(BackColor);
            if (m_Page == null)
                return;
            float scale = PixelsPerUnit;
            // The paper covers the full physical size, starting one margin before m_Origin. With
            // NoPaper the paper takes the control's background colour, so it does not show.
            using (Brush paper = new SolidBrush(m_Page.Paper.PaperType == Paper.Papers.NoPaper ? BackColor : m_Page.BackgroundColour))
                e.Graphics.FillRectangle(paper, m_Origin.X - m_Page.Margin * scale, m_Origin.Y - m_Page.Margin * scale, m_Page.PhysicalSize.Width * scale, m_Page.PhysicalSize.Height * scale);
            // The saved state is restored after drawing, so the transform and smoothing mode do
            // not stay on the Graphics.
            GraphicsState state = e.Graphics.Save();
            e.Graphics.SmoothingMode = SmoothingMode.AntiAlias;
            ApplyDataTransform(e.Graphics);
            // DrawOverPage runs inside the same transform and canvas, so overlays are drawn in
            // data coordinates on top of the shapes.
            using (NetCanvas canvas = new NetCanvas(e.Graphics))
            {
                m_Page.DrawBackground(canvas, scale, scale);
                m_Page.DrawShapes(canvas, scale, scale, this);
                DrawOverPage(canvas, scale);
            }
            e.Graphics.Restore(state);
        }

        /// <summary>Draws anything shown over the shapes (selection etc.)</summary>
        protected virtual void DrawOverPage(Canvas canvas, float scale)
        { }
        #endregion
    }
}
