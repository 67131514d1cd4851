/*
 * Implements DeviceN: N colourant components pass through a tint function into an alternate colour
 * space, whose Color becomes the result. The colourant name array only fixes Components. Image
 * samples use a lookup table for single-channel data and a per-sample tint evaluation otherwise.
 */
using System;
using System.Drawing;

namespace Splash.PDF.Graphics
{
	public abstract partial class ColourSpace
	{
		private sealed class DeviceN : ColourSpace
		{
			private readonly ColourSpace Alternate;
			private readonly PDFFunction Tint;
			private Color[] m_SingleChannelCache;

			public DeviceN(Element[] data)
			{
				// data holds the names array, the alternate space and the tint function, in that
				// order.
				if (data.Length < 3)
					throw new Exception("DeviceN colorspace requires 3 or 4 values");

				PDFArray dataElement = (PDFArray)data[0].Actualise();
				Components = dataElement.Length;
				Alternate = GetColourSpace(data[1]);
				Tint = (PDFFunction)data[2].Actualise();
			}

			protected override Color CalculateOutputColour(float[] values)
			{
				// apply the Tint transformation
				var result = Tint.Calculate(values);

				// return the calculated brush colour in the alternate space
				return Alternate.CalculateOutputColour(result);
			}

			public override void CalculateImageColour(byte[] values, byte[] bgraOut)
			{
				Color result;
				if (Components == 1)
				{
					if (m_SingleChannelCache == null)
					{
						// initialize single channel cache
						FillSingleChannelCache();
					}
					// A single-channel sample has only 256 possible values, so the table built
					// once on first use maps each byte straight to its colour.
					result = m_SingleChannelCache[values[0]];
				}
				else
				{
					// Multi-channel samples are scaled from 0–255 to 0–1 and run through the tint
					// function on every call.
					float[] actual = new float[values.Length];
					for (int i = 0; i < values.Length; i++)
					{
						actual[i] = values[i] / 255f;
					}

					// apply the Tint transformation
					float[] tintResult = Tint.Calculate(actual);

					// return the calculated brush colour in the alternate space
					result = Alternate.CalculateOutputColour(tintResult);
				}
				bgraOut[0] = result.B;
				bgraOut[1] = result.G;
				bgraOut[2] = result.R;
				// Alpha comes from the alternate space's colour rather than being fixed at 255.
				bgraOut[3] = result.A;
			}

			private void FillSingleChannelCache()
			{
				m_SingleChannelCache = new Color[256];
				var values = new float[1];
				for (int i = 0; i <= 255; i++)
				{
					// Entry i holds the colour for tint i/255; for example, entry 51 holds tint
					// 0.2.
					values[0] = i / 255f;
					m_SingleChannelCache[i] = Alternate.CalculateOutputColour(Tint.Calculate(values));
				}
			}
		}
	}
}
