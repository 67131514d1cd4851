using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Splash
{
    /// <summary>
    /// A button showing a colour, which the user clicks to choose another
    /// </summary>
    [DefaultEvent(nameof(UserChanged))]
    public class ColourPicker : Button
    {
        private Color m_Colour = Color.Black;

        /// <summary>Raised when the user has chosen a colour</summary>
        public event EventHandler UserChanged;

        public ColourPicker()
        {
            UseVisualStyleBackColor = false;
            BackColor = m_Colour;
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), Browsable(false)]
        public Color CurrentColour
        {
            get { return m_Colour; }
            set
            {
                m_Colour = value;
                // a button cannot show a transparent background, so the colour is shown opaque
                BackColor = Color.FromArgb(255, value);
            }
        }

        protected override void OnClick(EventArgs e)
        {
            base.OnClick(e);
            using (ColorDialog dlg = new ColorDialog { Color = m_Colour, FullOpen = true })
            {
                if (dlg.ShowDialog(FindForm()) != DialogResult.OK)
                    return;
                CurrentColour = dlg.Color;
            }
            UserChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
