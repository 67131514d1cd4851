/*
 * Converts a PDF object's drawing into Splash shapes. Raster images are stored once per image
 * object as shared bitmaps in the document and placed by the three corner points given by the
 * current transform. Form XObjects and stencil images lower the conversion quality to Failed
 * instead of being converted here. DoImageOperation records the image name, and RenderImage then
 * uses it for the new shape.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using Splash.PDF.Fonts;
using Splash.PDF.Graphics;
// ReSharper disable once CheckNamespace

namespace Splash.PDF
{
    /// <summary>
    /// Processor that does a complete conversion of a PDF object (path data, text, images, shading) to Splash-space shapes.
    /// </summary>
    internal class SplashificationObjectProcessor : SplashificationProcessor
    {
        private readonly Document m_Document;
        private string m_NextName;
        /// <summary>
        /// Lets a repeated image object reuse the same shared bitmap instead of adding a new one to
        /// the document each time.
        /// </summary>
        private readonly Dictionary<ImageObject, SharedImage> m_Created = new Dictionary<ImageObject, SharedImage>();

        public SplashificationObjectProcessor(PageWithPDF splashPage, Document splashDocument)
        : base(splashPage)
        {
            m_Document = splashDocument;
        }

        protected override void EndExecuteFragment()
        {
            // Don't do anything
        }

        protected override void DoImageOperation(ImageObject stream, string name, bool suppressErrors)
        {
            // Remembered so RenderImage can name the shape. suppressErrors is always passed as
            // false, whatever the caller asked for.
            m_NextName = name;
            base.DoImageOperation(stream, name, false);
        }

        internal override Processor DoFormOperation(FormObject form, string name)
        {
            LimitQuality(PDFFragment.ConversionQualities.Failed);
            return base.DoFormOperation(form, name);
        }

        /// <summary>
        /// Stencil masks produce no shape; they only lower the quality.
        /// </summary>
        protected override void RenderStencilImage(ImageObject stream, Bitmap img, Color outputColour)
        {
            LimitQuality(PDFFragment.ConversionQualities.Failed);
        }

        protected override void RenderImage(ImageObject image, Bitmap img)
        {
            // Add the active transform in 9 o' clock,5 o' clock, noon in that order
            RectangleF unitRect = new RectangleF(0, 1, 1, -1);
            PointF[] points = Geometry.GetThreePoints(unitRect);
            CurrentState.CTM.TransformPoints(points);

            SharedImage share;
            if (m_Created.ContainsKey(image))
                share = m_Created[image];
            else
            {
                MemoryImage pic;
                try
                {
                    pic = new MemoryImage(img);
                }
                catch (System.Runtime.InteropServices.ExternalException)
                {
                    // Unusual pixel format?
                    Bitmap recast = new Bitmap(img.Width, img.Height);
                    using (System.Drawing.Graphics g = System.Drawing.Graphics.FromImage(recast))
                        g.DrawImageUnscaled(img, 0, 0); 
                    pic = new MemoryImage(recast);
                }
                share = m_Document.AddSharedBitmapFromMemoryImage(pic);
                m_Created.Add(image, share);
            }

            ImportedImage imported = new ImportedImage(share, points, m_NextName);
            ResultingShapes.Add(imported);
        }

        protected override void Dispose(bool disposing)
        {
            // Clears the image cache before base disposal, which is skipped when the cache is
            // null.
            ImageCache?.Clear();
            base.Dispose(disposing);
        }
    }
}
