using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace Splash
{
    public partial class Page
    {
        /// <summary>True while the user is dragging the selected shapes</summary>
        public bool MovingSelection { get; set; }

        /// <summary>Deletes the selected shapes which may be deleted, recording them in the transaction</summary>
        public void DeleteSelected(Transaction transaction)
        {
            foreach (Shape shape in m_Selected.ToList())
                if ((shape.Allows & Shape.AllowedActions.Delete) != 0 && !shape.IsProtected(Shape.ProtectOptions.Protect))
                    DeleteShape(shape, transaction);
        }

        /// <summary>Deletes a shape which is on this page, either directly or within another shape</summary>
        internal void DeleteShape(Shape shape, Transaction transaction)
        {
            if (shape.Parent == this)
            {
                Delete(shape, transaction);
                return;
            }
            IShapeContainer container = shape.Parent as IShapeContainer;
            if (container == null)
                return;
            transaction.Edit((Datum)container);
            transaction.Delete(shape);
            RectangleF area = shape.RefreshBounds();
            shape.DeleteIntersections();
            container.ContentRemove(shape);
            Deselect(shape);
            shape.Status = Shape.StatusValues.Deleted;
            container.FinishedModifyingContents(transaction);
            NotifyIndirectChange(shape, Shape.ChangeAffects.RepaintNeeded, area);
        }

        /// <summary>Moves the selected shapes (directly on this page) to the front or back, keeping their order among themselves</summary>
        public void SendToFrontBack(bool front, Transaction transaction)
        {
            List<Shape> moving = m_Shapes.Where(shape => m_Selected.Contains(shape)).ToList();
            if (moving.Count == 0)
                return;
            transaction.Edit(this);
            m_Shapes.RemoveAll(moving.Contains);
            if (front)
                m_Shapes.AddRange(moving);
            else
                m_Shapes.InsertRange(0, moving);
            foreach (Shape shape in moving)
                NotifyIndirectChange(shape, Shape.ChangeAffects.RepaintNeeded);
        }

        /// <summary>Moves the selected shape in front of (or behind) the next shape which overlaps it (or the next shape if none does)</summary>
        public void SendToFrontBackOneStep(bool front, Transaction transaction)
        {
            Shape shape = m_Selected.FirstOrDefault(selected => m_Shapes.Contains(selected));
            if (shape == null)
                return;
            int index = m_Shapes.IndexOf(shape);
            int step = front ? 1 : -1;
            int target = index + step;
            if (target < 0 || target >= m_Shapes.Count)
                return;
            RectangleF bounds = shape.RefreshBounds();
            for (int other = target; other >= 0 && other < m_Shapes.Count; other += step)
                if (m_Shapes[other].RefreshBounds().IntersectsWith(bounds))
                {
                    target = other;
                    break;
                }
            transaction.Edit(this);
            m_Shapes.RemoveAt(index);
            m_Shapes.Insert(target, shape);
            NotifyIndirectChange(shape, Shape.ChangeAffects.RepaintNeeded);
        }

        /// <summary>
        /// The shape to select next when stepping through the shapes in order (forward if direction is positive): the one after
        /// the last selected shape, wrapping round; null if the page is empty
        /// </summary>
        public Shape NextSelection(int direction)
        {
            List<Shape> candidates = m_Shapes.Where(shape => !shape.IsProtected(Shape.ProtectOptions.Visibility)).ToList();
            if (candidates.Count == 0)
                return null;
            List<int> selected = m_Selected.Select(shape => candidates.IndexOf(shape)).Where(index => index >= 0).ToList();
            if (selected.Count == 0)
                return direction > 0 ? candidates[0] : candidates[candidates.Count - 1];
            int next = direction > 0 ? selected.Max() + 1 : selected.Min() - 1;
            return candidates[(next + candidates.Count) % candidates.Count];
        }

        /// <summary>Recalculates the intersections between the shape and the other shapes on the page (and itself if checkSelf)</summary>
        public void UpdateIntersectionsWith(Shape shape, bool checkSelf)
        {
            shape.DeleteIntersections();
            if ((shape.Flags & Shape.GeneralFlags.NoIntersections) != 0)
                return;
            RectangleF bounds = shape.RefreshBounds();
            foreach (Shape other in m_Shapes)
                if (other != shape && (other.Flags & Shape.GeneralFlags.NoIntersections) == 0 && other.RefreshBounds().IntersectsWith(bounds))
                    shape.CheckIntersectionsWith(other);
            if (checkSelf)
                shape.CheckIntersectionsWithSelf();
        }
    }
}
