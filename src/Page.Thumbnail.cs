using System;
using System.Drawing;

namespace Splash
{
    public partial class Page
    {
        /// <summary>The small image of the page, if made (see EnsureThumbnail); null if not</summary>
        public MemoryImage Thumbnail => m_Thumbnail;

        /// <summary>Makes the thumbnail of the page, unless it already has one</summary>
        /// <param name="size">The size in pixels of the longer side</param>
        /// <param name="redraw">True to draw it again even if there is one</param>
        public void EnsureThumbnail(int size, float approxUnitScale, bool redraw)
        {
            if (m_Thumbnail == null || redraw)
                m_Thumbnail = GenerateThumbnail2(size, approxUnitScale, (int)GraphicsUtilities.SystemDPI);
        }

        /// <summary>An image of the whole page whose longer side is the given size in pixels (recorded as the given resolution)</summary>
        /// <param name="approxUnitScale">The document's millimetres per pixel at 100% (not needed at thumbnail sizes)</param>
        public MemoryImage GenerateThumbnail2(int size, float approxUnitScale, int dpi)
        {
            float pixelsPerMM = size / Math.Max(PhysicalSize.Width, PhysicalSize.Height);
            using (Bitmap image = new Bitmap(Math.Max(1, (int)(PhysicalSize.Width * pixelsPerMM)), Math.Max(1, (int)(PhysicalSize.Height * pixelsPerMM))))
            {
                image.SetResolution(dpi, dpi);
                using (Graphics gr = Graphics.FromImage(image))
                {
                    gr.Clear(Color.White);
                    DrawPage(gr, pixelsPerMM, null);
                }
                return new MemoryImage(image);
            }
        }

        /// <summary>The name of the size of the page: A4 (portrait or landscape), else the dimensions in mm</summary>
        public string SizeName
        {
            get
            {
                if (PhysicalSize == A4)
                    return "A4";
                if (PhysicalSize == new SizeF(A4.Height, A4.Width))
                    return "A4 " + Strings.Item("Landscape");
                return PhysicalSize.Width.ToString("0") + " x " + PhysicalSize.Height.ToString("0") + " mm";
            }
        }
    }
}
