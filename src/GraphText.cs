using System.Drawing;
using System.Linq;

namespace Splash
{
    /// <summary>
    /// Text labelling a tick of an axis (or the space between two ticks): it is linked to the axis (through the links of both
    /// shapes, with the index of the axis target) and stays beside the tick when the axis changes
    /// </summary>
    public class GraphText : TextLine
    {
        public override Shapes ShapeCode => Shapes.GraphText;

        public override AllowedActions Allows => base.Allows & ~AllowedActions.TransformMove;

        private Axis LinkedAxis => m_Links?.FirstOrDefault()?.Shape as Axis;

        private int LinkIndex => m_Links?.FirstOrDefault()?.Index ?? 0;

        /// <summary>Starts on the tick (or space between ticks) of the axis clicked; elsewhere nothing is created</summary>
        public override VerbResult Start(ClickPosition position)
        {
            foreach (Axis axis in position.Page.HitTestAll(position.Exact, position.Zoom, Shapes.Axis, false, false).OfType<Axis>())
            {
                Axis.AxisTarget target = axis.GetLabelTarget(position);
                if (target == null)
                    continue;
                position.Transaction?.Edit(axis);
                AddLink(axis, target.ShapeIndex);
                axis.NotifyLinkedGraphText(this, target.ShapeIndex);
                TextStyle.Alignment = StringAlignment.Center;
                PlaceOnAxis();
                CreateText();
                CaretGain();
                return VerbResult.Completed;
            }
            return VerbResult.Destroyed;
        }

        /// <summary>Moves the text to its tick: centred below a horizontal axis, or to the left of a vertical one</summary>
        private void PlaceOnAxis()
        {
            Axis axis = LinkedAxis;
            if (axis == null)
                return;
            PointF reference = axis.LabelReferencePointFromTickPoint((float)LinkIndex);
            bool vertical = axis.LabelReferencePointFromTickPoint(PointF.Empty).X != 0;
            RectangleF text = CalculateTextBounds(true);
            SizeF size = text.IsEmpty ? SizeF.Empty : text.Size;
            m_Origin = vertical ? new PointF(reference.X - size.Width, reference.Y - size.Height / 2) : new PointF(reference.X - size.Width / 2, reference.Y);
            ClearTextCache();
        }

        public override VerbResult CombinedKey(System.Windows.Forms.Keys key, char ch, Page page, bool simulated, EditableView fromView)
        {
            VerbResult result = base.CombinedKey(key, ch, page, simulated, fromView);
            if (result == VerbResult.Continuing)
                PlaceOnAxis();
            return result;
        }

        /// <summary>Called by the axis when it changes</summary>
        public override void EditorModified()
        {
            base.EditorModified();
            PlaceOnAxis();
        }

        /// <summary>The text is removed from the axis when it is deleted</summary>
        public override void CaretLose(bool doGlobalNotify = true)
        {
            Axis axis = LinkedAxis;
            base.CaretLose(doGlobalNotify);
            if (Status == StatusValues.Deleted)
                axis?.RemoveLinkedGraphText(this);
        }
    }
}
