/*
 * Describes a font by its name and style plus a set of geometric measurements for individual
 * characters, so that two fonts can be compared one character at a time. Each character's
 * measurements come from its outline path and from a small rendered bitmap. They can be written to
 * and read from a binary stream in a fixed field order, and they can be compared as a weighted
 * distance. Derived classes add their own persisted fields after the base ones.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;

// ReSharper disable once CheckNamespace
namespace Splash.PDF
{
    public abstract class FontIdentification
    {
        // A description, plus metrics derived from tests
        public string PDFName; // null for system font
        public string WindowsName;
        public FontStyle WindowsStyle;
        /// <summary>
        /// Also the first characters of StandardTestCharacters, so they come before the alphabet in
        /// that string.
        /// </summary>
        internal const string PREFERREDCHARACTERS = "gTaGyhq"; // almost all these characters are in common fonts, except g (some sans serif only have one g)
        /// <summary>
        /// Builds StandardTestCharacters as the preferred characters followed by a–z, A–Z and 0–9;
        /// letters from the preferred set therefore appear twice.
        /// </summary>
        static FontIdentification()
        {
            StringBuilder testChars = new StringBuilder(PREFERREDCHARACTERS);
            for (char c = 'a'; c <= 'z'; c++)
                testChars.Append(c);
            for (char c = 'A'; c <= 'Z'; c++)
                testChars.Append(c);
            for (char c = '0'; c <= '9'; c++)
                testChars.Append(c);
            // ReSharper disable once ImplicitlyCapturedClosure
            StandardTestCharacters = testChars.ToString();
        }

        private protected static string StandardTestCharacters;
        internal const int NUMBERCHARSTOANALYSE = 4;

        public struct FontID
        {
            public readonly string Name;
            public readonly FontStyle Style;

            public FontID(string name, FontStyle style)
            {
                Name = name;
                Style = style;
            }
        }

        public FontID ID => new FontID(WindowsName, WindowsStyle);

        public Dictionary<char, CharacterMetrics> Metrics = new Dictionary<char, CharacterMetrics>();

        protected FontIdentification()
        {
        }

        /// <summary>
        /// The field order here must match the reading constructor: name, style, metric count, then
        /// each character and its metrics. PDFName is not written.
        /// </summary>
        public virtual void Save(DataWriter writer)
        {
            writer.WriteOptionalString(WindowsName);
            writer.Write((int)WindowsStyle);
            writer.Write(Metrics.Count);
            foreach (KeyValuePair<char, CharacterMetrics> pair in Metrics)
            {
                writer.Write(pair.Key);
                pair.Value.Save(writer);
            }
        }

        /// <summary>
        /// Reads the fields in the order Save writes them; a derived class reads its own extra
        /// fields after this.
        /// </summary>
        protected FontIdentification(DataReader reader)
        {
            WindowsName = reader.ReadOptionalString();
            WindowsStyle = (FontStyle)reader.ReadInt32();
            int count = reader.ReadInt32();
            for (int i = 0; i < count; i++)
            {
                char c = reader.ReadChar();
                Metrics.Add(c, new CharacterMetrics(reader));
            }
        }

        // Test characters are running tests against Characteristics
        public List<char> TestCharacters { get; protected set; }
        public const int METRICFONTSIZE = 80;

        public bool HasMetricsFor(IEnumerable<char> chars)
        {
            return chars.All(c => Metrics.ContainsKey(c));
        }

        public override string ToString()
        {
            // ?? binds more loosely than +, so this returns PDFName when set, and otherwise
            // "WindowsName:WindowsStyle".
            return PDFName ?? WindowsName + ":" + WindowsStyle;
        }

        /// <summary>
        /// Shape statistics for one character. Outline metrics are taken at TESTRENDERSIZE, and the
        /// pixel metrics come from drawing the character with the given font into a shared 100×100
        /// bitmap.
        /// </summary>
        public class CharacterMetrics
        {
            public RectangleF Bounds;
            public int Elements;
            public float PathLength;
            public float Slant;
            public float CurvePercentage;
            public float Density;
            public float Curvature;
            public const int TESTRENDERSIZE = 100;
            /// <summary>
            /// The bitmap, graphics, format, rectangle and pixel buffer are static, so every
            /// instance draws into and reads from the same objects.
            /// </summary>
            private static readonly Bitmap g_Bitmap;
            private static readonly System.Drawing.Graphics g_Graphics;
            private static readonly StringFormat g_PathingFormat;
            private static readonly RectangleF g_TestRectangle;
            private static readonly byte[] g_PixelBuffer;

            public static bool DEBUGPATHS = false;

            /// <summary>
            /// Walks the outline path to count segments, add up their length, average the slant of
            /// near-vertical lines and add up gentle turning angles. It then renders the character
            /// to measure its ink density and bounds.
            /// </summary>
            public CharacterMetrics(Font font, char c)
            {
                using (GraphicsPath path = new GraphicsPath())
                {
                    path.AddString(c.ToString(), font.FontFamily, (int)font.Style, TESTRENDERSIZE, g_TestRectangle, g_PathingFormat);
                    int curves = 0;
                    int verticalStrokes = 0;
                    SizeF vector = SizeF.Empty;
                    Curvature = 1; // let it do division
                    foreach (PathElement element in PathElement.WithinPath(path))
                    {
                        // A new figure or a degenerate element resets the direction, so no turn is
                        // measured across the gap.
                        if (element.IsStart || element.IsDegenerate)
                            vector = SizeF.Empty; // Can't say if curving into start 
                        else
                        {
                            Elements++;
                            if (element.IsBezier)
                            {
                                curves++;
                                // A Bezier's length is estimated as the length of its control
                                // polygon.
                                PathLength += Geometry.DirtyDistance(element.Points[0], element.Points[1])
                                              + Geometry.DirtyDistance(element.Points[1], element.Points[2])
                                              + Geometry.DirtyDistance(element.Points[2], element.Points[3]);
                            }
                            else
                            {
                                float xAmount = Math.Abs(element.Points[0].X - element.Endpoint.X);
                                float yAmount = Math.Abs(element.Points[0].Y - element.Endpoint.Y);
                                // Exclude horizontal strokes and diagonals
                                if (yAmount > 8 && xAmount < yAmount / 2)
                                {
                                    verticalStrokes++;
                                    Slant += xAmount / yAmount;
                                }
                                PathLength += Geometry.DirtyDistance(element.Points[0], element.Endpoint);
                            }
                            for (int i = 0; i < element.FurtherPoints; i++)
                            {
                                SizeF nextVector = Geometry.VectorTo(element.Points[i], element.Points[i + 1]);
                                if (!vector.IsEmpty && !nextVector.IsEmpty)
                                {
                                    const float maxcurve = 60f * (float)Math.PI / 180;
                                    // The angle is brought into the range −π to π and made
                                    // absolute, and only turns under 60° are added, so sharp
                                    // corners don't count. For example, 350° becomes −10°, which
                                    // adds 10° in radians.
                                    float angle = Geometry.AngleBetween(Geometry.VectorAngle(vector), Geometry.VectorAngle(nextVector), false);
                                    if (angle > Math.PI)
                                        angle -= (float)(2 * Math.PI);
                                    angle = Math.Abs(angle);
                                    if (angle < maxcurve)
                                        Curvature += angle;
                                }

                                vector = nextVector;
                            }
                        }
                    }
                    // Gives the average slant per vertical stroke; when there are none, Slant is
                    // set to 0.
                    Slant /= verticalStrokes;
                    if (verticalStrokes == 0)
                        Slant = 0;
                    CurvePercentage = 100f * curves / Elements;

                    g_Graphics.Clear(Color.White);
                    g_Graphics.DrawString(c.ToString(), font, Brushes.Black, g_TestRectangle);
                    // Only a copy of the pixels is read. The buffer size check relies on 4 bytes
                    // per pixel with no row padding: 100 × 100 × 4.
                    BitmapData data = g_Bitmap.LockBits(Geometry.ToRectangle(g_TestRectangle), ImageLockMode.ReadOnly, g_Bitmap.PixelFormat);
                    int bufSize = data.Stride * data.Height;
                    if (bufSize != g_PixelBuffer.Length)
                        throw new InvalidOperationException("Incorrect pixel buffer");
                    Marshal.Copy(data.Scan0, g_PixelBuffer, 0, bufSize);
                    g_Bitmap.UnlockBits(data);
                    int density = 0;
                    int maxX = 0, maxY = 0, minX = TESTRENDERSIZE, minY = TESTRENDERSIZE;
                    const int ALPHALEN = 4;
                    // Starting at index 1 and stepping 4 reads the second byte of each pixel. For
                    // black drawn on white, that byte falls below 255 where ink is present, and
                    // density adds up the darkness.
                    for (int y = 0, iBuffer = 1; y < TESTRENDERSIZE; y++)
                    {
                        for (int x = 0; x < TESTRENDERSIZE; x++, iBuffer += ALPHALEN)
                        {
                            int amount = g_PixelBuffer[iBuffer];
                            density += 255 - amount;
                            if (amount < 255)
                            {
                                minX = Math.Min(minX, y);
                                minY = Math.Min(minY, x);
                                maxX = Math.Max(maxX, y);
                                maxY = Math.Max(maxY, x);
                            }
                        }
                    }
                    // The bounds cover every pixel that is not pure white.
                    Bounds = new RectangleF(minX, minY, maxX - minX, maxY - minY);
                    Density = density / (Bounds.Width * Bounds.Height);
                }
            }

            static CharacterMetrics()
            {
                // With no clipping, no wrapping and centring on both axes, the glyph sits in the
                // middle of the test rectangle.
                const StringFormatFlags flags = StringFormatFlags.NoClip | StringFormatFlags.NoWrap; 
                g_PathingFormat = new StringFormat(flags)
                {
                    Alignment = StringAlignment.Center,
                    LineAlignment = StringAlignment.Center,
                };
                g_Bitmap = new Bitmap(TESTRENDERSIZE, TESTRENDERSIZE);
                g_TestRectangle = new Rectangle(0, 0, TESTRENDERSIZE, TESTRENDERSIZE);
                g_Graphics = System.Drawing.Graphics.FromImage(g_Bitmap);
                g_PixelBuffer = new byte[TESTRENDERSIZE * TESTRENDERSIZE * 4];
            }

            /// <summary>
            /// This field order must match the reading constructor below.
            /// </summary>
            public void Save(DataWriter writer)
            {
                writer.Write(Bounds);
                writer.Write(Elements);
                writer.Write(PathLength);
                writer.Write(Slant);
                writer.Write(CurvePercentage);
                writer.Write(Density);
                writer.Write(Curvature);
            }

            public CharacterMetrics(DataReader reader)
            {
                Bounds = reader.ReadRectangleF();
                Elements = reader.ReadInt32();
                PathLength = reader.ReadSingle();
                Slant = reader.ReadSingle();
                CurvePercentage = reader.ReadSingle();
                Density = reader.ReadSingle();
                Curvature = reader.ReadSingle();
            }

            /// <summary>
            /// Each entry is one feature's difference, scaled by a fixed weight so the features are
            /// of comparable size. Entries built with Extensions.PositiveRatio compare the two
            /// values as a ratio rather than by subtraction.
            /// </summary>
            private float[] Differences(CharacterMetrics other)
            {
                return new[]
                {
                    Math.Abs(Bounds.X - other.Bounds.X) / 20,
                    Math.Abs(Bounds.Width - other.Bounds.Width),
                    Math.Abs(Bounds.Height - other.Bounds.Height) / 2,
                    (Extensions.PositiveRatio(Elements, other.Elements) - 1) * 20, // exact count no matter how many
                    (Extensions.PositiveRatio(PathLength, other.PathLength) - 1) * 10,
                    200 * Math.Abs(Slant - other.Slant),
                    Math.Abs(CurvePercentage - other.CurvePercentage),
                    Math.Abs(Density - other.Density),
                    Extensions.PositiveRatio(Curvature, other.Curvature) * 15,
                    Extensions.PositiveRatio(Bounds.Width / Bounds.Height, other.Bounds.Width / other.Bounds.Height) * 5
                };
            }

            /// <summary>
            /// Euclidean length of the weighted differences: if the only non-zero differences are 3
            /// and 4, the result is 5.
            /// </summary>
            public float Difference(CharacterMetrics other)
            {
                float differences = Differences(other).Sum(d => d * d);
                return (float) Math.Sqrt(differences);
            }

            public string DifferenceDiagnostic(CharacterMetrics other)
            {
                return string.Join(",", Differences(other).Select(d => d.ToString()).ToArray());
            }

            public string Diagnostics => $"Bounds={Bounds}, Elements={Elements}, PathLength={PathLength:0.##}, Slant={Slant:0.##}, CurvePercentage={CurvePercentage:0.##}, Density={Density:0.###}, Curvature={Curvature:0.##}";
        }
    }


}
