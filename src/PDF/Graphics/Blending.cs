/*
 * Implements the PDF blend modes as small function objects. GetFunction maps a Modes value to a
 * new instance, and callers pass backdrop and source values to Calculate. Separable modes work per
 * channel, either as bytes from 0 to 255 with integer arithmetic or as floats from 0 to 1. The
 * four non-separable modes derive from Inseparable, which makes the per-channel overloads throw
 * and reports Separable as false, so callers must check Separable before choosing an overload.
 * Those four modes mix hue, saturation and luminosity through the shared Lum, SetLum, ClipColour,
 * Sat and SetSat helpers.
 */
using System;
using System.Drawing;

namespace Splash.PDF.Graphics
{
	/// <summary>
	/// Blending modes defining how to render overlapping objects in PDF 1.4 
	/// </summary>
	public static class Blending
	{
		/// <summary>
		/// The Blending Modes available in PDF version 1.4 (and some later).
		/// </summary>
		public enum Modes
		{
			Normal = 0,
			Multiply,
			Darken,
			Lighten,
			Overlay,
			Screen,
			ColorDodge,
			ColorBurn,
			HardLight,
			SoftLight,
			Difference,
			Hue,
			Saturation,
			Color,
			Luminosity
		}

		/// <summary>
		/// Every one of the fifteen enum members has a case, so the default branch runs only for an
		/// integer cast outside the enum; it reports through Globals.NonFatalOperationalError and
		/// falls back to Normal instead of throwing.
		/// </summary>
		public static Function GetFunction(Modes mode)
		{
			switch (mode)
			{
				case Modes.Normal: return new Normal();
				case Modes.Multiply: return new Multiply();
				case Modes.Lighten: return new Lighten();
				case Modes.Darken: return new Darken();
				case Modes.Screen: return new Screen();

				case Modes.ColorDodge: return new ColorDodge();
				case Modes.ColorBurn: return new ColorBurn();
				case Modes.HardLight: return new HardLight();
				case Modes.SoftLight: return new SoftLight();
				case Modes.Difference: return new Difference();
				case Modes.Overlay: return new Overlay();                 

				case Modes.Color: return new Colour();
				case Modes.Hue: return new Hue();
				case Modes.Saturation: return new Saturation();
				case Modes.Luminosity: return new Luminosity();

				default:
					Globals.NonFatalOperationalError("No blend mode function defined for: " + mode.ToString(), true);
					return new Normal();
			}
		}

		/// <summary>
		/// In every overload, back is the backdrop component and source is the component being
		/// painted.
		/// </summary>
		public abstract class Function
		{
			public abstract byte Calculate(byte back, byte source);
			public abstract float Calculate(float back, float source);
			/// <summary>
			/// Blends R, G and B independently with the byte overload; the input alphas are ignored
			/// and the result is always opaque.
			/// </summary>
			public virtual Color Calculate(Color back, Color source)
			{
				return(Color.FromArgb(255, (int)Calculate(back.R, source.R), (int)Calculate(back.G, source.G), (int)Calculate(back.B, source.B)));
			}
			public virtual bool Separable { get { return(true); } }
		}

		private class Normal : Function
		{
			public override byte Calculate(byte back, byte source)
			{
				return(source);
			}
			public override float Calculate(float back, float source)
			{
				return(source);
			}
		}

		private class Screen : Function
		{
			public override byte Calculate(byte back, byte source)
			{
				// Integer division truncates: back 128 and source 128 give 256 - 16384/255 = 256 -
				// 64 = 192.
				return((byte)(back + source - (back * source) / 255));
			}
			public override float Calculate(float back, float source)
			{
				return(back + source - back * source);
			}
		}

		private class Multiply : Function
		{
			public override byte Calculate(byte back, byte source)
			{
				// The largest product is 255*255, so dividing by 255 keeps the result in byte
				// range; 128 and 128 give 64.
				return((byte)(back * source / 255));
			}
			public override float Calculate(float back, float source)
			{
				return(back * source);
			}
		}

		private class Darken : Function
		{
			public override byte Calculate(byte back, byte source)
			{
				return(Math.Min(back, source));
			}
			public override float Calculate(float back, float source)
			{
				return(Math.Min(back, source));
			}
		}

		private class Lighten : Function
		{
			public override byte Calculate(byte back, byte source)
			{
				return(Math.Max(back, source));
			}
			public override float Calculate(float back, float source)
			{
				return(Math.Max(back, source));
			}
		}

		private class HardLight : Function
		{
			public override byte Calculate(byte back, byte source)
			{
				// 127 is the byte counterpart of 0.5 in the float form. In the upper branch,
				// source 200 gives fix 145, and back 100 then yields 100 + 145 - 14500/255 = 245 -
				// 56 = 189.
				if (source <= 127)
					return((byte)(back * 2 * source / 255));
				else
				{
					int fix = 2 * source - 255;
					return((byte)(back + fix - back * fix / 255));
				}
			}
			public override float Calculate(float back, float source)
			{
				if (source <= 0.5f)
					return(back * 2 * source);
				else
				{
					source = 2 * source - 1;
					return(back + source - back * source);
				}
			}
		}

		private class Overlay : Function
		{
			public override byte Calculate(byte back, byte source)
			{
				// This is HardLight with the roles swapped, branching on back. For example, back
				// 200 and source 100 give 255 - 2*55*155/255 = 255 - 66 = 189.
				if (back <= 127)
					return((byte)(2 * back * source / 255));
				else
					return((byte)(255 - 2 * (255 - back) * (255 - source) / 255));
			}
			public override float Calculate(float back, float source)
			{
				if (back <= 0.5f)
					return(2 * back * source);
				else
					return(1 - 2 * (1 - back) * (1 - source));
			}
		}

		private class ColorDodge : Function
		{
			public override byte Calculate(byte back, byte source)
			{
				// A source of 255 would divide by zero, so it maps straight to 255. Otherwise the
				// quotient is capped: back 100 and source 155 give 25500/100, which is capped to
				// 255.
				if (source != 255)
					return((byte)Math.Min(255, back * 255 / (255 - source)));
				else
					return(255);
			}
			public override float Calculate(float back, float source)
			{
				if (source != 1)
					return(Math.Min(1, back / (1 - source)));
				else
					return(1);
			}
		}

		private class ColorBurn : Function
		{
			public override byte Calculate(byte back, byte source)
			{
				// A source of 0 would divide by zero and maps to 0. Otherwise the result is
				// floored at 0: back 200 and source 100 give 255 - 14025/100 = 255 - 140 = 115.
				if (source != 0)
					return((byte)Math.Max(0, 255 - (255 - back) * 255 / source));
				else
					return(0);
			}
			public override float Calculate(float back, float source)
			{
				if (source != 0)
					return(Math.Max(0, 1 - (1 - back) / source));
				else
					return(0);
			}
		}

		private class SoftLight : Function
		{
			public override byte Calculate(byte back, byte source)
			{
				if (System.Diagnostics.Debugger.IsAttached) System.Diagnostics.Debugger.Break();
				// 65025 is 255*255, which brings the triple product back to the 0–255 range; the
				// upper half goes through the float overload.
				if (source <= 127)
					return((byte)(back - (255 - 2 * source) * back * (255 - back) / 65025));
				else 
					return((byte)(Calculate(back / 255.0f, source / 255.0f) * 255));
			}
			public override float Calculate(float back, float source)
			{
				if (System.Diagnostics.Debugger.IsAttached) System.Diagnostics.Debugger.Break();	// Added this after whilst converting to ValuTuple's and only needed for testing whether this is still used
				// Above 0.5, the curve uses a cubic in back up to 0.25 and the square root beyond
				// it; both give 0.5 at back 0.25, so the two pieces meet.
				if (source <= 0.5f)
					return(back - (1 - 2 * source) * back * (1 - back));
				else
					return(back + (2 * source - 1) * (((back <= 0.25f) ? ((16 * back - 12) * back + 4) * back : (float)Math.Sqrt(back)) - back));
			}
		}

		private class Difference : Function
		{
			public override byte Calculate(byte back, byte source)
			{
				return((byte)Math.Abs(back - source));
			}
			public override float Calculate(float back, float source)
			{
				return(Math.Abs(back - source));
			}
		}

		private abstract class Inseparable : Function
		{
			public sealed override byte Calculate(byte back, byte source)
			{
				throw new InvalidOperationException("Inseparable blend function cannot be used on a colour component");
			}
			public sealed override float Calculate(float back, float source)
			{
				throw new InvalidOperationException("Inseparable blend function cannot be used on a colour component");
			}
			public sealed override bool Separable { get { return(false); } }

			protected static float Lum(float r, float g, float b)
			{
				// Weighted luminance of 0–1 components; white gives 0.3 + 0.59 + 0.11 = 1.
				return(0.3f * r + 0.59f * g + 0.11f * b);
			}
			protected static (float r, float g, float b) SetLum(float r, float g, float b, float lum)
			{
				// Adds the same offset to every channel so the luminance becomes lum, then clips
				// any channel pushed outside 0–1.
				float d = lum - Lum(r, g, b);
				return(ClipColour(r + d, g + d, b + d));
			}
			protected static (float r, float g, float b) ClipColour(float r, float g, float b)
			{
				// Each clip pulls all channels toward l by one shared fraction, which keeps the
				// luminance while moving the minimum to 0 or the maximum to 1. For example, (1.2,
				// 0.5, 0.5) has l 0.71, so frac is 0.29/0.49 ≈ 0.59, giving r 1.0 and g and b ≈
				// 0.59.
				float l = Lum(r, g, b), n = Math.Min(r, Math.Min(g, b)), x = Math.Max(r, Math.Max(g, b));
				if (n < 0)
				{
					float frac = l / (l - n);
					r = l + (r - l) * frac;
					g = l + (g - l) * frac;
					b = l + (b - l) * frac;
				}
				if (x > 1)
				{
					float frac = (1 - l) / (x - l);
					r = l + (r - l) * frac;
					g = l + (g - l) * frac;
					b = l + (b - l) * frac;
				}
				return(r, g, b);
			}
			protected static float Sat(float r, float g, float b)
			{
				return(Math.Max(r, Math.Max(g, b)) - Math.Min(r, Math.Min(g, b)));
			}
			protected static (float r, float g, float b) SetSat(float r, float g, float b, float s)
			{
				if (System.Diagnostics.Debugger.IsAttached) System.Diagnostics.Debugger.Break();	// Added this after whilst converting to ValuTuple's and only needed for testing whether this is still used
				// A grey input has no spread to scale, so it returns (0, 0, 0).
				if (r == b && r == g)
					return(0, 0, 0);
				// Each branch sets the largest channel to s and the smallest to 0, and rescales
				// the middle one by (mid - min) * s / (max - min). For example, (0.8, 0.2, 0.4)
				// with s 0.3 gives r 0.3, g 0 and b 0.1. When the two largest channels are tied, a
				// later branch handles them and gives both the value s.
				if ((r > b) && (r > g))
				{
					if (b > g)
					{
						b = (b - g) * s / (r - g);
						g = 0;
					}
					else
					{
						g = (g - b) * s / (r - b);
						b = 0;
					}
					r = s;
				}
				else if (b > g)
				{
					if (r > g)
					{
						r = (r - g) * s / (b - g);
						g = 0;
					}
					else
					{
						g = (g - r) * s / (b - r);
						r = 0;
					}
					b = s;
				}
				else
				{
					if (r > b)
					{
						r = (r - b) * s / (g - b);
						b = 0;
					}
					else
					{
						b = (b - r) * s / (g - r);
						r = 0;
					}
					g = s;
				}

				return(r, g, b);
			}
		}

		private class Colour : Inseparable
		{
			public override Color Calculate(Color back, Color source)
			{
				// Keeps the source's hue and saturation and takes the backdrop's luminosity; the
				// channels are scaled by 255 and truncated.
				float l = Lum(back.R / 255.0f, back.G / 255.0f, back.B / 255.0f);
				var (nr, ng, nb) = SetLum(source.R / 255.0f, source.G / 255.0f, source.B / 255.0f, l);
				return(Color.FromArgb((byte)(nr * 255), (byte)(ng * 255), (byte)(nb * 255)));
			}
		}

		private class Luminosity : Inseparable
		{
			public override Color Calculate(Color back, Color source)
			{
				if (System.Diagnostics.Debugger.IsAttached) System.Diagnostics.Debugger.Break();	// Added this after whilst converting to ValuTuple's and only needed for testing whether this is still used

				// The reverse of Colour: the backdrop's hue and saturation with the source's
				// luminosity.
				float l = Lum(source.R / 255.0f, source.G / 255.0f, source.B / 255.0f);
				var (nr, ng, nb) = SetLum(back.R / 255.0f, back.G / 255.0f, back.B / 255.0f, l);
				return(Color.FromArgb((byte)(nr * 255), (byte)(ng * 255), (byte)(nb * 255)));
			}
		}

		private class Hue : Inseparable
		{
			public override Color Calculate(Color back, Color source)
			{
				if (System.Diagnostics.Debugger.IsAttached) System.Diagnostics.Debugger.Break();	// Added this after whilst converting to ValuTuple's and only needed for testing whether this is still used

				// Takes the source's hue with the backdrop's saturation and luminosity. SetSat
				// must run before SetLum because moving the smallest channel to 0 changes the
				// luminance.
				float l = Lum(back.R / 255.0f, back.G / 255.0f, back.B / 255.0f);
				float s = Sat(back.R / 255.0f, back.G / 255.0f, back.B / 255.0f);
				var (nr, ng, nb) = SetSat(source.R / 255.0f, source.G / 255.0f, source.B / 255.0f, s);
				(nr, ng, nb) = SetLum(nr, ng, nb, l);
				return(Color.FromArgb((byte)(nr * 255), (byte)(ng * 255), (byte)(nb * 255)));
			}
		}

		private class Saturation : Inseparable
		{
			public override Color Calculate(Color back, Color source)
			{
				if (System.Diagnostics.Debugger.IsAttached) System.Diagnostics.Debugger.Break();	// Added this after whilst converting to ValuTuple's and only needed for testing whether this is still used

				// Keeps the backdrop's hue and luminosity and takes the source's saturation, in
				// the same SetSat-then-SetLum order as Hue.
				float l = Lum(back.R / 255.0f, back.G / 255.0f, back.B / 255.0f);
				float s = Sat(source.R / 255.0f, source.G / 255.0f, source.B / 255.0f);
				var (nr, ng, nb) = SetSat(back.R / 255.0f, back.G / 255.0f, back.B / 255.0f, s);
				(nr, ng, nb) = SetLum(nr, ng, nb, l);
				return(Color.FromArgb((byte)(nr * 255), (byte)(ng * 255), (byte)(nb * 255)));
			}
		}
	}
}
