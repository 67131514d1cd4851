using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Text;
using System.Threading;
using System.Windows.Forms;

namespace Splash
{
    /// <summary>
    /// Reports errors: unexpected errors are logged (with the recent events and minor errors) and shown to the user, and a
    /// report is written to the Errors folder of the shared folder
    /// </summary>
    internal class frmErrorReport : FormX
    {
        private const int MAXIMUMSUBERRORS = 20;
        private static readonly Queue<string> g_SubErrors = new Queue<string>();

        /// <summary>Records a minor error, which is included in any later error report</summary>
        public static void RecordSubError(string message)
        {
            lock (g_SubErrors)
            {
                g_SubErrors.Enqueue(DateTime.Now.ToString("HH:mm:ss") + " " + message);
                while (g_SubErrors.Count > MAXIMUMSUBERRORS)
                    g_SubErrors.Dequeue();
            }
        }

        public static void UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            ProcessErrorReport("Unhandled exception", e.ExceptionObject?.ToString() ?? "", false, "");
        }

        public static void ThreadException(object sender, ThreadExceptionEventArgs e)
        {
            ProcessErrorReport(e.Exception.Message, e.Exception.ToString(), false, "");
        }

        /// <summary>Writes the report to the log and a report file, and shows it to the user</summary>
        /// <param name="userRequested">True if the user asked to send the report (rather than it being caused by an error)</param>
        /// <param name="attachFile">A file which the report concerns (empty if none)</param>
        public static void ProcessErrorReport(string message, string details, bool userRequested, string attachFile)
        {
            string report = CreateReport(message, details, attachFile);
            try
            {
                Globals.Root?.LogPermanent.WriteLine("Error report: " + message);
                Globals.Root?.Log.WriteLine(report);
                if (Globals.Root != null)
                {
                    string folder = Path.Combine(Globals.Root.SharedFolder, "Errors");
                    PlatformUtilities.EnsureFolder(folder);
                    File.WriteAllText(Path.Combine(folder, "Error_" + DateTime.Now.ToString("yyyyMMdd_HHmmss_fff") + ".txt"), report);
                }
            }
            catch (IOException)
            { }
            if (Globals.Root?.Tests == true)
                return;
            using (frmErrorReport form = new frmErrorReport(message, report, userRequested))
                form.ShowDialog();
        }

        private static string CreateReport(string message, string details, string attachFile)
        {
            StringBuilder report = new StringBuilder();
            report.AppendLine(message);
            report.AppendLine("Version: " + SoftwareVersion.VersionString);
            if (!string.IsNullOrEmpty(Globals.Operation.Current))
                report.AppendLine("Operation: " + Globals.Operation.Current);
            if (!string.IsNullOrEmpty(attachFile))
                report.AppendLine("File: " + attachFile);
            if (!string.IsNullOrEmpty(details))
                report.AppendLine(details);
            report.AppendLine("Recent events:");
            foreach (string text in Globals.RecentEvents)
                report.AppendLine("  " + text);
            lock (g_SubErrors)
            {
                if (g_SubErrors.Count > 0)
                    report.AppendLine("Minor errors:");
                foreach (string text in g_SubErrors)
                    report.AppendLine("  " + text);
            }
            return report.ToString();
        }

        private frmErrorReport(string message, string report, bool userRequested)
        {
            Text = userRequested ? "[Error_Report]" : "[Error_Title]";
            ClientSize = new Size(520, 360);
            StartPosition = FormStartPosition.CenterScreen;
            Button btnOK = new Button { Text = "[OK]", DialogResult = DialogResult.OK, Dock = DockStyle.Bottom };
            TextBox txtReport = new TextBox { Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Both, Dock = DockStyle.Fill, Text = report.Replace("\r\n", "\n").Replace("\n", "\r\n") };
            Label lblMessage = new Label { Text = message, Dock = DockStyle.Top, Height = 40 };
            Controls.Add(txtReport);
            Controls.Add(lblMessage);
            Controls.Add(btnOK);
            AcceptButton = btnOK;
            InitialiseX();
            lblMessage.Text = message;
        }
    }
}
