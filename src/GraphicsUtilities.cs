/*
 * Drawing helpers shared by the shapes and the UI: the screen resolution and the size of a millimetre in page units,
 * fitting an image into an area while keeping its aspect ratio, image attributes for translucent drawing, the string
 * formats used for drawing and measuring text, and the extra widths drawn for shadows and highlights.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;

namespace Splash
{
    public static class GraphicsUtilities
    {
        /// <summary>Distance by which shadows are offset, right and down</summary>
        public const float SHADOWXOFFSET = 1;
        /// <summary>Extra line width drawn for a shadow</summary>
        public const float SHADOWEXTRAWIDTH = 1;
        /// <summary>Width of the line drawn to highlight a shape</summary>
        public const float HIGHLIGHTEXTRAWIDTH = 1;

        private static int g_SystemDPI;

        /// <summary>Resolution of the screen in pixels per inch</summary>
        public static int SystemDPI
        {
            get
            {
                if (g_SystemDPI == 0)
                {
                    using (Control control = new Control())
                    using (Graphics gr = control.CreateGraphics())
                        g_SystemDPI = (int)gr.DpiX;
                }
                return g_SystemDPI;
            }
        }

        /// <summary>Size of one millimetre in page units for the current document (set when the document changes)</summary>
        public static float MillimetreSize = 1;

        /// <summary>Largest size with the proportions of imageSize which fits within area</summary>
        public static Size CalcDestSize(Size imageSize, Size area)
        {
            if (imageSize.Width <= 0 || imageSize.Height <= 0)
                return area;
            if ((float)imageSize.Width / imageSize.Height > (float)area.Width / area.Height)
                return new Size(area.Width, area.Width * imageSize.Height / imageSize.Width);
            return new Size(area.Height * imageSize.Width / imageSize.Height, area.Height);
        }

        /// <summary>Rectangle centred within area in which an image of imageSize can be drawn without distortion</summary>
        public static Rectangle CalcDestRect(Size imageSize, Rectangle area)
        {
            Size size = CalcDestSize(imageSize, area.Size);
            return new Rectangle(area.X + (area.Width - size.Width) / 2, area.Y + (area.Height - size.Height) / 2, size.Width, size.Height);
        }

        /// <summary>Attributes which draw an image with the given opacity (0-255)</summary>
        public static ImageAttributes GetImageAttrForAlpha(int alpha)
        {
            ColorMatrix matrix = new ColorMatrix { Matrix33 = alpha / 255f };
            ImageAttributes attributes = new ImageAttributes();
            attributes.SetColorMatrix(matrix);
            return attributes;
        }

        #region String formats
        public static readonly StringFormat StringFormatTopCentre = new StringFormat { Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Near };
        public static readonly StringFormat StringFormatTopRight = new StringFormat { Alignment = StringAlignment.Far, LineAlignment = StringAlignment.Near };
        public static readonly StringFormat StringFormatCentreCentre = new StringFormat { Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Center };
        public static readonly StringFormat StringFormatCentreLeft = new StringFormat { Alignment = StringAlignment.Near, LineAlignment = StringAlignment.Center };
        public static readonly StringFormat StringFormatCentreLeftNoWrap = new StringFormat(StringFormatFlags.NoWrap) { Alignment = StringAlignment.Near, LineAlignment = StringAlignment.Center };
        public static readonly StringFormat StringFormatCentreRight = new StringFormat { Alignment = StringAlignment.Far, LineAlignment = StringAlignment.Center };

        /// <summary>Measures a single line of text, including trailing spaces</summary>
        public static readonly StringFormat StringFormatMeasureLine = new StringFormat(StringFormatFlags.NoWrap | StringFormatFlags.MeasureTrailingSpaces);

        /// <summary>Places text with no padding, so that character positions can be found within it (used both to draw and to measure)</summary>
        public static readonly StringFormat StringFormatFindCharacter = CreateTypographic(StringFormatFlags.NoWrap | StringFormatFlags.MeasureTrailingSpaces);

        /// <summary>Measures text with no padding around it</summary>
        public static readonly StringFormat StringFormatMeasureBetter = CreateTypographic(0);

        private static StringFormat CreateTypographic(StringFormatFlags flags)
        {
            StringFormat format = (StringFormat)StringFormat.GenericTypographic.Clone();
            format.FormatFlags |= flags;
            return format;
        }
        #endregion

    }
}
