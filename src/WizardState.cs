using System.Drawing;

namespace Splash
{
    /// <summary>
    /// What a wizard is making, shared by its pages; also the way a page changes the frame around it (the image, explanation
    /// and title, whether Next is available) or moves the wizard on or back
    /// </summary>
    public abstract class WizardState
    {
        private Image m_Image;
        private string m_Explain = "";
        private string m_Title = "";
        private bool m_CanContinue = true;
        /// <summary>The form showing the wizard (null until it is displayed)</summary>
        internal frmWizard Form;

        /// <summary>The image shown beside the page</summary>
        public Image Image
        {
            get { return m_Image; }
            set
            {
                m_Image = value;
                Form?.StateChanged();
            }
        }

        /// <summary>The explanation shown below the image</summary>
        public string Explain
        {
            get { return m_Explain; }
            set
            {
                m_Explain = value ?? "";
                Form?.StateChanged();
            }
        }

        public string Title
        {
            get { return m_Title; }
            set
            {
                m_Title = value ?? "";
                Form?.StateChanged();
            }
        }

        /// <summary>False while the page is not ready to be committed (Next is disabled)</summary>
        public bool CanContinue
        {
            get { return m_CanContinue; }
            set
            {
                m_CanContinue = value;
                Form?.StateChanged();
            }
        }

        /// <summary>The page with which the wizard starts</summary>
        public abstract IWizardPage CreateFirstPage();

        /// <summary>Called once the last page has been committed: does what the wizard is for</summary>
        public abstract void Complete();

        /// <summary>Called if the wizard is closed without completing</summary>
        public virtual void Cancelled()
        { }

        /// <summary>Commits the current page and moves to the next, as if the user clicked Next</summary>
        public void TriggerNext() => Form?.MoveNext();

        /// <summary>Goes back to the previous page, as if the user clicked Back</summary>
        public void TriggerPrevious() => Form?.MovePrevious();
    }
}
