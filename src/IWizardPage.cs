namespace Splash
{
    /// <summary>
    /// A page of a wizard (frmWizard): a control which shows and edits part of the WizardState
    /// </summary>
    public interface IWizardPage
    {
        /// <summary>Shows the page for the state (each time the page becomes the current one)</summary>
        void Display(WizardState state);

        /// <summary>
        /// Writes the page's settings to the state and returns the next page: existingNext if it can be reused (the page
        /// which this returned before, if any).  Null ends the wizard
        /// </summary>
        IWizardPage Commit(IWizardPage existingNext);

        /// <summary>Called before the page is hidden (whether moving forwards or back, or closing)</summary>
        void Hiding();

        /// <summary>True if the wizard is complete once this page is committed</summary>
        bool IsLast { get; }
    }
}
