/*
 * Implements CalRGB by decoding three components through a per-channel gamma and a 3×3 matrix into
 * CIE XYZ. The result then goes to the ICC base class's XYZtoRGB, which adapts the white point,
 * compensates for the black point and applies the sRGB transfer curve. The constructor fills the
 * white point, black point, gamma and matrix fields that those steps read.
 */
using System;
using System.Drawing;

namespace Splash.PDF.Graphics
{
    public abstract partial class ColourSpace
    {
        private sealed class CalRGB : ICC
        {
            private readonly float[] m_Gamma;

            private readonly float[] m_Matrix;

            public CalRGB(PDFDictionary parameters, string name)
            {
                Components = 3;
                m_WhitePoint = (parameters["WhitePoint"] as PDFArray).ToFloatArray();
                // A missing BlackPoint, Gamma or Matrix falls back to zero black, gamma 1 per
                // channel and the identity, so a dictionary with only WhitePoint maps A,B,C
                // straight to X,Y,Z.
                m_BlackPoint = (parameters["BlackPoint"] as PDFArray)?.ToFloatArray() ?? new float[] { 0f, 0f, 0f };
                m_Gamma = (parameters["Gamma"] as PDFArray)?.ToFloatArray() ?? new float[] { 1f, 1f, 1f };
                m_Matrix = (parameters["Matrix"] as PDFArray)?.ToFloatArray() ?? new float[]
                {
                    1f, 0f, 0f,
                    0f, 1f, 0f,
                    0f, 0f, 1f
                };
            }
            protected override Color CalculateOutputColour(float[] values)
            {
                int[] colors = ConvertToRGB(values, 1.0f);
                return Color.FromArgb(255, colors[0], colors[1], colors[2]);
            }

            /// <summary>
            /// Image bytes are divided by 255 to reach the 0–1 range that ConvertToRGB clamps to;
            /// the results go out reversed as B,G,R with alpha 255.
            /// </summary>
            public override void CalculateImageColour(byte[] values, byte[] bgraOut)
            {
                int[] colors = ConvertToRGB(new float[] {
                    values[0]/255f,
                    values[1]/255f,
                    values[2]/255f }, 1.0f);

                bgraOut[0] = (byte)colors[2];
                bgraOut[1] = (byte)colors[1];
                bgraOut[2] = (byte)colors[0];
                bgraOut[3] = 255;
            }

            /// <summary>
            /// Clamping to 0–1 comes before Math.Pow, so no negative base meets a fractional gamma.
            /// The 9-element Matrix is read column-wise: entries 0–2 are the X,Y,Z contributions of
            /// A, 3–5 those of B, and 6–8 those of C. Example with the identity matrix and gamma 1:
            /// A=0.5 and B=C=0 give X=0.5 and Y=Z=0.
            /// </summary>
            private int[] ConvertToRGB(float[] src, float scale)
            {
                // get the numbers into range 0.0f-1.0f
                float A = (src[0] * scale).LimitTo(0f, 1f);
                float B = (src[1] * scale).LimitTo(0f, 1f);
                float C = (src[2] * scale).LimitTo(0f, 1f);

                // gamma functions operate on values in 0.0f - 1.0f
                double gA = Math.Pow(A, m_Gamma[0]);
                double gB = Math.Pow(B, m_Gamma[1]);
                double gC = Math.Pow(C, m_Gamma[2]);

                // From specification
                double X = (m_Matrix[0] * gA) + (m_Matrix[3] * gB) + (m_Matrix[6] * gC);
                double Y = (m_Matrix[1] * gA) + (m_Matrix[4] * gB) + (m_Matrix[7] * gC);
                double Z = (m_Matrix[2] * gA) + (m_Matrix[5] * gB) + (m_Matrix[8] * gC);

                float Xf = (float)X;
                float Yf = (float)Y;
                float Zf = (float)Z;
                return XYZtoRGB(Xf, Yf, Zf);
            }
        }
    }
}
