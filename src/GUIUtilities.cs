/*
 * Helpers for the Windows Forms user interface: the images stored in the resources (named "<resource>_<size><resource2>",
 * e.g. "Verb_24_Undo" or "TOOLIMG_48_PIE", with the size chosen from those available), the colours for selected and
 * hovered items, image attributes for normal and disabled drawing, placing a form beside a shape, finding the focused
 * control, and the adjustments made to each form once it is created.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Resources;
using System.Windows.Forms;

namespace Splash
{
    internal static class GUIUtilities
    {
        public static readonly Color ORANGESELECT = Color.FromArgb(255, 190, 100);
        public static readonly Color HOVER = Color.FromArgb(255, 230, 190);

        /// <summary>The sizes in which images are stored, in the order they are tried after the preferred size</summary>
        private static readonly int[] g_ImageSizes = { 16, 24, 32, 48, 64, 128 };

        internal static ResourceManager RM => Resources.AM.ResourceManager;

        #region Images
        /// <summary>The image "resource_SIZEresource2" in the preferred size if it exists, else the nearest larger, else
        /// the nearest smaller, else "resourceresource2" with no size. The image is not resized, so it may not be the preferred size.
        /// Returns null if there is no such image</summary>
        public static Image VariableSizeImage(string resource, string resource2, int preferredSize)
        {
            if (string.IsNullOrEmpty(resource))
                return null;
            Image image = RM.GetObject(resource + "_" + preferredSize + resource2) as Image;
            for (int index = 0; index < g_ImageSizes.Length && image == null; index++)
            {
                if (g_ImageSizes[index] > preferredSize)
                    image = RM.GetObject(resource + "_" + g_ImageSizes[index] + resource2) as Image;
            }
            for (int index = g_ImageSizes.Length - 1; index >= 0 && image == null; index--)
            {
                if (g_ImageSizes[index] < preferredSize)
                    image = RM.GetObject(resource + "_" + g_ImageSizes[index] + resource2) as Image;
            }
            return image ?? RM.GetObject(resource + resource2) as Image;
        }

        /// <summary>Resource name of the tool image for the shape in the given size, e.g. "TOOLIMG_48_PIE"</summary>
        public static string ShapeImageResourceID(Shape.Shapes shape, int size)
        {
            return "TOOLIMG_" + size + "_" + shape.ToString().ToUpperInvariant();
        }

        /// <summary>Tool image for the shape, in the nearest available size</summary>
        public static Image ShapeImage(Shape.Shapes shape, int size)
        {
            return VariableSizeImage("TOOLIMG", "_" + shape.ToString().ToUpperInvariant(), size);
        }

        /// <summary>Attributes which draw an image unchanged</summary>
        public static readonly ImageAttributes DrawImageNormal = new ImageAttributes();

        /// <summary>Attributes which draw an image as a pale grey, for a disabled item</summary>
        public static readonly ImageAttributes DrawImageDisableNearGrey = CreateDisableNearGrey();

        private static ImageAttributes CreateDisableNearGrey()
        {
            // each colour becomes half its brightness plus a light grey; alpha is kept
            ColorMatrix matrix = new ColorMatrix(new[]
            {
                new[] { .15f, .15f, .15f, 0, 0 },
                new[] { .3f, .3f, .3f, 0, 0 },
                new[] { .05f, .05f, .05f, 0, 0 },
                new[] { 0f, 0, 0, 1, 0 },
                new[] { .4f, .4f, .4f, 0, 1 }
            });
            ImageAttributes attributes = new ImageAttributes();
            attributes.SetColorMatrix(matrix);
            return attributes;
        }
        #endregion

        #region Forms and controls
        /// <summary>Adjusts a newly created form (or control) to the screen: those which do not scale themselves are scaled
        /// from the 96 DPI at which they were designed to the system DPI</summary>
        public static void UIFixes(Control control)
        {
            if (control is ContainerControl container && (container.AutoScaleMode == AutoScaleMode.Font || container.AutoScaleMode == AutoScaleMode.Dpi))
                return;
            if (GraphicsUtilities.SystemDPI != 96)
            {
                float factor = GraphicsUtilities.SystemDPI / 96f;
                control.Scale(new SizeF(factor, factor));
            }
        }

        /// <summary>Places the form beside the given area (in screen coordinates): to the right if it fits on that screen,
        /// else to the left, else at the right edge of the screen</summary>
        public static void PositionNewFormBeside(Form form, Rectangle area)
        {
            Rectangle screen = Screen.FromRectangle(area).WorkingArea;
            int x;
            if (area.Right + form.Width <= screen.Right)
                x = area.Right;
            else if (area.Left - form.Width >= screen.Left)
                x = area.Left - form.Width;
            else
                x = screen.Right - form.Width;
            int y = Math.Max(screen.Top, Math.Min(area.Top, screen.Bottom - form.Height));
            form.StartPosition = FormStartPosition.Manual;
            form.Location = new Point(Math.Max(screen.Left, x), y);
        }

        /// <summary>The control within the active form which has the focus, or null if the program has no active form</summary>
        public static Control GetFocusControl()
        {
            Control control = Form.ActiveForm;
            while (control is ContainerControl container && container.ActiveControl != null)
                control = container.ActiveControl;
            return control;
        }
        #endregion

    }
}
