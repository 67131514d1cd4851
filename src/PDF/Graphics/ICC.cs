using System;
using System.Drawing;

using static System.Math;
using static Splash.PDF.Extensions;

namespace Splash.PDF.Graphics
{
	public abstract partial class ColourSpace
	{
		private abstract class ICC : ColourSpace
		{
			protected ICC() : base()
			{
			}

			private static readonly float[] BRADFORD_SCALE_MATRIX = new[]
				{ 0.8951f, 0.2664f, -0.1614f, -0.7502f, 1.7135f, 0.0367f, 0.0389f, -0.0685f, 1.0296f };

			private static readonly float[] BRADFORD_SCALE_INVERSE_MATRIX = new[]
				{
					0.9869929f, -0.1470543f, 0.1599627f, 0.4323053f, 0.5183603f, 0.0492912f, -0.0085287f, 0.0400428f,
					0.9684867f
				};

			private static readonly float[] SRGB_D65_XYZ_TO_RGB_MATRIX = new[]
					{
						3.2404542f, -1.5371385f, -0.4985314f, -0.969266f, 1.8760108f, 0.041556f, 0.0556434f, -0.2040259f,
						1.0572252f
					};

			private static readonly float[] FLAT_WHITEPOINT_MATRIX = new[] { 1.0f, 1.0f, 1.0f };

			protected float[] m_WhitePoint;
			protected float[] m_BlackPoint;

			protected int[] XYZtoRGB(float X, float Y, float Z)
			{
				// convert these using the whitepoint
				float[] XYZ_Flat = NormalizeWhitePointToFlat(new[] {
					X,
					Y,
					Z
				});

				// compensate for the black point
				var XYZ_Flat_BlackComp = CompensateBlackPoint(XYZ_Flat);

				// normalize using the white point
				float[] D65 = NormalizeWhitePointToD65(FLAT_WHITEPOINT_MATRIX, XYZ_Flat_BlackComp);

				// convert from D65 XYZ using whitepoint
				float[] sRGB = MatrixProduct(SRGB_D65_XYZ_TO_RGB_MATRIX, D65);

				// linearize for gamma correction
				float sR = sRGBTransferFunction(sRGB[0]);
				float sG = sRGBTransferFunction(sRGB[1]);
				float sB = sRGBTransferFunction(sRGB[2]);

				// convert to integer colors - we are all in range 0.0-1.0
				return new[] { (int)(sR * 255), (int)(sG * 255), (int)(sB * 255) };
			}

			private float[] NormalizeWhitePointToFlat(float[] XYZ_In)
			{
				// Bradford linear scaling from (near) identity matrix
				var LMS = MatrixProduct(BRADFORD_SCALE_MATRIX, XYZ_In);

				// normalize based on whitepoint values
				var LMS_Normed = ConvertToFlat(m_WhitePoint, LMS);

				// scale back using Bradford inverse matrix
				var XYZ_Flat = MatrixProduct(BRADFORD_SCALE_INVERSE_MATRIX, LMS_Normed);

				return XYZ_Flat;
			}

			private float[] CompensateBlackPoint(float[] XYZ_Flat)
			{
				// decode black point
				float blackX = DecodeL(m_BlackPoint[0]);
				float blackY = DecodeL(m_BlackPoint[1]);
				float blackZ = DecodeL(m_BlackPoint[2]);

				// the compensation is
				// (X - blackX) * (1/(1-blackX))
				float scaleX = (float)(1 / (1 - blackX));
				float offsetX = 1 - scaleX;
				float scaleY = (float)(1 / (1 - blackY));
				float offsetY = 1 - scaleY;
				float scaleZ = (float)(1 / (1 - blackZ));
				float offsetZ = 1 - scaleZ;

				var XYZ_Flat_BlackPointCompensated = new[] {
					(XYZ_Flat[0] * scaleX) + offsetX,
					(XYZ_Flat[1] * scaleY) + offsetY,
					(XYZ_Flat[2] * scaleZ) + offsetZ
				};

				return XYZ_Flat_BlackPointCompensated;
			}

			private float[] NormalizeWhitePointToD65(float[] sourceWhitePoint, float[] XYZ_In)
			{
				// Bradford linear scaling from (near) identity matrix
				var LMS = MatrixProduct(BRADFORD_SCALE_MATRIX, XYZ_In);

				// normalize based on whitepoint values
				var LMS_Normed = ConvertToD65(sourceWhitePoint, LMS);

				// scale back using Bradford inverse matrix
				var XYZ_D65 = MatrixProduct(BRADFORD_SCALE_INVERSE_MATRIX, LMS_Normed);

				return XYZ_D65;
			}

			private static float DecodeL(float L)
			{
				if (L < 0)
				{
					return -DecodeL(-L);
				}
				if (L > 8.0f)
				{
					return (float)Pow((L + 16) / 116, 3);
				}
				return (float)(L * Pow(6.0f / 29, 3) / 8.0);
			}

			private static float[] MatrixProduct(float[] a, float[] b)
			{
				return new[] { (a[0] * b[0]) + (a[1] * b[1]) + (a[2] * b[2]), (a[3] * b[0]) + (a[4] * b[1]) + (a[5] * b[2]), (a[6] * b[0]) + (a[7] * b[1]) + (a[8] * b[2]) };
			}

			private static float[] ConvertToFlat(float[] sourceWhitePoint, float[] LMS)
			{
				return new[] {
					LMS[0] * 1 / sourceWhitePoint[0],
					LMS[1] * 1 / sourceWhitePoint[1],
					LMS[2] * 1 / sourceWhitePoint[2]
				};
			}

			private float[] ConvertToD65(float[] sourceWhitePoint, float[] LMS)
			{
				// adapt to D65 white point, which is what sRGB uses
				return new[] { LMS[0] * 0.95047f / sourceWhitePoint[0], LMS[1] * 1f / sourceWhitePoint[1], LMS[2] * 1.08883f / sourceWhitePoint[2] };
			}

			private static float sRGBTransferFunction(float colourComponent)
			{
				if (colourComponent <= 0.0031308f)
				{
					return (12.92f * colourComponent).LimitTo(0, 1);
				}
				else
				{
					return ((float)(1.055f * Pow(colourComponent, 5.0 / 12.0) - 0.055f)).LimitTo(0, 1);
				}
			}
		}
	}
}
