using System.Drawing;

namespace Splash
{
    public partial class StaticView
    {
        /// <summary>The shape which receives typing in this view: the shape with the caret, if it is on this page (null if none)</summary>
        /// <param name="includeOngoing">True to include a shape still being created (see EditableView)</param>
        public virtual Shape TypingShape(bool includeOngoing)
        {
            Shape shape = Shape.CaretShape;
            return shape != null && m_Page != null && shape.FindPage() == m_Page ? shape : null;
        }

        /// <summary>The part of the page visible, in data coordinates; if limitToPage, only the part within the page</summary>
        public RectangleF ViewableArea(bool limitToPage)
        {
            RectangleF area = ViewableArea();
            if (limitToPage && m_Page != null)
                area.Intersect(m_Page.Bounds);
            return area;
        }
    }
}
