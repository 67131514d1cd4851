using System.Drawing;

namespace Splash
{
    public abstract partial class Shape
    {
        /// <summary>The point at which the shape is marked (e.g. for keyboard selection); by default its centre</summary>
        public virtual PointF Middle => Centre;
    }
}
