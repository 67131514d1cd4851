using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;

using Splash.PDF.Fonts;
using Splash.PDF.Graphics;
using static Splash.PDF.Graphics.ColourSpace;
using FreeImageAPI;

using JBig2Decoder.NETStandard;

namespace Splash.PDF
{
    /// <summary>Represents a PDF stream of bytes</summary>
    /// <example><![CDATA[23 2 obj
    /// <<  /Key (Value)  /key2 Value2 >>
    /// stream
    /// Data characters
    /// endstream 
    /// endobj]]></example>
    public class PDFStream : PDFDictionary
    {
        /// <summary>Given raw data, you must decode it following instructions in the dictionary</summary>
        public byte[] FileData { get; protected set; }

        /// <summary>The decoded data as it was loaded/decoded</summary>
        object Decoded;

        /// <summary>This is useful for portions of binary data, like CCITT 1-bit valued data, sometimes it isn't a WHOLE number of bytes inside!</summary>
        public int ImageHeightHint = 0;

        /// <summary>Quick check to prevent repeat decodes which fail</summary>
        bool Failed = false;

        /// <summary>Stupid hack to get round not knowing until the last moment if an image was written {width/32 up} or {width/8 up} in PDF</summary>
        public bool ImageWordAligned { get; private set; } = false;

        /// <summary>Protected constructor for static generation</summary>
        protected PDFStream(PDFDictionary dictionary, byte[] data, Reader source) : base(source, dictionary.Contents) => FileData = data;

        /// <summary>New stream object w/ stream content</summary>
        protected PDFStream(Reader source) : base(source, new Dictionary<string, Element>()) { }

        /// <summary>Clever create wrapper to make all sorts of streams</summary>
        public static PDFStream CreateStream(PDFDictionary dictionary, byte[] data, Reader source)
        {
            if(dictionary.ContainsKey("Subtype"))
            {
                switch(dictionary.Contents["Subtype"].ToString())
                {
                    case "Form":
                        // Form streams with a Group entry are transparency groups
                        if (dictionary.ContainsKey("Group")) return new TransparencyGroup(dictionary, data, source);
                        return new FormObject(dictionary, data, source);
                    case "Image":
                        return new ImageObject(dictionary, data, source);
                }
            }
            if(dictionary.ContainsKey("FunctionType"))
            {
                // Actually normally part of the PDFFunction, always is on R
                if (dictionary is PDFFunction dict) return dict;
                      
                return PDFFunction.CreateFunction(dictionary, data, source);
            }
            // Only type, you can optain a CMap using GetNamed in Fot, however, this is both to-the-spec AND a good safety check
            switch(dictionary["Type"]?.ToString() ?? "")
            {
                case "CMap":
                    if (dictionary is CMap dict) return dict;
                    return new CMap(dictionary, data, source);
                case "Pattern":
                    if(dictionary.GetInteger("PatternType") == 1)
                        return new TileStream(dictionary, data, source);
                    break;
                default:
                    if (dictionary is PDFStream dict2)  return dict2;
                    break;
            }
            return new PDFStream(dictionary, data, source);
        }

        /// <summary>Get the data associated with the stream in either bitmap form, or raw data</summary>
        /// <returns>Either byte[] OR Bitmap, but NEVER a string</returns>
        public object GetContents()
        {
            // Fold over on bad decode
            if (Decoded is Bitmap bmp)
            {
                try
                {
                    int width = bmp.Width;
                }
                catch
                {
                    // invalid bitmap = invalid decode
                    Decoded = null;
                }
            }

            // Decode or re-decode
            if (Decoded == null) Decode();
            return Decoded;
        }

        /// <summary>Get the data as bytes, regardless of whether it is an image or not</summary>
        public byte[] GetByteContents()
        {
            if (Decoded == null) Decode();
            return (byte[])Decoded;
        }

        /// <summary>Decode and get the answer as a string - rare, but fonts and such</summary>
        public string GetStringContents()
        {
            if (Decoded == null) Decode();
            if (Decoded is byte[] data) return Encoding.ASCII.GetString(data);
            return (string)Decoded;
        }


        /// <summary>Actually peform the decoding of the file data ot give readible information back</summary>
        private void Decode()
        {
            // Cached error condition, prevent repeat decoding errors
            if (Failed) return;

            try
            {
                // If present you must error
                if (ContainsKey("F")) throw new Reader.ReaderException("External file streams not supported", null);

                // You always get the same input, so you can always decode
                byte[] raw = (byte[])FileData.Clone();

                // Got no filter, no need to decode
                if (ContainsKey("Filter"))
                {
                    // The list of transforms to be applies, in order, from 1 to N
                    List<PDFName> filters = Contents["Filter"].PromoteToArray().Contents.Cast<PDFName>().ToList();

                    // This may not be present, if so, use all defaults in the foreach
                    Element[] objDecodeParams = this["DecodeParms"]?.PromoteToArray()?.Contents;

                    // Go over the list, decode the raw bytes
                    for (int i = 0; i < filters.Count; ++i)
                    {
                        string filter = filters[i].Content;
                        switch (filter)
                        {
                            case "JBIG2Decode":
                                JBIG2StreamDecoder jbigDecode = new JBIG2StreamDecoder();
                                byte[] pixels = jbigDecode.DecodeJBIG2(raw, out int width, out int height);
                                var bitmap = new Bitmap(width, height, PixelFormat.Format24bppRgb);
                                BitmapData bitmapData = bitmap.LockBits(Splash.Extensions.Bounds(bitmap), ImageLockMode.ReadWrite, PixelFormat.Format24bppRgb);
                                Marshal.Copy(pixels, 0, bitmapData.Scan0, bitmapData.Stride * height);
                                bitmap.UnlockBits(bitmapData);
                                Decoded = bitmap;
                                raw = null;
                                break;
                            case "FlateDecode":
                            case "Fl":
                                raw = FlateDecode(raw, (PDFDictionary)objDecodeParams?[i]?.Actualise(), GetInteger("BitsPerComponent", 8));
                                break;
                            case "DCTDecode":
                            case "DCT":
                                raw = DCTDecode(raw);
                                break;
                            case "CCF":
                            case "CCITTFaxDecode":
                                raw = InternalCCITTFaxDecode(raw, (PDFDictionary)objDecodeParams?[i]?.Actualise());
                                break;
                            case "JPXDecode":
                                using (var stream = new MemoryStream(raw))
                                {
                                    FIBITMAP jpegData = FreeImage.LoadFromStream(stream);
                                    Decoded = FreeImage.GetBitmap(jpegData);
                                    FreeImage.Unload(jpegData);
                                    raw = null;
                                }
                                break;
                            case "ASCII85Decode":
                                raw = Ascii85Decode(raw);
                                break;
                            default:
                                throw new InvalidOperationException("Unknown stream filter: " + filter);
                        }
                    }
                }
                // Something got decoded, but not converted to an image, or just byte data, so save it here
                if (raw != null) Decoded = raw;

            }
            catch (Exception ex)
            {
                Globals.NonFatalOperationalError("Failed to decode image/object stream: " + ex.Message, true);
                Failed = true;
            }
        }

        /// <summary>Flate is a standard exchange format, please see <see href="https://en.wikipedia.org/wiki/PDF#Well-known_filters"/> for details of decoding the algorithm</summary>
        /// <param name="aParams">This may not actually be applicable to the input array in the normal case. If not applicable, pass null</param>
        /// <param name="bitsPerChannel">Almost all standard images use 8 bits per channel, so 8; however, non-standard images can be packed up with bits per channel of 1-7</param>
        private byte[] FlateDecode(byte[] data, PDFDictionary aParams, int bitsPerChannel)
        {
            using (var mem = new MemoryStream(data))
            {
                //Skip actual Deflate stream is zlib, the first two bytes are zlib header
                // http://www.faqs.org/rfcs/rfc1950.html
                byte cmf = (byte)mem.ReadByte();// BYTE compression method = (b & 0x0F) !=8 = bad
                byte flag = (byte)mem.ReadByte();// general purpose
                var ds = new DeflateStream(mem, CompressionMode.Decompress);
                using (var buffer = new MemoryStream(0x100))
                {
                    ds.CopyTo(buffer);

                    //maybe we have a Parameters Dictionary
                    byte[] decoded = buffer.ToArray();

                    int Predictor = aParams?.GetInteger("Predictor", 1) ?? 1;
                    if (Predictor >= 10)    // PNG Predictions, by far the most common
                    {
                        // Best encoding, choose an algorithm that minimises the values of nearest neighbours, related to spatial adjacency
                        decoded = DoFlatePNGPredictors(decoded, aParams, bitsPerChannel);
                    }
                    else if (Predictor == 2)// TIFF Predictions
                    {
                        // Similar to PNG encoding, but designed to code the differences between neighbouring pixels more effectively
                        throw new NotImplementedException("TIFF predictor within FlateDecode not implemented");
                    }

                    // leave in temp var incase disposed before return
                    return decoded;
                }
            }

        }

        /// <summary>Does inline byte (rather then bit) post-processing of compressed PNG Image streams</summary>
        /// <remarks><![CDATA[
        /// PNG encoding of an image uses a predictor function to try to generate a prediction of what the next pixels values will be based on previous pixels.
        /// ]]></remarks>
        private static byte[] DoFlatePNGPredictors(byte[] original, PDFDictionary aParams, int bitsPerChannel)
        {
            // Really simple input params, but its probably one of the most intense calculations in a PDF file
            int ncolumns = aParams.GetInteger("Columns");
            int encodeNColourChannels = (aParams.GetInteger("Colors", 1) * bitsPerChannel) / 8;
            if (encodeNColourChannels == 0)
            {
                // Sub-byte pixels: predictors work on whole bytes, one byte per step across the packed row
                ncolumns = (ncolumns * aParams.GetInteger("Colors", 1) * bitsPerChannel + 7) / 8;
                encodeNColourChannels = 1;
            }

            // Each row has one extra byte for its predictor
            int nrows = original.Length / (ncolumns * encodeNColourChannels + 1);

            byte[] decoded = new byte[original.Length - nrows];

            int originalPosition = 0;
            int decodedPosition = 0;
            //BYTE BY BYTE LOOP - The official algorithms prevent strong optimisations
            for (int row = 0; row < nrows; ++row)
            {
                // Get the predictor encoding function for this row
                // 0 = None
                // 1 = Sub
                // 2 = Up
                // 3 = Average
                // 4 = Paeth
                byte predictor = original[originalPosition++];

                // Convert E(pixelbyte) predictor func (often with help of neighbour bytes) -> pixelbyte
                for (int column = 0; column < ncolumns; ++column)
                {
                    for (int i = 0; i < encodeNColourChannels; ++i)
                    {
                        // These are the predictor neighbour bytes, if we're on the first row/column we dont have them
                        byte bytePW = column > 0 ? decoded[decodedPosition - encodeNColourChannels] : (byte)0;
                        byte bytePNW = row > 0 ? decoded[decodedPosition - encodeNColourChannels * ncolumns] : (byte)0;

                        byte encoded = original[originalPosition++];
                        switch (predictor)
                        {
                            // Sub(i) = Raw(i) - Raw-bpp;
                            case 1: encoded += bytePW; break;
                            // Up(i) = raw(i) – Prior(i); this has nothing to do with direction; but rather neighbours
                            case 2: encoded += bytePNW; break;
                            // Avg(i) = Raw(i)-floor((Raw(i-bpp)+Prior(i))/2) == Raw(i)-floor((PW + PNW)/2)
                            case 3: encoded += (byte)((bytePW + bytePNW) / 2); break;
                            // Paeth(i) = Raw(i)-PaethPredictor(Raw(i-bpp), Prior(i), Prior(i-bpp))
                            case 4:
                                // THESE ARE BYTE NEIGHOURS, eg PW is dummy var (Pixel West byte in question) NOT ACTUAL PIXELS
                                int bytePNWPW = row > 0 && column > 0 ? decoded[decodedPosition - encodeNColourChannels * ncolumns - encodeNColourChannels] : (byte)0;
                                int PaethPredictor = bytePW + bytePNW - bytePNWPW;
                                int PaethPredictorPW = Math.Abs(PaethPredictor - bytePW);
                                int PaethPredictorPNW = Math.Abs(PaethPredictor - bytePNW);
                                int PaethPredictorPNWPW = Math.Abs(PaethPredictor - bytePNWPW);
                                int PaethPredictorNET;

                                if (PaethPredictorPW <= PaethPredictorPNW && PaethPredictorPW <= PaethPredictorPNWPW)
                                    PaethPredictorNET = bytePW;
                                else if (PaethPredictorPNW <= PaethPredictorPNWPW)
                                    PaethPredictorNET = bytePNW;
                                else
                                    PaethPredictorNET = bytePNWPW;
                                encoded += (byte)PaethPredictorNET;
                                break;

                            default: throw new Exception("Unexpected PNG predictor code: " + predictor);
                            case 0: break;
                        }

                        //put in buffer
                        decoded[decodedPosition++] = encoded;
                    }
                }
            }

            return decoded;
        }

        /// <summary>Decodes JPEG data into a bitmap, CMYK images are handed on to FreeImage</summary>
        /// <remarks>Goes by the code name DCTDecode (in C#), although its just JPEG/JPG standard</remarks>
        private byte[] DCTDecode(byte[] data)
        {
            try
            {
                // The bitmap reads from this stream for its whole lifetime, so it is left open
                var stream = new MemoryStream(data);
                {
                    Bitmap jpeg = new Bitmap(stream);

                    // Colorspace in PDF does not specify, so we convert to bitmap, and if its not RGB, convert it ourselves
                    // 8207 -> 32 bit CMYK, colorspaces other than RGB and CMYK cannot be directly saved from Image[] bitmap
                    if (jpeg.PixelFormat == (PixelFormat)8207)
                    {
                        jpeg.Dispose();
                        return CMYK_DCTDecode(data);
                    }

                    // Either RGB or 8 bit Greyscale
                    Decoded = jpeg;
                }

                return null;
            }
            catch (Exception ex)
            {
                Globals.NonFatalOperationalError("DCTDecode failed: " + ex.Message, true);
                Failed = true;
                return null;
            }
        }

        // It is not worth caching this
        private byte[] CMYK_DCTDecode(byte[] data)
        {
            try
            {

                using (var stream = new MemoryStream(data))
                {
                    FIBITMAP jpgData = FreeImage.LoadFromStream(stream, FREE_IMAGE_LOAD_FLAGS.JPEG_CMYK);

                    IntPtr scan0 = FreeImage.GetBits(jpgData);
                    int stride = (int)FreeImage.GetPitch(jpgData);
                    int height = (int)FreeImage.GetHeight(jpgData);

                    int bytes = stride * height;
                    byte[] cmykBytes = new byte[bytes];
                    Marshal.Copy(scan0, cmykBytes, 0, cmykBytes.Length);
                    int transferStride = stride;
                    FreeImage.Unload(jpgData);

                    // A decode array of [1 0] means the values are already inverted
                    bool didDecode = true;
                    if (ContainsKey("Decode"))
                    {
                        Element[] decodeArray = GetArray("Decode");
                        float d0 = decodeArray[0].ReadNumber();
                        float d1 = decodeArray[1].ReadNumber();
                        if (d0 == 1 && d1 == 0)
                            didDecode = false;
                        else if (d0 != 0 || d1 != 1)
                            Globals.NonFatalOperationalError("DCT has a CMYK decode array that is not [1 0 1 0 1 0 1 0]", true);
                    }

                    // The scan lines are vertically flipped
                    int tL = 0;// Row 1 (pixel coords)
                    int bL = bytes - stride;// Row H
                    for (int row = 0; row < (height + 1) / 2; ++row)
                    {
                        // Swap 
                        for (int x = 0; x < transferStride; ++x)
                        {
                            byte top = cmykBytes[tL + x];
                            byte bottom = cmykBytes[bL + x];
                            if (didDecode)
                            {
                                cmykBytes[tL + x] = (byte)(0xFF - bottom);
                                cmykBytes[bL + x] = (byte)(0xFF - top);
                            }
                            else
                            {
                                cmykBytes[tL + x] = bottom;
                                cmykBytes[bL + x] = top;
                            }
                        }

                        tL += stride;
                        bL -= stride;
                    }

                    return cmykBytes;
                }
            }
            catch (Exception ex)
            {
                Globals.NonFatalOperationalError("CMYK DCTDecode failed: " + ex.Message, true);
                Failed = true;

                return null;
            }
        }

        private byte[] InternalCCITTFaxDecode(byte[] data, PDFDictionary dictParams)
        {
            var decoder = new CCITTDecode();

            // See ImageRenderer for discussion about bad rows
            // At a guess, this is actually a PDF issue; the actual width should come from the crop box, but even then it isn't always reliable
            // The program attempts to recover from either scenario
            int rows = dictParams.GetInteger("Rows", 0);
            if (rows == 0) // For files that encode white space after the final line
                rows = ImageHeightHint;
            decoder.Height = rows;
            decoder.Width = dictParams.GetInteger("Columns", 1728);

            // A negative K means pure two-dimensional (group 4) encoding, the only mode supported here
            if (dictParams.GetInteger("K", 0) >= 0) throw new NotImplementedException("CCITTDecode only supports group 4");

            // Might as well throw rather than return garbage
            if (dictParams.GetInteger("BitsPerComponent", 1) != 1) throw new Exception("BitsPerComponent expected to be 1 in CCITTDecode");

            if (dictParams.GetBoolean("EncodedByteAlign", false))
            {
                decoder.EncodedAlignment = CCITTDecode.AlignmentModes.Byte;
            }


            // Black and White?
            decoder.BlackIs1 = dictParams.GetBoolean("BlackIs1", false);

            // Decoded rows are word aligned
            decoder.DecodedAlignment = CCITTDecode.AlignmentModes.Word;
            byte[] decoded = decoder.Decode(data);

            // very eager, but I'm not sure how you tell from PDF if the final bytes are optimised out or not.
            ImageWordAligned = true;

            return decoded;
        }

        // Should really be part of the reader (as it counts as a usage of it)
        private static byte[] Ascii85Decode(byte[] data)
        {
            byte[] dest;

            using (var reader = new MemoryStream(data))
            using (var writer = new MemoryStream(data.Length * 0x4 / 0x5))
            {
                int nCharacters = 0;// 0-4
                // Base 85 value of the current group of characters
                uint chars = 0;

                while (true)
                {
                    int c = reader.ReadByte();
                    if (c == 0x7E)//Which is the ~ terminator character
                    {
                        if (reader.ReadByte() != '>') throw new Exception("Bad Ascii85 terminator");

                        // A final partial group is padded with the highest digit and gives one byte less than its characters
                        if (nCharacters > 0)
                        {
                            for (int i = nCharacters; i < 5; ++i) chars = chars * 85 + 84;
                            for (int i = 0; i < nCharacters - 1; ++i) writer.WriteByte((byte)(chars >> 8 * (3 - i)));
                        }

                        // Done
                        dest = writer.ToArray();
                        break;
                    }

                    // The z case is optimised out, so you must expand it yourself
                    if (c == 0x7A)//Which is the z null-bytes optimisation character
                    {
                        // Only allowed between groups
                        if (nCharacters > 0) throw new Exception("Bad zero marker in Ascii85");

                        writer.WriteByte(0x0);
                        writer.WriteByte(0x0);
                        writer.WriteByte(0x0);
                        writer.WriteByte(0x0);
                        continue;
                    }

                    // -1 is the end of the data
                    if (c < 0)
                        throw new Exception("Unexpected end of data in Ascii85");

                    // EOL allowed any time
                    if (c == 0x0D || c == 0x0A)//Which is the EOL marker
                        continue;

                    // White space allowed any time
                    if (c == 0x20)//Which is the whitespace seperator
                        continue;

                    // Characters start at '!'
                    c -= '!';

                    // Only values [0, 84] real can be passed
                    if (c < 0 || c > 84)
                        throw new Exception("Unexpected byte in Ascii85");

                    // 85 seperate values
                    // (a * 85 + b) * 85 + ... ---> ((a * 85 + b) * 85 + c) * 85 + d) * 85 + e
                    chars = (uint)(chars * 85 + c);

                    // Five characters give four bytes
                    ++nCharacters;
                    if (nCharacters == 5)
                    {
                        writer.WriteByte((byte)(chars >> 8 * 3));
                        writer.WriteByte((byte)(chars >> 8 * 2));
                        writer.WriteByte((byte)(chars >> 8 * 1));
                        writer.WriteByte((byte)(chars >> 8 * 0));
                        nCharacters = 0;
                        chars = 0;
                    }
                }
            }

            return dest;
        }

    }
}
