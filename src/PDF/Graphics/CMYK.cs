/*
 * Converts four-component CMYK values into opaque System.Drawing colours, both for vector fills
 * (components 0–1) and for image samples (bytes 0–255, written as BGRA). All three conversion
 * paths invert each component onto a 0–255 scale. They feed cyan, magenta and yellow through the
 * same fixed polynomial with cross terms, then scale every channel by the inverted black, so full
 * black always gives RGB 0,0,0.
 */
using System.Drawing;

namespace Splash.PDF.Graphics
{
    public abstract partial class ColourSpace
    {
        public sealed class CMYK : ColourSpace
        {
            /// <summary>
            /// This instance is shared as DeviceCMYK; its default colour has four zero components
            /// and an output fixed to black.
            /// </summary>
            public CMYK()
            {
                Components = 4;
                DefaultColour = new PDFColour(this, new float[4], Color.Black);
            }

            /// <summary>
            /// Overrides the base CreateColour with the same arithmetic as CalculateOutputColour.
            /// The inputs are not clamped before the polynomial; only the final channels are
            /// limited. Trace: all four values 0 give c=m=y=k=255, so red ≈ 255.2, green ≈ 255.3
            /// and blue ≈ 254.7, which truncate to 255,255,254.
            /// </summary>
            public override PDFColour CreateColour(float[] values)
            {
                // get the base colour
                float c = 255 * (1 - values[0]);
                float m = 255 * (1 - values[1]);
                float y = 255 * (1 - values[2]);
                float k = 255 * (1 - values[3]);
                float red = 80 + .5882F * c - .3529F * m - .1373F * y + .00185F * c * m + .00046F * y * c;
                float green = 66 - .1961F * c + .2745F * m - .0627F * y + .00215F * c * m + .00008F * y * c + .00062F * y * m;
                float blue = 86 - .3255F * c - .1569F * m + .1647F * y + .00046F * c * m + .00123F * y * c + .00215F * y * m;
                // Multiplying by k/255 darkens every channel together, so values[3] = 1 gives k =
                // 0 and black whatever the other inks are.
                red = red * k / 255;
                green = green * k / 255;
                blue = blue * k / 255;

                // convert to colour objects
                Color c1 = Color.FromArgb(255,
                        ((int)red).LimitTo(0, 255),
                        ((int)green).LimitTo(0, 255),
                        ((int)blue).LimitTo(0, 255));
                return new PDFColour(this, values, c1);
            }

            /// <summary>
            /// Same conversion as CreateColour, but returns only the Color.
            /// </summary>
            protected override Color CalculateOutputColour(float[] values)
            {
                // get the base colour
                float c = 255 * (1 - values[0]);
                float m = 255 * (1 - values[1]);
                float y = 255 * (1 - values[2]);
                float k = 255 * (1 - values[3]);
                float red = 80 + .5882F * c - .3529F * m - .1373F * y + .00185F * c * m + .00046F * y * c;
                float green = 66 - .1961F * c + .2745F * m - .0627F * y + .00215F * c * m + .00008F * y * c + .00062F * y * m;
                float blue = 86 - .3255F * c - .1569F * m + .1647F * y + .00046F * c * m + .00123F * y * c + .00215F * y * m;
                red = red * k / 255;
                green = green * k / 255;
                blue = blue * k / 255;

                // convert to colour objects
                return Color.FromArgb(255,
                        ((int)red).LimitTo(0, 255),
                        ((int)green).LimitTo(0, 255),
                        ((int)blue).LimitTo(0, 255));
            }

            /// <summary>
            /// Image samples are bytes where 0 means no ink and 255 full ink, so 255 − value puts
            /// them on the same 0–255 scale as c, m, y and k above. The channels are written in
            /// B,G,R,A order with alpha 255.
            /// </summary>
            public override void CalculateImageColour(byte[] values, byte[] bgraOut)
            {
                // conversion in integers!
                int c = 255 - values[0];
                int m = 255 - values[1];
                int y = 255 - values[2];
                int k = 255 - values[3];
                float red = 80 + .5882F * c - .3529F * m - .1373F * y + .00185F * c * m + .00046F * y * c;
                float green = 66 - .1961F * c + .2745F * m - .0627F * y + .00215F * c * m + .00008F * y * c + .00062F * y * m;
                float blue = 86 - .3255F * c - .1569F * m + .1647F * y + .00046F * c * m + .00123F * y * c + .00215F * y * m;
                red = red * k / 255f;
                green = green * k / 255f;
                blue = blue * k / 255f;

                // convert to colour objects
                bgraOut[0] = (byte)((int)blue).LimitTo(0, 255);
                bgraOut[1] = (byte)((int)green).LimitTo(0, 255);
                bgraOut[2] = (byte)((int)red).LimitTo(0, 255);
                bgraOut[3] = 255;
            }
        }
    }
}
