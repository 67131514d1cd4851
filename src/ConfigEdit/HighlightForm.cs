/*
 * A borderless, light-green overlay that stays out of the taskbar and cannot be selected. Its
 * opacity can be read and set as an integer percentage. It hides itself when Complete is called,
 * or when clicked if that option was given.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Splash.ConfigEdit
{
    public sealed class HighlightForm : Form, ILinearAnimated, IAnimationNotifyComplete
    {
        public HighlightForm(bool hideOnClick, double opacity)
        {
            FormBorderStyle = FormBorderStyle.None;
            ShowInTaskbar = false;
            ControlBox = false;
            BackColor = Color.LightGreen;
            SetStyle(ControlStyles.Selectable, false);
            Opacity = opacity;
            StartPosition = FormStartPosition.Manual;
            if (hideOnClick)
                Click += delegate { Hide(); };
        }

        public void Display()
        {
            Windows.ShowWindow(Handle, 4);
        }

        public void Complete()
        {
            Hide();
        }

        public int VariableValue
        {
            get
            {
                // The cast truncates toward zero, so an opacity of 0.505 reads as 50.
                return (int)(Opacity * 100.0);
            }

            set
            {
                // This is the inverse of the getter: a value of 50 gives an opacity of 0.5.
                Opacity = value / 100f;
            }
        }

        [System.Diagnostics.DebuggerStepThrough]
        protected override void WndProc(ref Message m)
        {
            // These two window messages get a result of 3 and never reach the base handler.
            if (m.Msg == 33 | m.Msg == 6)
            {
                m.Result = new IntPtr(3);
                return;
            }

            base.WndProc(ref m);
        }
    }
}
