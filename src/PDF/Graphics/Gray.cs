/*
 * Converts single-component grey to opaque grey: fills from a 0–1 value, and image samples by
 * copying the byte into the blue, green and red slots.
 */
using System;
using System.Drawing;

namespace Splash.PDF.Graphics
{
	public abstract partial class ColourSpace
	{
		public sealed class Gray : ColourSpace
		{
			public Gray()
			{
				Components = 1;
				DefaultColour = new PDFColour(this, new float[1], Color.Black);
			}

			protected override Color CalculateOutputColour(float[] values)
			{
				if (values.Length != 1)
					throw new ArgumentException("Gray requires 1 value");

				// get the brush colour
				var bytevalue = (int)(values[0] * 255);
				// The value is scaled to 0–255 with truncation (0.5 gives 127), and out-of-range
				// input is limited to 0–255.
				byte graycomp = (byte)bytevalue.LimitTo(0, 255);
				// convert to colour objects
				return Color.FromArgb(255, (int)graycomp, (int)graycomp, (int)graycomp);
			}

			public override void CalculateImageColour(byte[] values, byte[] bgraOut)
			{
				bgraOut[0] = values[0];
				bgraOut[1] = values[0];
				bgraOut[2] = values[0];
				bgraOut[3] = 255;
			}
		}
	}
}
