using System.Drawing;

namespace Splash
{
    /// <summary>
    /// An image placed by a PDF, which may be turned or mirrored: it is drawn onto the parallelogram given by the points where
    /// the top left, top right and bottom left corners of the image go.  It is stored as a plain image shape filling its bounds
    /// </summary>
    public class ImportedImage : ImageShape
    {
        private PointF[] m_Points;
        /// <summary>The name of the image within the PDF</summary>
        public string PDFName;

        public ImportedImage()
        { }

        public ImportedImage(SharedImage image, PointF[] points, string name)
            : base(image, Geometry.UnionPoints(new[] { points[0], points[1], points[2], new PointF(points[1].X + points[2].X - points[0].X, points[1].Y + points[2].Y - points[0].Y) }))
        {
            m_Points = points;
            PDFName = name;
        }

        protected override void InternalDraw(Canvas gr, DrawResources resources)
        {
            if (Image == null || resources.FillAlpha <= 0)
                return;
            Image image = Image.MemoryImage.GetNetImage();
            gr.DrawImage(Image.MemoryImage, m_Points, new RectangleF(0, 0, image.Width, image.Height), resources.FillAlpha < 255 ? GraphicsUtilities.GetImageAttrForAlpha(resources.FillAlpha) : null);
        }

        public override void ApplyTransformation(Transformation transformation)
        {
            base.ApplyTransformation(transformation);
            m_Points = (PointF[])m_Points.Clone();
            transformation.TransformPoints(m_Points);
        }

        /// <summary>Only this shape: the shared image belongs to the document (the PDF import takes each object given here to be a shape)</summary>
        public override void Iterate(DatumFunction fn)
        {
            fn(this);
        }

        public override void CopyFrom(Datum other, CopyDepth depth, Mapping mapID)
        {
            base.CopyFrom(other, depth, mapID);
            ImportedImage image = (ImportedImage)other;
            m_Points = (PointF[])image.m_Points.Clone();
            PDFName = image.PDFName;
        }
    }
}
