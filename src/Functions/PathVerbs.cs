/*
 * Two verbs that each replace selected shapes in their container with one new shape built from
 * them: ConvertToPath turns one lined shape into an editable PolyPath with the same outline and
 * styles, and MakeMask joins an image and a filled shape into a MaskedImage. Each records the
 * container and the shapes in the transaction before changing the contents, substitutes the new
 * shape for an old one, marks it Complete, calls FinishedModifyingContents and then selects only
 * the new shape. The casts and First calls in each Trigger rely on the checks made in its
 * IsApplicable2.
 */
using System.Linq;

namespace Splash.Functions
{
    /// <summary>
    /// Replaces the selected shape with a path of the same outline and styles, whose vertices can then be edited (see VertexChange)
    /// </summary>
    class ConvertToPath : Verb
    {
        public override void Trigger(ClickPosition.Sources source, EditableView pnlView, Transaction transaction)
        {
            // IsApplicable2 has ensured that exactly one shape is selected, that it is Lined, and
            // that its parent is an IShapeContainer, so these casts hold.
            Lined shape = (Lined)Action.CurrentPage.SelectedShapes.First();
            IShapeContainer container = (IShapeContainer)shape.Parent;
            PolyPath path;
            // The copied outline is only needed while the path is constructed; the using block
            // disposes it straight afterwards.
            using (var outline = shape.CopyPath())
                path = new PolyPath(outline);
            // The line style is cloned, so the path and the removed shape do not share one style
            // object.
            path.LineStyle = shape.LineStyle.Clone();
            // Only filled shapes have a fill style to carry over; for any other lined shape the
            // path keeps the fill it was created with.
            if (shape is Filled filled)
                path.FillStyle.CopyFrom(filled.FillStyle);
            path.Protect = shape.Protect;
            // The container edit, the deletion and the creation are all recorded before the
            // contents change.
            transaction.Edit((Datum)container);
            transaction.Delete(shape);
            transaction.Create(path);
            container.ContentSubstitute(shape, new Shape[] { path });
            // The old shape is marked Deleted and the new one Complete before the container is
            // told that its contents have finished changing.
            shape.Status = Shape.StatusValues.Deleted;
            path.Status = Shape.StatusValues.Complete;
            container.FinishedModifyingContents(transaction);
            Action.CurrentPage.SelectOnly(path);
        }

        public override bool AutoRefreshAfterTrigger => true;

        public override bool IsApplicable2(EditableView pnlView)
        {
            // Exactly one shape must be selected, and the selection must not be protected against
            // resizing.
            if (Action.CurrentPage.SelectedCount != 1 || !SelectionNotProtected(Shape.ProtectOptions.Resize))
                return false;
            Shape shape = Action.CurrentPage.SelectedShapes.First();
            // A shape that is already a PolyPath is excluded, and the parent must be a container
            // so that Trigger can substitute into it.
            return shape is Lined && !(shape is PolyPath) && shape.Parent is IShapeContainer;
        }

        public override Action.HideMenuTypes HideFromMenuIfUnavailable => Action.HideMenuTypes.AlwaysHidden;
    }

    /// <summary>
    /// Combines a selected image with another selected (closed) shape, which masks it: only the part of the image within the shape shows.
    /// RemoveMask separates them again
    /// </summary>
    class MakeMask : Verb
    {
        public override void Trigger(ClickPosition.Sources source, EditableView pnlView, Transaction transaction)
        {
            // IsApplicable2 has ensured that two shapes are selected and one is an image; the mask
            // is whichever selected shape is not that image.
            ImageShape image = Action.CurrentPage.SelectedShapes.OfType<ImageShape>().First();
            Shape mask = Action.CurrentPage.SelectedShapes.First(shape => shape != image);
            var p = (IShapeContainer)image.Parent;
            // The parent, the image and the mask are all recorded as edited, because the masked
            // image takes over both shapes.
            transaction.Edit((Datum)p);
            transaction.Edit(image);
            transaction.Edit(mask);
            MaskedImage masked = new MaskedImage(image, mask);
            transaction.Create(masked);
            // the masked image takes the place of the image in the parent
            p.ContentRemove(mask);
            p.ContentSubstitute(image, new Shape[] { masked });
            masked.Status = Shape.StatusValues.Complete;
            p.FinishedModifyingContents(transaction, null);
            Action.CurrentPage.SelectOnly(masked);
        }

        public override bool AutoRefreshAfterTrigger => true;

        public override bool IsApplicable2(EditableView pnlView)
        {
            // Exactly two shapes must be selected, and neither may be protected.
            if (Action.CurrentPage.SelectedCount != 2 || !SelectionNotProtected(Shape.ProtectOptions.Protect))
                return false;
            ImageShape image = Action.CurrentPage.SelectedShapes.OfType<ImageShape>().FirstOrDefault();
            Shape mask = Action.CurrentPage.SelectedShapes.FirstOrDefault(shape => shape != image);
            // The mask must be a Filled shape and must share the image's parent, which must be a
            // container.
            return image != null && mask is Filled && image.Parent is IShapeContainer && mask.Parent == image.Parent;
        }

        public override Action.HideMenuTypes HideFromMenuIfUnavailable => Action.HideMenuTypes.AlwaysHidden;
    }
}
