using System.Drawing;

namespace Splash
{
    /// <summary>
    /// A wizard which makes a worksheet document: the tools which the pupil may use (wizWorksheetTools) and the options of
    /// the worksheet (wizWorksheetOptions) are written into Document
    /// </summary>
    public abstract class WizardWorksheet : WizardState
    {
        /// <summary>The worksheet being made (its user settings always exist)</summary>
        public Document Document;

        protected WizardWorksheet(Document document)
        {
            Document = document;
            Document.GetCreateUserSettings();
        }
    }

    /// <summary>
    /// The whole worksheet wizard (the WorksheetWizard verb): a new document, printed on A4 or filling the screen
    /// (wizWorksheetStart), then the tools and options
    /// </summary>
    public class WizardWorksheetFull : WizardWorksheet
    {
        /// <summary>True for a printed A4 worksheet; false for one filling the screen</summary>
        public bool A4 = true;

        public WizardWorksheetFull()
            : base(new Document(false))
        {
            Title = Strings.Item("Verb_WorksheetWizard");
        }

        public override IWizardPage CreateFirstPage() => new wizWorksheetStart();

        public override void Complete()
        {
            Page page = Document.Page(0);
            if (A4)
                page.SetSize(Page.A4, 7);
            else
            {
                // a page of the size of the editing area at 100% zoom
                Size area = Globals.WindowsRoot.WindowsEditor.MainView.ClientSize;
                page.SetSize(new SizeF(area.Width * Document.ApproxUnitScale, area.Height * Document.ApproxUnitScale), 0);
            }
            Document.SetDefaultGridAndSnapFromActivity();
            Globals.WindowsRoot.WindowsEditor.DisplayNewDocument(Document);
        }
    }
}
