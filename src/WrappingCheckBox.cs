using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Splash
{
    /// <summary>
    /// A check box whose text wraps onto further lines within the width it is given (when AutoSize, the height follows the text)
    /// </summary>
    [ToolboxItem(false)]
    public class WrappingCheckBox : CheckBox
    {
        /// <summary>Space taken by the box itself, left of the text</summary>
        private const int BOXWIDTH = 20;

        public override Size GetPreferredSize(Size proposedSize)
        {
            int width = proposedSize.Width > BOXWIDTH && proposedSize.Width < int.MaxValue / 2 ? proposedSize.Width : Math.Max(Width, BOXWIDTH + 1);
            Size text = TextRenderer.MeasureText(Text, Font, new Size(width - BOXWIDTH - Padding.Horizontal, int.MaxValue), TextFormatFlags.WordBreak);
            return new Size(width, Math.Max(text.Height, Font.Height) + Padding.Vertical + 4);
        }

        protected override void OnSizeChanged(EventArgs e)
        {
            base.OnSizeChanged(e);
            if (AutoSize && Height != GetPreferredSize(new Size(Width, 0)).Height)
                Height = GetPreferredSize(new Size(Width, 0)).Height;
        }

        protected override void OnTextChanged(EventArgs e)
        {
            base.OnTextChanged(e);
            if (AutoSize)
                Height = GetPreferredSize(new Size(Width, 0)).Height;
        }
    }
}
