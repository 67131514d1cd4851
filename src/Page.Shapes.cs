using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;

namespace Splash
{
    public partial class Page : IDisposable
    {
        /// <summary>The resolution of the pixel layer: 96 pixels per inch</summary>
        public const float PIXELSPERMM = 3.7795277f;
        /// <summary>The alpha with which the FadeShape is drawn</summary>
        private const int FADEALPHA = 80;

        #region Measures
        /// <summary>Removes the measuring shapes of the given kind which have not been made permanent</summary>
        public void RemoveMeasure(Shape.Shapes shapeCode, Transaction transaction)
        {
            foreach (Measure measure in m_Shapes.OfType<Measure>().Where(measure => measure.ShapeCode == shapeCode && !measure.Permanent).ToList())
                Delete(measure, transaction);
        }
        #endregion

        #region Fading
        private Shape m_FadeShape;

        /// <summary>A shape drawn faded (such as the shape which the eraser will delete); null if none</summary>
        public Shape FadeShape
        {
            get { return m_FadeShape; }
            set
            {
                if (value == m_FadeShape)
                    return;
                Shape old = m_FadeShape;
                m_FadeShape = value;
                if (old != null)
                    NotifyIndirectChange(old, Shape.ChangeAffects.RepaintNeeded);
                if (value != null)
                    NotifyIndirectChange(value, Shape.ChangeAffects.RepaintNeeded);
            }
        }
        #endregion

        #region Pixels
        private Bitmap m_Pixels;

        public bool HasPixels => m_Pixels != null;

        /// <summary>The pixel layer of the page (covering Bounds at PIXELSPERMM); null until some pixel drawing is started</summary>
        public Bitmap Pixels => m_Pixels;

        /// <summary>The position in the pixel layer of the point in data coordinates</summary>
        public PointF PixelCoordinate(PointF point)
        {
            return new PointF(point.X * PIXELSPERMM, (point.Y + Size.Height) * PIXELSPERMM);
        }

        /// <summary>
        /// Called before drawing into Pixels, which this creates if needed.  When given a transaction which does not yet hold the page,
        /// the page is recorded in it and the pixels copied, so that the drawing can be undone
        /// </summary>
        public void StartPixelDrawing(Transaction transaction)
        {
            if (transaction != null && !transaction.Contains(this))
            {
                transaction.Edit(this);
                if (m_Pixels != null)
                    m_Pixels = new Bitmap(m_Pixels);
            }
            if (m_Pixels == null)
            {
                m_Pixels = new Bitmap(Math.Max(1, (int)Math.Ceiling(Size.Width * PIXELSPERMM)), Math.Max(1, (int)Math.Ceiling(Size.Height * PIXELSPERMM)), PixelFormat.Format32bppArgb);
                using (Graphics gr = Graphics.FromImage(m_Pixels))
                    gr.Clear(Color.Transparent);
            }
        }

        /// <summary>Removes the pixel layer (the caller records the page in the transaction first)</summary>
        public void DeletePixels()
        {
            m_Pixels = null;
            DiscardThumbnail();
        }

        private void DrawPixels(Canvas gr)
        {
            if (m_Pixels == null)
                return;
            if (gr is NetCanvas net)
                net.Underlying.DrawImage(m_Pixels, Bounds);
            else
                gr.DrawImage(new MemoryImage(m_Pixels), Bounds);
        }
        #endregion

        public void Dispose()
        {
            foreach (Shape shape in m_Shapes)
                shape.Dispose();
            m_Pixels?.Dispose();
        }
    }
}
