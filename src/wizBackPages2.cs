/*
 * Wizard page that shows a thumbnail button for each page of the chosen file and lets the user
 * pick which pages to keep. Display builds the buttons from the WizardBackFileState and wires a
 * shared ImageManager, whose render-warning and failure events reveal the two hidden notice
 * tables. Each selection change, from a button or the All/None links, is written back into
 * IncludePages, and UpdateTotals then recounts. UpdateTotals also sets CanContinue, so the wizard
 * can advance only while at least one page is selected. Commit always hands on a wizWorksheetTools
 * page.
 */
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
namespace Splash
{
    [ToolboxItem(false)]
    public partial class wizBackPages2 : UserControl, IWizardPage
    {
        private WizardBackFileState m_State;

        private WizardPageButton.ImageManager m_Manager;
        public const int PAGEPREVIEWSIZE = 128;
        private ButtonPanel pnlPages;
        private FlowLayoutPanel flowPages;
        private Label lblCount;
        private LinkLabel lnkAll;
        private LinkLabel lnkNone;
        private Label lblWarnings;
        private Panel panel1;
        private TableLayoutPanel tableWarning;
        private TableLayoutPanel tablePageFailed;
        private Panel panel2;
        private LinkLabel lnkFailBack;
        private LinkLabel lnkFailReport;
        private LinkLabel lnkWarningSend;
        private Stylist stylist1;

        #region Constructor

        public wizBackPages2()
        {
            InitializeComponent();

            // Replaces the designer's button size, so each button is 144 pixels: the 128-pixel
            // preview plus 16.
            pnlPages.ButtonSize = PAGEPREVIEWSIZE + 16;

            Strings.AutoLink(lnkFailBack);
            Strings.AutoLink(lnkFailReport);
            Strings.AutoLink(lnkWarningSend);
        }

        /// <summary>
        /// base.Dispose sits in finally, so it still runs if disposing the components or the
        /// manager throws.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing) components?.Dispose();
                m_Manager?.Dispose();
            }
            finally
            {
                base.Dispose(disposing);
            }
        }

        #endregion
        #region Methods

        /// <summary>
        /// The cast throws if the wizard passes any state other than WizardBackFileState. A new
        /// manager is created on each call.
        /// </summary>
        public void Display(WizardState state)
        {
            m_State = (WizardBackFileState)state;

            m_State.Image = Resources.AM.PDF_Preview;

            m_Manager = new WizardPageButton.ImageManager(true, false);
            m_Manager.RenderWarningRequired += () =>
            {
                // The table is made visible before UpdateWarningSend runs, because that method
                // reads the visibility of both tables.
                tableWarning.Visible = true;
                UpdateWarningSend();
            };
            m_Manager.FailedWarningRequired += () =>
            {
                tablePageFailed.Visible = true;
                UpdateWarningSend();
            };

            // Only the warning table is set from the state here. The failure table is shown only
            // by the manager's event.
            tableWarning.Visible = m_State.NewPDFWarnings;
            UpdateWarningSend();

            pnlPages.Clear(true);
            // Each button starts from IncludePages[page], so that array needs at least Pages
            // entries.
            for (int page = 0; page < m_State.Pages; page++)
            {
                var button = new WizardPageButton(page, (i) => m_State.GetPageImage(i, System.Threading.CancellationToken.None), m_Manager)
                { Selected = m_State.IncludePages[page] };
                if (m_State.IsNewPDF && m_State.PDFCatalog.PageNumbering != null)
                    button.PageNumberFunction = m_State.PDFCatalog.GetPageNumber;
                button.UserChangedSelected += Button_UserChangedSelected;
                pnlPages.AddExisting(button);
            }

            UpdateTotals();
        }

        private void UpdateWarningSend()
        {
            // The send link appears only while warnings are shown, no failure is shown, and the
            // file is below this byte size.
            lnkWarningSend.Visible = tableWarning.Visible && !tablePageFailed.Visible && Utilities.FileSize(m_State.File) < 18_774_368;
        }

        private void Button_UserChangedSelected(object sender, System.EventArgs e)
        {
            WizardPageButton button = (WizardPageButton)sender;
            m_State.IncludePages[button.PageIndex] = button.Selected;
            UpdateTotals();
        }

        private void UpdateTotals()
        {
            // Example: 3 of 5 buttons selected enables both links and fills %0 with 3 and %1 with
            // 5. With 0 selected, None is disabled and CanContinue is false.
            int selected = pnlPages.Controls.Cast<WizardPageButton>().Count(b => b.Selected);
            lnkNone.Enabled = m_State.CanContinue = (selected > 0);
            lnkAll.Enabled = (selected < pnlPages.Controls.Count);
            lblCount.Text = Strings.Item("WizardBackFile_SelectedPages").Replace("%0", selected.ToString())
                .Replace("%1", pnlPages.Controls.Count.ToString());
        }

        public void Hiding()
        {
            m_Manager?.Dispose();
            m_Manager?.ReleaseAllImages();
        }

        public IWizardPage Commit(IWizardPage existingNext)
        {
            // Reuses the existing next page only when it is already a wizWorksheetTools page.
            if (!(existingNext is wizWorksheetTools)) existingNext = new wizWorksheetTools();
            return existingNext;
        }

        public bool IsLast => false;

        #endregion
        #region Events

        private void lnkAll_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            // Sets the buttons and the state array separately, then recounts once.
            foreach (WizardPageButton button in pnlPages.Controls)
                button.Selected = true;
            for (int i = 0; i < m_State.IncludePages.Length; i++) m_State.IncludePages[i] = true;
            UpdateTotals();
        }

        private void lnkNone_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            foreach (WizardPageButton button in pnlPages.Controls)
                button.Selected = false;
            for (int i = 0; i < m_State.IncludePages.Length; i++) m_State.IncludePages[i] = false;
            UpdateTotals();
        }

        private void lnkFailBack_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            // Marks the new PDF as failed, steps back, pauses 200 ms, then steps forward again, so
            // the wizard passes back through this page.
            m_State.SetNewPDFFailed();
            m_State.TriggerPrevious();
            System.Threading.Thread.Sleep(200);
            m_State.TriggerNext();
        }

        private void lnkFailReport_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            // The file path goes into the report text and is also passed as the last argument.
            frmErrorReport.ProcessErrorReport("PDF render failed, user requests report on file " + m_State.File, "", true, m_State.File);
        }

        private void lnkWarningSend_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            frmErrorReport.ProcessErrorReport("PDF render warnings, user requests report on file " + m_State.File, "", true, m_State.File);
        }

        #endregion
    }
}
