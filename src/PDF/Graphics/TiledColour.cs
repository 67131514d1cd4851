/*
 * Paints with a pre-rendered tile bitmap: brushes and pens are texture brushes over the bitmap.
 * The pattern's output matrix and its inverse are computed once in the constructor and exposed as
 * ExtraMatrix and InverseExtraMatrix. It reports no relevant colours.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace Splash.PDF.Graphics
{
    public abstract partial class ColourSpace
    {
        public class TiledColour : PDFColour
        {
            internal Bitmap m_Tile;

            public TiledColour(ColourSpace space, Bitmap tile, Matrix outputMatrix) : base(space)
            {
                m_Tile = tile;
                ExtraMatrix = outputMatrix;
                InverseExtraMatrix = Geometry.GetInverse(outputMatrix);
            }

            public override Pen CreatePen(float width, float alpha = 1)
            {
                using (Brush brush = CreateBrush(alpha))
                {
                    return new Pen(brush, width);
                }
            }

            public override Brush CreateBrush(float alpha, float preScale = 1)
            {
                // Only preScale 1 is supported; any other value throws NotImplementedException.
                if (preScale != 1)
                {
                    throw new NotImplementedException("preScaled TileBrush");
                }
                // Each call returns a new TextureBrush over m_Tile.
                return new TextureBrush(m_Tile);
            }

            public override Matrix ExtraMatrix { get; }

            public override Matrix InverseExtraMatrix { get; }

            public override IEnumerable<Color> GetRelevantColours()
            {
                return new Color[] { };
            }
        }
    }
}
