using System.Collections.Generic;
using System.Linq;

namespace Splash
{
    public abstract partial class Shape
    {
        /// <summary>True if double-clicking this shape (the first selected) applies to the whole selection; by default only when it is the only shape selected</summary>
        public virtual bool CanDoubleClickWith(IEnumerable<Shape> selection) => selection.All(shape => shape == this);
    }
}
