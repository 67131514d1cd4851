/*
 * Stand-in for the program's compiled resource file, whose art is not available: every image is a blank,
 * transparent placeholder (its size taken from the first number in its name, else 32 pixels), every sound is a
 * short silent WAV, and text resources are read from the files embedded under Resources/Text.
 */
namespace Resources
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Globalization;
    using System.IO;
    using System.Reflection;
    using System.Resources;
    using System.Text.RegularExpressions;

    internal class PlaceholderResourceManager : ResourceManager
    {
        private const int DEFAULTSIZE = 32;
        private readonly Dictionary<string, Bitmap> m_Images = new Dictionary<string, Bitmap>();

        public override object GetObject(string name) => GetObject(name, null);

        public override object GetObject(string name, CultureInfo culture)
        {
            if (string.IsNullOrEmpty(name))
                return null;
            lock (m_Images)
            {
                if (!m_Images.TryGetValue(name, out Bitmap image))
                {
                    Match match = Regex.Match(name, "[0-9]+");
                    int size = match.Success ? int.Parse(match.Value) : DEFAULTSIZE;
                    if (size < 8 || size > 256)
                        size = DEFAULTSIZE;
                    image = new Bitmap(size, size);
                    m_Images.Add(name, image);
                }
                // A copy, as callers may dispose or draw on what they get
                return new Bitmap(image);
            }
        }

        public override string GetString(string name) => GetString(name, null);

        public override string GetString(string name, CultureInfo culture)
        {
            using (Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream("Resources.Text." + name + ".txt"))
            {
                if (stream == null)
                    return null;
                using (StreamReader reader = new StreamReader(stream))
                    return reader.ReadToEnd();
            }
        }

        public new UnmanagedMemoryStream GetStream(string name) => GetStream(name, null);

        public new UnmanagedMemoryStream GetStream(string name, CultureInfo culture)
        {
            // 0.1s of silence, 8kHz 8-bit mono
            const int samples = 800;
            byte[] data;
            using (MemoryStream memory = new MemoryStream())
            using (BinaryWriter writer = new BinaryWriter(memory))
            {
                writer.Write(new[] { 'R', 'I', 'F', 'F' });
                writer.Write(36 + samples);
                writer.Write(new[] { 'W', 'A', 'V', 'E', 'f', 'm', 't', ' ' });
                writer.Write(16);
                writer.Write((short)1);
                writer.Write((short)1);
                writer.Write(8000);
                writer.Write(8000);
                writer.Write((short)1);
                writer.Write((short)8);
                writer.Write(new[] { 'd', 'a', 't', 'a' });
                writer.Write(samples);
                for (int i = 0; i < samples; i++)
                    writer.Write((byte)128);
                writer.Flush();
                data = memory.ToArray();
            }
            unsafe
            {
                IntPtr buffer = System.Runtime.InteropServices.Marshal.AllocHGlobal(data.Length);
                System.Runtime.InteropServices.Marshal.Copy(data, 0, buffer, data.Length);
                return new UnmanagedMemoryStream((byte*)buffer, data.Length);
            }
        }
    }
}
