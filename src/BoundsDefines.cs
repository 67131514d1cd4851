/*
 * Base for shapes whose stored definition is an axis-aligned rectangle, m_Bounds. Bounds
 * calculation returns it, discarding bounds keeps it, grab moves edit it, and Load and Save store
 * it after the base data. Because a RectangleF cannot be rotated, the rotate transform is removed
 * from the allowed actions.
 */
using System.Collections.Generic;
using System.Drawing;

namespace Splash
{
    /// <summary>
    /// A shape defined by its bounding rectangle (m_Bounds), which is stored, moved and resized as the definition of the shape
    /// </summary>
    public abstract class BoundsDefines : Shape
    {
        protected override RectangleF CalculateBounds()
        {
            return m_Bounds;
        }

        /// <summary>The bounds are the definition of the shape, so are kept</summary>
        protected internal override void DiscardBounds()
        { }

        public override AllowedActions Allows => base.Allows & ~AllowedActions.TransformRotate;

        public override bool Degenerate => m_Bounds.Width <= 0 || m_Bounds.Height <= 0;

        public override List<GrabSpot> GetGrabSpots(float scale)
        {
            List<GrabSpot> list = new List<GrabSpot>();
            AddBoundingGrabSpotsForRectangle(list, m_Bounds, Allows, scale, false, this, true);
            return list;
        }

        /// <summary>Corners and edges resize the rectangle, keeping the opposite corner or edge where it is</summary>
        protected internal override void DoGrabMove(GrabMovement move)
        {
            PointF point = move.Current.Snapped;
            RectangleF bounds = m_Bounds;
            switch (move.GrabType)
            {
                case GrabTypes.Corner:
                    // The corners run clockwise from the top-left, so (ShapeIndex + 2) % 4 is the
                    // diagonally opposite corner, which stays fixed. For example, ShapeIndex 0
                    // keeps corners[2], the bottom-right, and the snapped point becomes the other
                    // corner.
                    PointF[] corners = { bounds.Location, new PointF(bounds.Right, bounds.Top), new PointF(bounds.Right, bounds.Bottom), new PointF(bounds.Left, bounds.Bottom) };
                    bounds = Geometry.RectangleFromPoints(corners[(move.ShapeIndex + 2) % 4], point);
                    break;
                case GrabTypes.EdgeMoveV:
                    // ShapeIndex 0 moves the top edge to the pointer's Y; any other index moves
                    // the bottom edge.
                    bounds = move.ShapeIndex == 0 ? RectangleF.FromLTRB(bounds.Left, point.Y, bounds.Right, bounds.Bottom) : RectangleF.FromLTRB(bounds.Left, bounds.Top, bounds.Right, point.Y);
                    break;
                case GrabTypes.EdgeMoveH:
                    // ShapeIndex 1 moves the right edge to the pointer's X; any other index moves
                    // the left edge.
                    bounds = move.ShapeIndex == 1 ? RectangleF.FromLTRB(bounds.Left, bounds.Top, point.X, bounds.Bottom) : RectangleF.FromLTRB(point.X, bounds.Top, bounds.Right, bounds.Bottom);
                    break;
                default:
                    base.DoGrabMove(move);
                    return;
            }
            bounds = bounds.Normalise();
            // A resize that leaves zero width or height after Normalise is ignored and the old
            // bounds stay, so grab moves cannot make the shape Degenerate.
            if (bounds.Width > 0 && bounds.Height > 0)
                m_Bounds = bounds;
        }

        public override IEnumerable<PointF> GetSamplePoints()
        {
            return new[] { Geometry.MiddleLeft(m_Bounds), new PointF(Centre.X, m_Bounds.Top), Geometry.MiddleRight(m_Bounds), new PointF(Centre.X, m_Bounds.Bottom) };
        }

        public override void Load(DataReader reader)
        {
            // Base data is read first, in the same order that Save writes it.
            base.Load(reader);
            m_Bounds = reader.ReadRectangleF();
        }

        public override void Save(DataWriter writer)
        {
            base.Save(writer);
            writer.Write(m_Bounds);
        }
    }
}
