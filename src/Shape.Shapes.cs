using System.Collections.Generic;
using System.Drawing;

namespace Splash
{
    public abstract partial class Shape
    {
        /// <summary>The format of coordinates in diagnostic output</summary>
        protected const string DiagnosticFormat = "0.###";

        /// <summary>Calculates the bounds now if they are not known</summary>
        protected void EnsureBounds()
        {
            if (m_Bounds.IsEmpty)
                m_Bounds = CalculateBounds();
        }

        /// <summary>The point at which the shape is considered to be, e.g. for keyboard jumps (by default the centre)</summary>
        public virtual PointF Middle => Centre;

        /// <summary>The smallest area covering the shape itself (excluding any text or ticks drawn around it)</summary>
        public virtual RectangleF MinimalBounds => Bounds;

        /// <summary>True if the inside of the shape is painted</summary>
        public virtual bool IsFilled => false;

        /// <summary>The angles of the lines of this shape (to which other shapes can snap); null if none are relevant</summary>
        public virtual float[] GetRelevantAngles() => null;

        /// <summary>Some points on (or within the outline of) this shape</summary>
        public virtual IEnumerable<PointF> GetSamplePoints()
        {
            return new[] { Centre };
        }

        /// <summary>Snaps the definition of the shape to the grid, angles or other shapes; false if nothing changed</summary>
        public virtual bool Tidy(SnapModes mode, Page page) => false;

        /// <summary>Called when a shape linked to this changes</summary>
        public virtual void OnLinkedChanged(Transaction transaction)
        { }

        /// <summary>Draws a target on a line of this shape: by default a short line through the target in its direction</summary>
        public virtual void DrawLineTarget(Target target, Graphics gr, Pen pn, int activePhase)
        {
            SizeF half = Geometry.ScalarToVector(Target.RADIUS, target.Angle);
            gr.DrawLine(pn, target.Position - half, target.Position + half);
        }

        #region Segments and cutting
        /// <summary>
        /// The part of this shape's outline leading away from the intersection (which must involve this shape), forwards or
        /// backwards along the outline, up to the next intersection or end; null if the outline goes no further that way
        /// </summary>
        public virtual Segment GetSegment(Intersection fromIntersection, bool forward) => null;

        /// <summary>True if the segment is part of this shape's outline</summary>
        public virtual bool ContainsSegment(Segment segment) => false;

        /// <summary>True if the line of the scissors crosses this shape</summary>
        public virtual bool IsCut(Scissors scissors)
        {
            return scissors.Crosses(this);
        }

        /// <summary>The pieces which replace this shape when it is cut by the scissors; null if this cannot be cut</summary>
        public virtual List<Shape> Cut(Scissors scissors, Transaction transaction) => null;

        /// <summary>Removes the intersection from this shape only</summary>
        internal void RemoveIntersection(Intersection intersection)
        {
            m_Intersections.Remove(intersection);
        }
        #endregion
    }
}
