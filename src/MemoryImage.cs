using System.Drawing;
using System.Drawing.Imaging;
using System.IO;

namespace Splash
{
    /// <summary>
    /// An image held as its encoded data (PNG, JPEG...), as stored in the data files; the .NET image is decoded when first needed
    /// </summary>
    public class MemoryImage
    {
        private byte[] m_Data;
        private Image m_NetImage;

        public MemoryImage()
        {
            m_Data = new byte[0];
        }

        /// <summary>Stores the image, keeping JPEG data as JPEG and encoding anything else as PNG</summary>
        public MemoryImage(Image image)
        {
            using (MemoryStream stream = new MemoryStream())
            {
                if (image != null)
                    image.Save(stream, image.RawFormat.Equals(ImageFormat.Jpeg) ? ImageFormat.Jpeg : ImageFormat.Png);
                m_Data = stream.ToArray();
            }
        }

        public MemoryImage(DataReader reader)
        {
            m_Data = reader.ReadBytes(reader.ReadInt32());
        }

        public void Save(DataWriter writer)
        {
            writer.Write(m_Data.Length);
            writer.Write(m_Data);
        }

        public bool IsEmpty => m_Data.Length == 0;

        /// <summary>The decoded image; null if there is no data</summary>
        /// <param name="copy">True for a separate copy which the caller may change or dispose; otherwise the shared image</param>
        public Image GetNetImage(bool copy = false)
        {
            if (IsEmpty)
                return null;
            if (m_NetImage == null)
                m_NetImage = Image.FromStream(new MemoryStream(m_Data));
            return copy ? new Bitmap(m_NetImage) : m_NetImage;
        }

        /// <summary>A stream of the encoded data</summary>
        public Stream GetStreamForNetImage() => new MemoryStream(m_Data, false);
    }
}
