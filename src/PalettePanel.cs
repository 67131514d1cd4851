using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Splash
{
    /// <summary>
    /// The contents of a palette, shown docked in the main window or in a floating frmPalette
    /// </summary>
    [ToolboxItem(false)]
    public class PalettePanel : UserControl
    {
        public PalettePanel()
        {
            BackColor = Color.White;
        }

        /// <summary>Shows the values of the selected shapes (or the current values if none is selected)</summary>
        protected internal virtual void ReflectSelection()
        {
        }

        public virtual void SetToolTips(ToolTip tt)
        {
        }

        /// <summary>The palette keeps its designed height, at whatever width it is given</summary>
        public override Size GetPreferredSize(Size proposedSize)
        {
            return new Size(proposedSize.Width, Height);
        }
    }
}
