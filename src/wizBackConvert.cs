using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Splash
{
    /// <summary>
    /// Wizard page shown while the pages of the file are converted to images (WizardBackFileState.Conversion); it moves on by
    /// itself once the conversion has finished
    /// </summary>
    [ToolboxItem(false)]
    public class wizBackConvert : UserControl, IWizardPage
    {
        private readonly ProgressBar prgPages = new ProgressBar { Dock = DockStyle.Top, Height = 24 };
        private readonly Timer tmrProgress = new Timer { Interval = 100 };
        private WizardBackFileState m_State;
        /// <summary>True if the conversion was still running when the page was shown (the page moves on when it finishes)</summary>
        private bool m_Running;

        public wizBackConvert()
        {
            Font = new Font("Microsoft Sans Serif", 10F, FontStyle.Regular, GraphicsUnit.Point, 0);
            Controls.Add(prgPages);
            Controls.Add(new Label { Text = Strings.Item("WizardBackFile_Converting"), Dock = DockStyle.Top, AutoSize = true });
            tmrProgress.Tick += tmrProgress_Tick;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                tmrProgress.Dispose();
            base.Dispose(disposing);
        }

        public void Display(WizardState state)
        {
            m_State = (WizardBackFileState)state;
            m_State.Image = Resources.AM.Wizard_Back_Start;
            m_Running = m_State.Conversion?.IsCompleted == false;
            m_State.CanContinue = !m_Running;
            prgPages.Maximum = Math.Max(1, m_State.Pages);
            tmrProgress.Enabled = true;
        }

        /// <summary>Watches the conversion while the page is visible</summary>
        public void wizBackConvert_VisibleChanged(object sender, EventArgs e)
        {
            tmrProgress.Enabled = Visible;
        }

        private void tmrProgress_Tick(object sender, EventArgs e)
        {
            if (m_State?.Conversion == null)
                return;
            prgPages.Value = Math.Min(prgPages.Maximum, m_State.ConvertedPages);
            if (!m_State.Conversion.IsCompleted)
                return;
            tmrProgress.Enabled = false;
            m_State.CanContinue = true;
            if (m_Running)
                m_State.TriggerNext();
            m_Running = false;
        }

        public IWizardPage Commit(IWizardPage existingNext) => m_State.GetPostConversionPage(existingNext);

        public void Hiding()
        {
            tmrProgress.Enabled = false;
        }

        public bool IsLast => false;
    }
}
