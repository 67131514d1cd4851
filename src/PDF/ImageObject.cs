using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using System.Runtime.InteropServices;
using Splash.PDF.Graphics;

namespace Splash.PDF
{
    public class ImageObject : PDFStream
    {
        //image colour data
        int[] ColourMaskLow;
        int[] ColourMaskHigh;

        //image mask data
        ImageObject m_MaskImage;

        public int Width { get; private set; }
        public int Height { get; private set; }

        public ImageObject(PDFDictionary dictionary, byte[] data, Reader source)
            : base(dictionary, data, source)
        {
        }

        public ImageObject(Reader source)
            : base(source)
        {
        }

        public void Prepare()
        {
            if (Width > 0)
                return;//prepare has previously been called for this image

            //get standard data
            Width = GetInteger("Width");
            Height = GetInteger("Height");

            //read image colour mask if required
            if (ContainsKey("Mask") && !ContainsKey("SMask"))
            {
                Element maskElement = this["Mask"].Actualise();
                PDFArray maskArray = maskElement as PDFArray;
                if (maskArray != null)
                {
                    int[] fullArray = maskArray.ToIntArray();
                    ColourMaskLow = new int[maskArray.Length / 2];
                    ColourMaskHigh = new int[maskArray.Length / 2];
                    for (int i = 0; i < ColourMaskLow.Length; i++)
                    {
                        ColourMaskLow[i] = fullArray[i * 2];
                        ColourMaskHigh[i] = fullArray[(i * 2) + 1];
                    }
                }
                else
                    m_MaskImage = (ImageObject)maskElement;
            }
        }

        public Bitmap CreateImage(bool isImageMask)
        {
            Prepare();//does nothing if already called

            Bitmap bmp = null;
            byte[] imageData = null;
            PixelFormat format = PixelFormat.Format32bppArgb;

            ImageHeightHint = Height;//hint for number of lines to read from stream
            //get source data as bitmap or uncompressed bytes
            object original = GetContents();
            if (original == null)
                return null;
            //if original is Bitmap the raster data is stored in the bitmap or was decoded from jbig2/jpx
            //further processing needed to apply decode, colour spaces, image mask
            Bitmap originalBmp = original as Bitmap;
            if (originalBmp != null)
            {
                bmp = originalBmp;
                ProcessColourSpace(ref bmp, ref imageData);
            }
            else if (isImageMask)
            {
                byte[] originalData = GetByteContents();
                if (ImageWordAligned)
                {
                    format = PixelFormat.Format1bppIndexed;
                    imageData = originalData;
                }
                else
                {
                    //using non-32 bit image streams messes up calculations on other grounds:
                    //image must be 32-bit aligned, do not trust converting subset of image to 1bppindexed to imagedata
                    imageData = GenerateMaskImageRasterData(originalData);
                }
            }
            else
            {
                //get raster data from bytes
                imageData = ProcessRasterData((byte[])original);
            }

            //prepare bitmap for return
            if (imageData != null)
            {
                bmp = new Bitmap(Width, Height, format);
                BitmapData data = bmp.LockBits(bmp.Bounds(), ImageLockMode.ReadWrite, format);
                int length = data.Stride * Height;
                Marshal.Copy(imageData, 0, data.Scan0, length);
                bmp.UnlockBits(data);
            }
            return bmp;
        }

        //process the stream contents
        byte[] ProcessRasterData(byte[] original)
        {
            ColourSpace cs = ColourSpace.GetColourSpace(Contents["ColorSpace"]);
            int channels = cs.Components;//number of channels per pixel
            int bpc = GetInteger("BitsPerComponent");
            byte[] data = new byte[Width * 4 * Height];
            int pos = 0, lineEnd = 0;
            byte[] colour = new byte[channels];
            try
            {
                byte[] rgbaTemp = new byte[4];
                switch (bpc)
                {
                    case 8:
                        {
                            //one byte per pixel mask
                            for (int r = 0; r < Height; r++)
                            {
                                for (int i = 0; i < Width; i++)
                                {
                                    //Colour						
                                    for (int j = 0; j < channels; j++)
                                        colour[j] = original[pos++];
                                    cs.CalculateImageColour(colour, rgbaTemp);
                                    data[lineEnd++] = rgbaTemp[0];
                                    data[lineEnd++] = rgbaTemp[1];
                                    data[lineEnd++] = rgbaTemp[2];
                                    data[lineEnd++] = (SourceColourIsMasked(colour)) ? (byte)0x00 : (byte)0xff;
                                }
                            }
                            break;
                        }
                    case 16:
                        {
                            //two bytes per pixel
                            for (int r = 0; r < Height; r++)
                            {
                                for (int i = 0; i < Width; i++)
                                {
                                    for (int j = 0; j < channels; j++)
                                    {
                                        colour[j] = original[pos];
                                        pos += 2;
                                    }
                                    cs.CalculateImageColour(colour, rgbaTemp);
                                    data[lineEnd++] = rgbaTemp[0];
                                    data[lineEnd++] = rgbaTemp[1];
                                    data[lineEnd++] = rgbaTemp[2];
                                    data[lineEnd++] = (SourceColourIsMasked(colour)) ? (byte)0x00 : (byte)0xff;
                                }
                            }
                            break;
                        }
                    default:
                        {
                            //1, 2, or 4 bit mask
                            //, read each bit as one pixel
                            int bitpos = 0;
                            byte[] rawColour = new byte[channels];
                            int mask;
                            switch (bpc)
                            {
                                case 1:
                                    mask = 0x01;
                                    break;
                                case 2:
                                    mask = 0x3;
                                    break;
                                case 4:
                                    mask = 0xf;
                                    break;
                                default:
                                    throw new InvalidOperationException("Image bits must be 1,2,4,8,16");
                            }
                            for (int r = 0; r < Height; r++)
                            {
                                for (int i = 0; i < Width; i++)
                                {
                                    for (int j = 0; j < channels; j++)
                                    {
                                        int val = original[pos];
                                        val >>= 8 - bpc - bitpos;
                                        val &= mask;
                                        colour[j] = (byte)(val * 255 / ((1 << bpc) - 1));
                                        rawColour[j] = (byte)val;

                                        bitpos += bpc;
                                        if (bitpos >= 8)
                                        {
                                            bitpos = 0;
                                            pos++;
                                        }
                                    }
                                    cs.CalculateImageColour(cs is ColourSpace.IndexedSpace ? rawColour : colour, rgbaTemp);
                                    data[lineEnd++] = rgbaTemp[0];
                                    data[lineEnd++] = rgbaTemp[1];
                                    data[lineEnd++] = rgbaTemp[2];
                                    data[lineEnd++] = (SourceColourIsMasked(rawColour)) ? (byte)0x00 : (byte)0xff;
                                }
                                if (bitpos > 0)
                                {
                                    pos++;
                                    bitpos = 0;
                                }
                                if (ImageWordAligned)
                                    pos = (pos + 3) & ~3;
                            }
                            break;
                        }
                }

                //process images masks
                ProcessImageSMask(data);
                ProcessMaskImage(data);
            }
            catch (Exception ex)
            {
                Globals.NonFatalOperationalError("Image failed processing raster data: " + ex.Message, true);
                //just set it to be blank - fail securely
                for (int i = 0; i < data.Length; i++)
                    data[i] = 0;
            }
            return data;
        }

        //process a colour space on an existing bitmap
        void ProcessColourSpace(ref Bitmap bmp, ref byte[] raster)
        {
            ColourSpace cs = null;
            bool applySMask = ContainsKey("SMask") || m_MaskImage != null;
            bool yuvToRGB = false;

            if (ContainsKey("DecodeParms"))
            {
                foreach (PDFDictionary item in this["DecodeParms"].IterateAsArray(true))
                {
                    if ((item["ColorTransform"] as PDFInteger)?.Content == 1)
                        yuvToRGB = true;
                }
            }

            if (ContainsKey("ColorSpace"))
            {
                //get colour space and apply it to the image
                cs = ColourSpace.GetColourSpace(Contents["ColorSpace"]);
                if (cs.EffectiveColourSpace == ColourSpace.DeviceGray ||
                    cs.EffectiveColourSpace == ColourSpace.DeviceRGB)
                {
                    //for greyscale and RGB, if there's no ColourMask then don't bother changing the bitmap
                    //otherwise, will probably need to expand bitmap to 32 bit
                    if (ColourMaskHigh == null)
                        cs = null;
                }
            }

            //if there's no colour space and no mask, we don't need to process it any further
            if (cs == null && !applySMask && !yuvToRGB)
                return;

            int pixelChannels;
            switch (bmp.PixelFormat)
            {
                case PixelFormat.Format8bppIndexed:
                    pixelChannels = 1;
                    break;
                case PixelFormat.Format24bppRgb:
                    pixelChannels = 3;
                    break;
                case PixelFormat.Format32bppArgb:
                    pixelChannels = 4;
                    break;
                default:
                    throw new Exception("Cannot process pixel format: " + bmp.PixelFormat.ToString());
            }
            byte[] rawOriginalPixels = GetImageBytes(bmp);
            //transpose from YUV colour to RGB colour
            if (yuvToRGB)
            {
                if (pixelChannels != 3)
                    throw new InvalidOperationException();
                if (ColourMaskHigh != null)
                    Globals.NonFatalOperationalError("YUV image doesn't process colour key mask", true);
                YUVtoRGBconvert(rawOriginalPixels, bmp.Width, bmp.Height);
                //if nothing else to process, return now
                if (!applySMask && cs == null)
                {
                    raster = ExpandPixelDataTo32Bit(rawOriginalPixels, pixelChannels, bmp.Width, bmp.Height);
                    bmp = null;
                    return;
                }
            }

            //no colour space - if there's an image mask there should be no image, and 
            //there'll be no more to do
            if (cs == null)
            {
                //image is 32 bits now, must pass through this bitmap (in case it's jpg or other 24 bit format)
                if (pixelChannels == 4)
                    raster = rawOriginalPixels;
                else
                    raster = ExpandPixelDataTo32Bit(rawOriginalPixels, pixelChannels, bmp.Width, bmp.Height);

                ProcessImageSMask(raster);
                ProcessMaskImage(raster);
                bmp = null;
                return;//no smask or colour space, image should already be 32 bit
            }

            //now go through every pixel and apply the colour space to make a 32 bit bitmap
            int start = 0;
            if (cs.Components != pixelChannels)
            {
                //images with an index colour space may have a different source pixel format and require a 
                //specific source pointer arithmetic
                if ((cs is ColourSpace.IndexedSpace) && pixelChannels == 4)
                {
                    //4 channel images with an index colour space should be treated as a 1 channel image
                    //only reading the first byte colour information before converting
                    start = 3;
                    pixelChannels = 1;
                }
                else
                {
                    throw new Exception("Decoded image channels does not match colour space components");
                }
            }

            raster = new byte[bmp.Width * 4 * bmp.Height];
            int sourcePtr = 0;
            int rowEnd = 0;
            byte[] colour = new byte[pixelChannels];
            byte[] rgbaTemp = new byte[4];
            //read from source raster
            for (int height = 0; height < bmp.Height; height++)
            {
                for (int width = 0; width < bmp.Width; width++)
                {
                    sourcePtr += start;
                    for (int i = 0; i < pixelChannels; i++)
                        colour[i] = rawOriginalPixels[sourcePtr++];

                    //convert colour to RGBTRIPLE
                    cs.CalculateImageColour(colour, rgbaTemp);
                    raster[rowEnd++] = rgbaTemp[0];
                    raster[rowEnd++] = rgbaTemp[1];
                    raster[rowEnd++] = rgbaTemp[2];

                    raster[rowEnd++] = (SourceColourIsMasked(colour)) ? (byte)0x00 : (byte)0xff;
                }
                if ((sourcePtr % 4) > 0)
                    sourcePtr += 4 - (sourcePtr % 4); // pad to 4byte boundary at end of every line
            }

            ProcessImageSMask(raster);
            ProcessMaskImage(raster);
            bmp = null;
        }

        static void YUVtoRGBconvert(byte[] data, int w, int h)
        {
            int ptr = 0;
            for (int r = 0; r < h; r++)
            {
                for (int c = 0; c < w; c++)
                {
                    //assign yuv values to local variables for readability
                    byte y = data[ptr];
                    byte u = data[ptr + 1];
                    byte v = data[ptr + 2];

                    //swap values to rgb in the same 3 bytes
                    data[ptr++] = v;
                    data[ptr++] = u;
                    data[ptr++] = y;
                }
                if ((ptr % 4) > 0)
                    ptr += 4 - (ptr % 4); // pad to 4byte boundary at end of every line
            }
        }

        static byte[] ExpandPixelDataTo32Bit(byte[] original, int imageChannels, int width, int height)
        {
            int originalPtr = 0, expandedPtr = 0;
            byte[] expanded = new byte[width * height * 4];
            for (int r = 0; r < height; r++)
            {
                for (int c = 0; c < width; c++)
                {
                    if (imageChannels == 1)
                    {
                        //black to white grayscale image
                        byte source = original[originalPtr++];
                        expanded[expandedPtr++] = source;
                        expanded[expandedPtr++] = source;
                        expanded[expandedPtr++] = source;
                    }
                    else
                    {
                        //full RGB colour
                        expanded[expandedPtr++] = original[originalPtr++];
                        expanded[expandedPtr++] = original[originalPtr++];
                        expanded[expandedPtr++] = original[originalPtr++];
                    }
                    expanded[expandedPtr++] = 0xff;//full opacity
                }
                if ((originalPtr % 4) > 0)
                    originalPtr += 4 - (originalPtr % 4); // pad to 4byte boundary at end of every line
            }
            return expanded;
        }

        byte[] GenerateMaskImageRasterData(byte[] data)
        {
            byte[] mask = new byte[Width * Height * 4];
            int mPos = 0, pos = 0;
            int rowEnd = 0;
            int current = data[pos++];
            for (int r = 0; r < Height; r++)
            {
                if (rowEnd != 0)//move to next byte at end of every row if necessary
                {
                    current = data[pos++];
                    rowEnd = 0;
                }
                for (int c = 0; c < Width; c++)
                {
                    if ((current & 0x80) > 0)
                    {
                        mask[mPos++] = 0xff;//b
                        mask[mPos++] = 0xff;//g
                        mask[mPos++] = 0xff;//r
                    }
                    else
                    {
                        mPos += 3;//leave at 0b,0g,0r
                    }
                    mask[mPos++] = 0xff;//full alpha
                    current <<= 1;
                    if (rowEnd == 7)
                    {
                        rowEnd = 0;
                        if ((c < Width - 1) | (r < Height - 1))//don't read if at eof
                            current = data[pos++];
                        continue;
                    }
                    rowEnd++;
                }
            }
            return mask;
        }

        byte[] GetImageBytes(Bitmap bitmap)
        {
            BitmapData d = bitmap.LockBits(bitmap.Bounds(), ImageLockMode.ReadOnly, bitmap.PixelFormat);
            byte[] data = new byte[d.Stride * d.Height];
            Marshal.Copy(d.Scan0, data, 0, data.Length);
            bitmap.UnlockBits(d);
            return data;
        }

        bool SourceColourIsMasked(byte[] source)
        {
            if (ColourMaskLow == null)
                return false;
            for (int i = 0; i < source.Length; i++)
                if (source[i] < ColourMaskLow[i] || source[i] > ColourMaskHigh[i])
                    return false;
            return true;
        }

        void ProcessImageSMask(byte[] raster)
        {
            if (!ContainsKey("SMask"))
                return;
            ImageObject mask = (ImageObject)Contents["SMask"].Actualise();
            if (mask.ContainsKey("Matte"))
            {
                PDFArray matte = mask["Matte"] as PDFArray;
                float[] components = matte.ToFloatArray();
                if (components.Any(f => f > 0))
                    Globals.NonFatalOperationalError("Matte in SMask ignored", true);
            }
            int maskBytesPerPixel;
            byte[] maskSource = GetMaskBytes(mask, Width, Height, out maskBytesPerPixel);

            int rasterPos = 3;//starting at the A part of the first ARGB pixel
            int maskPos = 0;//starting at the first byte of the first pixel
            for (int r = 0; r < Height; r++)
            {
                for (int c = 0; c < Width; c++)
                {
                    raster[rasterPos] = maskSource[maskPos];
                    rasterPos += 4;
                    maskPos += maskBytesPerPixel;
                }
            }
        }

        //create an image mask from the reference key in the stream
        void ProcessMaskImage(byte[] raster)
        {
            if (m_MaskImage == null)
                return;

            int maskBytesPerPixel;
            byte[] maskSource = GetMaskBytes(m_MaskImage, Width, Height, out maskBytesPerPixel);

            int rasterPos = 3;//starting at the A part of the first ARGB pixel
            int maskPos = maskBytesPerPixel - 1;//starting at the last byte of the first pixel
            for (int r = 0; r < Height; r++)
            {
                for (int c = 0; c < Width; c++)
                {
                    raster[rasterPos] = (byte)((maskSource[maskPos] == 0) ? 0xff : 0x00);//invert the value to get the mask
                    rasterPos += 4;
                    maskPos += maskBytesPerPixel;
                }
            }
        }

        //get a byte array of mask values for an image
        //setting bytesPerPixel is an easy way to column-scan 1,2,4,8, and 16 bit images, as well as images that are 32bpp
        byte[] GetMaskBytes(ImageObject stream, int requiredWidth, int requiredHeight, out int bytesPerPixel)
        {
            int width = stream.GetInteger("Width");
            int height = stream.GetInteger("Height");
            object streamContents = stream.GetContents();

            byte[] data;

            Bitmap streamBmp = streamContents as Bitmap;
            if (streamBmp != null)
            {
                //if bitmap, need to get the alpha masking for mask image.
                bytesPerPixel = 4;
                data = GetSMaskBytesFromImage(streamBmp, requiredWidth, requiredHeight);
            }
            else if (width != requiredWidth || height != requiredHeight)
            {
                //if image size doesn't match, need to expand to straight 32bit colour
                using (Bitmap scaledImage = stream.CreateImage(false))
                {
                    bytesPerPixel = 4;
                    data = GetSMaskBytesFromImage(scaledImage, requiredWidth, requiredHeight);
                }
            }
            else
            {
                bytesPerPixel = 1;
                byte[] original = (byte[])streamContents;
                int bpc = stream.GetInteger("BitsPerComponent");
                data = new byte[width * height];
                int pos = 0, posMask = 0;
                switch (bpc)
                {
                    case 8:
                        if (stream.ImageWordAligned)
                        {
                            int stride = (width + 3) & ~3;
                            for (int r = 0; r < height; r++)
                                Array.Copy(original, r * stride, data, r * width, width);
                        }
                        else
                            Array.Copy(original, data, data.Length);
                        break;

                    case 16:
                        for (int r = 0; r < height; r++)
                        {
                            for (int i = 0; i < width; i++)
                            {
                                data[posMask++] = original[pos];
                                pos += 2;
                            }
                            if (stream.ImageWordAligned && (width % 2) > 0)
                                pos += 2;
                        }
                        break;
                    default:
                        int bitpos = 0;
                        int mask;
                        switch (bpc)
                        {
                            case 1:
                                mask = 0x01;
                                break;
                            case 2:
                                mask = 0x3;
                                break;
                            case 4:
                                mask = 0xf;
                                break;
                            default:
                                throw new InvalidOperationException("Image bits must be 1,2,4,8,16");
                        }
                        for (int r = 0; r < height; r++)
                        {
                            for (int i = 0; i < width; i++)
                            {
                                int val = original[pos];
                                val >>= 8 - bpc - bitpos;
                                val &= mask;
                                data[posMask++] = (byte)(val * 255 / mask);

                                bitpos += bpc;
                                if (bitpos >= 8)
                                {
                                    bitpos = 0;
                                    pos++;
                                }
                            }
                            if (stream.ImageWordAligned && ((width * bpc) % 32) > 0)
                            {
                                bitpos = 0;
                                pos += (39 - ((width * bpc) % 32)) / 8;
                            }
                            else if (bitpos > 0)
                            {
                                bitpos = 0;
                                pos++;
                            }
                        }
                        break;
                }
            }

            //apply decode values to mask
            if (stream.ContainsKey("Decode"))
            {
                Element[] decodeArray = stream.GetArray("Decode");
                float min = decodeArray[0].ReadNumber();
                float max = decodeArray[1].ReadNumber();
                if (min != 0 || max != 1)
                {
                    float range = max - min;
                    byte add = (byte)((min * 255).LimitTo(0, 255));
                    for (int i = 0; i < data.Length; i++)
                    {
                        data[i] = (byte)(add + (data[i] * range));
                    }
                }
            }
            return data;
        }

        byte[] GetSMaskBytesFromImage(Bitmap source, int requiredWidth, int requiredHeight)
        {
            // when the mask image is squished to fit an area, it needs to be re-drawn as 32bpp as there
            // is no easy way to calculate partial-buckets of bits
            using (Bitmap sizedMask = new Bitmap(requiredWidth, requiredHeight, PixelFormat.Format32bppArgb))
            {
                using (System.Drawing.Graphics g = System.Drawing.Graphics.FromImage(sizedMask))
                {
                    g.DrawImage(source, new Rectangle(0, 0, sizedMask.Width, sizedMask.Height));//scale to fit target area
                }
                // the alpha mask is across every byte
                return GetImageBytes(sizedMask);
            }
        }
    }
}
