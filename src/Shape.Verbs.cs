using System.Collections.Generic;
using System.Linq;

namespace Splash
{
    public abstract partial class Shape
    {
        /// <summary>True if double-clicking this shape (the first selected) applies to the whole selection; by default only when it is the only shape selected</summary>
        public virtual bool CanDoubleClickWith(IEnumerable<Shape> selection) => selection.All(shape => shape == this);

        /// <summary>Snaps the shape's points to the grid, other shapes or the angle steps (as the mode says); false if nothing changed</summary>
        public virtual bool Tidy(SnapModes mode, Page page) => false;
    }
}
