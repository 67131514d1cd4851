using System;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace Splash
{
    /// <summary>
    /// A panel of square buttons (of ButtonSize pixels), laid out in rows which wrap at the width of the panel
    /// </summary>
    [ToolboxItem(false)]
    public class ButtonPanel : Panel
    {
        private int m_ButtonSize = 40;
        private const int GAP = 2;

        [DefaultValue(40)]
        public int ButtonSize
        {
            get { return m_ButtonSize; }
            set
            {
                m_ButtonSize = value;
                foreach (Control control in Controls)
                    control.Size = new Size(value, value);
                PerformLayout();
            }
        }

        /// <summary>Adds a button which has already been created (it is resized to ButtonSize)</summary>
        public void AddExisting(Control button)
        {
            button.Size = new Size(m_ButtonSize, m_ButtonSize);
            Controls.Add(button);
        }

        /// <summary>Removes all the buttons</summary>
        /// <param name="dispose">True to dispose the buttons as well</param>
        public void Clear(bool dispose)
        {
            Control[] buttons = Controls.Cast<Control>().ToArray();
            Controls.Clear();
            if (dispose)
                foreach (Control button in buttons)
                    button.Dispose();
        }

        private int ButtonsPerRow(int width) => Math.Max(1, (width - Padding.Horizontal + GAP) / (m_ButtonSize + GAP));

        protected override void OnLayout(LayoutEventArgs levent)
        {
            int perRow = ButtonsPerRow(ClientSize.Width);
            int index = 0;
            foreach (Control button in Controls)
            {
                button.Location = new Point(Padding.Left + index % perRow * (m_ButtonSize + GAP) + AutoScrollPosition.X,
                    Padding.Top + index / perRow * (m_ButtonSize + GAP) + AutoScrollPosition.Y);
                index++;
            }
            base.OnLayout(levent);
        }

        /// <summary>The height needed to show all the buttons at the proposed width</summary>
        public override Size GetPreferredSize(Size proposedSize)
        {
            int width = proposedSize.Width > 0 ? proposedSize.Width : Width;
            int count = Controls.Count;
            int rows = (count + ButtonsPerRow(width) - 1) / ButtonsPerRow(width);
            return new Size(width, Padding.Vertical + Math.Max(0, rows * (m_ButtonSize + GAP) - GAP));
        }
    }
}
