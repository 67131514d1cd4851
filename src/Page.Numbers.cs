using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace Splash
{
    public partial class Page
    {
        /// <summary>
        /// All the shapes whose bounds meet the rectangle, front first; optionally only those of one kind.  If tolerant the bounds
        /// are enlarged as for a click at the given zoom
        /// </summary>
        public IEnumerable<Shape> HitTestAll(RectangleF rectangle, float zoom, Shape.Shapes only, bool tolerant)
        {
            foreach (Shape shape in Enumerable.Reverse(m_Shapes))
            {
                if (only != Shape.Shapes.Null && only != Shape.Shapes.Any && shape.ShapeCode != only)
                    continue;
                RectangleF bounds = shape.Bounds;
                if (tolerant)
                    bounds.Inflate(2 / zoom, 2 / zoom);
                if (bounds.IntersectsWith(rectangle))
                    yield return shape;
            }
        }
    }
}
