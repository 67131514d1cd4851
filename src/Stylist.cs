using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Splash
{
    /// <summary>
    /// Gives controls the look of the program for the part they play (a heading, a warning...).  The designer code of a form
    /// sets the styles between BeginInit and EndInit, and they are applied at EndInit (over what the designer code set)
    /// </summary>
    public class Stylist : Component, ISupportInitialize
    {
        public enum Styles
        {
            /// <summary>The background and text colours of a form (or page)</summary>
            AutoForm,
            Heading,
            /// <summary>Text smaller than that around it, such as notes</summary>
            Smaller,
            Warning
        }

        private static readonly Color HEADINGBACKGROUND = Color.FromArgb(210, 250, 225);
        private const float HEADINGSIZE = 12;
        private const float SMALLERSCALE = 0.85f;

        private readonly Dictionary<Control, Styles> m_Pending = new Dictionary<Control, Styles>();
        private bool m_Initialising;

        public Stylist()
        { }

        public Stylist(IContainer container)
        {
            container.Add(this);
        }

        public void SetStyle(Control control, Styles style)
        {
            if (m_Initialising)
                m_Pending[control] = style;
            else
                Apply(control, style);
        }

        public void BeginInit()
        {
            m_Initialising = true;
        }

        public void EndInit()
        {
            m_Initialising = false;
            foreach (KeyValuePair<Control, Styles> pair in m_Pending)
                Apply(pair.Key, pair.Value);
            m_Pending.Clear();
        }

        private static void Apply(Control control, Styles style)
        {
            switch (style)
            {
                case Styles.AutoForm:
                    control.BackColor = SystemColors.Control;
                    control.ForeColor = SystemColors.ControlText;
                    break;
                case Styles.Heading:
                    control.BackColor = HEADINGBACKGROUND;
                    control.ForeColor = Color.Black;
                    control.Font = new Font(control.Font.FontFamily, HEADINGSIZE, control.Font.Style);
                    break;
                case Styles.Smaller:
                    control.Font = new Font(control.Font.FontFamily, control.Font.Size * SMALLERSCALE, control.Font.Style);
                    break;
                case Styles.Warning:
                    control.BackColor = Color.LightGoldenrodYellow;
                    control.ForeColor = Color.Red;
                    break;
            }
        }
    }
}
