/*
 * RegisterVerbs binds command codes to verb objects, with one instance per code; ChangeZ,
 * QuickTransform, Alignment and RowColumn each read their own Code to choose what to do, and Nudge
 * and Tidy carry their settings in fields. Simple commands are registered as delegates with an
 * applicability test and the notification that triggers a re-check. Whole ranges of codes are
 * forwarded to the equation at the caret or to the number grid being typed into. The verb classes
 * below check selection, protection and allowed actions before acting, and record edits through
 * the transaction they are given.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Splash.Equations;
using Microsoft.VisualBasic;
using Globals = Splash.Globals;

namespace Splash.Functions
{
    static class ObjectEdits
    {
        public static void RegisterVerbs()
        {
            Verb.Register(Codes.SendBack, new ChangeZ());
            Verb.Register(Codes.SendBackOneStep, new ChangeZ());
            Verb.Register(Codes.BringFront, new ChangeZ());
            Verb.Register(Codes.BringFrontOneStep, new ChangeZ());
            Verb.Register(Codes.Texture, new SelectTexture());
            Verb.Register(Codes.FlipHorizontal, new QuickTransform());
            Verb.Register(Codes.FlipVertical, new QuickTransform());
            Verb.Register(Codes.RotateLeft, new QuickTransform());
            Verb.Register(Codes.RotateRight, new QuickTransform());
            Verb.Register(Codes.NudgeDown, new Nudge() { X = 0, Y = 1 });
            Verb.Register(Codes.NudgeUp, new Nudge() { X = 0, Y = -1 });
            Verb.Register(Codes.NudgeLeft, new Nudge() { X = -1, Y = 0 });
            Verb.Register(Codes.NudgeRight, new Nudge() { X = 1, Y = 0 });
            Verb.Register(Codes.TextLarger, new ChangeTextSize(1));
            Verb.Register(Codes.TextSmaller, new ChangeTextSize(-1));
            Verb.Register(Codes.PickFont, new PickFont());
            Verb.Register(Codes.PickTextColour, new PickTextColour());
            Verb.Register(Codes.TidyAngle, new Tidy() { Mode = Shape.SnapModes.Angle });
            Verb.Register(Codes.TidyShape, new Tidy() { Mode = Shape.SnapModes.Shape });
            Verb.Register(Codes.TidyGrid, new Tidy() { Mode = Shape.SnapModes.Grid });
            Verb.Register(Codes.DoubleClick, new DoubleClick());
            Verb.Register(Codes.QuickAddButtons, delegate(ClickPosition.Sources source, EditableView pnlView, Transaction tx)
            {
                frmAddButtons.Display(Globals.Root.CurrentPage);
            }, true, delegate(EditableView view) { return Globals.Root.CurrentDocument.ActivityID.Equals(Activities.PaletteID); },Globals.Notifications.SettingsChanged);
            Verb.Register(Codes.FreeTextToTextLine, new FreeTextToLine());
            Verb.Register(Codes.TypeDegree, delegate (ClickPosition.Sources source, EditableView pnlView, Transaction tx)
            {
                Globals.WindowsRoot.Editor.SimulateKey('°');
            },false);
            Verb.Register(Codes.SmallestHeight, new Alignment());
            Verb.Register(Codes.SmallestWidth, new Alignment());
            Verb.Register(Codes.LargestHeight, new Alignment());
            Verb.Register(Codes.LargestWidth, new Alignment());
            // Every code whose value runs from AlignLeft up to 160 inclusive gets an Alignment, so
            // those codes must stay contiguous in the enum.
            for (Codes c = Codes.AlignLeft; (int)c <= 160; c++) Verb.Register(c, new Alignment());
            Verb.Register(Codes.ToggleBold, new ToggleBold());
            Verb.Register(Codes.ToggleItalic, new ToggleItalic());
            Verb.Register(Codes.ToggleUnderline, new ToggleUnderline());
            Verb.Register(Codes.AddColumn, new RowColumn());
            Verb.Register(Codes.AddRow, new RowColumn());
            Verb.Register(Codes.RemoveColumn, new RowColumn());
            Verb.Register(Codes.RemoveRow, new RowColumn());
            Verb.Register(Codes.MoveToPixels, new MoveToPixels());
            Verb.Register(Codes.Group, new Group());
            Verb.Register(Codes.Ungroup, new Ungroup());
            Verb.Register(Codes.Stack, new Stack());
            Verb.Register(Codes.Merge, new Merge());
            Verb.Register(Codes.SelectTable, new SelectTable());
            // The foreach variable is a fresh variable on each pass, so each delegate keeps its
            // own code rather than the last one.
            foreach (Codes code in Enum.GetValues(typeof(Codes)))
            {
                // Codes 1300 to 1499 go to Equation.GlobalVerb and are offered only while the
                // caret shape is an Equation; availability is re-checked on CaretShapeChanged.
                if ((int)code >= 1300 && (int)code <= 1499) Verb.Register(code, delegate(ClickPosition.Sources source, EditableView pnlView, Transaction tx)
                {
                    Splash.Equations.Equation.GlobalVerb(code, tx);
                }, false, delegate (EditableView view) { return Shape.CaretShape is Equation; }, Globals.Notifications.CaretShapeChanged);
                else if ((int)code >= 1500 && (int)code <= 1549) Verb.Register(code, delegate(ClickPosition.Sources source, EditableView pnlView, Transaction tx)
                {
                    // The type test is repeated at trigger time, and it also binds the grid that
                    // receives the code.
                    if (pnlView.TypingShape(false) is NumberGrid grid) grid.GlobalVerb(pnlView,code, tx);
                },false, delegate(EditableView view) { return view.TypingShape(false) is NumberGrid; },Globals.Notifications.CaretShapeChanged);
            }
        }
    }

    class DoubleClick : Verb
    {
        public override void Trigger(ClickPosition.Sources source, EditableView pnlView, Transaction transaction)
        {
            // Only the first selected shape acts, but IsApplicable2 has it check the whole
            // selection through CanDoubleClickWith.
            Globals.Root.CurrentPage.SelectedShapes.First().DoDoubleClick(pnlView, ClickPosition.Sources.VerbButton);
        }

        public override bool AbandonsCurrent => false;

        public override bool IsApplicable2(EditableView pnlView)
        {
            // The verb is unavailable when the first shape's DoubleClickText is null.
            return (Action.CurrentPage.SelectedCount >= 1) &&
                Action.CurrentPage.SelectedShapes.First().CanDoubleClickWith(Action.CurrentPage.SelectedShapes)&&
                SelectionNotProtected(Shape.ProtectOptions.Protect) &&
                (Action.CurrentPage.SelectedShapes.First().DoubleClickText() != null);
        }

        public override Action.HideMenuTypes HideFromMenuIfUnavailable => Action.HideMenuTypes.AlwaysHidden;
    }

    class ChangeZ : Verb
    {
        public override void Trigger(ClickPosition.Sources source, EditableView pnlView, Transaction transaction)
        {
            switch (Code)
            {
                case Codes.BringFront:
                case Codes.SendBack:
                    Action.CurrentPage.SendToFrontBack(Code == Codes.BringFront, transaction);
                    if (pnlView.ShowTextFlow) pnlView.InvalidateAll(InvalidationBuffer.All);
                    break;
                case Codes.BringFrontOneStep:
                case Codes.SendBackOneStep:
                    Action.CurrentPage.SendToFrontBackOneStep(Code == Codes.BringFrontOneStep, transaction);
                    if (pnlView.ShowTextFlow) pnlView.InvalidateAll(InvalidationBuffer.All);
                    break;
            }
        }

        public override bool IsApplicable2(EditableView pnlView)
        {
            if (Action.CurrentPage.SelectedCount == 0 || !this.SelectionNotProtected(Shape.ProtectOptions.Move)) return false;
            // Stepping one place forward or back is offered only for a single selected shape.
            if ((this.Code == Codes.BringFrontOneStep) && Action.CurrentPage.SelectedCount > 1) return false;
            if ((this.Code == Codes.SendBackOneStep) && Action.CurrentPage.SelectedCount > 1) return false;
            // Every selected shape must sit in an IEditableShapeContainer, otherwise the verb is
            // not offered.
            if (!Action.CurrentPage.SelectedShapes.All(shape => shape.Parent is IShapeContainer)) return false;
            return true;
        }
    }

    internal class SelectTexture : Verb
    {
        public override void Trigger(ClickPosition.Sources source, EditableView pnlView, Transaction transaction)
        {
            System.Drawing.Rectangle rect = System.Drawing.Rectangle.Empty;
            // With exactly one shape selected, the dialog is given that shape's bounds in the
            // view; otherwise it gets Rectangle.Empty.
            if (Action.CurrentPage.SelectedCount == 1) rect = pnlView.ShapeBounds(Action.CurrentPage.SelectedShapes.First(),true);
            SharedImage maybeImage = frmTexture.PickTexture(Action.CurrentDocument, rect);
            // A null result means no texture was chosen, so nothing is changed.
            if (maybeImage == null) return;
            // The image returned by AddSharedResource, not the picked one, is assigned to the
            // shapes.
            SharedImage image = Action.CurrentDocument.AddSharedResource(maybeImage);
            foreach (Shape shape in Action.CurrentPage.SelectedShapes)
            {
                Shape.FillStyleC fillStyle = (Shape.FillStyleC)shape.StyleObjectForParameter(Parameters.FillPattern, false);
                // Shapes with no fill-pattern style are skipped without error.
                if (fillStyle == null) continue;
                // Colour protection is honoured only while global protection is switched on.
                if (Globals.Root.Protect && (shape.Protect & Shape.ProtectOptions.Colour) != 0) continue;
                // The shape is registered with the transaction before its fill style is changed,
                // so undo can restore it.
                transaction.Edit(shape);
                fillStyle.Texture = image;
                fillStyle.Pattern = Shape.FillStyleC.Patterns.Texture;
            }
            pnlView.InvalidateData(Action.CurrentPage.SelectedRefreshBoundary(), InvalidationBuffer.All, true);
        }

        public override bool AbandonsCurrent => false;

        public override bool IsApplicable2(EditableView pnlView) => Globals.ParameterApplicable(Parameters.FillPattern);

        public override bool IncludeOnContextMenu => false;

        public override bool MightOpenModalDialog => true;
    }

    class Nudge : Verb
    {
        public int X = 0;
        public int Y = 0;

        public override void Trigger(ClickPosition.Sources source, EditableView pnlView, Transaction transaction)
        {
            if (Action.CurrentPage == null || Action.CurrentPage.SelectedCount < 1) return;
            // The step comes from the paper's snap step (1 without a grid); for example with a step of 5, NudgeLeft
            // (X = -1, Y = 0) moves the selection by (-5, 0).
            float f = Action.CurrentPage.Paper.ScalarSnapStep(0, true);
            TransformMove TM = new TransformMove(X * f, Y * f);
            QuickTransform.DoTransformForVerb(pnlView, TM, transaction);
        }

        /// <summary>
        /// Every selected shape must allow TransformMove, or the nudge is not offered.
        /// </summary>
        public override bool IsApplicable2(EditableView pnlView) => Action.CurrentPage.SelectionAllAllow(Shape.AllowedActions.TransformMove);
    }

}
