/*
 * Draws a clickable header (an expander image, then the Text) and shows or hides the controls
 * registered through AddLinkedControl. Each click flips Open. Open then sets the Visible flag of
 * every linked control while the parent's layout is suspended. Linked controls are never children
 * of the header, since any added child throws.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Collections.Generic;

namespace Splash
{
    public sealed class ctrSectionHeader : Control
    {
        private const int IMAGEWIDTH = 20;
        private List<Control> m_LinkedControls = new List<Control>();
        private bool m_Open = true;

        public ctrSectionHeader()
        {
            ControlAdded += (s, e) => { throw new InvalidOperationException("Section header should not contain linked controls"); };
            Paint +=ctrSectionHeader_Paint;
            
            Cursor = Cursors.Hand;
            Click += (s, e) => Open = !Open;

            MinimumSize = new Size(50, 22);
        }

        private void ctrSectionHeader_Paint(object sender, PaintEventArgs e)
        {
            // The image box is IMAGEWIDTH wide. With the default height of 22, (22-20)/2 = 1, so
            // Inflate makes it 24 tall, starting at y = -1.
            Rectangle r = new Rectangle(0, 0, IMAGEWIDTH, Height);
            if (Height > IMAGEWIDTH) r.Inflate(0, (Height-IMAGEWIDTH)/2);
            Image img = m_Open ? Resources.AM.ExpanderOpen_24 : Resources.AM.ExpanderClosed_24;

            e.Graphics.DrawImage(img, GraphicsUtilities.CalcDestRect(img.Size, r));
            using (Brush b = new SolidBrush(ForeColor))
                e.Graphics.DrawString(Text, Font, b, new Rectangle(IMAGEWIDTH, 0, Width-IMAGEWIDTH, Height));
        }

        public void AddLinkedControl(Control c)
        {
            m_LinkedControls.Add(c);
            // A control added late takes the header's current state.
            c.Visible = m_Open;
        }

        public IEnumerable<Control> LinkedControls => m_LinkedControls;

        public bool Open
        {
            get { return m_Open; }
            set
            {
                // Reassigning the same value does nothing, so no relayout and no repaint.
                if (m_Open != value)
                {
                    m_Open = value;
                    // Suspending the parent gives one layout pass for all the visibility changes.
                    if (Parent != null)
                        Parent.SuspendLayout();
                    foreach(var c in m_LinkedControls)
                        c.Visible = m_Open;
                    Invalidate();
                    if (Parent != null)
                    {
                        Parent.ResumeLayout();
                        if (!m_Open && Parent is TableLayoutPanel tlayp)
                            ++tlayp.Width; // HACK to force TLP to reset column width properly
                    }
                }
            }
        }


        public override Size GetPreferredSize(Size proposedSize)
        {
            // Width follows the proposed size, but height is always 22.
            return new Size(proposedSize.Width, 22);
        }
    } // ctrSectionHeader
}
