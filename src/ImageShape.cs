/*
 * ImageShape draws a SharedImage stretched to fill its defining rectangle. It saves only the
 * image's ID and finds the image in the document after loading. MaskedImage pairs an ImageShape
 * with another shape and is the Parent of both. It draws the image clipped to the mask's outline
 * and then draws the mask's edge, without its fill, on top. Transformations, saving, loading,
 * reference updates, iteration and disposal are all passed to both parts, and change notices from
 * either part go up to the MaskedImage's parent.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace Splash
{
    /// <summary>
    /// An image placed on the page, filling the rectangle which defines it.  The image is held by the document as a SharedImage
    /// (the code placing the shape adds it to the document)
    /// </summary>
    public class ImageShape : BoundsDefines
    {
        /// <summary>
        /// May be null: drawing then does nothing, and Save writes Guid.Empty.
        /// </summary>
        public SharedImage Image;
        /// <summary>
        /// Holds the ID read by Load until UpdateReferencesObjectsCreated looks up the image; it is
        /// not updated when Image is assigned directly.
        /// </summary>
        private Guid m_ImageID;

        public ImageShape()
        { }

        public ImageShape(SharedImage image, RectangleF bounds)
        {
            Image = image;
            m_Bounds = bounds;
        }

        public override Shapes ShapeCode => Shapes.Image;

        /// <summary>
        /// Removes the actions for colour, text labels, tidying and merging from whatever the base
        /// allows.
        /// </summary>
        public override AllowedActions Allows => base.Allows & ~(AllowedActions.Tidy | AllowedActions.Merge | AllowedActions.HasColour | AllowedActions.Recolour | AllowedActions.LabelText);

        public override bool HitTestDetailed(PointF click, float scale, bool treatAsFilled)
        {
            // The whole rectangle counts as a hit, including transparent parts of the image; scale
            // and treatAsFilled are not used.
            return m_Bounds.Contains(click);
        }

        public override bool IsFilled => true;

        protected override void InternalDraw(Canvas gr, DrawResources resources)
        {
            // Nothing is drawn without an image or when the fill is fully transparent; the fill
            // alpha alone sets the opacity, and the edge alpha is not used.
            if (Image == null || resources.FillAlpha <= 0)
                return;
            // A lightweight image is drawn from its resource names at the larger side of the
            // rectangle, so 120 by 80 requests 120. Attributes are made only below full opacity:
            // an alpha of 128 scales the image's alpha by 128/255, about 0.5.
            if (Image.IsLightweight)
                gr.DrawImage(Image.ResourceName1, Image.ResourceName2, (int)Math.Max(m_Bounds.Width, m_Bounds.Height), m_Bounds, resources.FillAlpha < 255 ? GraphicsUtilities.GetImageAttrForAlpha(resources.FillAlpha) : null);
            else
                gr.DrawImage(Image.MemoryImage, m_Bounds, resources.FillAlpha < 255 ? GraphicsUtilities.GetImageAttrForAlpha(resources.FillAlpha) : null);
        }

        protected override void PrepareHighlight(DrawResources resources)
        {
            // The width is divided by the coordinate scale: at a coordScale of 2 the stroke is 0.5
            // wide in shape coordinates.
            resources.MainPen = resources.Graphics.CreateStroke(CurrentHighlightColour, GraphicsUtilities.HIGHLIGHTEXTRAWIDTH / resources.CoordScale);
        }

        public override void DrawHighlight(Canvas gr, float scale, float coordScale, Target singleElement)
        {
            // Outlines the whole rectangle; singleElement is ignored.
            using (Stroke pen = gr.CreateStroke(CurrentHighlightColour, GraphicsUtilities.HIGHLIGHTEXTRAWIDTH / coordScale))
                gr.Rectangle(m_Bounds, pen);
        }

        public override List<Target> GenerateTargets(UserSocket floating)
        {
            List<Target> list = new List<Target>();
            // One vertex target for each corner, going clockwise from the top left.
            foreach (PointF corner in new[] { m_Bounds.Location, Geometry.TopRight(m_Bounds), new PointF(m_Bounds.Right, m_Bounds.Bottom), Geometry.BottomLeft(m_Bounds) })
                list.Add(new Target(this, corner, Target.Types.Vertex, floating, Target.Priorities.Vertex, Sx.PI / 2));
            return list;
        }

        public override void Iterate(DatumFunction fn)
        {
            base.Iterate(fn);
            // Checks for null because an ImageShape can exist without an image.
            Image?.Iterate(fn);
        }

        public override void Load(DataReader reader)
        {
            base.Load(reader);
            // Only the ID is read, so Image stays null until UpdateReferencesObjectsCreated runs.
            m_ImageID = reader.ReadGuid();
        }

        public override void Save(DataWriter writer)
        {
            base.Save(writer);
            // A missing image is saved as Guid.Empty, which UpdateReferencesObjectsCreated reads
            // back as no image.
            writer.Write(Image?.ID ?? Guid.Empty);
        }

        public override void UpdateReferencesObjectsCreated(Document document, DataReader reader)
        {
            base.UpdateReferencesObjectsCreated(document, reader);
            if (!m_ImageID.Equals(Guid.Empty))
                Image = document.FindSharedImage(m_ImageID);
        }

        public override void CopyFrom(Datum other, CopyDepth depth, Mapping mapID)
        {
            base.CopyFrom(other, depth, mapID);
            ImageShape image = (ImageShape)other;
            // The same SharedImage object is shared at every copy depth, not duplicated.
            Image = image.Image;
            m_ImageID = image.m_ImageID;
        }
    }

    /// <summary>
    /// An image shown only within the outline of another shape, its mask.  Made from an image and a shape covering it (and
    /// split back into the two by RemoveMask)
    /// </summary>
    public class MaskedImage : Shape, IShapeParent
    {
        /// <summary>
        /// Image and MaskShape are set by the constructor or by Load, and the methods below use
        /// them without null checks (Dispose excepted).
        /// </summary>
        public ImageShape Image;
        public Shape MaskShape;

        public MaskedImage()
        { }

        public MaskedImage(ImageShape image, Shape mask)
        {
            Image = image;
            MaskShape = mask;
            Image.Parent = this;
            MaskShape.Parent = this;
        }

        public override Shapes ShapeCode => Shapes.MaskedImage;

        public override AllowedActions Allows => AllowedActions.TransformMove | AllowedActions.TransformScale | AllowedActions.Flip | AllowedActions.Copy | AllowedActions.Delete | AllowedActions.ChangeLevel | AllowedActions.Group;

        protected override RectangleF CalculateBounds()
        {
            // The area where the mask and the image overlap: a mask at (0,0,100,100) and an image
            // at (50,50,100,100) give (50,50,50,50).
            RectangleF bounds = MaskShape.Bounds;
            bounds.Intersect(Image.Bounds);
            return bounds;
        }

        public override RectangleF RefreshBounds(bool withShadow = false)
        {
            // Takes only the mask's bounds, so the result can be larger than CalculateBounds,
            // which keeps just the overlap.
            return MaskShape.RefreshBounds(withShadow);
        }

        /// <summary>The outline of the mask</summary>
        private GraphicsPath MaskPath()
        {
            GraphicsPath path = new GraphicsPath();
            // Lined shapes clip to their real outline; any other shape clips to its bounding
            // rectangle.
            if (MaskShape is Lined lined)
                path.AddPath(lined.GetPath(), false);
            else
                path.AddRectangle(MaskShape.Bounds);
            return path;
        }

        public override bool HitTestDetailed(PointF click, float scale, bool treatAsFilled)
        {
            using (GraphicsPath path = MaskPath())
                return path.IsVisible(click) && Image.Bounds.Contains(click) || MaskShape.HitTestDetailed(click, scale, false);
        }

        public override void Draw(Canvas gr, float scale, float coordScale, StaticView view, InvalidationBuffer buffer, int fillAlpha = 255, int edgeAlpha = 255)
        {
            using (GraphicsPath path = MaskPath())
            {
                gr.IntersectClip(path);
                Image.Draw(gr, scale, coordScale, view, buffer, fillAlpha, edgeAlpha);
                // RestoreClip undoes the IntersectClip above, so shapes drawn after this one are
                // not clipped.
                gr.RestoreClip();
            }
            // the outline of the mask is drawn over the image, without its fill
            MaskShape.Draw(gr, scale, coordScale, view, buffer, 0, edgeAlpha);
        }

        public override void DrawHighlight(Canvas gr, float scale, float coordScale, Target singleElement)
        {
            // Only the mask is highlighted, and singleElement is passed on to it.
            MaskShape.DrawHighlight(gr, scale, coordScale, singleElement);
        }

        public override void ApplyTransformation(Transformation transformation)
        {
            Image.ApplyTransformation(transformation);
            MaskShape.ApplyTransformation(transformation);
            // Clears the stored bounds so that they are worked out again from the transformed
            // parts.
            m_Bounds = RectangleF.Empty;
        }

        public override List<GrabSpot> GetGrabSpots(float scale)
        {
            List<GrabSpot> list = new List<GrabSpot>();
            // Offers only the grab spots of the bounding box, not the mask's own.
            AddBoundingGrabSpots(list, scale, false);
            return list;
        }

        public override List<Target> GenerateTargets(UserSocket floating) => MaskShape.GenerateTargets(floating);

        internal override void AddToFlatList(List<Shape> list, FlatListPurpose purpose)
        {
            base.AddToFlatList(list, purpose);
            // For ExposedShapes the parts are not listed, only the MaskedImage itself; for any
            // other purpose the image follows it, then the mask.
            if (purpose != FlatListPurpose.ExposedShapes)
            {
                Image.AddToFlatList(list, purpose);
                MaskShape.AddToFlatList(list, purpose);
            }
        }

        public override void Iterate(DatumFunction fn)
        {
            base.Iterate(fn);
            Image.Iterate(fn);
            MaskShape.Iterate(fn);
        }

        public override void Load(DataReader reader)
        {
            base.Load(reader);
            // Reads the parts in the same order Save writes them, image first and then mask.
            Image = (ImageShape)reader.ReadData(FileMarkers.Undetermined);
            MaskShape = (Shape)reader.ReadData(FileMarkers.Undetermined);
            Image.Parent = this;
            MaskShape.Parent = this;
        }

        public override void Save(DataWriter writer)
        {
            base.Save(writer);
            writer.Write(Image);
            writer.Write(MaskShape);
        }

        public override void UpdateReferencesObjectsCreated(Document document, DataReader reader)
        {
            base.UpdateReferencesObjectsCreated(document, reader);
            Image.UpdateReferencesObjectsCreated(document, reader);
            MaskShape.UpdateReferencesObjectsCreated(document, reader);
        }

        public override void UpdateReferencesIDsChanged(Mapping mapID, Document document)
        {
            base.UpdateReferencesIDsChanged(mapID, document);
            Image.UpdateReferencesIDsChanged(mapID, document);
            MaskShape.UpdateReferencesIDsChanged(mapID, document);
        }

        public override void CopyFrom(Datum other, CopyDepth depth, Mapping mapID)
        {
            base.CopyFrom(other, depth, mapID);
            MaskedImage masked = (MaskedImage)other;
            // At Undo depth the same part objects are kept rather than copied, and their Parent is
            // not reset. Any other depth clones both with mapID and re-parents the clones to this
            // shape.
            if (depth == CopyDepth.Undo)
            {
                // the parts are recorded separately in the transaction (see RemoveMask)
                Image = masked.Image;
                MaskShape = masked.MaskShape;
            }
            else
            {
                Image = (ImageShape)masked.Image.Clone(mapID);
                MaskShape = (Shape)masked.MaskShape.Clone(mapID);
                Image.Parent = this;
                MaskShape.Parent = this;
            }
        }

        public void NotifyIndirectChange(Shape shape, ChangeAffects affected)
        {
            // Unlike Group, the stored bounds are not cleared here; the notice is just passed on
            // with this shape as the changed one.
            Parent?.NotifyIndirectChange(this, affected);
        }

        public void NotifyIndirectChange(Shape shape, ChangeAffects affected, RectangleF area)
        {
            Parent?.NotifyIndirectChange(this, affected, area);
        }

        protected override void Dispose(bool disposing)
        {
            // Both parts are disposed with this shape when it is disposed explicitly.
            if (disposing)
            {
                Image?.Dispose();
                MaskShape?.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
