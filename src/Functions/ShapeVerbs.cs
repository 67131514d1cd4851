/*
 * Verbs that act on the current page's selection, or on the shape holding the caret: flips and
 * quarter turns, text style changes, snapping, alignment and sizing, table rows and columns,
 * drawing into pixels, grouping, stacking, merging and table selection. Many of them follow one
 * pattern. Each shape is recorded with transaction.Edit before it changes, a transformation or
 * style is applied, and NotifyIndirectChange reports the new bounds and the need to repaint. The
 * page then gets FinishedModifyingContents, and the view is invalidated over the union of the
 * refresh boundaries from before and after. Verbs that replace shapes create the new shape in the
 * transaction, put it into the container, mark it Complete and select only it. Each IsApplicable2
 * checks the selection count, the allowed actions and the protection on which Trigger then relies.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Windows.Forms;

namespace Splash.Functions
{
    /// <summary>
    /// Flips or rotates the selection by 90° about the centre of the selection; the Code gives which
    /// </summary>
    class QuickTransform : Verb
    {
        /// <summary>
        /// Builds one matrix around the centre of the selected bounds. For a flip, translating by
        /// twice the centre and then scaling by -1 maps x to 2c - x, so the centre stays fixed:
        /// with a centre X of 50, a point at 30 goes to 70.
        /// </summary>
        public override void Trigger(ClickPosition.Sources source, EditableView pnlView, Transaction transaction)
        {
            PointF centre = Geometry.Centre(Action.CurrentPage.SelectedBounds(false));
            Matrix matrix = new Matrix();
            switch (Code)
            {
                case Codes.FlipHorizontal:
                    matrix.Translate(centre.X * 2, 0);
                    matrix.Scale(-1, 1);
                    break;
                case Codes.FlipVertical:
                    matrix.Translate(0, centre.Y * 2);
                    matrix.Scale(1, -1);
                    break;
                case Codes.RotateLeft:
                    // RotateAt keeps the centre of the selection as the fixed point of the quarter
                    // turn.
                    matrix.RotateAt(-90, centre);
                    break;
                case Codes.RotateRight:
                    matrix.RotateAt(90, centre);
                    break;
            }
            // Any Code outside these four cases leaves the matrix as the identity.
            DoTransformForVerb(pnlView, new TransformAffine(Transformation.Modes.Move, matrix), transaction);
        }

        /// <summary>Applies the transformation to every selected shape</summary>
        public static void DoTransformForVerb(EditableView pnlView, Transformation transformation, Transaction transaction)
        {
            // The refresh boundary is taken before anything moves, so the union after the loop
            // repaints both the old area and the new one.
            RectangleF refresh = Action.CurrentPage.SelectedRefreshBoundary();
            foreach (Shape shape in Action.CurrentPage.SelectedShapes)
            {
                transaction.Edit(shape);
                shape.ApplyTransformation(transformation);
                Action.CurrentPage.NotifyIndirectChange(shape, Shape.ChangeAffects.Bounds | Shape.ChangeAffects.RepaintNeeded);
            }
            // FinishedModifyingContents is called once, after every selected shape has been
            // transformed.
            Action.CurrentPage.FinishedModifyingContents(transaction);
            pnlView?.InvalidateData(RectangleF.Union(refresh, Action.CurrentPage.SelectedRefreshBoundary()), InvalidationBuffer.All);
            // Grab spots are recomputed because the selected shapes have moved.
            pnlView?.ForceUpdateGrabSpots();
        }

        public override bool IsApplicable2(EditableView pnlView)
        {
            // Flips need the Flip action and both rotations need TransformRotate; every selected
            // shape must allow it, and none may be protected against moving.
            Shape.AllowedActions required = Code == Codes.FlipHorizontal || Code == Codes.FlipVertical ? Shape.AllowedActions.Flip : Shape.AllowedActions.TransformRotate;
            return Action.CurrentPage.SelectionAllAllow(required) && SelectionNotProtected(Shape.ProtectOptions.Move);
        }
    }

    /// <summary>
    /// Base of the verbs which change the text style: they apply to the selected shapes, or to the shape with the caret if none is selected
    /// </summary>
    abstract class TextStyleVerb : Verb
    {
        /// <summary>
        /// Keeps only shapes whose FontSize style object is a TextStyleC and which are not
        /// protected for text. The result is copied into a list, so callers work on a fixed set.
        /// </summary>
        protected static IEnumerable<Shape> TargetShapes()
        {
            IEnumerable<Shape> shapes = Action.CurrentPage.SelectedCount > 0 ? Action.CurrentPage.SelectedShapes : Shape.CaretShape != null ? new[] { Shape.CaretShape } : new Shape[0];
            return shapes.Where(shape => shape.StyleObjectForParameter(Parameters.FontSize) is Shape.TextStyleC && !shape.IsProtected(Shape.ProtectOptions.Text)).ToList();
        }

        /// <summary>The text style of the first shape changed</summary>
        protected static Shape.TextStyleC FirstStyle => (Shape.TextStyleC)TargetShapes().FirstOrDefault()?.StyleObjectForParameter(Parameters.FontSize);

        /// <summary>Sets the parameter of every target shape to the value calculated from its current style</summary>
        protected static void Apply(Parameters parameter, Func<Shape.TextStyleC, int> value, EditableView pnlView, Transaction transaction)
        {
            // TargetShapes is evaluated again on every Apply call, so PickFont's three calls each
            // gather the targets anew.
            foreach (Shape shape in TargetShapes())
            {
                transaction.Edit(shape);
                // The value function receives each shape's own current style, so a result such as
                // a toggled flag is computed per shape rather than copied from the first.
                shape.SetStyleParameter(parameter, value((Shape.TextStyleC)shape.StyleObjectForParameter(parameter)), Shape.StyleBase.Reason.UserChanged);
                shape.EditorModified();
                // Both repaint and bounds are reported, since a change of size or face can resize
                // the text.
                Action.CurrentPage.NotifyIndirectChange(shape, Shape.ChangeAffects.RepaintNeeded | Shape.ChangeAffects.Bounds);
            }
            pnlView?.InvalidateAll(InvalidationBuffer.All);
        }

        public override bool IsApplicable2(EditableView pnlView) => TargetShapes().Any();

        public override bool AbandonsCurrent => false;
    }

    /// <summary>
    /// Steps the text size up or down through the usual sizes
    /// </summary>
    class ChangeTextSize : TextStyleVerb
    {
        /// <summary>
        /// Point sizes in ascending order; NextSize depends on this order when it searches from
        /// each end.
        /// </summary>
        private static readonly float[] SIZES = { 6, 8, 9, 10, 11, 12, 14, 16, 18, 20, 24, 28, 32, 36, 48, 60, 72, 96 };
        private readonly int m_Direction;

        public ChangeTextSize(int direction)
        {
            m_Direction = direction;
        }

        /// <summary>The next size in the direction from the size given</summary>
        internal static float NextSize(float size, int direction)
        {
            // Sizes are compared with a 0.01 tolerance. When nothing is larger, FirstOrDefault
            // returns 0, and the > 0 test turns that into the largest size: going up from 12 gives
            // 14, and from 96 it stays at 96.
            if (direction > 0)
                return SIZES.FirstOrDefault(step => step > size + 0.01f) is float larger && larger > 0 ? larger : SIZES.Last();
            // Going down works the same way from the other end: 12 gives 11, and 6 stays at 6.
            return SIZES.LastOrDefault(step => step < size - 0.01f) is float smaller && smaller > 0 ? smaller : SIZES.First();
        }

        public override void Trigger(ClickPosition.Sources source, EditableView pnlView, Transaction transaction)
        {
            // The font size is stored in hundredths, so 14 becomes 1400.
            Apply(Parameters.FontSize, style => (int)(NextSize(style.Size, m_Direction) * 100), pnlView, transaction);
        }
    }

    class PickFont : TextStyleVerb
    {
        public override void Trigger(ClickPosition.Sources source, EditableView pnlView, Transaction transaction)
        {
            using (FontDialog dialog = new FontDialog { ShowColor = false, ShowEffects = true })
            {
                // The dialog starts with the first target's font; the using block disposes the
                // Font created here once it has been assigned.
                using (Font font = FirstStyle.CreateFont())
                    dialog.Font = font;
                if (dialog.ShowDialog() != DialogResult.OK)
                    return;
                // The face is stored as an index into FontFamily.Families. If the chosen family's
                // name is not found there, the face is left as it was, while the size and style
                // are still applied.
                int face = Array.FindIndex(FontFamily.Families, family => family.Name == dialog.Font.FontFamily.Name);
                if (face >= 0)
                    Apply(Parameters.FontFace, style => face, pnlView, transaction);
                // SizeInPoints is multiplied by 100 and rounded to match the hundredths used by
                // ChangeTextSize: 10.5 points becomes 1050.
                Apply(Parameters.FontSize, style => (int)Math.Round(dialog.Font.SizeInPoints * 100), pnlView, transaction);
                // The FontStyle flags from the dialog are stored as their integer value, replacing
                // each shape's style flags.
                Apply(Parameters.FontStyle, style => (int)dialog.Font.Style, pnlView, transaction);
            }
        }

        public override bool MightOpenModalDialog => true;
    }

    class PickTextColour : TextStyleVerb
    {
        public override void Trigger(ClickPosition.Sources source, EditableView pnlView, Transaction transaction)
        {
            // The dialog starts with the first target's colour; FullOpen shows the custom colour
            // part at once.
            using (ColorDialog dialog = new ColorDialog { Color = FirstStyle.Colour, FullOpen = true })
            {
                if (dialog.ShowDialog() != DialogResult.OK)
                    return;
                // The colour is stored as an ARGB integer and is the same for every target,
                // whatever its current style.
                Apply(Parameters.TextColour, style => dialog.Color.ToArgb(), pnlView, transaction);
            }
        }

        public override bool MightOpenModalDialog => true;
    }

    /// <summary>
    /// Turns one font style on or off; it is set on all the shapes if the first does not have it, otherwise cleared on all
    /// </summary>
    abstract class ToggleFontStyle : TextStyleVerb
    {
        protected abstract FontStyle Flag { get; }

        public override void Trigger(ClickPosition.Sources source, EditableView pnlView, Transaction transaction)
        {
            // Only the first target decides the direction, which is then applied to each shape's
            // own style. If the first shape is not bold, bold is added to every shape, including
            // any that already have it; otherwise it is cleared from all of them.
            bool set = (FirstStyle.Style & Flag) == 0;
            Apply(Parameters.FontStyle, style => (int)(set ? style.Style | Flag : style.Style & ~Flag), pnlView, transaction);
        }
    }

    class ToggleBold : ToggleFontStyle
    {
        protected override FontStyle Flag => FontStyle.Bold;
    }

    class ToggleItalic : ToggleFontStyle
    {
        protected override FontStyle Flag => FontStyle.Italic;
    }

    class ToggleUnderline : ToggleFontStyle
    {
        protected override FontStyle Flag => FontStyle.Underline;
    }

    /// <summary>
    /// Snaps the selected shapes to the grid, other shapes or the angle steps (Mode)
    /// </summary>
    class Tidy : Verb
    {
        /// <summary>
        /// The snapping passed to each shape's Tidy; a Grid mode also makes IsApplicable2 require a
        /// grid on the paper.
        /// </summary>
        public Shape.SnapModes Mode;

        public override void Trigger(ClickPosition.Sources source, EditableView pnlView, Transaction transaction)
        {
            RectangleF refresh = Action.CurrentPage.SelectedRefreshBoundary();
            bool changed = false;
            foreach (Shape shape in Action.CurrentPage.SelectedShapes)
            {
                transaction.Edit(shape);
                // Shape.Tidy reports whether the shape changed, and only changed shapes are
                // notified.
                if (shape.Tidy(Mode, Action.CurrentPage))
                {
                    changed = true;
                    Action.CurrentPage.NotifyIndirectChange(shape, Shape.ChangeAffects.Bounds | Shape.ChangeAffects.RepaintNeeded);
                }
            }
            // If no shape changed, the transaction is cancelled and nothing is repainted.
            if (!changed)
            {
                transaction.Cancel();
                return;
            }
            pnlView.InvalidateData(RectangleF.Union(refresh, Action.CurrentPage.SelectedRefreshBoundary()), InvalidationBuffer.All);
            pnlView.ForceUpdateGrabSpots();
        }

        public override bool IsApplicable2(EditableView pnlView)
        {
            if (!Action.CurrentPage.SelectionAllAllow(Shape.AllowedActions.Tidy) || !SelectionNotProtected(Shape.ProtectOptions.CannotTransform))
                return false;
            // Snapping to the grid is offered only when the page's paper has a grid.
            return Mode != Shape.SnapModes.Grid || Action.CurrentPage.Paper.HasGrid;
        }
    }

    /// <summary>
    /// Replaces the selected free text shapes with text lines holding the same text
    /// </summary>
    class FreeTextToLine : Verb
    {
        public override void Trigger(ClickPosition.Sources source, EditableView pnlView, Transaction transaction)
        {
            List<Shape> created = new List<Shape>();
            // Only FreeText shapes in the selection are replaced; the ToList copy keeps the loop
            // over a fixed set while the page contents change.
            foreach (Shape free in Action.CurrentPage.SelectedShapes.Where(shape => shape.ShapeCode == Shape.Shapes.FreeText).ToList())
            {
                Shape line = Shape.CreateShape(Shape.Shapes.TextLine);
                // The text line is started at the top left of the free text's bounds with snapping
                // off, then completed at once by CompleteRetrospective.
                ClickPosition position = new ClickPosition(new PointF(free.Bounds.Left, free.Bounds.Top), Action.CurrentPage, pnlView.Zoom, Shape.SnapModes.Off, Shape.SnapModes.Off, pnlView, source);
                line.Start(position);
                line.CompleteRetrospective();
                // Styles and text are copied after completion, so the started line takes on the
                // free text's appearance and content.
                line.CopyAllStylesFrom(free);
                line.LabelText = free.LabelText;
                transaction.Create(line);
                transaction.Edit(Action.CurrentPage);
                Action.CurrentPage.ContentSubstitute(free, new[] { line });
                transaction.Delete(free);
                line.Status = Shape.StatusValues.Complete;
                created.Add(line);
            }
            // Only the new lines end up selected, so any other selected shapes are deselected.
            Action.CurrentPage.SelectOnly(created);
            pnlView.InvalidateAll(InvalidationBuffer.All);
        }

        public override bool IsApplicable2(EditableView pnlView)
        {
            return Action.CurrentPage.SelectedShapes.Any(shape => shape.ShapeCode == Shape.Shapes.FreeText) && SelectionNotProtected(Shape.ProtectOptions.Protect);
        }
    }

    /// <summary>
    /// Lines up, spreads or sizes the selected shapes; the Code gives which
    /// </summary>
    class Alignment : Verb
    {
        public override void Trigger(ClickPosition.Sources source, EditableView pnlView, Transaction transaction)
        {
            Page page = Action.CurrentPage;
            List<Shape> shapes = page.SelectedShapes.ToList();
            RectangleF all = page.SelectedBounds(false);
            RectangleF refresh = page.SelectedRefreshBoundary();
            switch (Code)
            {
                case Codes.SpreadHorizontal:
                case Codes.SpreadVertical:
                    bool horizontal = Code == Codes.SpreadHorizontal;
                    // Shapes are sorted by their centres along the axis. The outermost two stay
                    // where they are, and each shape between them gets its centre at an equal
                    // fraction of the span. With centres at 0, 10, 50 and 60, the middle two get
                    // targets 20 and 40, so they move by 10 and -10.
                    shapes = shapes.OrderBy(shape => horizontal ? Geometry.Centre(shape.Bounds).X : Geometry.Centre(shape.Bounds).Y).ToList();
                    PointF first = Geometry.Centre(shapes.First().Bounds);
                    PointF last = Geometry.Centre(shapes.Last().Bounds);
                    for (int index = 1; index < shapes.Count - 1; index++)
                    {
                        PointF centre = Geometry.Centre(shapes[index].Bounds);
                        float target = horizontal ? first.X + (last.X - first.X) * index / (shapes.Count - 1) : first.Y + (last.Y - first.Y) * index / (shapes.Count - 1);
                        Move(shapes[index], horizontal ? target - centre.X : 0, horizontal ? 0 : target - centre.Y, transaction);
                    }
                    break;
                case Codes.EqualiseWidth:
                case Codes.EqualiseHeight:
                case Codes.SmallestWidth:
                case Codes.SmallestHeight:
                case Codes.LargestWidth:
                case Codes.LargestHeight:
                    bool width = Code == Codes.EqualiseWidth || Code == Codes.SmallestWidth || Code == Codes.LargestWidth;
                    IEnumerable<float> sizes = shapes.Select(shape => width ? shape.Bounds.Width : shape.Bounds.Height);
                    // Equalise uses the size of the first selected shape, and Largest uses the
                    // maximum. Smallest ignores zero sizes; if every size is zero it gives 0, and
                    // then no shape is changed.
                    float size = Code == Codes.EqualiseWidth || Code == Codes.EqualiseHeight ? sizes.First() : Code == Codes.SmallestWidth || Code == Codes.SmallestHeight ? sizes.Where(s => s > 0).DefaultIfEmpty(0).Min() : sizes.Max();
                    foreach (Shape shape in shapes)
                    {
                        float current = width ? shape.Bounds.Width : shape.Bounds.Height;
                        // Shapes with no size, or already within NEGLIGIBLE of the target, are
                        // left untouched and are not recorded in the transaction.
                        if (current <= 0 || size <= 0 || Math.Abs(current - size) < Geometry.NEGLIGIBLE)
                            continue;
                        Matrix matrix = new Matrix();
                        PointF centre = Geometry.Centre(shape.Bounds);
                        // Moving the centre to the origin, scaling and moving back scales the
                        // shape about its own centre. A width of 20 with a target of 30 scales by
                        // 1.5, so a span from 40 to 60 becomes 35 to 65.
                        matrix.Translate(centre.X, centre.Y);
                        matrix.Scale(width ? size / current : 1, width ? 1 : size / current);
                        matrix.Translate(-centre.X, -centre.Y);
                        transaction.Edit(shape);
                        shape.ApplyTransformation(new TransformAffine(Transformation.Modes.Move, matrix));
                        page.NotifyIndirectChange(shape, Shape.ChangeAffects.Bounds | Shape.ChangeAffects.RepaintNeeded);
                    }
                    break;
                default:
                    // Each shape is moved so that the chosen edge or centre meets the matching one
                    // of the combined bounds, which were taken once before any move. With all.Left
                    // at 10, AlignLeft moves a shape whose left edge is at 25 by -15.
                    foreach (Shape shape in shapes)
                    {
                        RectangleF bounds = shape.Bounds;
                        switch (Code)
                        {
                            case Codes.AlignLeft: Move(shape, all.Left - bounds.Left, 0, transaction); break;
                            case Codes.AlignCentre: Move(shape, Geometry.Centre(all).X - Geometry.Centre(bounds).X, 0, transaction); break;
                            case Codes.AlignRight: Move(shape, all.Right - bounds.Right, 0, transaction); break;
                            case Codes.AlignTop: Move(shape, 0, all.Top - bounds.Top, transaction); break;
                            case Codes.AlignMiddle: Move(shape, 0, Geometry.Centre(all).Y - Geometry.Centre(bounds).Y, transaction); break;
                            case Codes.AlignBottom: Move(shape, 0, all.Bottom - bounds.Bottom, transaction); break;
                        }
                    }
                    break;
            }
            page.FinishedModifyingContents(transaction);
            // The union with the boundary taken before the changes repaints both the old positions
            // and the new ones.
            pnlView.InvalidateData(RectangleF.Union(refresh, page.SelectedRefreshBoundary()), InvalidationBuffer.All);
            pnlView.ForceUpdateGrabSpots();
        }

        private static void Move(Shape shape, float x, float y, Transaction transaction)
        {
            // A movement below NEGLIGIBLE on both axes is skipped, so shapes that are already
            // aligned are not recorded in the transaction.
            if (Math.Abs(x) < Geometry.NEGLIGIBLE && Math.Abs(y) < Geometry.NEGLIGIBLE)
                return;
            transaction.Edit(shape);
            shape.ApplyTransformation(new TransformMove(x, y));
            Action.CurrentPage.NotifyIndirectChange(shape, Shape.ChangeAffects.Bounds | Shape.ChangeAffects.RepaintNeeded);
        }

        public override bool IsApplicable2(EditableView pnlView)
        {
            // The _AfterAlignment code is never applicable.
            if (Code == Codes._AfterAlignment)
                return false;
            // Spreading needs three shapes, because the two outermost ones never move.
            int minimum = Code == Codes.SpreadHorizontal || Code == Codes.SpreadVertical ? 3 : 2;
            if (Action.CurrentPage.SelectedCount < minimum)
                return false;
            // Sizing covers every code from EqualiseWidth onwards except the two spread codes, so
            // it relies on the order of Codes. Sizing needs TransformScale and no Resize
            // protection; the other codes need TransformMove and no Move protection.
            bool sizing = Code >= Codes.EqualiseWidth && Code != Codes.SpreadHorizontal && Code != Codes.SpreadVertical;
            return Action.CurrentPage.SelectionAllAllow(sizing ? Shape.AllowedActions.TransformScale : Shape.AllowedActions.TransformMove)
                && SelectionNotProtected(sizing ? Shape.ProtectOptions.Resize : Shape.ProtectOptions.Move);
        }
    }

    /// <summary>
    /// Adds or removes a row or column of the table or matrix being typed in (the Code gives which)
    /// </summary>
    class RowColumn : Verb
    {
        /// <summary>
        /// The shape with the caret comes first; otherwise the target is the only selected shape,
        /// or null when the selection count is not one.
        /// </summary>
        private static Shape Target => Shape.CaretShape ?? (Action.CurrentPage.SelectedCount == 1 ? Action.CurrentPage.SelectedShapes.First() : null);

        public override void Trigger(ClickPosition.Sources source, EditableView pnlView, Transaction transaction)
        {
            Shape shape = Target;
            // Equations are handled by the static GlobalVerb rather than through the shape's
            // OtherVerb.
            if (shape is Equations.Equation)
            {
                Equations.Equation.GlobalVerb(Code, transaction);
                return;
            }
            transaction.Edit(shape);
            // The verb receives a position at the centre of the shape's bounds, with snapping off.
            ClickPosition position = new ClickPosition(Geometry.Centre(shape.Bounds), Action.CurrentPage, pnlView.Zoom, Shape.SnapModes.Off, Shape.SnapModes.Off, pnlView, source);
            Shape.VerbResult result = shape.OtherVerb(position, Code);
            // An Unexpected, Unchanged or Rejected result cancels the transaction; the view is
            // invalidated in every case.
            if (result == Shape.VerbResult.Unexpected || result == Shape.VerbResult.Unchanged || result == Shape.VerbResult.Rejected)
                transaction.Cancel();
            pnlView.InvalidateAll(InvalidationBuffer.All);
        }

        public override bool IsApplicable2(EditableView pnlView)
        {
            Shape shape = Target;
            // The target must be an equation, or a shape that allows this verb once complete, and
            // it must not be protected.
            return shape != null && (shape is Equations.Equation || shape.AllowVerbWhenComplete(Code)) && !shape.IsProtected(Shape.ProtectOptions.Protect);
        }

        public override bool AbandonsCurrent => false;
    }

    /// <summary>
    /// Draws the selected shapes into the pixels of the page, and removes them
    /// </summary>
    class MoveToPixels : Verb
    {
        public override void Trigger(ClickPosition.Sources source, EditableView pnlView, Transaction transaction)
        {
            Page page = Action.CurrentPage;
            // Pixel drawing is started in the transaction before anything is drawn into
            // page.Pixels.
            page.StartPixelDrawing(transaction);
            PointF origin = page.PixelCoordinate(PointF.Empty);
            // The scale is the pixel distance of one page unit along X and is used for both axes.
            // If the origin maps to X 100 and (1, 0) maps to 104, there are 4 pixels per unit.
            float scale = page.PixelCoordinate(new PointF(1, 0)).X - origin.X;
            using (Graphics gr = Graphics.FromImage(page.Pixels))
            {
                gr.SmoothingMode = SmoothingMode.AntiAlias;
                gr.TranslateTransform(origin.X, origin.Y);
                gr.ScaleTransform(scale, scale);
                // Shapes are taken in page order rather than selection order, and each one is
                // deleted right after it is drawn.
                using (NetCanvas canvas = new NetCanvas(gr))
                    foreach (Shape shape in page.Shapes.Where(page.IsShapeSelected).ToList())
                    {
                        shape.Draw(canvas, scale, scale, null, InvalidationBuffer.NotApplicable);
                        page.Delete(shape, transaction);
                    }
            }
            pnlView.InvalidateAll(InvalidationBuffer.All);
        }

        public override bool IsApplicable2(EditableView pnlView)
        {
            return Action.CurrentPage.SelectionAllAllow(Shape.AllowedActions.MoveToPixels) && SelectionNotProtected(Shape.ProtectOptions.Protect);
        }
    }

    /// <summary>
    /// Puts the selected shapes into a group, in the place of the front-most one
    /// </summary>
    class Group : Verb
    {
        public override void Trigger(ClickPosition.Sources source, EditableView pnlView, Transaction transaction)
        {
            Page page = Action.CurrentPage;
            // Shapes are taken from page.Shapes, so the group receives them in page order.
            List<Shape> shapes = page.Shapes.Where(page.IsShapeSelected).ToList();
            transaction.Edit(page);
            Splash.Group group = new Splash.Group(shapes);
            transaction.Create(group);
            // All but the last shape are removed; the group is then put in the place of the last
            // one.
            foreach (Shape shape in shapes.Take(shapes.Count - 1))
                page.ContentRemove(shape);
            page.ContentSubstitute(shapes.Last(), new Shape[] { group });
            group.Status = Shape.StatusValues.Complete;
            page.FinishedModifyingContents(transaction);
            page.SelectOnly(group);
            pnlView.InvalidateAll(InvalidationBuffer.All);
        }

        public override bool IsApplicable2(EditableView pnlView)
        {
            // Every selected shape must be a direct child of the page, because Trigger removes
            // them from the page's contents.
            return Action.CurrentPage.SelectedCount >= 2 && Action.CurrentPage.SelectionAllAllow(Shape.AllowedActions.Group) && SelectionNotProtected(Shape.ProtectOptions.Protect)
                && Action.CurrentPage.SelectedShapes.All(shape => shape.Parent == Action.CurrentPage);
        }
    }

    class Ungroup : Verb
    {
        public override void Trigger(ClickPosition.Sources source, EditableView pnlView, Transaction transaction)
        {
            // Page.Ungroup does the work.
            Action.CurrentPage.Ungroup(transaction);
            pnlView.InvalidateAll(InvalidationBuffer.All);
        }

        public override bool IsApplicable2(EditableView pnlView)
        {
            // The verb applies when any selected shape is a group and the selection is not
            // protected.
            return Action.CurrentPage.SelectedShapes.Any(shape => shape is Splash.Group) && SelectionNotProtected(Shape.ProtectOptions.Protect);
        }
    }

    /// <summary>
    /// Replaces the selected shape with a stack from which copies of it can be pulled
    /// </summary>
    class Stack : Verb
    {
        public override void Trigger(ClickPosition.Sources source, EditableView pnlView, Transaction transaction)
        {
            Page page = Action.CurrentPage;
            Shape shape = page.SelectedShapes.First();
            transaction.Edit(page);
            ShapeStack stack = new ShapeStack(shape);
            // The shape's parent is set to the stack before the stack takes its place on the page.
            shape.Parent = stack;
            transaction.Create(stack);
            page.ContentSubstitute(shape, new Shape[] { stack });
            stack.Status = Shape.StatusValues.Complete;
            page.FinishedModifyingContents(transaction);
            page.SelectOnly(stack);
            pnlView.InvalidateAll(InvalidationBuffer.All);
        }

        public override bool IsApplicable2(EditableView pnlView)
        {
            // Exactly one shape must be selected. It must not already be a stack, must allow
            // copying, must sit directly on the page and must not be protected.
            return Action.CurrentPage.SelectedCount == 1 && !(Action.CurrentPage.SelectedShapes.First() is ShapeStack) && Action.CurrentPage.SelectionAllAllow(Shape.AllowedActions.Copy)
                && Action.CurrentPage.SelectedShapes.First().Parent == Action.CurrentPage && SelectionNotProtected(Shape.ProtectOptions.Protect);
        }
    }

    /// <summary>
    /// Replaces the selected shapes with one path around their combined outline
    /// </summary>
    class Merge : Verb
    {
        public override void Trigger(ClickPosition.Sources source, EditableView pnlView, Transaction transaction)
        {
            Page page = Action.CurrentPage;
            List<Shape> shapes = page.Shapes.Where(page.IsShapeSelected).ToList();
            // MergeShapes returns null together with an error key when the shapes cannot be
            // merged; the message is then shown and nothing changes.
            GraphicsPath path = Ant.MergeShapes(shapes, out string error);
            if (path == null)
            {
                PlatformUtilities.Message(Strings.Item(error));
                return;
            }
            PolyPath merged = new PolyPath(path);
            // The merged path takes its styles from the first shape in page order.
            merged.CopyAllStylesFrom(shapes.First());
            transaction.Create(merged);
            foreach (Shape shape in shapes)
                page.Delete(shape, transaction);
            // The originals are deleted and the merged path is added with AddNew, rather than put
            // in the place of an original.
            page.AddNew(merged, transaction);
            page.SelectOnly(merged);
            pnlView.InvalidateAll(InvalidationBuffer.All);
        }

        public override bool IsApplicable2(EditableView pnlView)
        {
            return Action.CurrentPage.SelectedCount >= 2 && Action.CurrentPage.SelectionAllAllow(Shape.AllowedActions.Merge) && SelectionNotProtected(Shape.ProtectOptions.Protect);
        }

        public override bool MightOpenModalDialog => true;
    }

    /// <summary>
    /// Selects the whole table in which the caret (or the selected cell) is
    /// </summary>
    class SelectTable : Verb
    {
        /// <summary>
        /// The cell with the caret is preferred; otherwise the first selected table cell is used.
        /// </summary>
        private static TableCell Cell => Shape.CaretShape as TableCell ?? Action.CurrentPage.SelectedShapes.OfType<TableCell>().FirstOrDefault();

        public override void Trigger(ClickPosition.Sources source, EditableView pnlView, Transaction transaction)
        {
            // IsApplicable2 has checked that the cell's parent is a Shape, so this cast holds.
            Action.CurrentPage.SelectOnly((Shape)Cell.Parent);
        }

        public override bool IsApplicable2(EditableView pnlView) => Cell?.Parent is Shape;

        public override bool AbandonsCurrent => false;
    }
}
