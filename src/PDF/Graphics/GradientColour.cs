/*
 * Builds axial and radial gradient colours for shading patterns. The shading's functions are
 * sampled into at most 101 colour stops, and stops lying on a straight line between their
 * neighbours are dropped. Lead-in and lead-out stops are then added according to Extend, and the
 * positions are rescaled to 0–1. The resulting ColorBlend is stored in the ShadingCache, and the
 * concrete colour classes turn it into a LinearGradientBrush or PathGradientBrush on demand,
 * applying alpha and scale on each call.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using static Splash.PDF.Geometry;

namespace Splash.PDF.Graphics
{
	public abstract partial class ColourSpace
	{
		/// <summary>
		/// Alpha of 1 or more returns the same blend instance. Otherwise each colour's alpha is
		/// multiplied (255 at alpha 0.5 becomes 127), and the positions array is shared with the
		/// original.
		/// </summary>
		private static ColorBlend BlendWithAlpha(ColorBlend blend, float alpha)
		{
			if (alpha >= 1)
				return blend;
			return new ColorBlend(blend.Colors.Length)
			{
				Colors = blend.Colors.Select(c => Color.FromArgb((int)(c.A * alpha), c)).ToArray(),
				Positions = blend.Positions
			};
		}

		internal class GradientColour : PDFColour
		{
			protected readonly ColorBlend Blend;

			/// <summary>
			/// Create axial gradient
			/// </summary>
			public static GradientColour CreateAxialGradient(ColourSpace space, PDFDictionary dictionary, ShadingCache cache, PDFFunction[] functions, ColourSpace outSpace)
			{
				//need to expand the points to ensure that the gradient fills the rectangle
				if (cache.Blend == null)
				{
					(var colours, var positions) = ExpandGradientFunction(dictionary, functions, outSpace);
					// Extending by 1 on both sides adds one axis length of stops before and after,
					// so after rescaling the original positions 0 and 1 sit at 1/3 and 2/3.
					ExtendBlendInfo(colours, positions, dictionary, new float[] { 1, 1 });

					cache.Blend = new ColorBlend(colours.Count)
					{
						Colors = colours.ToArray(),
						Positions = positions.ToArray()
					};
				}

				// now calculate the gradient limiting points
				var coords = ((PDFArray)dictionary["Coords"]).ToFloatArray();
				var p1 = new PointF(coords[0], coords[1]);
				var p2 = new PointF(coords[2], coords[3]);
				var vector = VectorTo(p1, p2);
				// The brush ends are moved outward along the start-to-end vector, matching the
				// 1/3–2/3 placement of the sampled stops.
				p1 -= vector; // we expand the vector points outwards
				p2 += vector;

				// Coords are read on every call and only the blend is cached, so each use of one
				// dictionary shares one blend.
				return new AxialGradientColour(space, cache.Blend, p1, p2);
			}

			/// <summary>
			/// Create a radial gradient
			/// </summary>
			public static GradientColour CreateRadialGradient(ColourSpace space, PDFDictionary dictionary, ShadingCache cache,
						PDFFunction[] functions, ColourSpace outSpace)
			{
				// Coords are x0,y0,r0,x1,y1,r1, and the circle with the smaller radius becomes the
				// start.
				float[] coords = ((PDFArray)dictionary["Coords"]).ToFloatArray();
				PointF startPoint, endPoint;
				float startRadius, endRadius;
				// we will make sure that the start = the smaller
				if (coords[2] <= coords[5])
				{
					startPoint = new PointF(coords[0], coords[1]);
					endPoint = new PointF(coords[3], coords[4]);
					startRadius = coords[2];
					endRadius = coords[5];
				}
				else
				{
					startPoint = new PointF(coords[3], coords[4]);
					endPoint = new PointF(coords[0], coords[1]);
					startRadius = coords[5];
					endRadius = coords[2];
				}

				if (startRadius != 0)
					Globals.NonFatalOperationalError("Non-zero inner radius on radial gradient shader will not render correctly", true);

				// The outer radius is pushed out by the radius difference; for example, radii 0
				// and 10 give 20, which leaves room for the lead-in stops.
				endRadius += endRadius - startRadius;

				// PathGradientBrush puts blend position 0 at the ellipse edge and 1 at the centre
				// point. So when the first circle is the smaller one, the function is sampled from
				// domain end to domain start.
				if (cache.Blend == null)
				{
					(var colors, var positions) = ExpandGradientFunction(dictionary, functions, outSpace, coords[2] <= coords[5]);
					// Only the first end is extended: -1 and -0.00001 placed before 0..1 rescale
					// to 0 and about 0.5. With equal centres and radii 0 and 10 (outer 20), radius
					// 20 down to 10 holds the lead-in colour, and radius 10 to 0 holds the sampled
					// stops.
					ExtendBlendInfo(colors, positions, dictionary, new float[] { 1, 0 });

					cache.Blend = new ColorBlend(colors.Count) { Colors = colors.ToArray(), Positions = positions.ToArray() };
				}

				return new RadialGradientColour(space, cache.Blend, startPoint, endPoint, endRadius);
			}

			private static (List<Color>, List<float>) ExpandGradientFunction(PDFDictionary shading, PDFFunction[] functions, ColourSpace outSpace, bool reverse = false)
			{
				float[] testPoint = new float[1];
				var colors = new List<Color>(101);
				var positions = new List<float>(101);
				float[] colorValues = new float[outSpace.Components];
				float[] domain = (shading.ContainsKey("Domain")) ? ((PDFArray)shading["Domain"].Actualise()).ToFloatArray() : new float[] { 0, 1 };
				float domainMin = domain[0];
				float domainMax = domain[1];
				for (int i = 0; i <= 100; i++)
				{
					int pos = reverse ? 100 - i : i;
					// Linear interpolation across Domain: with Domain [0,2], pos 25 samples t =
					// 0.5.
					testPoint[0] = (domainMin * ((100 - pos) / 100f)) + ((pos / 100f) * domainMax);
					ColourSpace.PatternSpace.EvaluateFunctions(functions, testPoint, colorValues);
					// colorValues is reused for every sample, and CreateColour turns it into a
					// Color before the next call overwrites it.
					Color testValue = outSpace.CreateColour(colorValues).OutputColour;
					colors.Add(testValue);
					positions.Add(i / 100f);
				}

				//shimmy backwards to cut out eliminable values
				for (int i = 99; i > 0; i--)
				{
					// Walking backwards lets a stop be removed without disturbing the indices
					// still to visit. After a removal, the right neighbour is the next surviving
					// stop, so a straight run collapses towards its ends; the first and last stops
					// are never removed.
					Color actual = colors[i - 1];
					Color expected = colors[i + 1];
					// The left colour is weighted by the distance from the middle stop to the
					// right one, which gives the position-weighted interpolation of the two
					// neighbours.
					float expectedFactor = (positions[i + 1] - positions[i]) / (positions[i + 1] - positions[i - 1]);
					float actualFactor = (positions[i] - positions[i - 1]) / (positions[i + 1] - positions[i - 1]);

					int r = (int)((actual.R * expectedFactor) + (expected.R * actualFactor));
					int g = (int)((actual.G * expectedFactor) + (expected.G * actualFactor));
					int b = (int)((actual.B * expectedFactor) + (expected.B * actualFactor));

					Color calc = colors[i];
					int diff = Math.Abs(calc.R - r) + Math.Abs(calc.G - g) + Math.Abs(calc.B - b);

					// A total RGB difference under 5 counts as lying on the line, and alpha is not
					// compared. For example, a linear black-to-white ramp keeps only stops 0 and
					// 100.
					if (diff < 5)
					{
						colors.RemoveAt(i);
						positions.RemoveAt(i);
					}
				}

				return (colors, positions);
			}

			private static void ExtendBlendInfo(List<Color> colours, List<float> positions, PDFDictionary dictionary, float[] extendBy)
			{
				if (dictionary.ContainsKey("Background"))
					Globals.NonFatalOperationalError("Shading with background extension not implemented", true);

				// A missing Extend means neither side extends, so the inserted stops are
				// transparent and nothing is painted past the shading's ends.
				bool[] extendSide = (dictionary["Extend"] as PDFArray)?.ToBoolArray() ?? new[] { false, false };
				if (extendBy[0] > 0)
				{
					positions.Insert(0, -extendBy[0]);
					// The stop just below 0 makes the change from the lead-in colour happen almost
					// at once, at the shading's own start.
					positions.Insert(1, -.00001F);
					var insert = extendSide[0] ? colours[0] : Color.Transparent;

					colours.Insert(0, insert);
					colours.Insert(1, insert);
				}
				if (extendBy[1] > 0)
				{
					positions.Add(1.00001F);
					positions.Add(extendBy[1] + 1);
					var insert = extendSide[1] ? colours.Last() : Color.Transparent;

					colours.Add(insert);
					colours.Add(insert);
				}

				float oldXMin = positions[0];
				float oldXMax = positions.Last();
				float oldWidth = oldXMax - oldXMin;

				for (int i = 0; i < positions.Count; i++)
				{
					// Rescales so the first stop is 0 and the last is 1; for example, positions
					// -1..2 become 0..1, with the old 0 at 1/3.
					positions[i] = ((positions[i] - oldXMin) / oldWidth);
				}
			}

			protected GradientColour(ColourSpace space, ColorBlend blend)
				: base(space)
			{
				Blend = blend;
			}

			/// <summary>
			/// Builds the pen from a brush with the same alpha and disposes that brush once the pen
			/// exists.
			/// </summary>
			public override Pen CreatePen(float width, float alpha = 1)
			{
				using (Brush brush = CreateBrush(alpha))
				{
					return new Pen(brush, width);
				}
			}

			public override IEnumerable<Color> GetRelevantColours()
			{
				// Indices 2 and 3 are the first two stops after the two lead-in stops that
				// ExtendBlendInfo inserts for both gradient kinds.
				return new[] { Blend.Colors[2], Blend.Colors[3] };
			}
		}

		private sealed class AxialGradientColour : GradientColour
		{
			private readonly PointF Start;
			private readonly PointF End;

			public AxialGradientColour(ColourSpace space, ColorBlend blend, PointF start, PointF end)
				: base(space, blend)
			{
				Start = start;
				End = end;
			}

			/// <summary>
			/// The two colours given to the constructor are replaced by InterpolationColors, which
			/// carries the full multi-stop blend.
			/// </summary>
			public override Brush CreateBrush(float alpha, float preScale = 1)
			{
				var blend = BlendWithAlpha(Blend, alpha);
				var colors = blend.Colors;
				// preScale multiplies the stored end points so the brush matches a scaled
				// coordinate system.
				var brush = new LinearGradientBrush(MultiplyBy(Start, preScale),
												MultiplyBy(End, preScale),
												colors.First(),
												colors.Last());
				brush.InterpolationColors = blend;

				return brush;
			}
		}

		private sealed class RadialGradientColour : GradientColour
		{
			private readonly PointF m_InnerCentre;
			private readonly PointF m_OuterCentre;
			private readonly float m_OuterRadius;

			public RadialGradientColour(ColourSpace space, ColorBlend blend,
				PointF innerCentre, PointF outerCentre, float outerRadius)
				: base(space, blend)
			{
				m_InnerCentre = innerCentre;
				m_OuterCentre = outerCentre;
				m_OuterRadius = outerRadius;
			}

			public override Brush CreateBrush(float alpha, float preScale = 1)
			{
				using (GraphicsPath path = new GraphicsPath())
				{
					// The ellipse is built from the scaled outer centre and radius, and
					// CenterPoint places blend position 1 at the inner centre.
					var rectangle = RectangleFromPoint(MultiplyBy(m_OuterCentre, preScale), m_OuterRadius * preScale);
					path.AddEllipse(rectangle);
					var brush = new PathGradientBrush(path)
					{
						InterpolationColors = BlendWithAlpha(Blend, alpha),
						CenterPoint = MultiplyBy(m_InnerCentre, preScale)
					};
					return brush;
				}
			}
		}
	}
}
