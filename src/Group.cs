/*
 * Keeps a back-to-front list of child shapes and acts as their Parent, passing drawing, hit
 * testing, transformation, styling and data operations on to each child in list order. Its bounds
 * are the union of the children's bounds. They are discarded when the children are transformed or
 * when a child reports an indirect change, which is then passed up to the group's own parent with
 * the group as the changed shape. The constructor, Load and CopyFrom all finish by making this
 * group the Parent of every child in the new list.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text;

namespace Splash
{
    /// <summary>
    /// Shapes grouped together so that they are selected, moved and styled as one.  Ungrouping (Page.Ungroup) puts them
    /// back on the page in its place
    /// </summary>
    public class Group : Shape, IShapeParent, IGroup
    {
        /// <summary>
        /// Starts as an empty list so that a group made by the default constructor, before Load,
        /// has no children rather than a null list.
        /// </summary>
        private List<Shape> m_Contents = new List<Shape>();

        public Group()
        { }

        /// <param name="shapes">The shapes to group, back to front</param>
        public Group(IEnumerable<Shape> shapes)
        {
            // ToList builds a new list, so later changes to the caller's collection do not change
            // the group.
            m_Contents = shapes.ToList();
            foreach (Shape shape in m_Contents)
                shape.Parent = this;
        }

        public override Shapes ShapeCode => Shapes.Group;

        /// <summary>The grouped shapes, back to front</summary>
        public IEnumerable<Shape> Contents => m_Contents;

        /// <summary>
        /// Returns the group's own list object, so changes made through IGroup change the contents
        /// directly, without the Parent assignments done elsewhere in this class.
        /// </summary>
        List<Shape> IGroup.Contents => m_Contents;

        /// <summary>Only what every grouped shape allows (but a group can always be moved, grouped and deleted)</summary>
        public override AllowedActions Allows
        {
            get
            {
                // Starts from Standard and keeps only the actions every child allows; for example,
                // if one child lacks Flip, the group lacks it too. With no children the result is
                // Standard plus the four actions added below.
                AllowedActions allows = AllowedActions.Standard;
                foreach (Shape shape in m_Contents)
                    allows &= shape.Allows;
                return allows | AllowedActions.TransformMove | AllowedActions.Group | AllowedActions.Delete | AllowedActions.ChangeLevel;
            }
        }

        protected override RectangleF CalculateBounds()
        {
            // Empty with no children; the first child's bounds start the union.
            RectangleF bounds = RectangleF.Empty;
            foreach (Shape shape in m_Contents)
                bounds = bounds.IsEmpty ? shape.Bounds : RectangleF.Union(bounds, shape.Bounds);
            return bounds;
        }

        /// <summary>
        /// Asks each child to refresh its own bounds, unlike CalculateBounds, which reads the
        /// children's current Bounds; the union is returned and not stored here.
        /// </summary>
        public override RectangleF RefreshBounds(bool withShadow = false)
        {
            RectangleF bounds = RectangleF.Empty;
            foreach (Shape shape in m_Contents)
                bounds = bounds.IsEmpty ? shape.RefreshBounds(withShadow) : RectangleF.Union(bounds, shape.RefreshBounds(withShadow));
            return bounds;
        }

        public override void ApplyTransformation(Transformation transformation)
        {
            foreach (Shape shape in m_Contents)
                shape.ApplyTransformation(transformation);
            // Called after every child has moved, so the group's bounds are worked out again from
            // the transformed children.
            DiscardBounds();
        }

        public override bool HitTestDetailed(PointF click, float scale, bool treatAsFilled)
        {
            // Any stops at the first child that reports a hit, whatever that child's place in the
            // stacking order.
            return m_Contents.Any(shape => shape.HitTestDetailed(click, scale, treatAsFilled));
        }

        public override void Draw(Canvas gr, float scale, float coordScale, StaticView view, InvalidationBuffer buffer, int fillAlpha = 255, int edgeAlpha = 255)
        {
            // List order is back to front, so later children are drawn over earlier ones.
            foreach (Shape shape in m_Contents)
                shape.Draw(gr, scale, coordScale, view, buffer, fillAlpha, edgeAlpha);
        }

        public override void DrawHighlight(Canvas gr, float scale, float coordScale, Target singleElement)
        {
            // Passes null rather than singleElement, so each child is highlighted as a whole.
            foreach (Shape shape in m_Contents)
                shape.DrawHighlight(gr, scale, coordScale, null);
        }

        internal override void AddToFlatList(List<Shape> list, FlatListPurpose purpose)
        {
            // Runs the base first, then each child, and a child that is itself a group adds its
            // own contents the same way.
            base.AddToFlatList(list, purpose);
            foreach (Shape shape in m_Contents)
                shape.AddToFlatList(list, purpose);
        }

        #region Styles
        /// <summary>The style of the first grouped shape which has one</summary>
        public override StyleBase StyleObjectForParameter(Parameters parameter, bool applyingDefault = false)
        {
            // Select is lazy, so children after the first non-null style are not asked. The result
            // is null if no child has a style or the group is empty.
            return m_Contents.Select(shape => shape.StyleObjectForParameter(parameter, applyingDefault)).FirstOrDefault(style => style != null);
        }

        public override void SetStyleParameter(Parameters parameter, int newValue, StyleBase.Reason reason)
        {
            foreach (Shape shape in m_Contents)
                shape.SetStyleParameter(parameter, newValue, reason);
        }
        #endregion

        #region IShapeParent
        public void NotifyIndirectChange(Shape shape, ChangeAffects affected)
        {
            // A child's change may move it, so the group's bounds are discarded before the notice
            // goes up.
            DiscardBounds();
            Parent?.NotifyIndirectChange(this, affected);
        }

        public void NotifyIndirectChange(Shape shape, ChangeAffects affected, RectangleF area)
        {
            DiscardBounds();
            Parent?.NotifyIndirectChange(this, affected, area);
        }
        #endregion

        #region Data
        public override void Load(DataReader reader)
        {
            base.Load(reader);
            // Replaces the whole list with the shapes read; the loop below makes this group their
            // Parent.
            m_Contents = reader.ReadShapeList();
            foreach (Shape shape in m_Contents)
                shape.Parent = this;
        }

        public override void Save(DataWriter writer)
        {
            base.Save(writer);
            writer.WriteDatumList(m_Contents);
        }

        public override void CopyFrom(Datum other, CopyDepth depth, Mapping mapID)
        {
            base.CopyFrom(other, depth, mapID);
            Group group = (Group)other;
            // Undo gives each child a new instance filled by an Undo-depth copy with no ID
            // mapping, so the saved state does not share child objects with the live group. Shapes
            // depth or deeper clones each child with mapID. Any other depth copies only the list
            // and keeps the same shape objects, which the loop below then re-parents to this
            // group.
            if (depth == CopyDepth.Undo)
            {
                // the contents are part of the state of the group (they are not recorded separately when the group changes)
                m_Contents = group.m_Contents.Select(shape =>
                {
                    Shape copy = (Shape)shape.CreateInstance();
                    copy.CopyFrom(shape, CopyDepth.Undo, null);
                    return copy;
                }).ToList();
            }
            else if (depth >= CopyDepth.Shapes)
                m_Contents = group.m_Contents.Select(shape => (Shape)shape.Clone(mapID)).ToList();
            else
                m_Contents = new List<Shape>(group.m_Contents);
            foreach (Shape shape in m_Contents)
                shape.Parent = this;
        }

        public override void UpdateReferencesObjectsCreated(Document document, DataReader reader)
        {
            base.UpdateReferencesObjectsCreated(document, reader);
            foreach (Shape shape in m_Contents)
                shape.UpdateReferencesObjectsCreated(document, reader);
        }

        public override void UpdateReferencesIDsChanged(Mapping mapID, Document document)
        {
            base.UpdateReferencesIDsChanged(mapID, document);
            foreach (Shape shape in m_Contents)
                shape.UpdateReferencesIDsChanged(mapID, document);
        }

        public override void Iterate(DatumFunction fn)
        {
            base.Iterate(fn);
            foreach (Shape shape in m_Contents)
                shape.Iterate(fn);
        }

        public override int GetMinVersionToWrite()
        {
            // When there are children, only their values count: children needing 3 and 5 give 5.
            // The base value is used only for an empty group.
            return m_Contents.Select(shape => shape.GetMinVersionToWrite()).DefaultIfEmpty(base.GetMinVersionToWrite()).Max();
        }

        public override void Diagnostic(StringBuilder output)
        {
            // Writes the group's own entry first, then each child's in list order.
            base.Diagnostic(output);
            foreach (Shape shape in m_Contents)
                shape.Diagnostic(output);
        }
        #endregion
    }
}
