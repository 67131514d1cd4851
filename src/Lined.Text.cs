using System;
using System.Drawing;

namespace Splash
{
    public abstract partial class Lined
    {
        /// <summary>A label can be added to lined shapes</summary>
        public override LabelModes LabelMode => LabelModes.Allowed;

        /// <summary>The label of an open shape is placed along the line (see LineLabelGetPoints); that of a closed shape within it</summary>
        public override LabelPositions LabelPosition => Closed() ? LabelPositions.TextShape : LabelPositions.Line;

        /// <summary>
        /// Text along a line runs from the first of the LineLabelGetPoints to the second (turned round if that would be
        /// leftwards), across the whole length; the vertical alignment places it below, on or above the line
        /// </summary>
        protected override void SetTextTransforms()
        {
            if (LabelPosition != LabelPositions.Line || m_Vertices.Count < 2)
            {
                base.SetTextTransforms();
                return;
            }
            PointF[] points = LineLabelGetPoints();
            PointF start = points[0], end = points[1];
            if (end.X < start.X - 0.01f)
            {
                start = points[1];
                end = points[0];
            }
            float angle = (float)(Math.Atan2(end.Y - start.Y, end.X - start.X) * 180 / Math.PI);
            SetTextTransforms(start, angle, new SizeF(Geometry.DistanceBetween(start, end), 0));
        }
    }
}
