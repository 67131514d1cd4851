/*
 * Gives the editor one place for calls into Windows Forms and the platform: message, question and
 * input boxes, screen, mouse and drag values, and readable text for shortcut keys built from
 * translated strings. It also reaches from a palette to its floating form, and logs minor errors
 * to the error report and log. In test runs, and for distributor licences when asked, the error
 * helpers throw instead. LogSubErrorOnce keeps a set of messages already logged so each one is
 * reported only once.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
// ReSharper disable LocalizableElement
// PlatformUtilities is currently the principle place that suppresses localization warnings

namespace Splash
{
    public static class PlatformUtilities
    {
        public static void Message(string message)
        {
            // Always uses the translated "App" string as the caption.
            MessageBox.Show(message, Strings.Item("App"));
        }

        /// <summary>
        /// Translates the text before showing it; appropriate only for questions
        /// </summary>
        public static DialogResult QuestionBox(string translateable, MessageBoxButtons buttons)
        {
            // Translates the text before showing it and returns which button was pressed.
            return MessageBox.Show(Strings.Translate(translateable), Strings.Item("App"), buttons);
        }

        // Should use localized buttons if ever needed
        public static string InputBox(string question, string def = "")
        {
            // Passes -1 for both positions, the same values Interaction.InputBox uses when they
            // are omitted. The title is empty, and Cancel returns "", so an empty answer looks the
            // same as Cancel.
            return Microsoft.VisualBasic.Interaction.InputBox(question, "", def, -1, -1);
        }

        /// <summary>
        /// Application.MessageLoop is true only on a thread running a Windows Forms message loop.
        /// </summary>
        public static bool IsUIThread => Application.MessageLoop;

        public static int ApproxScreenWidth => Screen.PrimaryScreen.Bounds.Width;
        public static Size DragSize => SystemInformation.DragSize;

        public static Point ScreenMousePosition => Control.MousePosition;

        private static readonly KeysConverter g_KeyConverter = new KeysConverter();

        public static string KeyDescription(Keys key)
        {
            var builder = new StringBuilder();
            // Modifier text is added in the order Shift, Control, Alt, before the key itself.
            if (((int)key & (int)Keys.Shift) > 0)
                builder.Append(Strings.ItemNoTranslateMode("Key_ShiftModifier"));
            if (((int)key & (int)Keys.Control) > 0)
                builder.Append(Strings.ItemNoTranslateMode("Key_ControlModifier"));
            if (((int)key & (int)Keys.Alt) > 0)
                builder.Append(Strings.ItemNoTranslateMode("Key_AltModifier"));
            // Removes the modifier bits so only the key code is left.
            key &= ~Keys.Shift & ~Keys.Control & ~Keys.Alt;

            // A combination of modifiers only returns "", and the modifier text already built is
            // dropped.
            if ((int)key == 0)
                return "";

            // Keys.D0 to Keys.D9 have the same values as the characters '0' to '9', so Control+D5
            // gives the Control text followed by "5".
            if ((int) key >= '0' && (int) key <= '9')
                builder.Append((char) key);
            else
            {
                // A translation such as "Key_F1" comes first, then KeysConverter's own name for
                // the key.
                var transName = "Key_" + key;
                if (Strings.Exists(transName))
                    builder.Append(Strings.Item(transName));
                else
                    builder.Append(g_KeyConverter.ConvertToString(key));
            }

            return builder.ToString();
        }

        // Provides the short form of common descriptions
        public static string KeyShortDescription(Keys key)
        {
            var builder = new StringBuilder();
            // The short form puts modifiers in the order Shift, Alt, Control, unlike
            // KeyDescription.
            if (((int)key & (int)Keys.Shift) > 0)
                builder.Append(Strings.ItemNoTranslateMode("Key_ShiftModifier_Short"));
            if (((int)key & (int)Keys.Alt) > 0)
                builder.Append(Strings.ItemNoTranslateMode("Key_AltModifier_Short"));
            if (((int)key & (int)Keys.Control) > 0)
                builder.Append(Strings.ItemNoTranslateMode("Key_ControlModifier_Short"));
            key &= ~Keys.Shift & ~Keys.Control & ~Keys.Alt;

            if ((int)key == 0)
                return "";

            if (key >= Keys.D0 && key <= Keys.D9)
                builder.Append((char)key);
            else if (key >= Keys.NumPad0 && key <= Keys.NumPad9)
                builder.Append(((int)key - (int)Keys.NumPad0).ToString());
            else if (key == Keys.Oemcomma)
                builder.Append(",");
            else if (key == Keys.OemPeriod)
                builder.Append(".");
            else if (key == Keys.OemMinus)
                builder.Append("-");
            else
            {
                // Without a translation, the key's enum name is used.
                var transName = "Key_" + key;
                if (Strings.Exists(transName))
                    builder.Append(Strings.Item(transName));
                else
                    builder.Append(key);
            }

            return builder.ToString();
        }

        /// <summary>
        /// Reads the live modifier state, so it reflects whether Control is held at the moment it
        /// is called.
        /// </summary>
        public static bool ControlModifyDrag => (Control.ModifierKeys & Keys.Control) > 0;

        #region Yuck palette UI hook

        // Until UI platform unaware code is complete
        internal static frmPalette Form(this Palette p)
        {
            // The cast throws if FloatingUI holds any other type.
            return (frmPalette)p.FloatingUI;
        }
        internal static void SetForm(this Palette p, frmPalette form)
        {
            p.FloatingUI = form;
        }

        /// <summary>
        /// Yields lazily, so it reads each form's Bounds while the caller enumerates.
        /// </summary>
        internal static IEnumerable<Rectangle> FloatingPaletteCoords()
        {
            foreach (var p in Palette.List.Values)
            {
                var form = p.Form();
                if (form == null || !form.Visible) continue;

                yield return form.Bounds;
            }
        }
        #endregion Yuck palette UI hook

        internal static void LogSubError(Exception ex, bool permanent = false, bool withoutTrace = false, bool withDistributorFire = false, bool withoutAssert = false)
        {
            // In test runs every sub-error is thrown, so tests see it.
            if (Globals.Root.Tests) throw ex;

            // Throws only when the caller asks for it and the licence level is Distributor or
            // higher.
            if (withDistributorFire && Licence.CurrentLevel >= LicenceBlock.Levels.Distributor)
                throw ex;

            var text = withoutTrace ? ex.Message : ex.ToString();
            // Line breaks become " / " so the report gets one line per error, while the log gets
            // the original text.
            frmErrorReport.RecordSubError(text.Replace("\r\n", " / "));
            try
            {
                // Failures while logging are swallowed, and Debug.Fail flags them only in debug
                // builds.
                ILogger log = permanent ? Globals.Root.LogPermanent : Globals.Root.Log;
                log.WriteLine(text);
            }
            catch { Debug.Fail("Standard message issue"); }
        }

        internal static void LogSubError(string message, bool permanent = false, bool withDistributorFire = false, bool withoutAssert = false)
        {
            // The string overload throws and logs the same way as the exception overload, but
            // without trace text.
            if (Globals.Root.Tests) throw new Exception(message);

            if (withDistributorFire && Licence.CurrentLevel >= LicenceBlock.Levels.Distributor)
                throw new Exception(message);
            frmErrorReport.RecordSubError(message);
            try
            {
                if (permanent)
                    Globals.Root.LogPermanent.WriteLine(message);
                else
                    Globals.Root.Log.WriteLine(message);
            }
            catch { Debug.Fail("Standard message issue"); }
        }

        /// <summary>
        /// Holds every message already logged by LogSubErrorOnce for the life of the process, keyed
        /// on exact text.
        /// </summary>
        private static readonly HashSet<string> m_Once = new HashSet<string>();
        // ReSharper disable once UnusedParameter.Global
        internal static void LogSubErrorOnce(string message, bool withoutDebugFail = false)
        {
            // HashSet.Add returns false for a message already seen, which ends the call. Unlike
            // LogSubError, this never throws in tests and always writes to the normal log.
            if (!m_Once.Add(message))
                return;

            frmErrorReport.RecordSubError(message);
            try
            {
                Globals.Root.Log.WriteLine(message);
                Globals.Root.Log.WriteLine("(This message will not repeat if it recurs)");
            }
            catch
            {
                Debug.Fail("Standard message issue");
            }
        }

        public static void EnsureFolder(string folder)
        {
            // Directory.CreateDirectory also creates any missing parent folders.
            if (!System.IO.Directory.Exists(folder))
                System.IO.Directory.CreateDirectory(folder);
        }
    }
}
