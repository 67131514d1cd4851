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

        /// <summary>The tool selected in the shapes palette</summary>
        public Shape.Shapes EffectiveTool = Shape.Shapes.Selector;

        private List<Shape.GrabSpot> m_GrabSpots;

        public override void DisplayPage(Page page, Document document)
        {
            ConcludeOngoing(false);
            if (CurrentPage != null)
                CurrentPage.SelectionChanged -= Page_SelectionChanged;
            base.DisplayPage(page, document);
            if (CurrentPage != null)
                CurrentPage.SelectionChanged += Page_SelectionChanged;
            ForceUpdateGrabSpots();
        }

        private void Page_SelectionChanged()
        {
            ForceUpdateGrabSpots();
            Invalidate();
        }

        /// <summary>Completes (or abandons, if it cannot be completed) the shape being created</summary>
        /// <param name="allowCancel">True to abandon a shape which cannot be completed; otherwise it is kept as far as it has been defined</param>
        public void ConcludeOngoing(bool allowCancel)
        {
            Shape shape = OngoingShape;
            if (shape == null)
                return;
            OngoingShape = null;
            Shape.VerbResult result = shape.CompleteRetrospective();
            if (result == Shape.VerbResult.Completed && !shape.Degenerate)
            {
                Transaction transaction = new Transaction();
                transaction.Create(shape);
                CurrentPage.AddNew(shape, transaction);
                Globals.Root.StoreNewTransaction(transaction);
            }
            else
                shape.Dispose();
            InvalidateAll(InvalidationBuffer.All);
        }

        /// <summary>Recalculates the grab spots of the selected shapes</summary>
        public void ForceUpdateGrabSpots()
        {
            m_GrabSpots = new List<Shape.GrabSpot>();
            if (CurrentPage != null && CurrentPage.SelectedCount == 1)
                foreach (Shape shape in CurrentPage.SelectedShapes)
                    m_GrabSpots.AddRange(shape.GetGrabSpots(PixelsPerUnit) ?? new List<Shape.GrabSpot>());
            Invalidate();
        }

        /// <summary>Removes the keys shown for jumping between shapes</summary>
        public void ClearJumpTargets(bool invalidate)
        {
            if (invalidate)
                Invalidate();
        }

        protected override void DrawOverPage(Canvas canvas, float scale)
        {
            CurrentPage.DrawSelected(canvas, this, scale, scale, false);
            OngoingShape?.Draw(canvas, scale, scale, this, InvalidationBuffer.Current);
            if (m_GrabSpots == null)
                return;
            using (Stroke pen = canvas.CreateStroke(Shape.CurrentHighlightColour, 1 / scale))
            using (Fill fill = canvas.CreateFill(Color.White))
                foreach (Shape.GrabSpot spot in m_GrabSpots)
                {
                    float radius = Shape.GrabSpot.RADIUS / scale;
                    canvas.Rectangle(new RectangleF(spot.Position.X - radius, spot.Position.Y - radius, radius * 2, radius * 2), pen, fill);
                }
        }
    }
}
