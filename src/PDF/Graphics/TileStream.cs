/*
 * Stream object for a tiling pattern's content that exposes its BBox as a rectangle and its
 * Resources as a ResourceDictionary; the BBox is parsed again on each access.
 */
using System.Drawing;

namespace Splash.PDF.Graphics
{
    public abstract partial class ColourSpace
    {
        public class TileStream : PDFStream, IGraphicsStreamContainer
        {
            public TileStream(PDFDictionary dictionary, byte[] data, Reader source)
                : base(dictionary, data, source)
            {
            }

            public RectangleF BoundingBox => ((PDFArray)this["BBox"]).ToRectangle();

            public ResourceDictionary Resources => ActualiseField<ResourceDictionary>("Resources", "ResourceDictionary");
        }
    }
}
