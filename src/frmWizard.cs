/*
 * Runs a wizard driven by a WizardState: the state supplies the first page and the frame's image,
 * explanation, title and whether Next is allowed. Next calls the page's Commit, passing the page
 * that followed it last time; the page is then pushed on a back stack, and Back pops it. Closing
 * the form in any way other than committing the last page tells the state it was cancelled, and
 * pages kept for Back or reuse are disposed when the form closes.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace Splash
{
    /// <summary>
    /// Shows a wizard: its pages (IWizardPage) one at a time, with an image and explanation beside them and Back, Next (or
    /// Finish) and Cancel below.  When the last page is committed the state completes the wizard
    /// </summary>
    internal class frmWizard : FormX
    {
        internal readonly Button btnBack = new Button { Text = "[Wizard_Back]", Name = "btnBack", AutoSize = true };
        internal readonly Button btnNext = new Button { Text = "[Wizard_Next]", Name = "btnNext", AutoSize = true };
        internal readonly Button btnCancel = new Button { Text = "[Cancel]", DialogResult = DialogResult.Cancel, Name = "btnCancel", AutoSize = true };
        private readonly PictureBox pctImage = new PictureBox { Dock = DockStyle.Top, Height = 160, SizeMode = PictureBoxSizeMode.Zoom };
        private readonly Label lblExplain = new Label { Dock = DockStyle.Fill };
        private readonly Label lblTitle = new Label { Dock = DockStyle.Top, AutoSize = false, Height = 28, Font = new Font("Microsoft Sans Serif", 12F, FontStyle.Bold) };
        private readonly Panel pnlPage = new Panel { Dock = DockStyle.Fill, Name = "pnlPage" };

        /// <summary>
        /// Shared with the pages; it holds this form in Form while the form is open, and
        /// OnFormClosed clears that.
        /// </summary>
        private readonly WizardState m_State;
        /// <summary>The page shown</summary>
        private IWizardPage m_Page;
        /// <summary>The pages before this one, the most recent on top</summary>
        private readonly Stack<IWizardPage> m_Previous = new Stack<IWizardPage>();
        /// <summary>The page which followed each page when it was last committed (which it may reuse)</summary>
        private readonly Dictionary<IWizardPage, IWizardPage> m_Next = new Dictionary<IWizardPage, IWizardPage>();
        /// <summary>
        /// Set only when the last page is committed; OnFormClosed uses it to decide whether to tell
        /// the state it was cancelled.
        /// </summary>
        private bool m_Completed;

        public frmWizard(WizardState state)
        {
            m_State = state;
            Text = Strings.Item("Wizard");
            Size = new Size(820, 560);
            MinimizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterScreen;

            Panel side = new Panel { Dock = DockStyle.Left, Width = 190, Padding = new Padding(8), BackColor = Color.White };
            side.Controls.Add(lblExplain);
            side.Controls.Add(pctImage);
            FlowLayoutPanel buttons = new FlowLayoutPanel { FlowDirection = FlowDirection.RightToLeft, AutoSize = true, Dock = DockStyle.Bottom, Padding = new Padding(4) };
            buttons.Controls.Add(btnCancel);
            buttons.Controls.Add(btnNext);
            buttons.Controls.Add(btnBack);
            pnlPage.Padding = new Padding(8);
            // WinForms docks the last-added control first, so the buttons take the bottom, the
            // side panel the left, the title the top of what remains and the page fills the rest.
            Controls.Add(pnlPage);
            Controls.Add(lblTitle);
            Controls.Add(side);
            Controls.Add(buttons);
            CancelButton = btnCancel;
            Strings.Translate(this);

            btnNext.Click += (s, e) => MoveNext();
            btnBack.Click += (s, e) => MovePrevious();

            // Set before the first page is created and displayed, so that page can already reach
            // the form through the state.
            m_State.Form = this;
            ShowPage(m_State.CreateFirstPage());
        }

        /// <summary>Shows the wizard for the state, which is completed if the user finishes it; false if cancelled</summary>
        public static bool Display(WizardState state)
        {
            using (frmWizard form = new frmWizard(state))
                return form.ShowModalX();
        }

        private void ShowPage(IWizardPage page)
        {
            m_Page = page;
            // Each page must be a Control; the cast throws otherwise.
            Control control = (Control)page;
            control.Dock = DockStyle.Fill;
            // Clearing removes the old page without disposing it, so it stays usable through
            // m_Previous or m_Next.
            pnlPage.Controls.Clear();
            pnlPage.Controls.Add(control);
            Strings.Translate(control);
            // Reset before Display, so a page that never sets CanContinue leaves Next enabled.
            m_State.CanContinue = true;
            page.Display(m_State);
            StateChanged();
        }

        /// <summary>Updates the frame from the state</summary>
        internal void StateChanged()
        {
            pctImage.Image = m_State.Image;
            lblExplain.Text = m_State.Explain;
            lblTitle.Text = m_State.Title;
            btnBack.Enabled = m_Previous.Count > 0;
            btnNext.Enabled = m_State.CanContinue;
            btnNext.Text = Strings.Item(m_Page != null && m_Page.IsLast ? "Wizard_Finish" : "Wizard_Next");
        }

        internal void MoveNext()
        {
            if (m_Page == null || !m_State.CanContinue)
                return;
            // existing is null the first time a page is committed; after Back it is the page shown
            // next last time, which Commit may return to keep its contents.
            m_Next.TryGetValue(m_Page, out IWizardPage existing);
            IWizardPage next = m_Page.Commit(existing);
            // The last page ends the wizard as completed whatever Commit returns; a null from any
            // other page ends it as cancelled.
            if (m_Page.IsLast || next == null)
            {
                m_Page.Hiding();
                m_Completed = m_Page.IsLast;
                // Cleared so OnFormClosed does not call Hiding on this page a second time.
                m_Page = null;
                if (m_Completed)
                    m_State.Complete();
                DialogResult = m_Completed ? DialogResult.OK : DialogResult.Cancel;
                return;
            }
            // A page that Commit replaced with a different one is removed from m_Next below, so it
            // is disposed here.
            if (existing != null && existing != next)
                ((Control)existing).Dispose();
            m_Next[m_Page] = next;
            m_Page.Hiding();
            // Pushed before ShowPage, so StateChanged enables Back for the new page.
            m_Previous.Push(m_Page);
            ShowPage(next);
        }

        internal void MovePrevious()
        {
            if (m_Previous.Count == 0)
                return;
            // The page being left is hidden but not disposed; it stays in m_Next for the popped
            // page, so Next can reuse it.
            m_Page.Hiding();
            ShowPage(m_Previous.Pop());
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            if (!m_Completed)
            {
                m_Page?.Hiding();
                m_State.Cancelled();
            }
            m_State.Form = null;
            // the pages not currently shown are not among the controls of the form, so are disposed here
            foreach (Control page in m_Previous.Concat(m_Next.Values).Distinct().Cast<Control>().Where(page => page != m_Page))
                page.Dispose();
            base.OnFormClosed(e);
        }
    }
}
