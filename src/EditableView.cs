/*
 * Runs the editing view of a page: it tracks the tool chosen in the palette and any shape being
 * created, keeps the grab spots of a single selected shape, and draws the editing overlay above
 * the page. DisplayPage moves the SelectionChanged and ShapeChanged handlers from the old page to
 * the new one and then rebuilds the grab spots, text flow and prompts. m_GrabSpots is shared
 * state: ForceUpdateGrabSpots fills it, DrawOverPage draws it, and the keyboard pointer code reads
 * it as jump targets. ConcludeOngoing runs before the tool or page changes, so a half-made shape
 * never stays attached to a different tool or page.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace Splash
{
    /// <summary>
    /// The view in which the user edits the page: it shows the selection, and passes the mouse and keys to the shape being
    /// created or edited
    /// </summary>
    public partial class EditableView : StaticView
    {
        /// <summary>The shape being created (null if none)</summary>
        public Shape OngoingShape { get; private set; }

        /// <summary>
        /// The palette tool behind EffectiveTool; it starts as the selector, so a new view selects
        /// rather than draws.
        /// </summary>
        private Shape.Shapes m_Tool = Shape.Shapes.Selector;

        /// <summary>The tool selected in the shapes palette.  Changing it completes any shape being created</summary>
        public Shape.Shapes EffectiveTool
        {
            get { return m_Tool; }
            set
            {
                // Setting the same tool again does nothing, so a shape being created is not ended
                // by reselecting its own tool.
                if (value == m_Tool)
                    return;
                // With false, a shape that cannot be completed but carries StoreIfAbandoned is
                // kept as far as it was drawn instead of being lost when the tool changes.
                ConcludeOngoing(false);
                m_Tool = value;
                // The shape held for the old tool is released and cleared, so nothing made for the
                // previous tool is reused by the new one.
                m_ToolShape?.Dispose();
                m_ToolShape = null;
                Cursor = Shape.GetClass(value) == Shape.Classes.Selector ? Cursors.Default : Cursors.Cross;
                UpdatePrompts();
                Globals.Notify(Globals.Notifications.VerbApplicabilityChanged);
            }
        }

        /// <summary>
        /// Null until ForceUpdateGrabSpots first runs, and empty when no single shape can be
        /// resized, which is why DrawOverPage and the jump target code both allow for null.
        /// </summary>
        private List<Shape.GrabSpot> m_GrabSpots;

        public override void DisplayPage(Page page, Document document)
        {
            // The creation and any drag are ended before the page changes, because both refer to
            // shapes on the old page.
            ConcludeOngoing(false);
            AbandonDrag();
            m_SettingOrigin = false;
            if (CurrentPage != null)
            {
                // The handlers are taken off the old page before base.DisplayPage replaces
                // CurrentPage; without this the old page would still call into this view and
                // repeat redisplays.
                CurrentPage.SelectionChanged -= Page_SelectionChanged;
                CurrentPage.ShapeChanged -= Page_ShapeChangedEditing;
            }
            base.DisplayPage(page, document);
            if (CurrentPage != null)
            {
                CurrentPage.SelectionChanged += Page_SelectionChanged;
                CurrentPage.ShapeChanged += Page_ShapeChangedEditing;
            }
            ForceUpdateGrabSpots();
            RefreshTypingFlow();
            UpdatePrompts();
        }

        private void Page_SelectionChanged()
        {
            ForceUpdateGrabSpots();
            Invalidate();
            UpdatePrompts();
            Globals.Notify(Globals.Notifications.VerbApplicabilityChanged);
        }

        /// <summary>Completes (or abandons, if it cannot be completed) the shape being created</summary>
        /// <param name="allowCancel">True to abandon a shape which cannot be completed; otherwise a shape which is stored if abandoned (see GeneralFlags.StoreIfAbandoned) is kept as far as it has been defined</param>
        public void ConcludeOngoing(bool allowCancel)
        {
            Shape shape = OngoingShape;
            if (shape == null)
                return;
            // The shape is stored when it completed or spawned another shape, when it is kept on
            // abandon (only with allowCancel false), or when it is an existing shape being edited;
            // otherwise it is discarded.
            Shape.VerbResult result = shape.CompleteRetrospective();
            // a shape which was already on the page is kept
            if (result == Shape.VerbResult.Completed || result == Shape.VerbResult.Spawn || !allowCancel && (shape.Flags & Shape.GeneralFlags.StoreIfAbandoned) != 0 || m_OngoingEdit != null)
                StoreOngoing();
            else
                DiscardOngoing();
        }

        /// <summary>Recalculates the grab spots of the selected shapes</summary>
        public void ForceUpdateGrabSpots()
        {
            m_GrabSpots = new List<Shape.GrabSpot>();
            // Grab spots appear only when exactly one shape is selected and nothing is being
            // created; selecting two shapes gives an empty list.
            if (CurrentPage != null && CurrentPage.SelectedCount == 1 && OngoingShape == null)
                foreach (Shape shape in CurrentPage.SelectedShapes)
                {
                    if (shape.IsProtected(Shape.ProtectOptions.Resize))
                        continue;
                    // The resize setting is read as true when no config is loaded; when it is
                    // false, only corner and edge-moving spots are dropped, so other kinds such as
                    // vertex spots still show.
                    bool resize = Globals.Root.CurrentConfig?.ReadBoolean(Config.Shape_Resize, true) ?? true;
                    foreach (Shape.GrabSpot spot in shape.GetGrabSpots(PixelsPerUnit) ?? new List<Shape.GrabSpot>())
                        if (resize || spot.GrabType != Shape.GrabTypes.Corner && spot.GrabType != Shape.GrabTypes.EdgeMoveH && spot.GrabType != Shape.GrabTypes.EdgeMoveV)
                            m_GrabSpots.Add(spot);
                }
            Invalidate();
        }

        /// <summary>Removes the keys shown for jumping between shapes</summary>
        public void ClearJumpTargets(bool invalidate)
        {
            m_JumpTargets.Clear();
            m_JumpLabels.Clear();
            if (invalidate)
                Invalidate();
        }

        /// <summary>
        /// Layers are drawn in order over the page: excluded area, shapes being moved, selection,
        /// optional dashed selection bounds, shape being created, drop target, text flow, jump
        /// labels, active target, drag box, and grab spots last so they stay on top.
        /// </summary>
        protected override void DrawOverPage(Canvas canvas, float scale)
        {
            DrawExcludedArea(canvas, scale);
            foreach (Shape shape in CurrentPage.Shapes)
                if (shape.Status == Shape.StatusValues.Moved)
                    shape.Draw(canvas, scale, scale, this, InvalidationBuffer.Current);
            CurrentPage.DrawSelected(canvas, this, scale, scale, false);
            if (CurrentPage.SelectedCount > 0 && Globals.Root.CurrentConfig.ReadBoolean(Config.Selection_Bounds, false))
                using (Stroke bounds = canvas.CreateStroke(Shape.CurrentHighlightColour, 1 / scale))
                {
                    bounds.DashStyle = System.Drawing.Drawing2D.DashStyle.Dash;
                    canvas.Rectangle(CurrentPage.SelectedBounds(false), bounds);
                }
            OngoingShape?.Draw(canvas, scale, scale, this, InvalidationBuffer.Current);
            if (m_Drag == DragModes.Moving || m_Drag == DragModes.Grab)
                m_DropTarget?.DrawHover(canvas, scale, scale);
            DrawTextFlow(canvas, scale);
            DrawJumpTargets(canvas);
            // Widths and radii are divided by scale so the highlight stays one pixel wide at any
            // zoom.
            using (Stroke pen = canvas.CreateStroke(Shape.CurrentHighlightColour, 1 / scale))
            {
                if (CurrentPage.HasActiveTarget)
                    canvas.Ellipse(Geometry.RectangleFromPoint(CurrentPage.ActiveTarget.Position, Target.RADIUS / scale * 2), pen);
                if (m_Drag == DragModes.Box)
                    canvas.Rectangle(m_Box, pen);
                // Grab spots are hidden while the selection is being moved, since they would mark
                // its old place.
                if (m_GrabSpots == null || m_Drag == DragModes.Moving)
                    return;
                using (Fill fill = canvas.CreateFill(Color.White))
                    foreach (Shape.GrabSpot spot in m_GrabSpots)
                    {
                        if (spot.GrabType == Shape.GrabTypes.Invisible)
                            continue;
                        // For example, at scale 2 a spot is RADIUS/2 data units wide each way, so
                        // on screen it keeps the same size in pixels.
                        float radius = Shape.GrabSpot.RADIUS / scale;
                        canvas.Rectangle(new RectangleF(spot.Position.X - radius, spot.Position.Y - radius, radius * 2, radius * 2), pen, fill);
                    }
            }
        }
    }
}
