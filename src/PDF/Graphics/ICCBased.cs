/*
 * Represents an ICCBased space by its component count and an alternate space. Colours and image
 * samples are passed unchanged to the alternate's conversions, and EffectiveColourSpace exposes
 * that alternate.
 */
using System;
using System.Drawing;

namespace Splash.PDF.Graphics
{
    public abstract partial class ColourSpace
    {
        private sealed class ICCBased : ColourSpace
        {
            private PDFStream stream;

            private ColourSpace Alternate;

            public ICCBased(Element[] data)
            {
                stream = (PDFStream)data[0];
                // When N is absent it becomes int.MinValue, and without an Alternate entry that
                // reaches the exception below.
                Components = stream.GetInteger("N", int.MinValue);
                if (stream.ContainsKey("Alternate"))
                {
                    // An explicit Alternate is resolved through GetColourSpace, so it can be any
                    // supported family.
                    Alternate = GetColourSpace(stream.Contents["Alternate"]);
                }
                else
                {
                    // default values from PDF 1.3.x - 4.5.5
                    switch (Components)
                    {
                        // Without Alternate, the device space with the same component count is
                        // used: 1 for grey, 3 for RGB, 4 for CMYK.
                        case 1:
                            Alternate = DeviceGray;
                            break;

                        case 3:
                            Alternate = DeviceRGB;
                            break;

                        case 4:
                            Alternate = DeviceCMYK;
                            break;

                        default:
                            throw new InvalidOperationException("ICCBased colourspace, N!=1,3 or 4");
                    }
                }
            }

            protected override Color CalculateOutputColour(float[] values)
            {
                // Values go to the alternate as given, so they must already suit its range and
                // component count.
                return Alternate.CalculateOutputColour(values);
            }
            public override void CalculateImageColour(byte[] values, byte[] bgraOut)
            {
                Alternate.CalculateImageColour(values, bgraOut);
            }

            public override ColourSpace EffectiveColourSpace => Alternate;
        }
    }
}
