/*
 * Gives every item of the drop-down one shared width and height, recomputed each time the menu
 * opens. SizeItems measures all items' images and text, stores the common width, and assigns it
 * with the row height to each item's DefinedSize. GetPreferredSize then reports that width so the
 * drop-down matches its items.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace Splash
{
    /// <summary>A drop-down menu which can be provided with a consistent width and item height</summary>
    [ToolboxItem(false)]
    internal class CustomMenu : ToolStripDropDownMenu
    {
        private int m_intMeasuredWidth = 50;            // Also in code..

        public CustomMenu()
        {
            Cursor = Cursors.Hand;
            Opening += delegate (object s, CancelEventArgs e) { SizeItems(); };
        }

        internal void SizeItems()
        {
            Size maxIconSize = new Size(16, 16);
            // Every item must be a CustomMenuItem, since each loop casts it.
            foreach (CustomMenuItem i in Items)
            {
                Size size = i.Image?.Size ?? Size.Empty;
                maxIconSize.Width = Math.Max(maxIconSize.Width, size.Width);
                maxIconSize.Height = Math.Max(maxIconSize.Height, size.Height);
            }
            // Row height is the tallest icon, clamped to the range 16 to 40.
            int height = Math.Min(40, Math.Max(maxIconSize.Height, 16));
            int width = 0;
            int maxTextWidth = 0;
            Size text = new Size(Math.Max(height * 5, 200), 24);                // 200 is used in code..
            foreach (CustomMenuItem i in Items)
            {
                var (w, maxW) = i.MeasureText(text);
                width = Math.Max(w, width);
                maxTextWidth = Math.Max(maxW, maxTextWidth);
            }
            // For example, with row height 16, wrapped widths 150 and 180 and single-line widths
            // 120 and 300: max(180,200)=200, then min(200,300)=200, plus 16 for the icon column
            // gives 216.
            m_intMeasuredWidth = Math.Min(Math.Max(width, text.Width), maxTextWidth) + height;
            foreach (CustomMenuItem i in Items)
                i.DefinedSize = new Size(m_intMeasuredWidth, height);
        }

        public void DoShow(Control reference, Point relative)
        {
            Point at = reference.PointToScreen(relative);
            Show(reference, relative);
        }

        public int Count => Items.Count;
        public CustomMenuItem Add(string text, Image image = null)
        {
            CustomMenuItem newItem = new CustomMenuItem(text, image);
            Items.Add(newItem);
            return newItem;
        }

        public override Size GetPreferredSize(Size proposedSize)
        {
            return new Size(m_intMeasuredWidth, base.GetPreferredSize(proposedSize).Height);
        }
    }
}
