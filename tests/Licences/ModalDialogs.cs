using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace Splash.Tests
{
    /// <summary>Answers the modal dialogs which an action opens, through their own controls</summary>
    internal static class ModalDialogs
    {
        /// <summary>
        /// Does the action; while it runs, the topmost modal dialog is passed to answer (repeatedly, until closed; a dialog
        /// which the answer opens is answered in turn; a failure within the answer fails the test).  Any dialog still open after 20 seconds is closed, failing the test
        /// rather than leaving it waiting
        /// </summary>
        public static void Answer(System.Action open, Action<Form> answer)
        {
            DateTime limit = DateTime.Now.AddSeconds(20);
            bool timedOut = false;
            Exception failure = null;
            HashSet<Form> answering = new HashSet<Form>();
            using (Timer timer = new Timer { Interval = 50 })
            {
                timer.Tick += (s, e) =>
                {
                    Form form = Application.OpenForms.Cast<Form>().LastOrDefault(candidate => candidate.Visible && candidate.Modal);
                    if (form == null || answering.Contains(form))
                        return;
                    if (DateTime.Now > limit)
                    {
                        timedOut = true;
                        form.Dispose();
                        return;
                    }
                    // answered from the dialog's own message loop, so that this timer can answer a dialog which the answer opens
                    answering.Add(form);
                    form.BeginInvoke(new System.Action(() =>
                    {
                        try
                        {
                            answer(form);
                        }
                        catch (Exception ex)
                        {
                            failure = failure ?? ex;
                            form.Dispose();
                        }
                        answering.Remove(form);
                    }));
                };
                timer.Start();
                open();
            }
            if (failure != null)
                throw failure;
            Assert.False(timedOut, "A dialog was left open");
        }

        /// <summary>The text of a message box</summary>
        public static string MessageText(Form box) => (string)box.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance)?.GetValue(box) ?? box.Text;

        public static T Find<T>(Control container, string name) where T : Control => (T)container.Controls.Find(name, true).Single();

        public static void Click(Control container, string text) => AllControls(container).OfType<Button>().First(button => button.Text.Replace("&", "") == text).PerformClick();

        /// <summary>Chooses the file in a file dialog (open or save)</summary>
        public static void ChooseFile(Form dialog, string file)
        {
            AllControls(dialog).OfType<ComboBox>().First(combo => combo.DropDownStyle == ComboBoxStyle.DropDown).Text = file;
            Click(dialog, AllControls(dialog).OfType<Button>().Any(button => button.Text.Replace("&", "") == "Open") ? "Open" : "Save");
        }

        private static IEnumerable<Control> AllControls(Control container) => container.Controls.Cast<Control>().SelectMany(control => new[] { control }.Concat(AllControls(control)));
    }
}
