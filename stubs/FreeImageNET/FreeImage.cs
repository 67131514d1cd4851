/*
 * Stand-in for the FreeImage.NET wrapper (namespace FreeImageAPI), with only the members that the PDF reader calls.
 * An image is held as FreeImage holds it: 32 bits a pixel, rows bottom-up.  JPEGs loaded with JPEG_CMYK are decoded
 * by BitMiracle.LibJpeg.NET keeping their four channels (bytes C, M, Y, K; inverted when the JPEG has an Adobe
 * marker, as FreeImage does); anything else is decoded by System.Drawing into BGRA.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using BitMiracle.LibJpeg.Classic;

namespace FreeImageAPI
{
    /// <summary>
    /// Handle of a loaded image; the default value is the null handle of a failed load
    /// </summary>
    public struct FIBITMAP
    {
        internal int Handle;

        public bool IsNull => Handle == 0;
    }

    [Flags]
    public enum FREE_IMAGE_LOAD_FLAGS
    {
        DEFAULT = 0,
        JPEG_CMYK = 0x1000
    }

    public static class FreeImage
    {
        private const int BYTESPERPIXEL = 4;
        private const int APP14 = 0xEE;

        private class Dib
        {
            public int Width, Height;
            public IntPtr Bits;
            public int Pitch => Width * BYTESPERPIXEL;
        }

        private static readonly Dictionary<int, Dib> g_Images = new Dictionary<int, Dib>();
        private static int g_NextHandle = 1;

        public static FIBITMAP LoadFromStream(Stream stream)
        {
            return LoadFromStream(stream, FREE_IMAGE_LOAD_FLAGS.DEFAULT);
        }

        /// <summary>
        /// Loads an image, or returns the null handle if it cannot be decoded
        /// </summary>
        public static FIBITMAP LoadFromStream(Stream stream, FREE_IMAGE_LOAD_FLAGS flags)
        {
            byte[] data;
            using (var copy = new MemoryStream())
            {
                stream.CopyTo(copy);
                data = copy.ToArray();
            }
            try
            {
                bool jpeg = data.Length > 2 && data[0] == 0xFF && data[1] == 0xD8;
                Dib dib = jpeg && (flags & FREE_IMAGE_LOAD_FLAGS.JPEG_CMYK) != 0 ? LoadCMYKJpeg(data) : null;
                if (dib == null)
                    using (var memory = new MemoryStream(data))
                    using (var bitmap = new Bitmap(memory))
                        dib = FromBitmap(bitmap);
                lock (g_Images)
                {
                    int handle = g_NextHandle++;
                    g_Images.Add(handle, dib);
                    return new FIBITMAP { Handle = handle };
                }
            }
            catch (Exception)
            {
                return new FIBITMAP();
            }
        }

        /// <summary>
        /// The channels of a CMYK (or YCCK) JPEG, or null if it has a different number of channels
        /// </summary>
        private static Dib LoadCMYKJpeg(byte[] data)
        {
            var info = new jpeg_decompress_struct();
            using (var memory = new MemoryStream(data))
            {
                info.jpeg_stdio_src(memory);
                info.jpeg_save_markers(APP14, 0xFFFF);
                info.jpeg_read_header(true);
                if (info.Num_components != 4)
                    return null;
                bool adobe = info.Marker_list.Any(marker => marker.Marker == APP14 && marker.Data.Length >= 5
                    && System.Text.Encoding.ASCII.GetString(marker.Data, 0, 5) == "Adobe");
                info.Out_color_space = J_COLOR_SPACE.JCS_CMYK;
                info.jpeg_start_decompress();
                var dib = new Dib { Width = info.Output_width, Height = info.Output_height };
                dib.Bits = Marshal.AllocHGlobal(dib.Pitch * dib.Height);
                byte[][] row = jpeg_common_struct.AllocJpegSamples(dib.Pitch, 1);
                while (info.Output_scanline < dib.Height)
                {
                    int y = info.Output_scanline;
                    info.jpeg_read_scanlines(row, 1);
                    if (adobe)
                        for (int i = 0; i < dib.Pitch; i++)
                            row[0][i] = (byte)(255 - row[0][i]);
                    Marshal.Copy(row[0], 0, dib.Bits + (dib.Height - 1 - y) * dib.Pitch, dib.Pitch);
                }
                info.jpeg_finish_decompress();
                return dib;
            }
        }

        private static Dib FromBitmap(Bitmap bitmap)
        {
            var dib = new Dib { Width = bitmap.Width, Height = bitmap.Height };
            dib.Bits = Marshal.AllocHGlobal(dib.Pitch * dib.Height);
            BitmapData locked = bitmap.LockBits(new Rectangle(0, 0, dib.Width, dib.Height), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
            try
            {
                var row = new byte[dib.Pitch];
                for (int y = 0; y < dib.Height; y++)
                {
                    Marshal.Copy(locked.Scan0 + y * locked.Stride, row, 0, dib.Pitch);
                    Marshal.Copy(row, 0, dib.Bits + (dib.Height - 1 - y) * dib.Pitch, dib.Pitch);
                }
            }
            finally
            {
                bitmap.UnlockBits(locked);
            }
            return dib;
        }

        private static Dib Find(FIBITMAP dib)
        {
            lock (g_Images)
            {
                if (!g_Images.TryGetValue(dib.Handle, out Dib found))
                    throw new ArgumentNullException(nameof(dib));
                return found;
            }
        }

        /// <summary>
        /// A new bitmap holding the image's pixels as 32-bit ARGB
        /// </summary>
        public static Bitmap GetBitmap(FIBITMAP dib)
        {
            Dib found = Find(dib);
            var bitmap = new Bitmap(found.Width, found.Height, PixelFormat.Format32bppArgb);
            BitmapData locked = bitmap.LockBits(new Rectangle(0, 0, found.Width, found.Height), ImageLockMode.WriteOnly, PixelFormat.Format32bppArgb);
            try
            {
                var row = new byte[found.Pitch];
                for (int y = 0; y < found.Height; y++)
                {
                    Marshal.Copy(found.Bits + (found.Height - 1 - y) * found.Pitch, row, 0, found.Pitch);
                    Marshal.Copy(row, 0, locked.Scan0 + y * locked.Stride, found.Pitch);
                }
            }
            finally
            {
                bitmap.UnlockBits(locked);
            }
            return bitmap;
        }

        /// <summary>
        /// The pixels, bottom row first
        /// </summary>
        public static IntPtr GetBits(FIBITMAP dib)
        {
            return Find(dib).Bits;
        }

        public static uint GetPitch(FIBITMAP dib)
        {
            return (uint)Find(dib).Pitch;
        }

        public static uint GetHeight(FIBITMAP dib)
        {
            return (uint)Find(dib).Height;
        }

        public static void Unload(FIBITMAP dib)
        {
            lock (g_Images)
            {
                if (g_Images.TryGetValue(dib.Handle, out Dib found))
                {
                    Marshal.FreeHGlobal(found.Bits);
                    g_Images.Remove(dib.Handle);
                }
            }
        }
    }
}
