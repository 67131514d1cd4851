using System.Drawing;
using System.Linq;

namespace Splash
{
    public partial class Page
    {
        /// <summary>
        /// True if the user may only create shapes within the shapes which allow it (those which are protected, but not
        /// against creating within them); elsewhere is the excluded area.  Only in force while the document is protected
        /// </summary>
        public bool RestrictCreation;

        /// <summary>True if RestrictCreation is in force (the current document being protected)</summary>
        public bool EffectiveRestrictCreation => RestrictCreation && (Globals.Root.CurrentDocument?.ProtectionEnabled ?? false);

        /// <summary>True if the user may create a shape at the point: anywhere, unless creation is restricted to the permitted area</summary>
        public bool PointPermitted(PointF point, float scale)
        {
            if (!EffectiveRestrictCreation)
                return true;
            return m_Shapes.Any(shape => PermitsCreationWithin(shape) && shape.HitTestDetailed(point, scale, true));
        }

        /// <summary>True if the shape is part of the permitted area: protected, but not against creating within it</summary>
        private static bool PermitsCreationWithin(Shape shape) => (shape.Protect & (Shape.ProtectOptions.Protect | Shape.ProtectOptions.CreateWithin)) == Shape.ProtectOptions.Protect
                                                                  && (shape.Flags & Shape.GeneralFlags.EntryAreaMeaningful) != 0;
    }
}
