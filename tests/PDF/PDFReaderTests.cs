/*
 * Tests the PDF reader on its own: each test builds a small PDF with PdfBuilder, or reads a sample
 * file, opens it with PDFReader and renders a page into a bitmap, then checks colours at points
 * given in PDF units. Read parses bytes with a password, Render draws one page, At maps a point of
 * the 200 x 100 page to a pixel, and IsRed and DarkPixels classify pixels. Other tests cover
 * encryption, cross-reference streams and updates, fonts, CMaps, CFF programs built byte by byte,
 * and files that must be refused.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Splash.PDF;
using Xunit;

namespace Splash.Tests
{
    public class PDFReaderTests
    {
        private const string RED_BOX = "1 0 0 rg 10 10 50 30 re f";
        private const string HELVETICA = "<< /Font << /F1 << /Type /Font /Subtype /Type1 /BaseFont /Helvetica >> >> >>";

        /// <summary>
        /// The default empty password is what an unprotected file is read with; for an encrypted
        /// file it fails with PasswordException, as the encryption test checks.
        /// </summary>
        private static PDFReader Read(byte[] data, string password = "")
        {
            var reader = new PDFReader(data);
            reader.ReadPDFFile(password);
            return reader;
        }

        private static Bitmap Render(Splash.PDF.Page page)
        {
            using (RenderProcessor processor = RenderProcessor.ForPageIntoBitmap(page))
                return (Bitmap)processor.Execute(CancellationToken.None);
        }

        /// <summary>The pixel at a point of the 200 x 100 page</summary>
        private static Color At(Bitmap bitmap, float x, float y)
        {
            // PDF's y grows upward and bitmap rows grow downward, so the row is the height less
            // the scaled y; for a bitmap 400 pixels wide, scale 2, the point (35, 25) is pixel
            // (70, height - 50).
            float scale = bitmap.Width / 200f;
            return bitmap.GetPixel((int)(x * scale), (int)(bitmap.Height - y * scale));
        }

        private static bool IsRed(Color colour) => colour.R > 200 && colour.G < 60 && colour.B < 60;

        private static int DarkPixels(Bitmap bitmap, RectangleF area)
        {
            float scale = bitmap.Width / 200f;
            int count = 0;
            // Stepping by 1 / scale samples once per pixel, so the count is in pixels whatever the
            // rendering resolution.
            for (float x = area.Left; x < area.Right; x += 1 / scale)
                for (float y = area.Top; y < area.Bottom; y += 1 / scale)
                {
                    Color colour = At(bitmap, x, y);
                    if (colour.R < 100 && colour.G < 100 && colour.B < 100)
                        count++;
                }
            return count;
        }

        [Fact]
        public void ReadsAndRendersEachPageWithTextPathsAndImage()
        {
            // F2 is a TrueType font without the optional FirstChar, LastChar and Widths
            PdfBuilder pdf = PdfBuilder.Pages("<< /Font << /F1 << /Type /Font /Subtype /Type1 /BaseFont /Helvetica >> /F2 << /Type /Font /Subtype /TrueType /BaseFont /Arial >> >> /XObject << /Im1 7 0 R >> >>",
                RED_BOX + " 0 0 1 RG 4 w 70 10 m 120 10 l S 0 g BT /F1 24 Tf 10 60 Td (Hello) Tj ET q 40 0 0 30 140 10 cm /Im1 Do Q BT /F2 12 Tf 130 60 Td (Hello) Tj ET",
                "0 0 1 rg 0 0 200 100 re f");
            // Two pixels, green then yellow
            Assert.Equal(7, pdf.AddStream("/Type /XObject /Subtype /Image /Width 2 /Height 1 /ColorSpace /DeviceRGB /BitsPerComponent 8", "\x00\xff\x00\xff\xff\x00"));

            using (PDFReader reader = Read(pdf.Build()))
            {
                Assert.Equal(2, reader.Root.LinearPages.Count);
                using (Bitmap first = Render(reader.Root.LinearPages[0]))
                using (Bitmap second = Render(reader.Root.LinearPages[1]))
                {
                    // Points lie inside each feature: the red box covers 10 to 60 by 10 to 40, the
                    // blue line at y 10 from x 70 to 120 is 4 wide, the image's two pixels are
                    // each 20 wide from x 140, so 150 falls on the green and 170 on the yellow,
                    // and nothing is painted at (100, 90).
                    Assert.True(IsRed(At(first, 35, 25)));
                    Color line = At(first, 95, 10);
                    Assert.True(line.B > 200 && line.R < 60, "stroked line");
                    Assert.True(DarkPixels(first, new RectangleF(10, 60, 70, 18)) > 50, "text");
                    Assert.True(DarkPixels(first, new RectangleF(130, 60, 40, 12)) > 20, "text in the TrueType font");
                    // Nothing dark lies in the band from y 80 to 95, above the 24-point text set
                    // at y 60.
                    Assert.Equal(0, DarkPixels(first, new RectangleF(10, 80, 70, 15)));
                    Color left = At(first, 150, 25), right = At(first, 170, 25);
                    Assert.True(left.G > 200 && left.R < 60, "image, left pixel");
                    Assert.True(right.R > 200 && right.G > 200 && right.B < 60, "image, right pixel");
                    Assert.True(At(first, 100, 90).ToArgb() == Color.White.ToArgb());
                    Color blue = At(second, 100, 50);
                    Assert.True(blue.B > 200 && blue.R < 60, "second page");
                }
            }
        }

        [Fact]
        public void EncryptedFileOpensWithItsPassword()
        {
            byte[] data = PdfBuilder.Pages(HELVETICA, RED_BOX).Build("secret");
            using (PDFReader reader = Read(data, "secret"))
            using (Bitmap page = Render(reader.Root.LinearPages[0]))
                Assert.True(IsRed(At(page, 35, 25)));
            // Both a wrong password and the default empty one fail with PasswordException.
            Assert.Throws<Reader.PasswordException>(() => Read(data, "wrong"));
            Assert.Throws<Reader.PasswordException>(() => Read(data));

            // The same check with the file encrypted through a crypt filter.
            using (PDFReader reader = Read(PdfBuilder.Pages(HELVETICA, RED_BOX).Build("secret", cryptFilter: true), "secret"))
            using (Bitmap page = Render(reader.Root.LinearPages[0]))
                Assert.True(IsRed(At(page, 35, 25)));
        }

        [Fact]
        public void ReadsObjectsCompressedInObjectStreamThroughXrefStream()
        {
            byte[] data = PdfBuilder.Pages(HELVETICA, RED_BOX).Build(xrefStream: true);
            // Without the xref keyword the cross-reference can only be a stream, so every object
            // is located through it.
            Assert.DoesNotContain("\nxref", Encoding.ASCII.GetString(data));
            using (PDFReader reader = Read(data))
            using (Bitmap page = Render(reader.Root.LinearPages.Single()))
                Assert.True(IsRed(At(page, 35, 25)));

            // Saved again as an update appended to a file of plain objects: the dictionaries and the array now come from an
            // object stream
            PdfBuilder Saved()
            {
                PdfBuilder saved = PdfBuilder.Pages("<< /ProcSet 5 0 R >>", RED_BOX);
                saved.Add("[/PDF]");
                return saved;
            }
            using (PDFReader reader = Read(Saved().Build(xrefStream: true, previous: Saved().Build())))
            using (Bitmap page = Render(reader.Root.LinearPages.Single()))
                Assert.True(IsRed(At(page, 35, 25)));

            // An update of plain objects which gives the page new content: the later definition is the one read
            using (PDFReader reader = Read(PdfBuilder.Pages(HELVETICA, "0 0 1 rg 10 10 50 30 re f").Build(previous: data)))
            using (Bitmap page = Render(reader.Root.LinearPages.Single()))
                Assert.Equal(Color.Blue.ToArgb(), At(page, 35, 25).ToArgb());
        }

        [Fact]
        public void ClipAppliesToLaterPaintingUntilStateIsRestored()
        {
            byte[] data = PdfBuilder.Pages(HELVETICA,
                "q 100 0 100 100 re W n 1 0 0 rg 0 0 200 100 re f Q 0 0 1 rg 0 0 20 20 re f").Build();
            using (PDFReader reader = Read(data))
            using (Bitmap page = Render(reader.Root.LinearPages[0]))
            {
                // The clip keeps x 100 to 200, so the page-wide red fill shows at (150, 50) and
                // leaves (50, 50) white; the blue square from 0 to 20, painted after Q restores
                // the state, is drawn though it lies outside the clip.
                Assert.True(IsRed(At(page, 150, 50)));
                Assert.Equal(Color.White.ToArgb(), At(page, 50, 50).ToArgb());
                Assert.True(At(page, 10, 10).B > 200, "painting after Q is not clipped");
            }
        }

        [Fact]
        public void FormIsDrawnThroughItsMatrix()
        {
            PdfBuilder pdf = PdfBuilder.Pages("<< /XObject << /Fm1 5 0 R >> >>", "/Fm1 Do");
            // The matrix doubles the 10 x 10 form and moves it to (100, 50), so its red square
            // covers 100 to 120 by 50 to 70: (110, 60) is inside and (95, 60) to its left.
            Assert.Equal(5, pdf.AddStream("/Type /XObject /Subtype /Form /BBox [0 0 10 10] /Matrix [2 0 0 2 100 50]", "1 0 0 rg 0 0 10 10 re f"));
            using (PDFReader reader = Read(pdf.Build()))
            using (Bitmap page = Render(reader.Root.LinearPages[0]))
            {
                Assert.True(IsRed(At(page, 110, 60)));
                Assert.Equal(Color.White.ToArgb(), At(page, 95, 60).ToArgb());
            }
        }

        [Fact]
        public void Type3GlyphIsDrawnByItsProcedure()
        {
            PdfBuilder pdf = PdfBuilder.Pages("<< /Font << /T3 5 0 R >> >>", "0 g BT /T3 20 Tf 90 5 Td (aa) Tj ET");
            pdf.Add("<< /Type /Font /Subtype /Type3 /FontBBox [0 0 1000 1000] /FontMatrix [0.001 0 0 0.001 0 0] /CharProcs << /a 6 0 R >>"
                + " /Encoding << /Differences [97 /a] >> /FirstChar 97 /LastChar 97 /Widths [1000] >>");
            // d1 gives the glyph width 1000 and its box, then the procedure fills a square of 800
            // units.
            pdf.AddStream("", "1000 0 0 0 1000 1000 d1 0 0 800 800 re f");
            // The font matrix 0.001 at size 20 scales glyph units by 0.02, so 800 units is 16
            // points and the width 1000 is 20; from x 90 the squares cover 90 to 106 and 110 to
            // 126 and y 5 to 21, putting x 98 and 118 inside, 108 and 128 in the gaps, and y 23
            // above.
            using (PDFReader reader = Read(pdf.Build()))
            using (Bitmap page = Render(reader.Root.LinearPages[0]))
            {
                // Squares of 16 points, the second one advanced by 20
                Assert.Equal("BWBW", string.Concat(new[] { 98, 108, 118, 128 }.Select(x => At(page, x, 13).R < 128 ? 'B' : 'W')));
                Assert.True(At(page, 98, 23).R > 128, "above the glyph");
            }
        }

        [Fact]
        public void MissingFontIsReportedAndTheRestDrawn()
        {
            byte[] data = PdfBuilder.Pages(HELVETICA, "BT /Missing 12 Tf 10 60 Td (Lost) Tj ET " + RED_BOX).Build();
            using (PDFReader reader = Read(data))
            using (Bitmap page = Render(reader.Root.LinearPages[0]))
            {
                Assert.True(IsRed(At(page, 35, 25)));
                // The text in the unknown font leaves no dark pixels, yet the red box painted
                // after it is still drawn.
                Assert.Equal(0, DarkPixels(page, new RectangleF(10, 55, 40, 15)));
            }
        }

        [Fact]
        public void CCITTGroup4ImageIsDecoded()
        {
            // One row of 8 pixels, two white, four black, two white: horizontal mode, then vertical 0
            byte[] fax = { 0b00101110, 0b11100000 };
            PdfBuilder pdf = PdfBuilder.Pages("<< /XObject << /Im1 5 0 R >> >>", "q 160 0 0 20 20 40 cm /Im1 Do Q");
            // K -1 selects pure two-dimensional (Group 4) coding, here for one row of 8 columns.
            Assert.Equal(5, pdf.AddStream("/Type /XObject /Subtype /Image /Width 8 /Height 1 /ColorSpace /DeviceGray /BitsPerComponent 1"
                + " /Filter /CCITTFaxDecode /DecodeParms << /K -1 /Columns 8 /Rows 1 >>", fax));
            // The image spans x 20 to 180 at 20 points a pixel, so 30 + 20i is the middle of pixel
            // i.
            using (PDFReader reader = Read(pdf.Build()))
            using (Bitmap page = Render(reader.Root.LinearPages[0]))
                Assert.Equal("WWBBBBWW", string.Concat(Enumerable.Range(0, 8).Select(i => At(page, 30 + 20 * i, 50).R > 128 ? 'W' : 'B')));
        }

        [Fact]
        public void PackedSamplesAreDecoded()
        {
            // The inline image's upper row is the byte 0x0a, a line feed
            PdfBuilder pdf = PdfBuilder.Pages("<< /XObject << /Im1 5 0 R /Im2 6 0 R /Im3 8 0 R >> >>",
                "q 160 0 0 20 20 60 cm /Im1 Do Q q 60 0 0 20 20 10 cm /Im2 Do Q q 80 0 0 20 100 10 cm /Im3 Do Q"
                + " q 160 0 0 20 20 35 cm BI /W 8 /H 2 /BPC 1 /CS /G ID \x0a\xff\rEI Q");
            // Two rows of 8 pixels, one bit each, each row behind a PNG predictor byte (none)
            Assert.Equal(5, pdf.AddFlateStream("\x00\xf0\x00\x0f", "/Type /XObject /Subtype /Image /Width 8 /Height 2 /ColorSpace /DeviceGray /BitsPerComponent 1"
                + " /DecodeParms << /Predictor 15 /Colors 1 /BitsPerComponent 1 /Columns 8 >> "));
            // Red, masked out in its lower row: each 3-bit mask row fills its own byte
            pdf.AddStream("/Type /XObject /Subtype /Image /Width 3 /Height 2 /ColorSpace /DeviceRGB /BitsPerComponent 8 /Mask 7 0 R", string.Concat(Enumerable.Repeat("\xff\x00\x00", 6)));
            // The red image's mask: each row of 3 bits is padded to a byte, so two bytes; the red
            // upper row shows at y 25, while the lower row at 15 lets the page show through.
            pdf.AddStream("/Type /XObject /Subtype /Image /Width 3 /Height 2 /ImageMask true /BitsPerComponent 1", "\x00\xe0");
            // Indices 0 to 3 of a palette of black, red, green and blue
            pdf.AddStream("/Type /XObject /Subtype /Image /Width 4 /Height 1 /ColorSpace [/Indexed /DeviceRGB 3 <000000ff000000ff000000ff>] /BitsPerComponent 2", "\x1b");
            using (PDFReader reader = Read(pdf.Build()))
            using (Bitmap page = Render(reader.Root.LinearPages[0]))
            {
                // Row reads the 8 pixel centres at height y; Im1 spans y 60 to 80, so 75 reads its
                // upper row and 65 its lower, and the inline image spans 35 to 55, so 50 reads its
                // upper row, the line-feed byte, with 1 bits as white.
                string Row(float y) => string.Concat(Enumerable.Range(0, 8).Select(i => At(page, 30 + 20 * i, y).R > 128 ? 'W' : 'B'));
                Assert.Equal("WWWWBBBB", Row(75));
                Assert.Equal("BBBBWWWW", Row(65));
                Assert.Equal("BBBBWBWB", Row(50));
                Assert.True(IsRed(At(page, 50, 25)));
                Assert.True(At(page, 50, 15).G > 200, "masked row");
                string Primaries(Color c) => (c.R > 128 ? "R" : "") + (c.G > 128 ? "G" : "") + (c.B > 128 ? "B" : "");
                Assert.Equal(new[] { "", "R", "G", "B" }, new[] { 110, 130, 150, 170 }.Select(x => Primaries(At(page, x, 20))));
            }
        }

        [Fact]
        public void BlendModesMixWithTheBackdrop()
        {
            byte[] data = PdfBuilder.Pages("<< /ExtGState << /GS1 << /BM /SoftLight >> /GS2 << /BM /Multiply >> >> >>",
                "0.25 g 0 0 100 100 re f /GS1 gs 1 g 25 25 50 50 re f /GS2 gs " + RED_BOX.Replace("10 10", "130 50")).Build();
            using (PDFReader reader = Read(data))
            using (Bitmap page = Render(reader.Root.LinearPages[0]))
            {
                // Soft light of white over a quarter grey gives half grey
                Assert.InRange(At(page, 50, 50).R, 100, 160);
                // After GS2 sets Multiply, the red box moved to (130, 50) is painted over white,
                // and multiplying by white leaves the red itself; (155, 40), below the box, stays
                // white.
                Assert.True(IsRed(At(page, 155, 65)));
                Assert.Equal(Color.White.ToArgb(), At(page, 155, 40).ToArgb());
            }
        }

        [Fact]
        public void CalGrayIsPaintedAsGray()
        {
            // The CalGray sample 0 is its darkest value, so it must come out pure black.
            byte[] data = PdfBuilder.Pages("<< /ColorSpace << /CS0 [/CalGray << /WhitePoint [0.9505 1 1.089] >>] >> >>", "/CS0 cs 0 sc 10 10 50 30 re f").Build();
            using (PDFReader reader = Read(data))
            using (Bitmap page = Render(reader.Root.LinearPages[0]))
                Assert.Equal(Color.Black.ToArgb(), At(page, 35, 25).ToArgb());
        }

        [Fact]
        public void WinAnsiCodesReadAsUnicode()
        {
            byte[] data = PdfBuilder.Pages("<< /Font << /F1 << /Type /Font /Subtype /Type1 /BaseFont /Helvetica /Encoding /WinAnsiEncoding >> >> >>", "").Build();
            using (PDFReader reader = Read(data))
            {
                var font = (Splash.PDF.Fonts.PDFFont)reader.Root.LinearPages[0].Resources.LookUpResourceName(ResourceDictionary.LookupTypes.Font, "F1").Actualise();
                font.Prepare();
                // In WinAnsiEncoding 0x80 is the euro sign, 0xE9 é and 0x92 the right single
                // quotation mark, while 0x41 stays A.
                Assert.Equal("\u20ac\u00e9\u2019A", font.ToUnicode("\x80\xe9\x92\x41"));
            }
        }

        [Fact]
        public void CMapMapsCodesToCIDs()
        {
            // The CMap is parsed from this text: a one-byte codespace 00 to FF and one cidchar
            // entry giving code 0x41 the CID 5; Prepare runs before Mapping is read.
            var map = new Splash.PDF.Fonts.CMap(PDFDictionary.CreateObject(new System.Collections.Generic.Dictionary<string, Element>()),
                Encoding.ASCII.GetBytes("begincmap 1 begincodespacerange <00> <FF> endcodespacerange 1 begincidchar <41> 5 endcidchar endcmap"), null);
            map.Prepare(Splash.PDF.Fonts.CMap.Types.PDFFont);
            Assert.Equal(5, ((Splash.PDF.Fonts.CIDEncoding)map.Mapping).CIDFromCharCode(0x41));
        }

        [Fact]
        public void CIDFontWidthsMayBeReals()
        {
            // the list form gives the widths from code 1, the range form one width to codes 2 to 3
            var font = new Splash.PDF.Fonts.CIDFont0(new System.Collections.Generic.Dictionary<string, Element>
            {
                ["W"] = new PDFArray(new Element[] { new PDFInteger(1), new PDFArray(new Element[] { new PDFReal(250.5) }), new PDFInteger(2), new PDFInteger(3), new PDFReal(333.5) })
            }, null);
            var widths = new System.Collections.Generic.List<float>();
            // Adding code to width makes each pair one number: 1 + 250.5 = 251.5, then 2 + 333.5 =
            // 335.5 and 3 + 333.5 = 336.5.
            font.IterateProvidedWidths((code, width) => widths.Add(code + width));
            Assert.Equal(new[] { 251.5f, 335.5f, 336.5f }, widths);
        }

        /// <summary>A CID-keyed CFF font program whose glyphs 0 and 1 use the first Font DICT (default width 500, nominal width 0),
        /// and glyphs 2 and 3 the second (600 and 200), if there are two; glyph 1 gives the width 700, glyph 2 starts with hint
        /// values and no width, glyph 3 with the width 100 and then hint values</summary>
        private static byte[] CIDFontProgram(int fontDICTs)
        {
            // Joins byte arrays and single numbers, each number converted to one byte.
            byte[] Bytes(params object[] parts) => parts.SelectMany(part => part as byte[] ?? new[] { Convert.ToByte(part) }).ToArray();
            // CFF DICT operands: 29 starts a 32-bit integer in four bytes, high first, and 28 a
            // 16-bit one in two.
            byte[] Number(int value) => new byte[] { 29, (byte)(value >> 24), (byte)(value >> 16), (byte)(value >> 8), (byte)value };
            byte[] Short(int value) => new byte[] { 28, (byte)(value >> 8), (byte)value };
            // An INDEX with a two-byte count whose high byte is 0, offset size 1 and offsets
            // counted from 1, each the running end of an item; it holds only while the count and
            // total length stay below 256.
            byte[] Index(params byte[][] items)
            {
                int offset = 1;
                return Bytes(0, items.Length, 1, 1).Concat(items.Select(item => (byte)(offset += item.Length))).Concat(items.SelectMany(item => item)).ToArray();
            }

            byte[] name = Index(Encoding.ASCII.GetBytes("Test"));
            // Glyph 0 is endchar alone, so it takes the default width; glyph 1 gives rmoveto three
            // operands, so the first, 700, is added to the nominal width; glyph 2's two hstem
            // operands carry no width, glyph 3's three do, 100. One Font DICT thus gives 500, 700,
            // 500, 0 + 100; with two, glyphs 2 and 3 take 600 and 200 + 100 = 300.
            byte[] charStrings = Index(Bytes(14), Bytes(Short(700), Short(0), Short(0), 21, 14), Bytes(Short(0), Short(50), 1, 14), Bytes(Short(100), Short(0), Short(50), 1, 14));
            // Charset format 0: after the format byte, two-byte identifiers 1 to 3 for glyphs 1 to
            // 3, glyph 0 being implied.
            byte[] charset = Bytes(0, 0, 1, 0, 2, 0, 3);
            // FDSelect format 3: a two-byte range count, then for each range its first glyph in
            // two bytes and its Font DICT, then the sentinel 4, the glyph count; the two-range
            // form sends glyphs 2 and 3 to the second DICT.
            byte[] fdSelect = fontDICTs == 2 ? Bytes(3, 0, 2, 0, 0, 0, 0, 2, 1, 0, 4) : Bytes(3, 0, 1, 0, 0, 0, 0, 4);
            // Each Private DICT holds defaultWidthX (operator 20) and nominalWidthX (21), two
            // 5-byte numbers with their operators, 12 bytes.
            byte[][] privates = new[] { Bytes(Number(500), 20, Number(0), 21), Bytes(Number(600), 20, Number(200), 21) }.Take(fontDICTs).ToArray();
            // after the header, the Name INDEX, the Top DICT INDEX (of one DICT of 43 bytes) and two empty INDEXes
            int charStringsAt = 4 + name.Length + 5 + 43 + 4, charsetAt = charStringsAt + charStrings.Length, fdSelectAt = charsetAt + charset.Length;
            int privateAt = fdSelectAt + fdSelect.Length, fdArrayAt = privateAt + 12 * fontDICTs;
            // Each Font DICT gives its Private DICT's size, 12, and offset, followed by operator
            // 18.
            byte[] fdArray = Index(privates.Select((data, fd) => Bytes(Number(12), Number(privateAt + 12 * fd), 18)).ToArray());
            // Operators ROS (12 30), CharStrings (17), charset (15), FDArray (12 36) and FDSelect
            // (12 37), each after its operands.
            byte[] top = Bytes(Number(1), Number(2), Number(0), 12, 30, Number(charStringsAt), 17, Number(charsetAt), 15, Number(fdArrayAt), 12, 36, Number(fdSelectAt), 12, 37);
            // Header: version 1.0, header size 4, offset size 1.
            return Bytes(Bytes(1, 0, 4, 1), name, Index(top), Bytes(0, 0, 0, 0), charStrings, charset, fdSelect, privates.SelectMany(data => data).ToArray(), fdArray);
        }

        [Fact]
        public void CFFProgramIsWrittenAsItWasRead()
        {
            // CID-keyed fonts with one Font DICT and with two, where each glyph keeps its own
            int[][] widths = { new[] { 500, 700, 500, 100 }, new[] { 500, 700, 600, 300 } };
            for (int fontDICTs = 1; fontDICTs <= 2; fontDICTs++)
            {
                // Widths are read after Parse, and the program WriteAll produces must parse back
                // to the same widths, so each glyph's Font DICT survives writing.
                var cid = new Splash.PDF.Fonts.CFFProgram(CIDFontProgram(fontDICTs)) { UseCIDCharsetLogic = true };
                cid.Parse();
                Assert.Equal(widths[fontDICTs - 1], cid.Widths);
                var written = new Splash.PDF.Fonts.CFFProgram(cid.WriteAll()) { UseCIDCharsetLogic = true };
                written.Parse();
                Assert.Equal(widths[fontDICTs - 1], written.Widths);
            }

            // a font with an encoding of its own keeps the code of each glyph
            Splash.PDF.Fonts.CFFProgram simple;
            // The Type1C program of font R7 in the sample file, which has an encoding of its own,
            // must keep each code-to-glyph pairing after writing.
            using (PDFReader reader = Read(System.IO.File.ReadAllBytes(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "PDF", "TwoLines.pdf"))))
            {
                var font = (Splash.PDF.Fonts.PDFFont)reader.Root.LinearPages[0].Resources.LookUpResourceName(ResourceDictionary.LookupTypes.Font, "R7").Actualise();
                font.Prepare();
                simple = new Splash.PDF.Fonts.CFFProgram(font.Descriptor.StreamData);
            }
            simple.Parse();
            var again = new Splash.PDF.Fonts.CFFProgram(simple.WriteAll());
            again.Parse();
            Assert.Equal(simple.GetReverseEncoding(), again.GetReverseEncoding());
        }

        [Fact]
        public void NonPDFIsRefused()
        {
            // A PostScript header padded with spaces is refused with ReaderException.
            Assert.Throws<Reader.ReaderException>(() => Read(Encoding.ASCII.GetBytes("%!PS-Adobe-3.0\n" + new string(' ', 200))));
        }

        [Fact]
        public void StreamLengthNotMatchingItsDataIsRefused()
        {
            string text = Encoding.GetEncoding("iso-8859-1").GetString(PdfBuilder.Pages(HELVETICA, RED_BOX).Build());
            // Same number of digits, so every offset stays right
            string broken = Regex.Replace(text, @"/Length (\d+)", match => "/Length " + new string('9', match.Groups[1].Length));
            Assert.Throws<Reader.ReaderException>(() => Read(Encoding.GetEncoding("iso-8859-1").GetBytes(broken)));
        }

        [Fact]
        public void PageTreeThatContainsItselfIsRefused()
        {
            PdfBuilder pdf = PdfBuilder.Pages(HELVETICA, RED_BOX);
            string text = Encoding.GetEncoding("iso-8859-1").GetString(pdf.Build());
            // Pointing the Kids entry at object 2 instead of the page makes the page tree list
            // itself, which reading refuses with a FormatException.
            byte[] looped = Encoding.GetEncoding("iso-8859-1").GetBytes(text.Replace("/Kids [4 0 R]", "/Kids [2 0 R]"));
            Assert.Throws<FormatException>(() => Read(looped));
        }
    }
}
