/*
 * Extension methods on Windows Forms and GDI+ types: button-style check boxes coloured orange when selected, and drawing
 * an image into a rectangle with image attributes.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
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
            DrawImageOnto(gr, image, corners, source, attributes);
        }

        /// <summary>Draws the source part of the image (in pixels) onto the parallelogram whose top left, top right and bottom left corners are given,
        /// using the attributes (which can be null).  The corners become the transform of the rectangle overload: libgdiplus ignores the transform
        /// of the graphics in the overload taking points (and draws nothing under a clip after MultiplyTransform), whereas both it and GDI+ honour a transform set whole</summary>
        public static void DrawImageOnto(this Graphics gr, Image image, PointF[] corners, RectangleF source, ImageAttributes attributes)
        {
            Rectangle destination = new Rectangle(0, 0, Math.Max(1, (int)Math.Round(source.Width)), Math.Max(1, (int)Math.Round(source.Height)));
            using (Matrix onto = new Matrix(destination, corners))
            using (Matrix transform = gr.Transform)
            {
                transform.Multiply(onto);
                if (!transform.IsInvertible)
                    return;
                GraphicsState state = gr.Save();
                gr.Transform = transform;
                gr.DrawImage(image, destination, source.X, source.Y, source.Width, source.Height, GraphicsUnit.Pixel, attributes);
                gr.Restore(state);
            }
        }

    }
}
