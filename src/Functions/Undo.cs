/*
 * Undo and Redo move transactions between the current document's UndoTransactions and
 * RedoTransactions lists, applying each transaction's Undo as it moves and then repainting the
 * view and applying the editor's indirect effects. Undo takes the newest entry, or with F10Only
 * the newest flagged F10Screen, and restores the document's Changed flag to what it was when that
 * transaction began. Redo always takes the newest redo entry and marks the document changed.
 * Delete removes the selection inside the supplied transaction.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Splash.Functions;
using System.Linq;

namespace Splash.Functions
{
    class Undo: Verb
    {
        public bool F10Only;

        public override void Trigger(ClickPosition.Sources source, EditableView pnlView, Transaction transaction)
        {
            // A shape still being drawn is concluded first, and in that case concluding it is the
            // whole effect; no stored transaction is undone.
            bool editingShape = pnlView.OngoingShape != null;
            pnlView.ConcludeOngoing(false);
            if (editingShape) return;
            // With F10Only set, only F10Screen transactions count, so newer unflagged transactions
            // are passed over and left in place.
            if (Action.CurrentDocument.UndoTransactions.Count(Affects) == 0) return;
            Action.CurrentPage.DeselectAll();
            Transaction transactionToUndo = Action.CurrentDocument.UndoTransactions.Last(Affects);
            Action.CurrentDocument.UndoTransactions.Remove(transactionToUndo);
            transactionToUndo.Undo();
            pnlView.InvalidateAll(InvalidationBuffer.All);
            Action.CurrentDocument.RedoTransactions.Add(transactionToUndo);
            // Restoring ChangedAtStart means undoing back to the state the document had when it
            // was last unchanged clears the modified flag again.
            if (Action.CurrentDocument.Changed != transactionToUndo.ChangedAtStart) Action.CurrentDocument.Changed = transactionToUndo.ChangedAtStart;
            Action.Editor.IndirectEffectsUndoRedo(transactionToUndo, true);
            Shape.RestoreCaretState(transactionToUndo);
            pnlView.ClearJumpTargets(false);
        }

        private bool Affects(Transaction transaction)
        {
            return !this.F10Only || transaction.F10Screen;
        }

        public override bool IsApplicable2(EditableView pnlView)
        {
            return Action.CurrentDocument.UndoTransactions.Count > 0;
        }

        public override bool AbandonsCurrent => false;

        public override bool IncludeOnContextMenu => false;
    }

    class Redo: Verb
    {
        public override void Trigger(ClickPosition.Sources source, EditableView pnlView, Transaction transaction)
        {
            if (Action.CurrentDocument.RedoTransactions.Count == 0) return;
            pnlView.ConcludeOngoing(false);
            Action.CurrentPage.DeselectAll();
            Transaction transaction2 = Action.CurrentDocument.RedoTransactions[Action.CurrentDocument.RedoTransactions.Count - 1];
            Action.CurrentDocument.RedoTransactions.RemoveAt(Action.CurrentDocument.RedoTransactions.Count - 1);
            transaction2.Undo();
            pnlView.InvalidateAll(InvalidationBuffer.All);
            Action.CurrentDocument.UndoTransactions.Add(transaction2);
            if (!Action.CurrentDocument.Changed) Action.CurrentDocument.Changed = true;
            Action.Editor.IndirectEffectsUndoRedo(transaction2, false);
        }

        public override bool IsApplicable2(EditableView pnlView)
        {
            return Action.CurrentDocument.RedoTransactions.Count > 0;
        }

        public override bool IncludeOnContextMenu => false;
    }

    class Delete : Verb
    {
        public override void Trigger(ClickPosition.Sources source, EditableView pnlView, Transaction transaction)
        {
            Action.CurrentPage.DeleteSelected(transaction);
        }

        public override bool IsApplicable2(EditableView pnlView)
        {
            if (pnlView.OngoingShape != null) return false;
            // All returns true on an empty selection, so the SelectedCount test below is what
            // rejects an empty one.
            if (!Action.CurrentPage.SelectedShapes.All(S => S.Allows.HasFlag(Shape.AllowedActions.Delete))) return false;
            return (Action.CurrentPage.SelectedCount > 0) && SelectionNotProtected(Shape.ProtectOptions.Protect);
        }

        public override Action.HideMenuTypes HideFromMenuIfUnavailable => Action.HideMenuTypes.NeverHidden;
    }
}
