using System.Collections.Generic;

namespace Splash
{
    /// <summary>
    /// A shape made of other shapes, which Page.Ungroup replaces with them (a Group, or a PDF fragment once split)
    /// </summary>
    public interface IGroup
    {
        /// <summary>The contained shapes, back to front</summary>
        List<Shape> Contents { get; }
    }
}
