using System;
using System.Windows.Forms;

namespace Splash
{
    /// <summary>
    /// The functions of the Windows API which the program calls, done through Windows Forms (so that they work wherever the
    /// program runs)
    /// </summary>
    internal static class Windows
    {
        private const int SW_HIDE = 0;

        /// <summary>As the Windows function: hides the window (command 0) or shows it (any other); returns whether it was visible</summary>
        public static bool ShowWindow(IntPtr handle, int command)
        {
            Control control = Control.FromHandle(handle);
            if (control == null)
                return false;
            bool wasVisible = control.Visible;
            control.Visible = command != SW_HIDE;
            return wasVisible;
        }
    }
}
