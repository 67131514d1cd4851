/*
 * Measures how much of each RGB colour a page paints and ranks the colours by that amount. A
 * private processor walks the page's PDF fragments; each filled or stroked path adds its
 * approximate length in page space, and each filled text run adds an estimate of its size. Both
 * add to one shared tally, in which colours that differ only in alpha share an entry. Colours then
 * lists the tallied colours, opaque, from most used to least.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Splash.PDF.Graphics;

// ReSharper disable once CheckNamespace
namespace Splash.PDF
{
    public class ColourCount
    {
        /// <summary>
        /// Keyed by the colour's RGB bits only, so two colours differing just in alpha share an
        /// entry; values are accumulated amounts.
        /// </summary>
        private readonly Dictionary<int, int> Count = new Dictionary<int, int>();
        private const int RGBBITS = 0xffffff;
        /// <summary>
        /// All bits outside the 24 RGB bits, i.e. the alpha byte; ORed back onto keys to rebuild
        /// opaque colours.
        /// </summary>
        private const int ALPHABITS = unchecked((int) ~RGBBITS);

        /// <summary>
        /// A new colour added with amount 0 is stored as 1, so it is still recorded and listed;
        /// adding 0 to an existing colour leaves its total unchanged.
        /// </summary>
        public void Add(Color colour, int amount)
        {
            if (amount < 0)
                throw new ArgumentException(nameof(amount));
            int key = colour.ToArgb() & RGBBITS;
            if (Count.ContainsKey(key))
                Count[key] += amount;
            else
                Count[key] = amount == 0 ? 1 : amount;
        }

        /// <summary>
        /// Turns PDF drawing operations into tally entries by overriding the path and text painting
        /// hooks.
        /// </summary>
        private class ColourCountProcessor : SplashStructureProcessor
        {
            private readonly ColourCount m_Count;

            internal ColourCountProcessor(ColourCount count, PageWithPDF page)
            : base(page.FromPDFPage)
            {
                m_Count = count;
            }

            /// <summary>
            /// Used for nested processors: the tally is taken from the container, and is null when
            /// the container is not a ColourCountProcessor.
            /// </summary>
            protected ColourCountProcessor(System.Drawing.Drawing2D.Matrix outputMatrix,
                                           RectangleF bbox,
                                           Processor container = null)
            : base(outputMatrix, bbox, container)
            {
                m_Count = (container as ColourCountProcessor)?.m_Count;
            }

            protected override void PaintPath(System.Drawing.Drawing2D.GraphicsPath path, bool fill, bool stroke)
            {
                if (!fill && !stroke)
                    return;

                if (path.PointCount == 0) // invisible Clipping path
                    return;

                // Works on a clone so the caller's path is not changed by transforming it into
                // page space.
                using (System.Drawing.Drawing2D.GraphicsPath transformed = (System.Drawing.Drawing2D.GraphicsPath) path.Clone())
                {
                    transformed.Transform(CurrentState.CTM);
                    // The path length in page space, truncated to an int, is the weight added for
                    // each relevant colour.
                    int amount = (int)PathElement.ApproxPathLength(transformed);

                    if (fill)
                    {
                        foreach (Color col in CurrentState.FillColour.GetRelevantColours())
                            m_Count.Add(col, amount);
                    }
                    if (stroke)
                    {
                        foreach (Color col in CurrentState.StrokeColour.GetRelevantColours())
                            m_Count.Add(col, amount);
                    }
                }
            }

            protected override void ShowString(string text)
            {
                // Only the fill-only and fill-and-clip modes are counted; stroked, invisible and
                // other text modes add nothing.
                if (CurrentState.TextRenderingMode != GraphicsState.TextRenderingModes.Fill &&
                    CurrentState.TextRenderingMode != GraphicsState.TextRenderingModes.FillAndClip)
                    return;

                // Count glyphs rendered in current Colour

                // Estimate spacing based on text matrix, which is relevant to page space

                float spacing = Math.Abs(CurrentState.TextFontSize * TextMatrix.Elements[3]); // 3 = v scaling
                // The text size is approximated as font size times the vertical scale, times the
                // number of characters: a 12-unit font with scale 1 and the string "Hello" gives
                // 12 × 1 × 5 = 60.
                spacing *= text.Length;
                foreach (Color col in CurrentState.FillColour.GetRelevantColours())
                    m_Count.Add(col, (int)spacing);
            }
        }

        /// <summary>
        /// Only shapes that are PDFFragment are run through the processor; other shapes are
        /// ignored. The work runs inside a Globals.Operation labelled "Colour count".
        /// </summary>
        public void Add(PageWithPDF page, IEnumerable<Shape> shapes)
        {
            using (new Globals.Operation("Colour count"))
            {
                using (ColourCountProcessor processor = new ColourCountProcessor(this, page))
                {
                    foreach (PDFFragment fragment in shapes.OfType<PDFFragment>())
                        fragment.ExecuteOn(processor);
                }
            }
        }

        /// <summary>
        /// Alpha is ignored when looking up the colour, and a colour never added gives 0.
        /// </summary>
        public int Amount(Color colour)
        {
            int key = colour.ToArgb() & RGBBITS;
            if (Count.ContainsKey(key))
                return Count[key];
            return 0;
        }

        /// <summary>
        /// Rebuilds each key as a fully opaque Color, highest amount first.
        /// </summary>
        public IEnumerable<Color> Colours =>
            Count.OrderByDescending(pair => pair.Value)
                 .Select(pair => Color.FromArgb(ALPHABITS | pair.Key));

    }
}
