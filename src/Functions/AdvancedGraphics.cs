/*
 * Binds the command codes for path editing and masking to the verb objects that carry them out.
 * All six vertex codes share the VertexChange class, which hands the edit to the selected shape
 * through OtherVerb and checks applicability from the kind of path target that is selected.
 * RemoveMask takes a masked image apart. It puts the image and its mask shape back into the parent
 * container in its place, then selects the mask. Each Trigger relies on its IsApplicable2 having
 * already confirmed that exactly one suitable shape is selected.
 */
using System;
using System.Windows.Forms;
using System.Linq;
using System.Drawing.Imaging;
using System.IO;
using System.Drawing;

namespace Splash.Functions
{
    static class AdvancedGraphics
    {
        public static void RegisterVerbs()
        {
            // Line -> Path (convert)
            Verb.Register(Codes.ConvertToPath, new ConvertToPath());

            // Path Vertices. (Editing): Line -> Path (Add_Remove or Convert_Path_Segments)
            Verb.Register(Codes.RemoveVertex, new VertexChange());
            // Each code gets its own VertexChange instance, and the instance reads its Code to
            // tell the operations apart.
            Verb.Register(Codes.AddVertex, new VertexChange());
            Verb.Register(Codes.ConvertToBezier, new VertexChange());
            Verb.Register(Codes.ConvertToLine, new VertexChange());
            Verb.Register(Codes.SmoothVertex, new VertexChange());
            Verb.Register(Codes.CornerVertex, new VertexChange());

            // Masking
            Verb.Register(Codes.MakeMask, new MakeMask());
            Verb.Register(Codes.RemoveMask, new RemoveMask());
        }
    }

    class VertexChange : Verb
    {
        public override void Trigger(ClickPosition.Sources source, EditableView pnlView, Transaction transaction)
        {
            // First() is only sound because IsApplicable2 requires exactly one selected shape.
            // With an empty selection it would throw.
            Shape oSrc = Action.CurrentPage.SelectedShapes.First();
            // The shape is registered with the transaction before OtherVerb modifies it.
            transaction.Edit(oSrc);

            // Both snap modes are off so the shape receives the selected path's exact position
            // rather than a snapped one.
            var oPos = new ClickPosition(Action.CurrentPage.SelectedPath.Position, Action.CurrentPage, pnlView.Zoom, Shape.SnapModes.Off, Shape.SnapModes.Off, pnlView, source);
            var oResult = oSrc.OtherVerb(oPos, this.Code);
            // Only these three results discard the edit; any other result keeps the transaction.
            if (oResult == Shape.VerbResult.Unexpected || oResult == Shape.VerbResult.Unchanged || oResult == Shape.VerbResult.Rejected)
                transaction.Cancel();

            // Grab spots are rebuilt even after a cancel, because a successful add or remove
            // changes how many vertices there are.
            pnlView.ForceUpdateGrabSpots();
        }

        public override bool AutoRefreshAfterTrigger => true;

        public override bool IsApplicable2(EditableView pnlView)
        {
            // Other things in Action.CurrentMode may disallow verb anyway.
            if ((Action.CurrentPage.SelectedCount != 1) || !SelectionNotProtected(Shape.ProtectOptions.Resize))
                return false;

            if (Action.CurrentPage.SelectedPath == null) return false;
            var oSrc = Action.CurrentPage.SelectedShapes.First();
            // The shape may still veto the verb for this particular path target.
            if (!oSrc.VertexVerbApplicable(this.Code,Action.CurrentPage.SelectedPath)) return false;

            // Secondary test looking at the path type (line vs vertex).
            switch (this.Code)
            {
                // Add_Remove mode.
                case Codes.AddVertex:
                case Codes.ConvertToLine:
                case Codes.ConvertToBezier:
                    // Adding a vertex or converting a segment needs a line segment selected,
                    // whereas removing a vertex or changing its smoothness needs a vertex
                    // selected.
                    return Action.CurrentPage.SelectedPath.Type == Target.Types.Line;
                case Codes.RemoveVertex:
                case Codes.SmoothVertex:
                case Codes.CornerVertex:
                    return Action.CurrentPage.SelectedPath.Type == Target.Types.Vertex;
                default:
                    // Any other code registered with this class throws here when its applicability
                    // is checked.
                    throw new InvalidOperationException();
            }
        }
    }

    class RemoveMask : Verb
    {
        public override void Trigger(ClickPosition.Sources source, EditableView pnlView, Transaction transaction)
        {
            // The cast is guaranteed by IsApplicable2, which allows only a single MaskedImage.
            var oMaskedImage = (MaskedImage)Action.CurrentPage.SelectedShapes.First();
            var p = (IShapeContainer)(oMaskedImage.Parent);
            // The parent, the mask and the image are all recorded before the masked image is
            // deleted and replaced.
            transaction.Edit((Datum)p);
            transaction.Edit(oMaskedImage.MaskShape);
            transaction.Edit(oMaskedImage.Image);
            transaction.Delete(oMaskedImage);
            // The masked image is swapped for two shapes, image first and then mask, in its
            // original place in the parent.
            p.ContentSubstitute(oMaskedImage, new Shape[] { oMaskedImage.Image, oMaskedImage.MaskShape });
            oMaskedImage.Status = Shape.StatusValues.Deleted;
            p.FinishedModifyingContents(transaction, null);

            // The mask is left selected so it can be edited or moved at once.
            Action.CurrentPage.SelectOnly(oMaskedImage.MaskShape);
        }

        public override bool IsApplicable2(EditableView pnlView)
        {
            if (Action.CurrentPage.SelectedCount != 1)
                return false;

            var oSrc = Action.CurrentPage.SelectedShapes.First();
            return (oSrc.ShapeCode == Shape.Shapes.MaskedImage);
        }

        public override Action.HideMenuTypes HideFromMenuIfUnavailable => Action.HideMenuTypes.AlwaysHidden;
    }
}
