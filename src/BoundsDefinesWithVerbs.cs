/*
 * Base for shapes defined by dragging out a rectangle. Start records the snapped start point and a
 * minimum-size rectangle, and Float re-spans the rectangle between that point and the snapped
 * mouse on each move. Complete or Choose finish the drag by applying a last Float, and any
 * rectangle narrower or shorter than MINSIZE is rejected.
 */
using System.Collections.Generic;
using System.Drawing;

namespace Splash
{
    public abstract class BoundsDefinesWithVerbs : BoundsDefines
    {      
        /// <summary>
        /// Static, so it is shared by every instance and each Start overwrites it.
        /// </summary>
        static PointF g_ptStart;
        const float MINSIZE = 2;
        public override Shape.VerbResult Start(ClickPosition position)
        {
            g_ptStart = position.Snapped;
            m_Bounds.Location = position.Snapped;
            m_Bounds.Size = new SizeF(MINSIZE, MINSIZE);
            return Shape.VerbResult.Continuing;
        }
        public override Shape.VerbResult Float(ClickPosition position)
        {
            RectangleF b = Geometry.RectangleFromPoints(g_ptStart, position.Snapped);
            // A rejected move leaves m_Bounds as it was; a drag from (0,0) to (5,1) is only 1 high
            // and so is refused.
            if (b.Width < MINSIZE || b.Height < MINSIZE) return Shape.VerbResult.Rejected;
            m_Bounds = b;
            return Shape.VerbResult.Continuing;
        }
        public override Shape.VerbResult Cancel(ClickPosition position) { return Shape.VerbResult.Destroyed; }
        public override Shape.VerbResult Choose(ClickPosition position) { return Complete(position); }
        public override Shape.VerbResult Complete(ClickPosition position)
        {
            // The final position goes through Float, so completion fails under the same size rule.
            Shape.VerbResult vr = Float(position);
            if (vr == Shape.VerbResult.Rejected) return Shape.VerbResult.Rejected;
            return Shape.VerbResult.Completed;
        }
        public override Shape.VerbResult CompleteRetrospective()
        {
            PlatformUtilities.LogSubError("BoundsDefinesWithVerbs.CompleteRetrospective not expected (unless overridden)", false, false, false);
            return Shape.VerbResult.Continuing;
        }

        public override List<Shape.GrabSpot> GetGrabSpots(float scale)
        {
            List<Shape.GrabSpot> gslist= new List<Shape.GrabSpot>();
            Shape.AddBoundingGrabSpotsForRectangle(gslist, m_Bounds, Allows, scale, false, this, true);
            return gslist;
        }

    }
}
