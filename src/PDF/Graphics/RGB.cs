/*
 * Device RGB space: fills take three 0–1 components, and image samples copy their red, green and
 * blue bytes into BGRA with opaque alpha.
 */
using System;
using System.Drawing;

namespace Splash.PDF.Graphics
{
    public abstract partial class ColourSpace
    {
        public sealed class RGB : ColourSpace
        {
            /// <summary>
            /// Tomato and FromNetColour store the Color's 0–255 channel bytes as component values
            /// and pair them with that Color directly, without calling CalculateOutputColour.
            /// </summary>
            public static PDFColour Tomato = new PDFColour(DeviceRGB, new float[] { Color.Tomato.R, Color.Tomato.G, Color.Tomato.B }, Color.Tomato);

            public RGB()
            {
                Components = 3;
                DefaultColour = new PDFColour(this, new float[3], Color.Black);
            }

            protected override Color CalculateOutputColour(float[] values)
            {
                if (values.Length != 3)
                    throw new ArgumentException("RGB requires 3 values");

                // convert to colour objects
                return Color.FromArgb(255,
                    (int)Component(values[0]),
                    (int)Component(values[1]),
                    (int)Component(values[2]));
            }

            private static byte Component(float value)
            {
                // The value is scaled and truncated, then limited to 0–255; for example, 0.5 gives
                // 127 and 1.2 gives 306, which is limited to 255.
                var colorValue = (int)(value * 255);
                return (byte)colorValue.LimitTo(0, 255);
            }

            public override void CalculateImageColour(byte[] values, byte[] bgraOut)
            {
                // Source bytes arrive in R,G,B order, so they are reversed for BGRA.
                bgraOut[0] = values[2];
                bgraOut[1] = values[1];
                bgraOut[2] = values[0];
                bgraOut[3] = 255;
            }

            public PDFColour FromNetColour(Color color)
            {
                return new PDFColour(this, new float[] { color.R, color.G, color.B }, color);
            }
        }
    }
}
