/*
 * Holds one page's shapes in drawing order and its current selection, and keeps the two lists, the
 * user-text cache and the thumbnail consistent as shapes are added, removed or substituted.
 * Changes are reported through NotifyIndirectChange, which discards the thumbnail and raises
 * ShapeChanged for the views. AddNew and Delete record the page, and any deleted shape, in an
 * optional Transaction before changing the list, so that they can be undone. Load reads fields in
 * exactly the order Save writes them, and the background image, stored only as an ID, is looked up
 * afterwards in UpdateReferencesObjectsCreated.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace Splash
{
    /// <summary>
    /// One page of a document: its paper, size and shapes (in drawing order, back to front), and which are selected.
    /// The data coordinates of the page run from 0 to Size.Width in X and from -Size.Height to 0 in Y (mm)
    /// </summary>
    public partial class Page : Datum, IShapeContainer, IShapeParent
    {
        /// <summary>A4 portrait, mm</summary>
        public static readonly SizeF A4 = new SizeF(210, 297);

        /// <summary>The size of the thumbnail stored in document files (pixels)</summary>
        public const int FILEDOCUMENTTHUMBNAILSIZE = 128;

        /// <summary>
        /// Index 0 is drawn first, so it is the back-most shape and the last is the front-most;
        /// Load and CopyFrom replace the whole list, so it is not readonly.
        /// </summary>
        private List<Shape> m_Shapes = new List<Shape>();
        /// <summary>
        /// Kept in selection order; Deselect is also called for shapes inside containers (see
        /// DeleteShape), so entries need not be direct members of m_Shapes.
        /// </summary>
        private readonly List<Shape> m_Selected = new List<Shape>();

        /// <summary>
        /// Replaced by Load and CopyFrom; a PaperType of NoPaper suppresses the background fill
        /// both in DrawBackground and in DrawPage.
        /// </summary>
        public Paper Paper;
        /// <summary>The size of the paper (including the margins)</summary>
        public SizeF PhysicalSize { get; private set; }
        public float Margin { get; private set; }
        public Color BackgroundColour = Color.White;
        /// <summary>
        /// Saved only as its ID; after Load it stays null until UpdateReferencesObjectsCreated
        /// resolves m_BackgroundImageID.
        /// </summary>
        public SharedImage BackgroundImage;

        public Page()
        {
            // New pages get plain paper at A4 with a 7 mm margin, giving a usable Size of 196 x
            // 283 mm.
            Paper = Paper.CreateNew(Paper.Papers.Plain, null);
            SetSize(A4, 7);
        }

        public override byte TypeByte => (byte)FileMarkers.Page;

        #region Size
        /// <summary>The usable area of the page (within the margins)</summary>
        public SizeF Size => new SizeF(PhysicalSize.Width - Margin * 2, PhysicalSize.Height - Margin * 2);

        /// <summary>The usable area, in data coordinates</summary>
        public RectangleF Bounds => new RectangleF(0, -Size.Height, Size.Width, Size.Height);

        /// <summary>
        /// Nothing is validated; the margin is taken from both sides, so A4 with margin 7 gives
        /// Bounds of (0, -283, 196, 283). An existing pixel layer is not resized.
        /// </summary>
        public void SetSize(SizeF physicalSize, float margin)
        {
            PhysicalSize = physicalSize;
            Margin = margin;
            DiscardThumbnail();
        }
        #endregion

        #region Contents
        /// <summary>
        /// Shapes, Contents and DirectContents all return the live list, back to front; methods
        /// here that delete while walking it, such as Clear, first take a ToList copy.
        /// </summary>
        public IEnumerable<Shape> Shapes => m_Shapes;
        public IEnumerable<Shape> Contents => m_Shapes;
        public bool IsEmpty => m_Shapes.Count == 0;

        public IEnumerator<Shape> GetEnumerator() => m_Shapes.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => m_Shapes.GetEnumerator();

        public IEnumerable<Shape> DirectContents => m_Shapes;
        public bool HasContents => m_Shapes.Count > 0;
        /// <summary>
        /// Front-most first, the order used for hit testing.
        /// </summary>
        public IEnumerable<Shape> Reverse => Enumerable.Reverse(m_Shapes);

        /// <summary>
        /// The page never vetoes a click on one of its shapes.
        /// </summary>
        public bool AllowClick(PointF target, Shape hit) => true;

        /// <summary>
        /// Only the list, cache and selection change: no transaction, status or repaint, which
        /// Delete adds around this call.
        /// </summary>
        public void ContentRemove(Shape shape)
        {
            m_Shapes.Remove(shape);
            DecacheUserTextShapes();
            Deselect(shape);
        }

        /// <summary>
        /// Appending puts the shape in front of all others; no transaction is recorded here.
        /// </summary>
        public void ContentAdd(Shape shape)
        {
            m_Shapes.Add(shape);
            DecacheUserTextShapes();
            shape.Parent = this;
        }

        /// <summary>
        /// Replacements take the removed shape's place in the drawing order: removing index 2 and
        /// adding three shapes puts them at indices 2, 3 and 4. The added shapes are not selected
        /// here; Ungroup does that afterwards.
        /// </summary>
        public void ContentSubstitute(Shape remove, IEnumerable<Shape> add)
        {
            int index = m_Shapes.IndexOf(remove);
            if (index < 0)
                throw new ArgumentException("ContentSubstitute: shape not on page");
            m_Shapes.RemoveAt(index);
            DecacheUserTextShapes();
            Deselect(remove);
            foreach (Shape shape in add)
            {
                m_Shapes.Insert(index++, shape);
                shape.Parent = this;
            }
        }

        /// <summary>
        /// For the page, finishing a change to its contents only makes the thumbnail stale; the
        /// movement is not used.
        /// </summary>
        public void FinishedModifyingContents(Transaction transaction, Shape.GrabMovement move = null)
        {
            DiscardThumbnail();
        }

        /// <summary>
        /// The page never accepts shapes moved within it this way.
        /// </summary>
        public bool MoveWithin(List<Shape> shapes, PointF target, Shape.GrabMovement move, Transaction transaction) => false;

        /// <summary>Adds a new shape at the front, recording it in the transaction</summary>
        public void AddNew(Shape shape, Transaction transaction)
        {
            // The page is recorded before ContentAdd so the transaction holds its state prior to
            // the addition.
            transaction?.Edit(this);
            ContentAdd(shape);
            // Only shapes still Unused or Creating are promoted; other statuses are kept.
            if (shape.Status == Shape.StatusValues.Unused || shape.Status == Shape.StatusValues.Creating)
                shape.Status = Shape.StatusValues.Complete;
            // Runs after ContentAdd, so the shape is already in m_Shapes; UpdateIntersectionsWith
            // skips the shape itself when comparing.
            UpdateIntersectionsWith(shape, true);
            NotifyIndirectChange(shape, Shape.ChangeAffects.RepaintNeeded | Shape.ChangeAffects.Bounds);
        }

        /// <summary>Removes a shape from the page, recording it in the transaction</summary>
        public void Delete(Shape shape, Transaction transaction)
        {
            transaction?.Edit(this);
            transaction?.Delete(shape);
            // The area is taken while the shape is still present so that listeners repaint where
            // it was.
            RectangleF area = shape.RefreshBounds();
            shape.DeleteIntersections();
            ContentRemove(shape);
            shape.Status = Shape.StatusValues.Deleted;
            NotifyIndirectChange(shape, Shape.ChangeAffects.RepaintNeeded, area);
        }

        /// <summary>Finds the shape with the ID on this page (including within other shapes)</summary>
        public Shape FindShape(Guid id)
        {
            // Nested shapes are included by flattening; the first match is returned, or null if
            // none has the ID.
            List<Shape> all = new List<Shape>();
            foreach (Shape shape in m_Shapes)
                shape.AddToFlatList(all, Shape.FlatListPurpose.ForFinding);
            return all.FirstOrDefault(shape => shape.ID.Equals(id));
        }
        #endregion

        #region Selection
        /// <summary>Raised when the selection changes</summary>
        public event System.Action SelectionChanged;

        public IEnumerable<Shape> SelectedShapes => m_Selected;
        public int SelectedCount => m_Selected.Count;

        public bool IsShapeSelected(Shape shape) => m_Selected.Contains(shape);

        /// <summary>The part of the selected shape (vertex or line) chosen for path editing; null if none</summary>
        public Target SelectedPath;

        /// <summary>
        /// A null shape clears the selection.
        /// </summary>
        public void SelectOnly(Shape shape)
        {
            SelectOnly(shape == null ? new Shape[0] : new[] { shape });
        }

        public void SelectOnly(IEnumerable<Shape> shapes)
        {
            // Nulls are dropped. The same shapes in a different order count as a change; the same
            // sequence returns with no event and SelectedPath kept.
            List<Shape> list = shapes.Where(shape => shape != null).ToList();
            if (list.SequenceEqual(m_Selected))
                return;
            // Only shapes whose selected state actually changes are notified.
            foreach (Shape shape in m_Selected)
                if (!list.Contains(shape))
                    shape.NotifySelectedChanged(false);
            foreach (Shape shape in list)
                if (!m_Selected.Contains(shape))
                    shape.NotifySelectedChanged(true);
            m_Selected.Clear();
            m_Selected.AddRange(list);
            // The path target belonged to the old selection.
            SelectedPath = null;
            SelectionChanged?.Invoke();
        }

        /// <summary>
        /// Only shapes directly on the page, protected ones included.
        /// </summary>
        public void SelectAll() => SelectOnly(m_Shapes);

        public void DeselectAll() => SelectOnly(new Shape[0]);

        private void Deselect(Shape shape)
        {
            // The event is raised only if the shape was actually selected.
            if (m_Selected.Remove(shape))
            {
                shape.NotifySelectedChanged(false);
                SelectionChanged?.Invoke();
            }
        }

        /// <summary>The union of the bounds of the selected shapes (empty if none)</summary>
        public RectangleF SelectedBounds(bool withShadow)
        {
            // The first shape seeds the result and later ones are unioned: (0,0,10,10) and
            // (20,5,5,5) give (0,0,25,10); withShadow is not used in the calculation.
            RectangleF result = RectangleF.Empty;
            foreach (Shape shape in m_Selected)
                result = result.IsEmpty ? shape.Bounds : RectangleF.Union(result, shape.Bounds);
            return result;
        }

        /// <summary>The area to redraw to show a change to the selection</summary>
        public RectangleF SelectedRefreshBoundary()
        {
            // As SelectedBounds, but using RefreshBounds, the area to repaint.
            RectangleF result = RectangleF.Empty;
            foreach (Shape shape in m_Selected)
                result = result.IsEmpty ? shape.RefreshBounds() : RectangleF.Union(result, shape.RefreshBounds());
            return result;
        }

        /// <summary>
        /// Each flag asked for must be allowed by a single shape; an empty selection gives false.
        /// </summary>
        public bool SelectionAnyAllows(Shape.AllowedActions allows) => m_Selected.Any(shape => (shape.Allows & allows) == allows);

        /// <summary>
        /// The count check makes an empty selection false, as All alone would give true.
        /// </summary>
        public bool SelectionAllAllow(Shape.AllowedActions allows) => m_Selected.Count > 0 && m_Selected.All(shape => (shape.Allows & allows) == allows);

        /// <summary>The protection options set on any of the selected shapes</summary>
        public Shape.ProtectOptions SelectedProtection
        {
            get
            {
                // Flags are ORed, so an option set on any one selected shape appears in the
                // result.
                Shape.ProtectOptions result = Shape.ProtectOptions.None;
                foreach (Shape shape in m_Selected)
                    result |= shape.Protect;
                return result;
            }
        }
        #endregion

        #region Hit testing and snapping
        public enum HitTestMode
        {
            /// <summary>Finds the front-most shape at the point</summary>
            StartFront,
            /// <summary>Finds the back-most shape at the point</summary>
            StartBack
        }

        /// <summary>The shape at the point (in data coordinates) when drawn at the zoom; null if none</summary>
        public Shape HitTest(PointF point, float zoom, HitTestMode mode, bool treatAsFilled)
        {
            // The list is back to front, so StartFront searches it reversed.
            IEnumerable<Shape> order = mode == HitTestMode.StartFront ? Enumerable.Reverse(m_Shapes) : m_Shapes;
            // NearBounds is a cheap filter before the detailed test.
            return order.FirstOrDefault(shape => NearBounds(shape, point, zoom) && shape.HitTestDetailed(point, zoom, treatAsFilled));
        }

        /// <summary>All the shapes at the point, front first; optionally only those of one kind</summary>
        public IEnumerable<Shape> HitTestAll(PointF point, float zoom, Shape.Shapes only, bool treatAsFilled, bool includeProtected)
        {
            foreach (Shape shape in Enumerable.Reverse(m_Shapes))
            {
                if (only != Shape.Shapes.Null && only != Shape.Shapes.Any && shape.ShapeCode != only)
                    continue;
                // Protected shapes are skipped unless includeProtected is set.
                if (!includeProtected && shape.IsProtected(Shape.ProtectOptions.Protect))
                    continue;
                if (NearBounds(shape, point, zoom) && shape.HitTestDetailed(point, zoom, treatAsFilled))
                    yield return shape;
            }
        }

        /// <summary>True if the point is within (or a few pixels outside) the area of the shape, which must be so before HitTestDetailed is asked</summary>
        private static bool NearBounds(Shape shape, PointF point, float zoom)
        {
            RectangleF bounds = shape.RefreshBounds();
            // Four screen pixels divided by the zoom gives data units: at zoom 2 the bounds grow
            // by 2 on each side.
            bounds.Inflate(4 / zoom, 4 / zoom);
            return bounds.Contains(point);
        }

        /// <summary>The target to which the point being moved or created currently snaps (see HasActiveTarget)</summary>
        public Target ActiveTarget;

        public bool HasActiveTarget => ActiveTarget != null;

        /// <summary>The socket of any shape nearest to the point</summary>
        public Shape.Socket NearestSocket(PointF point)
        {
            // Socket.Nothing is returned when no shape has any sockets; the strict comparison
            // keeps the first socket found among equal distances.
            Shape.Socket best = Shape.Socket.Nothing;
            float bestDistance = float.MaxValue;
            foreach (Shape shape in m_Shapes)
                foreach (Shape.Socket socket in shape.GetSockets())
                {
                    float distance = Geometry.DirtyDistance(point, socket.Position);
                    if (distance < bestDistance)
                    {
                        bestDistance = distance;
                        best = socket;
                    }
                }
            return best;
        }
        #endregion

        #region Changes
        /// <summary>Raised when a shape on the page changes (with the area to redraw, if known)</summary>
        public event Action<Shape, Shape.ChangeAffects, RectangleF> ShapeChanged;

        public void NotifyIndirectChange(Shape shape, Shape.ChangeAffects affected)
        {
            // The repaint area is computed only when a repaint is requested.
            NotifyIndirectChange(shape, affected, (affected & Shape.ChangeAffects.RepaintNeeded) != 0 ? shape.RefreshBounds() : RectangleF.Empty);
        }

        public void NotifyIndirectChange(Shape shape, Shape.ChangeAffects affected, RectangleF area)
        {
            // Every shape change makes the thumbnail stale.
            DiscardThumbnail();
            ShapeChanged?.Invoke(shape, affected, area);
        }

        private MemoryImage m_Thumbnail;

        public void DiscardThumbnail()
        {
            m_Thumbnail = null;
        }
        #endregion

        #region Drawing
        /// <summary>Draws the background and grid</summary>
        public void DrawBackground(Canvas gr, float scale, float coordScale)
        {
            // The fill covers only Bounds, the area within the margins.
            if (Paper.PaperType != Paper.Papers.NoPaper)
            {
                using (Fill fill = gr.CreateFill(BackgroundColour))
                    gr.Rectangle(Bounds, null, fill);
            }
            // Layers go fill, background image, paper, then pixels; shapes are drawn over all of
            // these by DrawShapes.
            if (BackgroundImage != null)
                gr.DrawImage(BackgroundImage.Image, Bounds);
            Paper.Draw(gr, this, scale);
            DrawPixels(gr);
        }

        /// <summary>Draws the shapes which may always be edited (in a page with restricted creation)</summary>
        public virtual void DrawPermittedAreaShapes(Canvas gr, float scale, float coordScale)
        {
            // Only permitted-area shapes are drawn, into the ExcludedArea buffer.
            foreach (Shape shape in m_Shapes.Where(PermitsCreationWithin))
                shape.Draw(gr, scale, coordScale, null, InvalidationBuffer.ExcludedArea);
        }

        public virtual void DrawShapes(Canvas gr, float scale, float coordScale, StaticView view, bool omitMeasures = false, InvalidationBuffer buffer = InvalidationBuffer.Base)
        {
            foreach (Shape shape in m_Shapes)
            {
                // Moved shapes are left out of the Base buffer only; other buffers still draw
                // them.
                if (shape.Status == Shape.StatusValues.Moved && buffer == InvalidationBuffer.Base)
                    continue;
                // With protection on, visibility-protected shapes are hidden from everyone but the
                // teacher.
                if (Globals.Root.Protect && Globals.Root.User != Users.Teacher && (shape.Protect & Shape.ProtectOptions.Visibility) != 0)
                    continue;
                if (omitMeasures && Shape.GetClass(shape.ShapeCode) == Shape.Classes.Measure)
                    continue;
                // The fading shape is drawn with both alphas at FADEALPHA (80); others are opaque
                // at 255.
                shape.Draw(gr, scale, coordScale, view, buffer, shape == m_FadeShape ? FADEALPHA : 255, shape == m_FadeShape ? FADEALPHA : 255);
            }
        }

        /// <summary>Draws the highlights of the selected shapes</summary>
        public virtual void DrawSelected(Canvas gr, StaticView view, float scale, float coordScale, bool print)
        {
            // Selection highlights never appear in printed output.
            if (print)
                return;
            foreach (Shape shape in m_Selected)
                shape.DrawHighlight(gr, scale, coordScale, SelectedPath?.Shape == shape ? SelectedPath : null);
        }
        #endregion

        #region Data
        public override void Load(DataReader reader)
        {
            base.Load(reader);
            // The read order must match Save exactly: size, margin, colour, paper, shapes, image
            // ID, RestrictCreation, pixels, TypedAnswers.
            SizeF size = reader.ReadSizeF();
            SetSize(size, reader.ReadSingle());
            BackgroundColour = reader.ReadColour();
            Paper = (Paper)reader.ReadData(FileMarkers.Undetermined);
            m_Shapes = reader.ReadShapeList();
            DecacheUserTextShapes();
            // The shapes were read fresh, so each is pointed back at this page.
            foreach (Shape shape in m_Shapes)
                shape.Parent = this;
            // Held until UpdateReferencesObjectsCreated, when the document's shared images exist.
            m_BackgroundImageID = reader.ReadGuid();
            RestrictCreation = reader.ReadBoolean();
            m_Pixels = (Bitmap)reader.ReadOptionalMemoryImage()?.GetNetImage(true);
            TypedAnswers = reader.ReadBoolean();
        }

        private Guid m_BackgroundImageID;

        public override void Save(DataWriter writer)
        {
            base.Save(writer);
            writer.Write(PhysicalSize);
            writer.Write(Margin);
            writer.Write(BackgroundColour);
            writer.Write(Paper);
            writer.WriteDatumList(m_Shapes);
            // Guid.Empty is written when there is no image, and on loading makes the lookup skip.
            writer.Write(BackgroundImage?.ID ?? Guid.Empty);
            writer.Write(RestrictCreation);
            // A missing pixel layer is written as the absent optional image.
            writer.WriteOptionalMemoryImage(m_Pixels == null ? null : new MemoryImage(m_Pixels));
            writer.Write(TypedAnswers);
        }

        public override void UpdateReferencesObjectsCreated(Document document, DataReader reader)
        {
            base.UpdateReferencesObjectsCreated(document, reader);
            if (!m_BackgroundImageID.Equals(Guid.Empty))
                BackgroundImage = document.FindSharedImage(m_BackgroundImageID);
            foreach (Shape shape in m_Shapes)
                shape.UpdateReferencesObjectsCreated(document, reader);
        }

        public override void UpdateReferencesIDsChanged(Mapping mapID, Document document)
        {
            base.UpdateReferencesIDsChanged(mapID, document);
            foreach (Shape shape in m_Shapes)
                shape.UpdateReferencesIDsChanged(mapID, document);
        }

        public override void Iterate(DatumFunction fn)
        {
            base.Iterate(fn);
            // The paper is visited as well as the shapes.
            Paper.Iterate(fn);
            foreach (Shape shape in m_Shapes)
                shape.Iterate(fn);
        }

        /// <summary>Shapes are copied (as new objects) unless the depth is below Shapes, when the same shapes are referenced</summary>
        public override void CopyFrom(Datum other, CopyDepth depth, Mapping mapID)
        {
            base.CopyFrom(other, depth, mapID);
            Page page = (Page)other;
            SetSize(page.PhysicalSize, page.Margin);
            BackgroundColour = page.BackgroundColour;
            BackgroundImage = page.BackgroundImage;
            RestrictCreation = page.RestrictCreation;
            // Both pages reference the same Bitmap; StartPixelDrawing swaps in a copy when a
            // transaction first records the page before drawing.
            m_Pixels = page.m_Pixels;
            TypedAnswers = page.TypedAnswers;
            // The paper is cloned without ID mapping, then given the original's ID so that both
            // papers carry the same ID.
            Paper = (Paper)page.Paper.Clone(Mapping.Ignore);
            Paper.ID = page.Paper.ID;
            // Undo copies share the shape objects even at depths that would otherwise clone them.
            if (depth >= CopyDepth.Shapes && depth != CopyDepth.Undo)
            {
                m_Shapes = page.m_Shapes.Select(shape => (Shape)shape.Clone(mapID)).ToList();
                foreach (Shape shape in m_Shapes)
                    shape.Parent = this;
            }
            else
                m_Shapes = new List<Shape>(page.m_Shapes);
            // The shape list has been replaced, so the cached typing list is rebuilt on next use.
            DecacheUserTextShapes();
        }

        public override int GetMinVersionToWrite()
        {
            // The highest version needed by any shape; the base value is used only when the page
            // has no shapes.
            return m_Shapes.Select(shape => shape.GetMinVersionToWrite()).DefaultIfEmpty(base.GetMinVersionToWrite()).Max();
        }
        #endregion
    }
}
