/*
 * A menu item that draws itself: a background coloured by its checked or hovered state, the image
 * in a square column on the left whose side equals the defined height, the text to the right of
 * that column, and an arrow at the right edge when it has a submenu. The owning menu measures the
 * text through MeasureText and then assigns DefinedSize. DefinedSize fixes both the item's actual
 * size and the layout used when painting.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace Splash
{
    /// <summary>A more generic type of menu item which can be provided with an image and hovering colour</summary>
    internal sealed class CustomMenuItem : ToolStripMenuItem
    {
        private Size m_DefinedSize;
        public CustomMenuItem(string text = null, Image image = null)
        {
            Image = image;
            Text = text;
            Padding = new Padding(2);
        }

        public Size DefinedSize
        {
            get { return m_DefinedSize; }
            set
            {
                m_DefinedSize = value;
                // Size includes the padding, so with the Padding of 2 set in the constructor a
                // defined 216x16 gives 220x20.
                Size = new Size(value.Width + Padding.Horizontal, value.Height + Padding.Vertical);
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            // Checked takes precedence over hover.
            var colour = Checked ? GUIUtilities.ORANGESELECT : Selected ? GUIUtilities.HOVER : Color.White;
            using (Brush b = new SolidBrush(colour))
            {
                e.Graphics.FillRectangle(b, new Rectangle(0, 0, Width, Height));
            }

            if (Image != null)
            {
                // The image box is DefinedSize.Height wide, and CalcDestRect fits the image inside
                // it.
                Rectangle area = new Rectangle(Padding.Left, Padding.Top, m_DefinedSize.Height, Height - Padding.Vertical);
                area = GraphicsUtilities.CalcDestRect(Image.Size, area);
                if (Enabled)
                    e.Graphics.DrawImage(Image, area);
                else
                    e.Graphics.DrawImage(Image, area, GUIUtilities.DrawImageDisableNearGrey);
            }
            if (!String.IsNullOrWhiteSpace(Text))
            {
                // Text starts after the image column whether or not an image is present.
                RectangleF tr = new RectangleF(m_DefinedSize.Height + Padding.Left, Padding.Top, Width - m_DefinedSize.Height - Padding.Horizontal, Height - Padding.Vertical);
                e.Graphics.DrawString(Text, Font, Brushes.Black, tr, GraphicsUtilities.StringFormatCentreLeft);
            }
            if (DropDownItems.Count > 0)
            {
                RectangleF arrow = new Rectangle(Width - m_DefinedSize.Height / 2 - 2, Padding.Top, m_DefinedSize.Height / 2, m_DefinedSize.Height);
                e.Graphics.DrawImage(Checked ? Resources.AM.Next_White_32_64 : Resources.AM.Next_32_64, arrow);
            }
        }

        public override Size GetPreferredSize(Size constrainingSize)
        {
            return new Size(m_DefinedSize.Width + Padding.Horizontal, Math.Max(DefinedSize.Height, 16) + Padding.Vertical);
        }

        public (int width, int maxWidth) MeasureText(Size proposedSize)
        {
            Size originalSize = proposedSize;
            // Measuring on a single line in an effectively unbounded box gives the natural width,
            // which is returned as the item's maximum.
            Size measured = TextRenderer.MeasureText(Text, Font, new Size(10000, 100), TextFormatFlags.SingleLine);
            proposedSize.Height = Math.Max(proposedSize.Height, measured.Height + 1);
            Size size = TextRenderer.MeasureText(Text, Font, new Size(proposedSize.Width, proposedSize.Height));
            // Widens the box by 30% per step while the text still measures taller than the allowed
            // height, stopping at ten times the starting width; for example, 200 becomes 260, then
            // 338, and so on.
            while (size.Height > proposedSize.Height && proposedSize.Width < originalSize.Width * 10)
            {
                proposedSize.Width = (int)(proposedSize.Width * 1.3F);
                size = TextRenderer.MeasureText(Text, Font, new Size(proposedSize.Width, proposedSize.Height));
            }
            return (size.Width, measured.Width);
        }
    }
}
