/*
 * Converts CIE L*a*b* values to a Color by inverting the Lab formulas into XYZ relative to the
 * dictionary's white point and passing the result to the ICC base XYZtoRGB. The constructor sets
 * the white point, the black point and the a* and b* ranges used for clamping.
 */
using System;
using System.Drawing;

namespace Splash.PDF.Graphics
{
    public abstract partial class ColourSpace
    {
        private sealed class Lab : ICC
        {
            private float[] m_Range_A;

            private float[] m_Range_B;

            public Lab(PDFDictionary data)
            {
                Components = 3;
                m_WhitePoint = ((PDFArray)data["WhitePoint"]).ToFloatArray();
                m_BlackPoint = (data["BlackPoint"] as PDFArray)?.ToFloatArray() ?? new float[] { 0f, 0f, 0f };
                // Range holds amin, amax, bmin and bmax; when it is absent, both a* and b* are
                // limited to -100..100.
                var range = (data["Range"] as PDFArray)?.ToFloatArray() ?? new float[] { -100f, 100f, -100f, 100f };
                m_Range_A = new[] { range[0], range[1] };
                m_Range_B = new[] { range[2], range[3] };
            }

            protected override Color CalculateOutputColour(float[] values)
            {
                float Lightness = values[0].LimitTo(0f, 100f);
                float Astar = values[1].LimitTo(m_Range_A[0], m_Range_A[1]);
                float Bstar = values[2].LimitTo(m_Range_B[0], m_Range_B[1]);

                // do the l
                float X = ((Lightness + 16f) / 116f) + (Astar / 500f);
                // These are the intermediate f values: L*=100 with a*=b*=0 gives 1 for all three,
                // g maps that to 1, and X,Y,Z equal the white point.
                float Y = (Lightness + 16f) / 116f;
                float Z = ((Lightness + 16f) / 116f) - (Bstar / 200f);

                float Xn = m_WhitePoint[0] * g(X);
                float Yn = m_WhitePoint[1] * g(Y);
                float Zn = m_WhitePoint[2] * g(Z);

                // convert to RGB
                var colors = XYZtoRGB(Xn, Yn, Zn);
                return Color.FromArgb(255, colors[0], colors[1], colors[2]);
            }

            private float g(float component)
            {
                if (component >= 6.0f / 29.0f)
                {
                    return component * component * component;
                }
                return (float)((108.0f / 841.0f) * (component - (4.0f / 29.0f)));
            }

            public override void CalculateImageColour(byte[] values, byte[] bgraOut)
            {
                throw new Exception("Image colour mapping not understood for Lab colourspace - what range??");
            }
        }
    }
}
