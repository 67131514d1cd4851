/*
 * Extension methods on Windows Forms and GDI+ types: button-style check boxes coloured orange when selected, and drawing
 * an image into a rectangle with image attributes.
 */
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;

namespace Splash
{
    public static class GUIExtensions
    {
        /// <summary>Makes a check box (with button appearance) orange when checked, with the hover colour under the mouse</summary>
        public static void OrangeWhenSelected(this CheckBox checkBox)
        {
            checkBox.FlatStyle = FlatStyle.Flat;
            checkBox.FlatAppearance.CheckedBackColor = GUIUtilities.ORANGESELECT;
            checkBox.FlatAppearance.MouseOverBackColor = GUIUtilities.HOVER;
        }

        /// <summary>Draws the whole image into destination using the attributes (which can be null)</summary>
        public static void DrawImage(this Graphics gr, Image image, RectangleF destination, ImageAttributes attributes)
        {
            DrawImage(gr, image, destination, new RectangleF(0, 0, image.Width, image.Height), attributes);
        }

        /// <summary>Draws the source part of the image (in pixels) into destination using the attributes (which can be null)</summary>
        public static void DrawImage(this Graphics gr, Image image, RectangleF destination, RectangleF source, ImageAttributes attributes)
        {
            PointF[] corners = { destination.Location, new PointF(destination.Right, destination.Top), new PointF(destination.Left, destination.Bottom) };
            gr.DrawImage(image, corners, source, GraphicsUnit.Pixel, attributes);
        }

    }
}
