/*
 * Returned for unrecognised colour space names so drawing can continue: fills use Color.LightGray,
 * and image pixels become opaque 192,192,192. Components stays at its default of 0.
 */
using System.Drawing;

namespace Splash.PDF.Graphics
{
    public abstract partial class ColourSpace
    {
        internal class InvalidColourSpace : ColourSpace
        {

            protected override Color CalculateOutputColour(float[] values)
            {
                return Color.LightGray;
            }

            public override void CalculateImageColour(byte[] values, byte[] bgraOut)
            {
                bgraOut[0] = bgraOut[1] = bgraOut[2] = 0xC0;
                bgraOut[3] = 255;
            }
        }
    }
}
