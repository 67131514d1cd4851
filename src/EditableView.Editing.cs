using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Splash.Functions;

namespace Splash
{
    public partial class EditableView
    {
        /// <summary>What the mouse is doing while its button is down</summary>
        private enum DragModes
        {
            None,
            /// <summary>The button went down on a shape with the selector; it is moved if the mouse moves far enough</summary>
            PendingMove,
            /// <summary>The button went down on the background with the selector; a box is dragged if the mouse moves far enough</summary>
            PendingBox,
            /// <summary>The mouse is defining the ongoing shape</summary>
            Creating,
            Moving,
            Grab,
            Box,
            /// <summary>A transformation tool is being dragged, changing the selected shapes (or copies of them)</summary>
            Transforming
        }

        private DragModes m_Drag = DragModes.None;
        private ClickPosition m_DragStart;
        private Point m_DragStartClient;
        private Transaction m_DragTransaction;
        /// <summary>When moving the selection, the offset applied so far</summary>
        private SizeF m_MoveApplied;
        /// <summary>The change to the ongoing shape if it was already on the page (null if it is new)</summary>
        private Transaction m_OngoingEdit;
        /// <summary>The transformation tool being dragged, and the part of its transformation already applied to the shapes</summary>
        private Transformation m_Transforming;
        private Matrix m_TransformApplied;
        private List<Shape> m_Moving;
        /// <summary>The shape onto which the single shape being moved would be dropped (null if none)</summary>
        private IShapeTarget m_DropTarget;
        private Shape.GrabMovement m_GrabMove;
        private RectangleF m_Box;
        /// <summary>The shape clicked when PendingMove, and whether it was already selected</summary>
        private Shape m_Clicked;
        private bool m_ClickedWasSelected;
        /// <summary>The shape double-clicked, which acts once the mouse button is released (a dialog opened while it is down takes the release)</summary>
        private Shape m_DoubleClicked;
        /// <summary>True while the mouse button which started the ongoing shape is down</summary>
        private bool m_StartedByPress;
        /// <summary>A shape of the current tool, which is never started, giving the prompts before the user starts a shape</summary>
        private Shape m_ToolShape;
        private bool m_SettingOrigin;
        /// <summary>The key pressed, held until the character it types arrives in OnKeyPress</summary>
        private Keys m_KeyDown = Keys.None;

        /// <summary>Tools numbered from this are the shapes stored in the palette (by their index in AppliedConfig.PaletteShapes)</summary>
        private const int PALETTESHAPETOOL = 1024;

        /// <summary>The distance (pixels) within which a point snaps to a target on a shape</summary>
        private const float SNAPDISTANCE = 12;

        /// <summary>True if the last thing the user did was with the keyboard (rather than the mouse)</summary>
        public bool ActionUsingKeyboard { get; set; }

        /// <summary>Called with any key which neither the ongoing nor the typing shape uses; returns true if it did something</summary>
        internal Func<Keys, bool> UnhandledKey;

        #region Ongoing shape
        /// <summary>Starts creating the shape (of any kind, and possibly within another shape, which is then its Parent)</summary>
        public void StartNewShape(Shape shape, ClickPosition position)
        {
            ConcludeOngoing(false);
            BeginOngoing(shape);
            position.Transaction = position.Transaction ?? new Transaction(); // the start may add shapes (the pie's protractor)
            Shape.VerbResult result = shape.Start(position);
            HandleVerbResult(result == Shape.VerbResult.Unexpected ? Shape.VerbResult.Destroyed : result, position);
        }

        private void BeginOngoing(Shape shape)
        {
            // a shape already on the page (substituted for the new one) is edited rather than created
            m_OngoingEdit = null;
            if (CurrentPage.Shapes.Contains(shape))
            {
                m_OngoingEdit = new Transaction();
                m_OngoingEdit.Edit(shape);
            }
            if (shape.Parent == null)
                shape.Parent = CurrentPage;
            if (shape.Parent == CurrentPage)
                CurrentPage.DeselectAll();
            shape.Status = Shape.StatusValues.Creating;
            if (shape is NumberGrid)
                shape.CaretGain(); // the cell being typed in has the caret, as its verbs (NGEquation...) require
            OngoingShape = shape; // after the caret has moved, as an equation losing it substitutes the ongoing shape
            ForceUpdateGrabSpots();
        }

        /// <summary>Starts a new shape of the current tool at the position</summary>
        private void StartToolShape(ClickPosition position)
        {
            if (Globals.Root.User != Users.Teacher && CurrentPage.EffectiveRestrictCreation && !CurrentPage.PointPermitted(position.Exact, 1))
            {
                SetStatusText(Strings.Item("Protect_Restrict_Outside"));
                return;
            }
            if ((int)EffectiveTool >= PALETTESHAPETOOL)
            {
                PlacePaletteShape(position);
                return;
            }
            Shape shape;
            try
            {
                shape = Shape.CreateShape(EffectiveTool);
            }
            catch (InvalidDataException)
            {
                SetStatusText(Strings.Item("Shape_Unavailable"));
                return;
            }
            ApplyDefaultStyles(shape);
            StartNewShape(shape, position);
        }

        /// <summary>Places a copy of the shape stored in the palette at the position (or, if it only carries styles, applies them to the shape clicked)</summary>
        private void PlacePaletteShape(ClickPosition position)
        {
            List<Config.PaletteShape> shapes = Globals.Root.CurrentConfig.PaletteShapes();
            int index = (int)EffectiveTool - PALETTESHAPETOOL;
            if (index >= shapes.Count)
            {
                SetStatusText(Strings.Item("Shape_Missing_Custom"));
                return;
            }
            Config.PaletteShape palette = shapes[index];
            Transaction transaction = new Transaction();
            if (palette.OnlyStyles)
            {
                Shape target = HitTestSelectable(position.Exact);
                if (target == null || target.IsProtected(Shape.ProtectOptions.Colour))
                    return;
                transaction.Edit(target);
                target.CopyAllStylesFrom(palette.Shape);
                target.EditorModified();
                CurrentPage.NotifyIndirectChange(target, Shape.ChangeAffects.RepaintNeeded);
            }
            else
            {
                Mapping mapping = new Mapping();
                Shape shape = (Shape)palette.Shape.Clone(mapping);
                shape.UpdateReferencesIDsChanged(mapping, CurrentDocument);
                using (TransformMove move = new TransformMove(Geometry.VectorTo(Geometry.Centre(shape.Bounds), position.Snapped)))
                    shape.ApplyTransformation(move);
                if (palette.ApplyStyles)
                    ApplyDefaultStyles(shape);
                transaction.Create(shape);
                CurrentPage.AddNew(shape, transaction);
                CurrentPage.UpdateIntersectionsWith(shape, true);
                CurrentPage.SelectOnly(shape);
            }
            Globals.Root.StoreNewTransaction(transaction);
            if (palette.ResetToolAfterCreation)
                EffectiveTool = Shape.Shapes.Selector;
            InvalidateAll(InvalidationBuffer.All);
        }

        /// <summary>Applies the styles chosen in the palettes to a new shape (unless it sets its own)</summary>
        private static void ApplyDefaultStyles(Shape shape)
        {
            if (shape.DefaultStylesApplied())
                return;
            foreach (Parameters parameter in Enum.GetValues(typeof(Parameters)))
            {
                if (Globals.StyleParameterDefaultObject(parameter) == null)
                    continue;
                Shape.StyleBase style = shape.StyleObjectForParameter(parameter, true);
                style?.SetParameterValue(Globals.ParameterValue(parameter), parameter, Shape.StyleBase.Reason.Other);
            }
        }

        /// <summary>Acts on the result of a verb given to the ongoing shape</summary>
        private void HandleVerbResult(Shape.VerbResult result, ClickPosition position)
        {
            Shape shape = OngoingShape;
            if (shape == null)
                return;
            switch (result)
            {
                case Shape.VerbResult.Completed:
                    StoreOngoing();
                    break;
                case Shape.VerbResult.Destroyed:
                    DiscardOngoing();
                    break;
                case Shape.VerbResult.Spawn:
                    Shape spawned = shape.Spawn();
                    StoreOngoing();
                    if (spawned != null)
                        BeginOngoing(spawned);
                    break;
                case Shape.VerbResult.Substitute:
                    Shape substitute = shape.Spawn();
                    DiscardOngoing();
                    if (substitute != null)
                        BeginOngoing(substitute);
                    break;
                case Shape.VerbResult.Unexpected:
                case Shape.VerbResult.Unchanged:
                    return;
            }
            if (position?.Transaction != null && !position.Transaction.Empty)
                Globals.Root.StoreNewTransaction(position.Transaction);
            InvalidateAll(InvalidationBuffer.Current);
            UpdatePrompts();
        }

        /// <summary>Adds the ongoing shape to the page (or the shape containing it) as a new shape which can be undone</summary>
        private void StoreOngoing()
        {
            Shape shape = OngoingShape;
            OngoingShape = null;
            CurrentPage.ActiveTarget = null;
            if (shape.Degenerate && (shape.Flags & Shape.GeneralFlags.IgnoreDegenerateWhenCreating) == 0)
            {
                RemoveAbandoned(shape);
                return;
            }
            Transaction transaction = m_OngoingEdit ?? new Transaction();
            if (m_OngoingEdit != null)
            {
                m_OngoingEdit = null;
                shape.Status = Shape.StatusValues.Complete;
                CurrentPage.SelectOnly(shape);
            }
            else if (shape.Parent is Page || shape.Parent == null)
            {
                transaction.Create(shape);
                CurrentPage.AddNew(shape, transaction);
                if ((shape.Flags & Shape.GeneralFlags.NoIntersections) == 0)
                    CurrentPage.UpdateIntersectionsWith(shape, true);
                if ((shape.Flags & Shape.GeneralFlags.NoSelectAfterCreate) == 0)
                    CurrentPage.SelectOnly(shape);
            }
            else
            {
                // within another shape, which takes it in when told of the conclusion
                transaction.Create(shape);
                shape.Status = Shape.StatusValues.Complete;
                shape.OnConclude(transaction);
            }
            Globals.Root.StoreNewTransaction(transaction);
            bool reset = (shape.Flags & Shape.GeneralFlags.AlwaysResetToolAfterCreation) != 0
                || (shape.Flags & Shape.GeneralFlags.DisallowResetToolAfterCreation) == 0 && Globals.Root.CurrentConfig.ReadBoolean(Config.SelectorAfterCreate, false);
            if (reset)
                EffectiveTool = Shape.Shapes.Selector;
            ForceUpdateGrabSpots();
            InvalidateAll(InvalidationBuffer.All);
            UpdatePrompts();
        }

        /// <summary>Abandons the ongoing shape</summary>
        private void DiscardOngoing()
        {
            Shape shape = OngoingShape;
            OngoingShape = null;
            if (CurrentPage != null)
                CurrentPage.ActiveTarget = null;
            RemoveAbandoned(shape);
            ForceUpdateGrabSpots();
            InvalidateAll(InvalidationBuffer.All);
            UpdatePrompts();
        }

        /// <summary>Gets rid of the abandoned ongoing shape; one which was already on the page is removed from it (which can be undone)</summary>
        private void RemoveAbandoned(Shape shape)
        {
            if (m_OngoingEdit == null)
            {
                DiscardShape(shape);
                return;
            }
            CurrentPage.Delete(shape, m_OngoingEdit);
            Globals.Root.StoreNewTransaction(m_OngoingEdit);
            m_OngoingEdit = null;
        }

        private static void DiscardShape(Shape shape)
        {
            shape.Status = Shape.StatusValues.Deleted;
            shape.Dispose();
        }

        /// <summary>Applies one of the shape verbs (Choose, Complete, Cancel, Increment...) from the keyboard or a button, at the mouse position</summary>
        internal void DoShapeVerb(Codes code, ClickPosition.Sources source)
        {
            if (CurrentPage == null)
                return;
            ClickPosition position = CreateClickPosition(CursorPositionLocalAction, source);
            Shape shape = OngoingShape;
            switch (code)
            {
                case Codes.Choose:
                    if (shape != null)
                        HandleVerbResult(shape.Choose(position), position);
                    else if (Shape.GetClass(EffectiveTool) != Shape.Classes.Selector)
                        StartToolShape(position);
                    return;
                case Codes.Complete:
                    if (shape != null)
                        HandleVerbResult(shape.Complete(position), position);
                    return;
                case Codes.Cancel:
                    if (m_Drag != DragModes.None && m_Drag != DragModes.Creating)
                        AbandonDrag();
                    else if (shape != null)
                        HandleVerbResult(shape.Cancel(position), position);
                    return;
            }
            if (shape != null)
                HandleVerbResult(shape.OtherVerb(position, code), position);
            else if (CurrentPage.SelectedCount == 1)
            {
                Shape selected = CurrentPage.SelectedShapes.First();
                if (!selected.AllowVerbWhenComplete(code))
                    return;
                Transaction transaction = new Transaction();
                transaction.Edit(selected);
                position.Transaction = transaction;
                ChangeExisting(selected, selected.OtherVerb(position, code), transaction);
            }
        }

        /// <summary>True if the shape verb could be used now</summary>
        internal bool ShapeVerbApplicable(Codes code)
        {
            switch (code)
            {
                case Codes.Choose:
                    return OngoingShape != null || Shape.GetClass(EffectiveTool) != Shape.Classes.Selector;
                case Codes.Complete:
                    return OngoingShape != null;
                case Codes.Cancel:
                    return OngoingShape != null || m_Drag != DragModes.None;
            }
            return OngoingShape != null || CurrentPage?.SelectedCount == 1 && CurrentPage.SelectedShapes.First().AllowVerbWhenComplete(code);
        }

        /// <summary>Stores the transaction in which a complete shape was changed by its own verb, if the verb changed it</summary>
        private void ChangeExisting(Shape shape, Shape.VerbResult result, Transaction transaction)
        {
            switch (result)
            {
                case Shape.VerbResult.Unexpected:
                case Shape.VerbResult.Unchanged:
                case Shape.VerbResult.Rejected:
                    if (transaction.Edited.All(datum => datum == shape) && !transaction.Created.Any() && !transaction.Deleted.Any())
                        return;
                    break;
                case Shape.VerbResult.Destroyed:
                    CurrentPage.DeleteShape(shape, transaction);
                    break;
                case Shape.VerbResult.Spawn:
                    // the shape moves on to another (as a number grid to the next cell), which becomes the ongoing shape
                    Shape spawned = shape.Spawn();
                    if (spawned != null)
                        BeginOngoing(spawned);
                    UpdatePrompts();
                    goto case Shape.VerbResult.Unchanged;
            }
            Globals.Root.StoreNewTransaction(transaction);
            ForceUpdateGrabSpots();
            InvalidateAll(InvalidationBuffer.All);
            UpdatePrompts();
        }
        #endregion

        #region Positions and snapping
        /// <summary>The last position of the mouse pointer in this view (client coordinates)</summary>
        private Point m_MousePosition;

        /// <summary>The position (client coordinates) at which an action from the keyboard applies: where the mouse pointer last was (or was put)</summary>
        public Point CursorPositionLocalAction => m_MousePosition;

        /// <summary>Moves the mouse pointer (screen coordinates)</summary>
        public void MoveCursor(Point screen)
        {
            Cursor.Position = screen;
            m_MousePosition = PointToClient(screen);
        }

        /// <summary>Describes a point (client coordinates) for the shapes, snapped as the document (and the ongoing shape) require</summary>
        internal ClickPosition CreateClickPosition(PointF client, ClickPosition.Sources source)
        {
            PointF exact = ClientToData(client);
            Shape.SnapModes requested = CurrentDocument?.SnapMode ?? Shape.SnapModes.Off;
            Shape.SnapModes mode = OngoingShape?.SnapNext(requested) ?? requested;
            ClickPosition position = new ClickPosition(exact, CurrentPage, Zoom, mode, requested, this, source);
            CurrentPage.ActiveTarget = mode == Shape.SnapModes.Shape ? FindTarget(UserSocket.CreateForPoint(exact)) : null;
            position.DoSnapping(OngoingShape);
            return position;
        }

        /// <summary>The nearest point on another shape to which the socket can snap (null if none is near enough)</summary>
        private Target FindTarget(UserSocket floating)
        {
            float limit = SNAPDISTANCE / PixelsPerUnit;
            PointF point = floating.Centre;
            Target best = null;
            foreach (Shape shape in CurrentPage.Shapes)
            {
                if (shape == OngoingShape || shape.Status == Shape.StatusValues.Moved || m_GrabMove?.Spot.Shape == shape)
                    continue;
                RectangleF bounds = shape.RefreshBounds();
                bounds.Inflate(limit, limit);
                if (!bounds.Contains(point))
                    continue;
                foreach (Target target in shape.GenerateTargets(floating) ?? new List<Target>())
                    if (target.Priority > Target.Priorities.Low && target.Distance <= limit && (best == null || target.Priority > best.Priority || target.Priority == best.Priority && target.Distance < best.Distance))
                        best = target;
            }
            return best;
        }
        #endregion

        #region Mouse
        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            Focus();
            MouseDownAt(e.Location, e.Button, e.Clicks);
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            if (e.Location != m_MousePosition && m_JumpTargets.Count > 0)
                ClearJumpTargets(true);
            MouseMoveAt(e.Location);
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            MouseUpAt(e.Location, e.Button);
        }

        /// <summary>The mouse button goes down at the point (client coordinates); clicks is 2 for a double click</summary>
        internal void MouseDownAt(Point client, MouseButtons button, int clicks)
        {
            Globals.Root.UserActive();
            ActionUsingKeyboard = false;
            m_MousePosition = client;
            if (CurrentPage == null || button != MouseButtons.Left)
                return;
            ClickPosition position = CreateClickPosition(client, ClickPosition.Sources.Mouse);
            m_DragStart = position;
            m_DragStartClient = client;
            if (m_SettingOrigin)
            {
                SetOrigin(position.Snapped);
                return;
            }
            Shape shape = OngoingShape;
            if (shape != null)
            {
                m_Drag = DragModes.Creating;
                if (clicks == 2)
                    HandleVerbResult(shape.Complete(position), position);
                else if ((shape.Flags & Shape.GeneralFlags.ChooseFallingEdge) != 0)
                {
                    position.Transaction = new Transaction();
                    HandleVerbResult(shape.Choose(position), position);
                }
                return;
            }
            if (Shape.GetClass(EffectiveTool) == Shape.Classes.Transformation)
            {
                StartTransform(position);
                return;
            }
            if (Shape.GetClass(EffectiveTool) != Shape.Classes.Selector)
            {
                m_Drag = DragModes.Creating;
                m_StartedByPress = true;
                Shape existing = CurrentPage.HitTestAll(position.Exact, PixelsPerUnit, EffectiveTool, false, true).FirstOrDefault(shape => !shape.IsProtected(Shape.ProtectOptions.Visibility));
                if (existing != null && ClickExisting(existing, position))
                    m_Drag = DragModes.None;
                else
                {
                    StartToolShape(position);
                    // a shape which chooses as the button goes down (the eraser) chooses with the press which starts it too
                    if (OngoingShape != null && (OngoingShape.Flags & Shape.GeneralFlags.ChooseFallingEdge) != 0)
                        HandleVerbResult(OngoingShape.Choose(position), position);
                }
                return;
            }
            Shape.GrabSpot spot = m_GrabSpots?.FirstOrDefault(grab => grab.HitTest(position.Exact, PixelsPerUnit));
            if (spot != null && StartGrab(spot, position))
                return;
            Shape hit = HitTestSelectable(position.Exact);
            if (hit != null && hit != Shape.CaretShape)
                Shape.CaretShape?.CaretLose(); // selecting another shape ends the typing in the one with the caret, so the keys go to the selection
            bool control = (ModifierKeys & Keys.Control) != 0;
            if (hit == null)
            {
                if (!control)
                    CurrentPage.DeselectAll();
                m_Drag = DragModes.PendingBox;
                return;
            }
            if (clicks == 2 && !control)
            {
                CurrentPage.SelectOnly(hit);
                if (!hit.IsProtected(Shape.ProtectOptions.Protect))
                    m_DoubleClicked = hit;
                return;
            }
            m_ClickedWasSelected = CurrentPage.IsShapeSelected(hit);
            m_Clicked = hit;
            if (control)
            {
                List<Shape> selection = CurrentPage.SelectedShapes.ToList();
                if (m_ClickedWasSelected)
                    selection.Remove(hit);
                else
                    selection.Add(hit);
                CurrentPage.SelectOnly(selection);
                return;
            }
            if (!m_ClickedWasSelected || CurrentPage.SelectedCount == 1) // a shape selected alone may since have been joined to others (jigsaw pieces)
                CurrentPage.SelectOnly(hit.ExpandSelectionWhenSingleSelected(CurrentPage, EffectiveTool) ?? new List<Shape> { hit });
            m_Drag = DragModes.PendingMove;
        }

        internal void MouseMoveAt(Point client)
        {
            m_MousePosition = client;
            if (CurrentPage == null)
                return;
            bool farEnough = FarFromPress(client);
            switch (m_Drag)
            {
                case DragModes.PendingMove:
                    if (farEnough && StartMove())
                        goto case DragModes.Moving;
                    return;
                case DragModes.Moving:
                    ContinueMove(CreateClickPosition(client, ClickPosition.Sources.Mouse));
                    return;
                case DragModes.Grab:
                    ContinueGrab(CreateClickPosition(client, ClickPosition.Sources.Mouse));
                    return;
                case DragModes.Transforming:
                    ContinueTransform(CreateClickPosition(client, ClickPosition.Sources.Mouse));
                    return;
                case DragModes.PendingBox:
                    if (!farEnough)
                        return;
                    m_Drag = DragModes.Box;
                    goto case DragModes.Box;
                case DragModes.Box:
                    m_Box = Geometry.RectangleFromPoints(m_DragStart.Exact, ClientToData(client));
                    Invalidate();
                    return;
            }
            if (OngoingShape != null)
            {
                ClickPosition position = CreateClickPosition(client, ClickPosition.Sources.Mouse);
                Shape.VerbResult result = OngoingShape.Float(position);
                if (result == Shape.VerbResult.Continuing)
                {
                    InvalidateAll(InvalidationBuffer.Current);
                    UpdatePrompts();
                }
                else
                    HandleVerbResult(result, position);
            }
            else if (Shape.GetClass(EffectiveTool) == Shape.Classes.Selector)
                Cursor = m_GrabSpots?.Any(spot => spot.HitTest(ClientToData(client), PixelsPerUnit)) == true ? Cursors.Hand : Cursors.Default;
        }

        internal void MouseUpAt(Point client, MouseButtons button)
        {
            m_MousePosition = client;
            if (CurrentPage == null || button != MouseButtons.Left)
                return;
            DragModes drag = m_Drag;
            m_Drag = DragModes.None;
            bool started = m_StartedByPress;
            m_StartedByPress = false;
            switch (drag)
            {
                case DragModes.Creating:
                    // a click which starts a shape only starts it; releasing after dragging chooses the second point (the eraser chooses at each release, ending a stroke)
                    if (OngoingShape != null && ((OngoingShape.Flags & Shape.GeneralFlags.ChooseFallingEdge) != 0 || !started || FarFromPress(client)))
                    {
                        ClickPosition position = CreateClickPosition(client, ClickPosition.Sources.Mouse);
                        position.Transaction = new Transaction();
                        HandleVerbResult(OngoingShape.Choose(position), position);
                    }
                    break;
                case DragModes.PendingMove:
                    if (m_ClickedWasSelected && CurrentPage.SelectedCount > 1)
                        CurrentPage.SelectOnly(m_Clicked);
                    if (CurrentPage.SelectedCount == 1)
                        ChoosePathElement(m_Clicked, ClientToData(client));
                    break;
                case DragModes.Moving:
                    EndMove(!m_MoveApplied.IsEmpty);
                    break;
                case DragModes.Transforming:
                    EndMove(m_Transforming.Active());
                    m_Transforming.Dispose();
                    m_Transforming = null;
                    break;
                case DragModes.Grab:
                    EndGrab();
                    break;
                case DragModes.Box:
                    SelectInBox();
                    break;
            }
            m_Clicked = null;
            Invalidate();
            if (m_DoubleClicked != null)
            {
                Shape doubleClicked = m_DoubleClicked;
                m_DoubleClicked = null;
                BeginInvoke((System.Action)(() => doubleClicked.DoDoubleClick(this, ClickPosition.Sources.Mouse)));
            }
        }

        /// <summary>True if the mouse has moved from where the button went down far enough to count as a drag</summary>
        private bool FarFromPress(Point client)
        {
            return Math.Abs(client.X - m_DragStartClient.X) > PlatformUtilities.DragSize.Width / 2 || Math.Abs(client.Y - m_DragStartClient.Y) > PlatformUtilities.DragSize.Height / 2;
        }

        /// <summary>A click with a tool on an existing shape of the same kind; true if the shape used it</summary>
        private bool ClickExisting(Shape shape, ClickPosition position)
        {
            Transaction transaction = new Transaction();
            transaction.Edit(shape);
            position.Transaction = transaction;
            Shape.VerbResult result = shape.ClickExisting(position);
            if (result == Shape.VerbResult.Unexpected)
            {
                position.Transaction = null; // a new shape is started: the edit recorded for this one is no part of it
                return false;
            }
            CurrentPage.SelectOnly(shape);
            ChangeExisting(shape, result, transaction);
            return true;
        }

        /// <summary>Chooses the vertex (or else the line) of the selected shape at the point, to which the path editing verbs apply</summary>
        private void ChoosePathElement(Shape shape, PointF point)
        {
            float limit = SNAPDISTANCE / PixelsPerUnit;
            CurrentPage.SelectedPath = (shape.GenerateTargets(UserSocket.CreateForPoint(point)) ?? new List<Target>())
                .Where(target => (target.Type == Target.Types.Vertex || target.Type == Target.Types.Line) && target.Distance <= limit)
                .OrderBy(target => target.Type == Target.Types.Vertex ? 0 : 1).ThenBy(target => target.Distance).FirstOrDefault();
            Globals.Notify(Globals.Notifications.VerbApplicabilityChanged);
        }

        /// <summary>The front-most shape at the point which the user can select (null if none)</summary>
        private Shape HitTestSelectable(PointF point)
        {
            return CurrentPage.HitTestAll(point, PixelsPerUnit, Shape.Shapes.Any, false, true).FirstOrDefault(shape => !shape.IsProtected(Shape.ProtectOptions.Visibility));
        }

        /// <summary>Selects the shapes entirely within the dragged box (adding to the selection if Ctrl is held)</summary>
        private void SelectInBox()
        {
            List<Shape> selection = (ModifierKeys & Keys.Control) != 0 ? CurrentPage.SelectedShapes.ToList() : new List<Shape>();
            foreach (Shape shape in CurrentPage.Shapes)
                if (m_Box.Contains(shape.Bounds) && !selection.Contains(shape) && !shape.IsProtected(Shape.ProtectOptions.Visibility))
                    selection.Add(shape);
            CurrentPage.SelectOnly(selection);
        }

        /// <summary>Abandons any drag in progress, restoring the shapes which it changed</summary>
        private void AbandonDrag()
        {
            switch (m_Drag)
            {
                case DragModes.Moving:
                case DragModes.Grab:
                case DragModes.Transforming:
                    foreach (Shape shape in m_Moving ?? new List<Shape>())
                        shape.Status = Shape.StatusValues.Complete;
                    m_DragTransaction.Cancel();
                    if (CurrentPage != null)
                        CurrentPage.MovingSelection = false;
                    m_GrabMove = null;
                    m_Transforming = null;
                    m_DropTarget = null;
                    ForceUpdateGrabSpots();
                    break;
            }
            m_Drag = DragModes.None;
            InvalidateAll(InvalidationBuffer.All);
        }
        #endregion

        #region Moving and grab spots
        /// <summary>Starts moving the selected shapes; false if none of them can be moved</summary>
        private bool StartMove()
        {
            m_Moving = CurrentPage.SelectedShapes.Where(shape => (shape.Allows & Shape.AllowedActions.TransformMove) != 0 && !shape.IsProtected(Shape.ProtectOptions.Move)).ToList();
            if (m_Moving.Count == 0)
            {
                m_Drag = DragModes.None;
                return false;
            }
            m_DragTransaction = new Transaction();
            // the pupil drags a copy off a stack, rather than the stack itself
            if (m_Moving.Count == 1 && m_Moving[0] is ShapeStack stack && Globals.Root.User != Users.Teacher)
            {
                Shape copy = stack.PullShape(m_DragTransaction);
                if (copy == null)
                {
                    m_Drag = DragModes.None;
                    return false;
                }
                CurrentPage.AddNew(copy, m_DragTransaction);
                CurrentPage.SelectOnly(copy);
                m_Moving[0] = copy;
            }
            foreach (Shape shape in m_Moving)
            {
                m_DragTransaction.Edit(shape);
                shape.Status = Shape.StatusValues.Moved;
            }
            m_MoveApplied = SizeF.Empty;
            CurrentPage.MovingSelection = true;
            m_Drag = DragModes.Moving;
            return true;
        }

        private void ContinueMove(ClickPosition position)
        {
            SizeF offset = Geometry.VectorTo(m_DragStart.Snapped, position.Snapped);
            if (position.SnapMode == Shape.SnapModes.Shape && m_Moving.Any(shape => shape.GetPointsWhichSnapWhenMoving().Any()))
                offset = SnapMovingShapes(Geometry.VectorTo(m_DragStart.Exact, position.Exact));
            SizeF step = offset - m_MoveApplied;
            if (step.IsEmpty)
                return;
            using (TransformMove move = new TransformMove(step))
                foreach (Shape shape in m_Moving)
                    shape.ApplyTransformation(move);
            m_MoveApplied = offset;
            m_DropTarget = m_Moving.Count == 1 ? FindDropTarget(m_Moving[0], position.Exact) : null;
            InvalidateAll(InvalidationBuffer.Current);
        }

        /// <summary>The shape at the point onto which the moving shape can be dropped (null if none)</summary>
        private IShapeTarget FindDropTarget(Shape moving, PointF point)
        {
            return CurrentPage.Shapes.OfType<IShapeTarget>().FirstOrDefault(target => target != moving && ((Shape)target).Bounds.Contains(point) && target.Accept(moving));
        }

        /// <summary>The offset, changed to bring a socket of the moving shapes onto the nearest target if one is near enough to it</summary>
        private SizeF SnapMovingShapes(SizeF offset)
        {
            CurrentPage.ActiveTarget = null;
            foreach (Shape shape in m_Moving)
                foreach (UserSocket socket in shape.GetPointsWhichSnapWhenMoving())
                {
                    socket.Centre += offset - m_MoveApplied;
                    Target target = FindTarget(socket);
                    if (target != null && (!CurrentPage.HasActiveTarget || target.Distance < CurrentPage.ActiveTarget.Distance))
                        CurrentPage.ActiveTarget = target;
                }
            if (!CurrentPage.HasActiveTarget)
                return offset;
            return offset + Geometry.VectorTo(CurrentPage.ActiveTarget.Source.Centre, CurrentPage.ActiveTarget.Position);
        }

        /// <summary>Starts dragging the transformation tool over the selected shapes which it can change (or copies of them in copy mode); false if there are none</summary>
        private bool StartTransform(ClickPosition position)
        {
            Transformation tool = (Transformation)Shape.CreateShape(EffectiveTool);
            List<Shape> shapes = CurrentPage.SelectedShapes.Where(tool.Permits).ToList();
            if (shapes.Count == 0)
            {
                SetStatusText(tool.RefusalText);
                tool.Dispose();
                return false;
            }
            m_DragTransaction = new Transaction();
            if (Transformation.CopyMode)
            {
                Mapping mapID = new Mapping();
                shapes = shapes.Select(shape => (Shape)shape.Clone(mapID)).ToList();
                foreach (Shape copy in shapes)
                {
                    m_DragTransaction.Create(copy);
                    CurrentPage.AddNew(copy, m_DragTransaction);
                }
                CurrentPage.SelectOnly(shapes);
            }
            else
                foreach (Shape shape in shapes)
                    m_DragTransaction.Edit(shape);
            foreach (Shape shape in shapes)
                shape.Status = Shape.StatusValues.Moved;
            tool.Start(position);
            m_Transforming = tool;
            m_TransformApplied = new Matrix();
            m_Moving = shapes;
            CurrentPage.MovingSelection = true;
            m_Drag = DragModes.Transforming;
            return true;
        }

        /// <summary>Changes the shapes from the transformation already applied to the one from where the tool was pressed to the mouse</summary>
        private void ContinueTransform(ClickPosition position)
        {
            m_Transforming.Float(position);
            Matrix step = m_TransformApplied.Clone();
            step.Invert();
            step.Multiply(m_Transforming.GetMatrix(), MatrixOrder.Append);
            using (TransformAffine transform = new TransformAffine(Transformation.Modes.Move, step))
                foreach (Shape shape in m_Moving)
                    shape.ApplyTransformation(transform);
            m_TransformApplied.Dispose();
            m_TransformApplied = m_Transforming.GetMatrix().Clone();
            InvalidateAll(InvalidationBuffer.Current);
        }

        /// <summary>Ends moving or transforming the shapes; the change is stored for undo if changed, else discarded</summary>
        private void EndMove(bool changed)
        {
            foreach (Shape shape in m_Moving)
                shape.Status = Shape.StatusValues.Complete;
            CurrentPage.MovingSelection = false;
            CurrentPage.ActiveTarget = null;
            if (!changed)
                m_DragTransaction.Cancel();
            else
            {
                foreach (Shape shape in m_Moving)
                {
                    shape.EditorModified();
                    CurrentPage.UpdateIntersectionsWith(shape, true);
                }
                CurrentPage.FinishedModifyingContents(m_DragTransaction);
                m_DropTarget?.DropNotContainer(m_Moving[0], m_DragTransaction);
                Globals.Root.StoreNewTransaction(m_DragTransaction);
            }
            m_Moving = null;
            m_DropTarget = null;
            ForceUpdateGrabSpots();
            InvalidateAll(InvalidationBuffer.All);
            UpdatePrompts();
        }

        /// <summary>Starts dragging the grab spot; false if the shape refuses</summary>
        private bool StartGrab(Shape.GrabSpot spot, ClickPosition position)
        {
            Shape.GrabMovement move = new Shape.GrabMovement(spot, position, position.SnapMode, CurrentPage);
            if (spot.Shape.IsProtected(spot.GrabType == Shape.GrabTypes.Move ? Shape.ProtectOptions.Move : Shape.ProtectOptions.Resize) || !spot.Shape.StartGrabMove(move))
                return false;
            m_DragTransaction = new Transaction();
            m_DragTransaction.Edit(spot.Shape);
            m_GrabMove = move;
            m_Moving = new List<Shape>();
            m_Drag = DragModes.Grab;
            return true;
        }

        private void ContinueGrab(ClickPosition position)
        {
            Shape.GrabMovement move = m_GrabMove;
            ClickPosition previous = move.Current;
            move.Current = position;
            if (position.RequestedSnap == Shape.SnapModes.Angle)
                move.Spot.Shape.DoGrabAngleSnap(move);
            if (move.Current.Snapped.Equals(previous.Snapped))
                return;
            move.Transform = GrabTransformation(move, previous.Snapped, position.Snapped);
            move.Spot.Shape.DoGrabMove(move);
            move.Transform?.Dispose();
            move.Transform = null;
            move.Spot.Shape.EditorModified();
            m_DropTarget = move.GrabType == Shape.GrabTypes.Move ? FindDropTarget(move.Spot.Shape, position.Exact) : null;
            InvalidateAll(InvalidationBuffer.Current);
            UpdatePrompts();
        }

        /// <summary>
        /// The change to the whole shape made by moving the spot from previous to current, for the kinds of spot which change
        /// the shape as a whole (null for those which the shape must handle itself)
        /// </summary>
        private static Transformation GrabTransformation(Shape.GrabMovement move, PointF previous, PointF current)
        {
            Matrix matrix = new Matrix();
            RectangleF bounds = move.Spot.Shape.Bounds;
            switch (move.GrabType)
            {
                case Shape.GrabTypes.Move:
                    matrix.Translate(current.X - previous.X, current.Y - previous.Y);
                    break;
                case Shape.GrabTypes.Rotate:
                    float angle = Geometry.VectorAngle(move.Spot.Focus, current) - Geometry.VectorAngle(move.Spot.Focus, previous);
                    matrix.RotateAt(Geometry.Degrees(angle), move.Spot.Focus);
                    break;
                case Shape.GrabTypes.Corner:
                case Shape.GrabTypes.EdgeMoveH:
                case Shape.GrabTypes.EdgeMoveV:
                    // scales about the opposite corner or edge
                    PointF[] corners = { bounds.Location, new PointF(bounds.Right, bounds.Top), new PointF(bounds.Right, bounds.Bottom), new PointF(bounds.Left, bounds.Bottom) };
                    PointF fixedPoint = move.GrabType == Shape.GrabTypes.Corner ? corners[(move.ShapeIndex + 2) % 4] : Geometry.Centre(bounds);
                    if (move.GrabType == Shape.GrabTypes.EdgeMoveH)
                        fixedPoint.X = move.ShapeIndex == 1 ? bounds.Left : bounds.Right;
                    else if (move.GrabType == Shape.GrabTypes.EdgeMoveV)
                        fixedPoint.Y = move.ShapeIndex == 0 ? bounds.Bottom : bounds.Top;
                    float scaleX = move.GrabType == Shape.GrabTypes.EdgeMoveV ? 1 : Ratio(current.X - fixedPoint.X, previous.X - fixedPoint.X);
                    float scaleY = move.GrabType == Shape.GrabTypes.EdgeMoveH ? 1 : Ratio(current.Y - fixedPoint.Y, previous.Y - fixedPoint.Y);
                    if (scaleX <= 0 || scaleY <= 0)
                    {
                        matrix.Dispose();
                        return null;
                    }
                    matrix.Translate(fixedPoint.X, fixedPoint.Y);
                    matrix.Scale(scaleX, scaleY);
                    matrix.Translate(-fixedPoint.X, -fixedPoint.Y);
                    break;
                default:
                    matrix.Dispose();
                    return null;
            }
            return new TransformAffine(Transformation.Modes.Move, matrix);
        }

        private static float Ratio(float now, float before) => Math.Abs(before) < 0.01f ? 1 : now / before;

        private void EndGrab()
        {
            Shape shape = m_GrabMove.Spot.Shape;
            CurrentPage.ActiveTarget = null;
            if (m_GrabMove.Current == m_GrabMove.Start)
            {
                m_DragTransaction.Cancel();
                ChoosePathElement(shape, m_GrabMove.Start.Exact);
            }
            else
            {
                shape.EditorModified();
                CurrentPage.UpdateIntersectionsWith(shape, true);
                (shape.Parent as IShapeContainer)?.FinishedModifyingContents(m_DragTransaction, m_GrabMove);
                CurrentPage.NotifyIndirectChange(shape, Shape.ChangeAffects.RepaintNeeded | Shape.ChangeAffects.Bounds);
                m_DropTarget?.DropNotContainer(shape, m_DragTransaction);
                Globals.Root.StoreNewTransaction(m_DragTransaction);
            }
            m_GrabMove = null;
            m_Moving = null;
            m_DropTarget = null;
            ForceUpdateGrabSpots();
            InvalidateAll(InvalidationBuffer.All);
            UpdatePrompts();
        }
        #endregion

        #region Keys
        protected override bool IsInputKey(Keys keyData)
        {
            switch (keyData & Keys.KeyCode)
            {
                case Keys.Left:
                case Keys.Right:
                case Keys.Up:
                case Keys.Down:
                case Keys.Tab:
                case Keys.Enter:
                case Keys.Escape:
                    return true;
            }
            return base.IsInputKey(keyData);
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            ActionUsingKeyboard = true;
            if (TypesCharacter(e.KeyData))
            {
                // the character arrives in OnKeyPress
                m_KeyDown = e.KeyData;
                return;
            }
            m_KeyDown = Keys.None;
            if (DoKey(e.KeyData, e.KeyData == Keys.Back ? '\b' : '\0', false))
            {
                e.Handled = true;
                e.SuppressKeyPress = true;
            }
        }

        protected override void OnKeyPress(KeyPressEventArgs e)
        {
            base.OnKeyPress(e);
            if (e.KeyChar < ' ')
                return;
            if (DoKey(m_KeyDown, e.KeyChar, false))
                e.Handled = true;
            m_KeyDown = Keys.None;
        }

        /// <summary>True if the key types a character (which is passed on with the key when it arrives)</summary>
        private static bool TypesCharacter(Keys key)
        {
            if ((key & (Keys.Control | Keys.Alt)) != 0)
                return false;
            Keys code = key & Keys.KeyCode;
            return code >= Keys.A && code <= Keys.Z || code >= Keys.D0 && code <= Keys.D9 || code >= Keys.NumPad0 && code <= Keys.Divide
                || code == Keys.Space || code >= Keys.OemSemicolon && code <= Keys.OemBackslash;
        }

        /// <summary>Types the character, as if its key were pressed</summary>
        public void SimulateKey(char ch)
        {
            DoKey(Keys.None, ch, true);
        }

        /// <summary>
        /// Passes a key to the shape being created, else the shape with the caret (or the only selected shape), else to any
        /// action assigned to the key; true if something used it
        /// </summary>
        internal bool DoKey(Keys key, char ch, bool simulated)
        {
            Globals.Root.UserActive();
            if (CurrentPage == null)
                return false;
            if (key == Keys.Escape && m_Drag != DragModes.None && m_Drag != DragModes.Creating)
            {
                AbandonDrag();
                return true;
            }
            if (OngoingShape != null)
            {
                Shape.VerbResult result = OngoingShape.CombinedKey(key, ch, CurrentPage, simulated, this);
                if (result != Shape.VerbResult.Unexpected)
                {
                    HandleVerbResult(result, null);
                    return true;
                }
            }
            else
            {
                Shape shape = TypingShape(false) ?? (CurrentPage.SelectedCount == 1 ? CurrentPage.SelectedShapes.First() : null);
                if (shape != null && !shape.IsProtected(Shape.ProtectOptions.Text))
                {
                    Transaction transaction = new Transaction();
                    transaction.Edit(shape);
                    Shape.VerbResult result = shape.CombinedKey(key, ch, CurrentPage, simulated, this);
                    if (result != Shape.VerbResult.Unexpected)
                    {
                        ChangeExisting(shape, result, transaction);
                        return true;
                    }
                }
            }
            return key != Keys.None && (UnhandledKey?.Invoke(key) ?? false);
        }

        /// <summary>The shape which receives typing: the ongoing shape (if included and there is one), else the shape with the caret if it is on this page</summary>
        public override Shape TypingShape(bool includeOngoing)
        {
            if (includeOngoing && OngoingShape != null)
                return OngoingShape;
            return base.TypingShape(includeOngoing);
        }
        #endregion

        #region Other actions
        /// <summary>The next click sets the origin of the page's grid</summary>
        public void StartSetOrigin()
        {
            ConcludeOngoing(false);
            m_SettingOrigin = true;
            Cursor = Cursors.Cross;
            UpdatePrompts();
        }

        private void SetOrigin(PointF point)
        {
            m_SettingOrigin = false;
            Cursor = Shape.GetClass(EffectiveTool) == Shape.Classes.Selector ? Cursors.Default : Cursors.Cross;
            Transaction transaction = new Transaction();
            transaction.Edit(CurrentPage);
            CurrentPage.Paper.Origin = new PointF(point.X, -point.Y);
            Globals.Root.StoreNewTransaction(transaction);
            InvalidateAll(InvalidationBuffer.All);
            UpdatePrompts();
        }

        /// <summary>Selects the shape (e.g. the next one with Tab)</summary>
        public void IterateSelectionTo(Shape shape)
        {
            if (shape == null || CurrentPage == null)
                return;
            CurrentPage.SelectOnly(shape);
            if (ActionUsingKeyboard)
                MoveCursor(PointToScreen(Geometry.ToPoint(DataToClient(shape.Centre))));
        }

        /// <summary>Shows the page again (e.g. after its size changed); when newPage is false the selection and any ongoing shape are kept</summary>
        public void DisplayPage(Page page, Document document, bool newPage)
        {
            if (newPage || page != CurrentPage || document != CurrentDocument)
            {
                DisplayPage(page, document);
                return;
            }
            ZoomToFit();
            ForceUpdateGrabSpots();
            InvalidateAll(InvalidationBuffer.All);
        }

        private void Page_ShapeChangedEditing(Shape shape, Shape.ChangeAffects affected, RectangleF area)
        {
            if ((affected & Shape.ChangeAffects.ApplyDefaultStyles) != 0)
                ApplyDefaultStyles(shape);
            if ((affected & (Shape.ChangeAffects.GrabSpots | Shape.ChangeAffects.Bounds)) != 0 && m_Drag == DragModes.None)
                ForceUpdateGrabSpots();
            if ((affected & Shape.ChangeAffects.UpdatePrompts) != 0)
                UpdatePrompts();
            if ((affected & Shape.ChangeAffects.UpdateVerbButtonApplicability) != 0)
                Globals.Notify(Globals.Notifications.VerbApplicabilityChanged);
            // another shape takes over from the ongoing one (a number grid cell turned into an equation)
            if ((affected & Shape.ChangeAffects.SubstituteCurrent) != 0)
                ConcludeOngoing(false);
        }
        #endregion
    }
}
