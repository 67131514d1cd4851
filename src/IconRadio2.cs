using System;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace Splash
{
    /// <summary>
    /// An image which the user clicks to select it.  As a radio button (the default) selecting it clears the other IconRadio2
    /// controls in the same container; with Toggle set each click turns it on or off on its own
    /// </summary>
    [ToolboxItem(false)]
    public class IconRadio2 : Control
    {
        private Image m_Image;
        private string m_ImageName = "";
        private bool m_Selected;

        public IconRadio2()
        {
            SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw | ControlStyles.UserPaint | ControlStyles.SupportsTransparentBackColor, true);
        }

        /// <summary>True if each click turns this on or off (rather than selecting it as one of a group)</summary>
        [DefaultValue(false)]
        public bool Toggle { get; set; }

        public Image Image
        {
            get { return m_Image; }
            set
            {
                m_Image = value;
                Invalidate();
            }
        }

        /// <summary>The resource name of the image (see GUIUtilities.VariableSizeImage); empty if Image is set directly</summary>
        [DefaultValue("")]
        public string ImageName
        {
            get { return m_ImageName; }
            set
            {
                m_ImageName = value ?? "";
                if (m_ImageName != "")
                    Image = GUIUtilities.VariableSizeImage(m_ImageName, "", Math.Min(Width, Height));
            }
        }

        [DefaultValue(false)]
        public bool Selected
        {
            get { return m_Selected; }
            set
            {
                if (m_Selected == value)
                    return;
                m_Selected = value;
                if (value && !Toggle && Parent != null)
                    foreach (IconRadio2 other in Parent.Controls.OfType<IconRadio2>().Where(other => other != this && !other.Toggle))
                        other.Selected = false;
                Invalidate();
            }
        }

        protected override void OnClick(EventArgs e)
        {
            base.OnClick(e);
            Selected = !Toggle || !Selected;
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            Rectangle area = ClientRectangle;
            area.Inflate(-1, -1);
            if (m_Selected)
            {
                using (SolidBrush fill = new SolidBrush(Color.FromArgb(80, SystemColors.Highlight)))
                    e.Graphics.FillRectangle(fill, area);
                using (Pen border = new Pen(SystemColors.Highlight, 2))
                    e.Graphics.DrawRectangle(border, area);
            }
            if (m_Image != null)
            {
                area.Inflate(-4, -4);
                e.Graphics.DrawImage(m_Image, GraphicsUtilities.CalcDestRect(m_Image.Size, area));
            }
        }
    }
}
