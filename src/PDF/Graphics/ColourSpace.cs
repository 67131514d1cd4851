/*
 * Base for the PDF colour spaces: each subclass turns component values into a System.Drawing Color
 * for vector painting and turns raw image sample bytes into a BGRA quad. GetColourSpace resolves a
 * PDF name or array into a shared device instance or a new parameterised space, and it is called
 * again for alternate and base spaces. PatternSpace handles the Pattern space: tiling patterns go
 * to the Processor, and shadings go through CreateShadingColour. That method stores a ShadingCache
 * in the shading dictionary, so the gradient blend built by GradientColour is reused whenever the
 * same dictionary is used again.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;

namespace Splash.PDF.Graphics
{
	public abstract partial class ColourSpace
	{
		/// <summary>
		/// Receives components in the space's own units (usually 0–1) and returns the colour to
		/// paint with.
		/// </summary>
		protected abstract Color CalculateOutputColour(float[] values);
		/// <summary>
		/// Receives one sample's bytes, one per component, and writes four bytes to bgraOut in
		/// blue, green, red, alpha order.
		/// </summary>
		public abstract void CalculateImageColour(byte[] values, byte[] bgraOut);

		public int Components { get; protected set; }
        public PDFColour DefaultColour { get; protected set; }

		public virtual bool IsPattern => false;
		/// <summary>
		/// Spaces that only wrap another space return it here; ICCBased and Separation return their
		/// alternate.
		/// </summary>
		public virtual ColourSpace EffectiveColourSpace => this;


		/// <summary>
		/// Pairs the given values with their computed output colour; subclasses may override it, as
		/// CMYK does.
		/// </summary>
		public virtual PDFColour CreateColour(float[] values)
		{
			Color outputColour = CalculateOutputColour(values);
			return new PDFColour(this, values, outputColour);
		}

		#region PDF interface methods

		/// <summary>
		/// The definition is actualised first, so an indirect reference resolves to the name or
		/// array it points to.
		/// </summary>
		public static ColourSpace GetColourSpace(Element definition)
		{
			// return the colour space with the given name
			definition = definition.Actualise();

			string csname;
			Element[] extra = null;

			if (definition is PDFName name)
				csname = name.Content;

			else
			{
				PDFArray array = (PDFArray)definition;
				// For the array form, the first entry is the family name, and any further entries,
				// each actualised, become the parameters for the subclass constructor; a one-entry
				// array leaves extra null.
				csname = array.Contents[0].Actualise().ToString();
				if (array.Length > 1)
					extra = array.Contents.Skip(1).Select(item => item.Actualise()).ToArray();
			}

			switch (csname)
			{
				case "DeviceRGB":
				// Abbreviated names (RGB, CMYK, G) are accepted alongside the full names, and
				// CalCMYK and CalGray are treated as their device spaces, with their parameters
				// dropped.
				case "RGB":
					return DeviceRGB;

				case "DeviceCMYK":
				case "CalCMYK":
				case "CMYK":
					return DeviceCMYK;

				case "DeviceGray":
				case "CalGray":
				case "G":
					return DeviceGray;

				case "ICCBased":
					return new ICCBased(extra);

				case "Separation":
					return new Separation(extra);

				case "DeviceN":
					return new DeviceN(extra);

				case "Pattern":
					return new PatternSpace();

				case "Indexed":
					return new IndexedSpace(extra);

				case "CalRGB":
					// extra[0] must be the parameter dictionary, otherwise the cast throws.
					return new CalRGB((PDFDictionary)extra[0], csname);

				case "Lab":
					return new Lab((PDFDictionary)extra[0]);

				default:
					// An unknown name is reported without stopping, and the returned
					// InvalidColourSpace paints light grey.
					Globals.NonFatalOperationalError($"Non-existent colour space specified: {csname}", true);
					return new InvalidColourSpace();
			}
		}

		#endregion

		/// <summary>
		/// The device spaces are single shared instances returned for every matching name; every
		/// other family gets a new object per call.
		/// </summary>
		public static RGB DeviceRGB = new RGB();
		public static ColourSpace DeviceCMYK = new CMYK();
		public static ColourSpace DeviceGray = new Gray();

		/// <summary>
		/// Used when only a component count is known; any count other than 1, 3 or 4 throws.
		/// </summary>
		public static ColourSpace GetDefaultForNComponents(int components)
		{
			switch (components)
			{
				case 1:
					return DeviceGray;
				case 3:
					return DeviceRGB;
				case 4:
					return DeviceCMYK;
				default:
					throw new InvalidOperationException($"Cannot get default colourspace for {components} components");
			}
		}

        /// <summary>
        /// Pattern colours need a pattern dictionary, so the plain-values overload throws and the
        /// dictionary overload must be used.
        /// </summary>
        public sealed class PatternSpace : ColourSpace
        {
            public override PDFColour CreateColour(float[] values)
            {
                throw new InvalidOperationException();
            }

            public PDFColour CreateColour(PDFDictionary pattern, Processor proc)
            {
                // PatternType 1 (tiling) is rendered by the Processor; PatternType 2 (shading) is
                // built here.
                int patternType = (int)pattern.Contents["PatternType"].ReadNumber();
                switch (patternType)
                {
                    case 1:
                        return proc.GetTileColour(this, pattern);

                    case 2:
                        // shading colour
                        var results = CreateShadingColour((PDFDictionary)pattern["Shading"].Actualise(), this);
                        var colour = results.Item1;
                        var rect = results.Item2;
                        // A shading BBox comes back from CreateShadingColour but is not applied to
                        // the pattern colour; only a warning is raised.
                        if (!rect.IsEmpty)
                            Globals.NonFatalOperationalError("Pattern colour BBox option ignored", true);
                        return colour;

                    default:
                        throw new InvalidOperationException("PatternType=" + patternType + " not recognised");
                }
            }

            public static (PDFColour, RectangleF) CreateShadingColour(PDFDictionary dictionary, ColourSpace fromSpace = null)
            {
                // The cache lives inside the shading dictionary under "SplashCache", so the second
                // use of the same dictionary finds the blend computed by the first.
                ShadingCache cache = (ShadingCache)dictionary["SplashCache"]?.Actualise();
                if (cache == null)
                {
                    cache = new ShadingCache(dictionary);
                    dictionary.Contents.Add("SplashCache", cache);
                }
                // A missing ShadingType yields int.MinValue and ends in the default case's
                // exception.
                int shadingType = dictionary.GetInteger("ShadingType", int.MinValue);

                // get the function(s)
                PDFFunction[] functions = null;
                if (dictionary.ContainsKey("Function"))
                {
                    var content = dictionary["Function"].Actualise();
                    // Function may be one function or an array of functions, each actualised;
                    // EvaluateFunctions concatenates their outputs in order.
                    if (content is PDFArray array)
                        functions = array.Contents.Cast<Element>().Select(e => e.Actualise()).Cast<PDFFunction>().ToArray();
                    else
                        functions = new PDFFunction[] { content as PDFFunction };
                }

                var antiAliased = RectangleF.Empty;

                if (dictionary.ContainsKey("Background"))
                {
                    Globals.NonFatalOperationalError("Shading Background option ignored", true);
                }

                if (dictionary.ContainsKey("BBox"))
                {
                    // The BBox rectangle is only handed back to the caller as the second tuple
                    // item.
                    antiAliased = (dictionary.Contents["BBox"] as PDFArray).ToRectangle();
                }

                ColourSpace outputSpace = GetColourSpace(dictionary["ColorSpace"].Actualise());
                // Types 2 (axial) and 3 (radial) become gradients; types 6 and 7 return flat RGB
                // 0.5,0.5,0.5, which becomes 127,127,127.
                switch (shadingType)
                {
                    case 2:
                        return (GradientColour.CreateAxialGradient(fromSpace, dictionary, cache, functions, outputSpace),
                                antiAliased);
                    case 3:
                        return (
                                GradientColour.CreateRadialGradient(fromSpace, dictionary, cache, functions, outputSpace),
                                antiAliased);
                    case 1:
                    case 4:
                    case 5:
                        throw new NotImplementedException("Shading pattern " + shadingType);
                    case 6:
                    case 7:
                        Globals.NonFatalOperationalError("Coons/Tensor product mesh shader not resolved", true);
                        return (DeviceRGB.CreateColour(new[] { 0.5f, 0.5f, 0.5f }), antiAliased);
                    default:
                        throw new InvalidOperationException("Unexpected shading type:" + shadingType);
                }
            }

            /// <summary>
            /// Calls each function on the same input and writes its outputs one after another.
            /// Three single-output functions fill resultValues[0..2], and so does one three-output
            /// function, so resultValues must hold the total count.
            /// </summary>
            public static void EvaluateFunctions(PDFFunction[] functions, float[] values, float[] resultValues)
            {
                int resultIndex = 0;
                for (int i = 0; i < functions.Length; i++)
                {
                    var functionResult = functions[i].Calculate(values);
                    for (int j = 0; j < functionResult.Length; j++)
                    {
                        resultValues[resultIndex++] = functionResult[j];
                    }
                }
            }

            protected override Color CalculateOutputColour(float[] values)
            {
                throw new Exception("Invalid use of Pattern cs");
            }

            public override void CalculateImageColour(byte[] values, byte[] bgraOut)
            {
                throw new Exception("Invalid use of Pattern cs");
            }

            public override bool IsPattern => true;
        }

        /// <summary>
        /// A colour with no components and transparent output that reports no relevant colours.
        /// </summary>
        public class NonRenderDummyColour : PDFColour
        {
            public NonRenderDummyColour(ColourSpace space)
                : base(space, new float[] { }, Color.Transparent)
            { }

            public override IEnumerable<Color> GetRelevantColours()
            {
                return new Color[] { };
            }
        }

		/// <summary>
		/// Derives from Element so it can be stored as a value in a PDF dictionary. Blend stays
		/// null until the first gradient built from that dictionary fills it, and the constructor
		/// does not read the dictionary.
		/// </summary>
		public class ShadingCache : Element
		{
			internal ColorBlend Blend;

			public ShadingCache(PDFDictionary shadingDictionary)
			{

			}
		}
	}
}
