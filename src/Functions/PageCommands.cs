using System.Linq;

namespace Splash.Functions
{
    /// <summary>
    /// Removes every shape from the current page
    /// </summary>
    internal class PageClear : Verb
    {
        public override void Trigger(ClickPosition.Sources source, EditableView pnlView, Transaction transaction)
        {
            Action.CurrentPage.Clear(transaction);
            pnlView.InvalidateAll(InvalidationBuffer.All);
        }

        public override bool IsApplicable2(EditableView pnlView)
        {
            return !Action.CurrentPage.IsEmpty && !Globals.Root.Protect && !Action.CurrentDocument.IsPaletteWithin;
        }
    }

    /// <summary>
    /// Lets the user choose the paper of the current page (plain, square, graph, isometric...), its spacing and whether the grid shows
    /// </summary>
    internal class EditPaper : Verb
    {
        public override void Trigger(ClickPosition.Sources source, EditableView pnlView, Transaction transaction)
        {
            if (!frmPaper.Display(Action.CurrentPage, transaction))
                return;
            Action.CurrentPage.NotifySettingsChanged(Shape.EnvironmentChanges.Paper);
            pnlView.InvalidateAll(InvalidationBuffer.All);
        }

        public override bool IsApplicable2(EditableView pnlView)
        {
            return !Globals.Root.Protect && !Action.CurrentDocument.IsPaletteWithin;
        }

        public override bool MightOpenModalDialog => true;
    }
}
