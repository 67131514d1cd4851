/*
 * Defines Container, a shape that owns a list of child shapes inside its own rectangle, and Flow,
 * a container that lays those children out in lines. Container keeps its children in m_Shapes.
 * Children with Deleted status are left out of enumeration, drawing, hit testing and saving.
 * Transformation, loading, copying, reference updates and disposal reach the whole list. Change
 * notifications from children are passed up to the container's own parent. Flow overrides
 * FinishedModifyingContents to work out each child's position line by line and move it, then calls
 * the base method, which asks the parent to repaint.
 */
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace Splash
{
    public abstract partial class Shape
    {
        /// <summary>
        /// A shape which holds other shapes within its rectangle (m_Rectangle)
        /// </summary>
        public abstract class Container : Shape, IShapeContainer, IShapeParent
        {
            public enum OverflowModes
            {
                /// <summary>Contents are drawn even where they go beyond the container</summary>
                Show,
                /// <summary>Contents are cut off at the edge of the container</summary>
                Clip
            }

            /// <summary>
            /// InternalDraw reads this to decide whether to clip the children, and Flow reads it to
            /// hide lines that do not fit across the container.
            /// </summary>
            public OverflowModes Overflow = OverflowModes.Show;
            public FillStyleC FillStyle = new FillStyleC();
            public LineStyleC LineStyle = new LineStyleC();
            /// <summary>
            /// The container's own area; its bounds come from this rectangle, not from the
            /// contents.
            /// </summary>
            protected RectangleF m_Rectangle;
            /// <summary>
            /// Holds every child, including those marked Deleted; Live filters the deleted ones out
            /// whenever the list is read.
            /// </summary>
            protected List<Shape> m_Shapes = new List<Shape>();

            /// <summary>Sets the area of the container (the contents are not moved)</summary>
            public void SetRectangle(RectangleF rectangle)
            {
                m_Rectangle = rectangle;
                // m_Bounds is set directly to match CalculateBounds, so the bounds are correct
                // without being recalculated.
                m_Bounds = rectangle;
            }

            protected override RectangleF CalculateBounds() => m_Rectangle;

            #region Contents
            /// <summary>The contents which have not been deleted</summary>
            private IEnumerable<Shape> Live => m_Shapes.Where(shape => shape.Status != StatusValues.Deleted);

            /// <summary>
            /// Yields only the live children, in list order, which is also the order they are
            /// drawn.
            /// </summary>
            public IEnumerator<Shape> GetEnumerator() => Live.GetEnumerator();
            IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

            public IEnumerable<Shape> DirectContents => Live;
            public bool HasContents => Live.Any();
            public IEnumerable<Shape> Reverse => Live.Reverse();

            public bool AllowClick(PointF target, Shape hit) => true;

            public void ContentRemove(Shape shape)
            {
                // Removes the shape from the list outright; the shape's Parent is not changed
                // here.
                m_Shapes.Remove(shape);
            }

            public void ContentAdd(Shape shape)
            {
                // Appending puts the new shape last, so it is drawn above the existing children.
                m_Shapes.Add(shape);
                shape.Parent = this;
            }

            public void ContentSubstitute(Shape remove, IEnumerable<Shape> add)
            {
                // The index is taken before removal so the replacements take the removed shape's
                // place. For example, removing B from [A,B,C] and adding X,Y gives [A,X,Y,C]. If
                // remove is not in the list (index -1), each added shape is appended at the end.
                int index = m_Shapes.IndexOf(remove);
                m_Shapes.Remove(remove);
                foreach (Shape shape in add)
                {
                    m_Shapes.Insert(index < 0 ? m_Shapes.Count : index++, shape);
                    shape.Parent = this;
                }
            }

            public bool MoveWithin(List<Shape> shapes, PointF target, GrabMovement move, Transaction transaction) => false;

            /// <summary>Called when the contents have changed (the container may then arrange them)</summary>
            public virtual void FinishedModifyingContents(Transaction transaction, GrabMovement move = null)
            {
                // The base method only asks the parent to repaint this container; Flow overrides
                // it to lay out the children first.
                Parent?.NotifyIndirectChange(this, ChangeAffects.RepaintNeeded);
            }

            public void NotifyIndirectChange(Shape shape, ChangeAffects affected)
            {
                // Notifications are passed straight up; a container with no parent drops them.
                Parent?.NotifyIndirectChange(shape, affected);
            }

            public void NotifyIndirectChange(Shape shape, ChangeAffects affected, RectangleF area)
            {
                Parent?.NotifyIndirectChange(shape, affected, area);
            }

            internal override void AddToFlatList(List<Shape> list, FlatListPurpose purpose)
            {
                // The container adds itself before its live children, and each child adds its own
                // contents in turn, so the list is depth first in drawing order.
                list.Add(this);
                foreach (Shape shape in Live)
                    shape.AddToFlatList(list, purpose);
            }

            public override void Iterate(DatumFunction fn)
            {
                // Unlike enumeration, iteration also visits deleted children, after the
                // container's own data.
                base.Iterate(fn);
                foreach (Shape shape in m_Shapes)
                    shape.Iterate(fn);
            }
            #endregion

            #region Shape behaviour
            public override StyleBase StyleObjectForParameter(Parameters parameter, bool applyingDefault = false)
            {
                // The fill parameters map to FillStyle and the line parameters map to LineStyle;
                // every other parameter falls through to the base.
                switch (parameter)
                {
                    case Parameters.FillColour:
                    case Parameters.FillPattern:
                        return FillStyle;
                    case Parameters.LineColour:
                    case Parameters.LineWidth:
                    case Parameters.LinePattern:
                        return LineStyle;
                }
                return base.StyleObjectForParameter(parameter, applyingDefault);
            }

            public override bool HitTestDetailed(PointF clickPoint, float scale, bool treatAsFilled)
            {
                RectangleF area = m_Rectangle;
                // The margin is 2 / scale on each side, so at scale 2 a point 1 unit outside the
                // rectangle still counts as a hit.
                area.Inflate(2 / scale, 2 / scale);
                if (!area.Contains(clickPoint))
                    return false;
                // A filled container, or one treated as filled, is hit anywhere inside the margin.
                if (treatAsFilled || FillStyle.Pattern != FillStyleC.Patterns.Empty)
                    return true;
                // Shrinking by 4 / scale leaves the area 2 / scale inside the edge. An unfilled
                // container is therefore hit only in a band 4 / scale wide around its edge, or
                // where a live child is hit.
                area.Inflate(-4 / scale, -4 / scale);
                return !area.Contains(clickPoint) || Live.Any(shape => shape.HitTestDetailed(clickPoint, scale, false));
            }

            public override void ApplyTransformation(Transformation transformation)
            {
                base.ApplyTransformation(transformation);
                // The rectangle is transformed along with the base data, and every child, deleted
                // ones included, moves with the container.
                m_Rectangle = transformation.TransformRectangle(m_Rectangle);
                foreach (Shape shape in m_Shapes)
                    shape.ApplyTransformation(transformation);
            }

            protected override void PrepareDraw(DrawResources resources)
            {
                // The styles are fetched through StyleObjectForParameter, so a subclass that
                // overrides it decides what is drawn.
                if (StyleObjectForParameter(Parameters.LineColour) is LineStyleC line)
                    DefaultPrepareLineDraw(resources, line);
                if (StyleObjectForParameter(Parameters.FillColour) is FillStyleC fill)
                    Filled.DefaultPrepareFillDraw(fill, resources, false);
            }

            protected override void InternalDraw(Canvas gr, DrawResources resources)
            {
                // The fill is drawn first, then the children, then the outline, so the border lies
                // over the contents.
                if (resources.MainBrush != null)
                    gr.Rectangle(m_Rectangle, null, resources.MainBrush);
                // The clip is set only around the children, so the border drawn afterwards is not
                // cut off.
                if (Overflow == OverflowModes.Clip)
                    gr.IntersectClip(m_Rectangle);
                foreach (Shape shape in Live)
                    shape.Draw(gr, resources.Scale, resources.CoordScale, resources.View, resources.Buffer, resources.FillAlpha, resources.EdgeAlpha);
                if (Overflow == OverflowModes.Clip)
                    gr.RestoreClip();
                if (resources.MainPen != null)
                    gr.Rectangle(m_Rectangle, resources.MainPen);
            }

            /// <summary>Draws the shadow of the container while it is moved</summary>
            public virtual void DrawShadow(Canvas gr, float scale, float coordScale)
            {
                // An alpha of 64 out of 255 makes the grey shadow about a quarter opaque.
                using (Fill fill = gr.CreateFill(System.Drawing.Color.FromArgb(64, System.Drawing.Color.Gray)))
                    gr.Rectangle(m_Rectangle, null, fill);
            }

            /// <summary>Draws the highlight of the selected container: its outline</summary>
            protected void DefaultDrawHighlight(Canvas gr, float scale, float coordScale, Target singleElement)
            {
                // The stroke width is HIGHLIGHTEXTRAWIDTH divided by coordScale, so its width in
                // document units shrinks as coordScale grows.
                using (Stroke stroke = gr.CreateStroke(CurrentHighlightColour, GraphicsUtilities.HIGHLIGHTEXTRAWIDTH / coordScale))
                    gr.Rectangle(m_Rectangle, stroke);
            }

            public override void DrawHighlight(Canvas gr, float scale, float coordScale, Target singleElement)
            {
                DefaultDrawHighlight(gr, scale, coordScale, singleElement);
            }
            #endregion

            #region Data
            public override void Load(DataReader reader)
            {
                base.Load(reader);
                // The read order must match Save: rectangle, fill, line, overflow byte, then
                // shapes. A subclass reads its own fields after these.
                m_Rectangle = reader.ReadRectangleF();
                FillStyle = FillStyleC.Read(reader, out _);
                LineStyle = LineStyleC.Read(reader);
                Overflow = (OverflowModes)reader.ReadByte();
                m_Shapes = reader.ReadShapeList();
                // Parent links are set after loading, and m_Bounds is then taken from the
                // rectangle, as SetRectangle does.
                foreach (Shape shape in m_Shapes)
                    shape.Parent = this;
                m_Bounds = m_Rectangle;
            }

            public override void Save(DataWriter writer)
            {
                base.Save(writer);
                writer.Write(m_Rectangle);
                FillStyle.Write(writer);
                LineStyle.Write(writer);
                writer.Write((byte)Overflow);
                // Only live children are written, so deleted children are not kept in the saved
                // data.
                writer.WriteDatumList(Live.ToList());
            }

            /// <summary>For undo the same contained shapes are kept (their own states are stored separately); otherwise they are copied</summary>
            public override void CopyFrom(Datum other, CopyDepth depth, Mapping mapID)
            {
                base.CopyFrom(other, depth, mapID);
                Container container = (Container)other;
                m_Rectangle = container.m_Rectangle;
                // The copy gets its own style objects: a new FillStyleC filled by CopyFrom, and a
                // clone of LineStyle.
                FillStyle = new FillStyleC();
                FillStyle.CopyFrom(container.FillStyle);
                LineStyle = container.LineStyle.Clone();
                Overflow = container.Overflow;
                // For Undo the list is new but holds the same shape objects, and their Parent is
                // left alone. At Shapes depth or deeper, each child, deleted ones included, is
                // cloned through mapID and re-parented. At lower depths m_Shapes keeps its current
                // value.
                if (depth == CopyDepth.Undo)
                    m_Shapes = new List<Shape>(container.m_Shapes);
                else if (depth >= CopyDepth.Shapes)
                {
                    m_Shapes = container.m_Shapes.Select(shape => (Shape)shape.Clone(mapID)).ToList();
                    foreach (Shape shape in m_Shapes)
                        shape.Parent = this;
                }
            }

            public override void UpdateReferencesObjectsCreated(Document document, DataReader reader)
            {
                // Both reference updates are passed to every child, deleted ones included.
                base.UpdateReferencesObjectsCreated(document, reader);
                foreach (Shape shape in m_Shapes)
                    shape.UpdateReferencesObjectsCreated(document, reader);
            }

            public override void UpdateReferencesIDsChanged(Mapping mapID, Document document)
            {
                base.UpdateReferencesIDsChanged(mapID, document);
                foreach (Shape shape in m_Shapes)
                    shape.UpdateReferencesIDsChanged(mapID, document);
            }

            protected override void Dispose(bool disposing)
            {
                // Children are disposed only when disposing is true, and before the base is
                // disposed.
                if (disposing)
                    foreach (Shape shape in m_Shapes)
                        shape.Dispose();
                base.Dispose(disposing);
            }
            #endregion
        }
    }

    /// <summary>
    /// A container which arranges its contents in lines, one after another (like the words of text)
    /// </summary>
    public abstract class Flow : Shape.Container
    {
        public enum Directions
        {
            /// <summary>Along lines from left to right, the lines from top to bottom</summary>
            RightThenDown,
            /// <summary>Down columns, the columns from left to right</summary>
            DownThenRight
        }

        /// <summary>One line of the contents</summary>
        protected class Line
        {
            /// <summary>
            /// The index in m_Shapes of the line's first shape; the next line's FirstIndex marks
            /// where this one ends.
            /// </summary>
            public int FirstIndex;
            /// <summary>The size of the line across the direction of the flow</summary>
            public float Width;
            /// <summary>The total size of the contents along the line</summary>
            public float Length;
        }

        public Directions Direction = Directions.RightThenDown;
        /// <summary>The alignment of the contents across each line</summary>
        public StringAlignment Alignment = StringAlignment.Near;
        /// <summary>
        /// Rebuilt from scratch on every layout in FinishedModifyingContents.
        /// </summary>
        protected List<Line> m_Lines = new List<Line>();

        private bool Horizontal => Direction == Directions.RightThenDown;

        /// <summary>The size of the shape along the direction of the flow</summary>
        protected float Length(Shape shape) => Horizontal ? shape.Bounds.Width : shape.Bounds.Height;

        /// <summary>The size of the shape across the direction of the flow</summary>
        protected float Breadth(Shape shape) => Horizontal ? shape.Bounds.Height : shape.Bounds.Width;

        /// <summary>Arranges the contents in lines</summary>
        public override void FinishedModifyingContents(Transaction transaction, GrabMovement move = null)
        {
            // Every child in m_Shapes is laid out, deleted ones included, so that positions can be
            // indexed the same way as the list.
            List<Shape> shapes = m_Shapes;
            m_Lines = new List<Line>();
            PointF[] positions = new PointF[shapes.Count];
            // The container's own length along the flow is the space available to each line.
            float available = Length(this);
            float across = 0, length = 0, lineWidth = 0;
            int first = 0;
            // The loop runs one step past the end so that the last line is closed when index
            // equals Count.
            for (int index = 0; index <= shapes.Count; index++)
            {
                bool end = index == shapes.Count;
                // A line breaks when the next shape would pass the available length. The check
                // index > first keeps at least one shape on each line, so a shape longer than the
                // line sits alone. For example, with available 100 and lengths 40, 50, 30:
                // 40+50=90 fits, 90+30=120 breaks, giving lines [0,1] and [2].
                if (end || index > first && length + Length(shapes[index]) > available)
                {
                    if (index > first)
                        FinishLine(first, index - 1, positions, lineWidth, length, Overflow == OverflowModes.Clip && m_Lines.Count > 0 && across + lineWidth > Breadth(this));
                    // The next line starts beyond the widest shape of the line just closed.
                    across += lineWidth;
                    first = index;
                    length = 0;
                    lineWidth = 0;
                    if (end)
                        break;
                }
                // Positions are measured from the rectangle's top-left corner, with length along
                // the flow and across between lines.
                positions[index] = Horizontal ? new PointF(m_Rectangle.X + length, m_Rectangle.Y + across) : new PointF(m_Rectangle.X + across, m_Rectangle.Y + length);
                length += Length(shapes[index]);
                lineWidth = System.Math.Max(lineWidth, Breadth(shapes[index]));
            }
            // Lets a subclass shift every position by one offset, for example to align the
            // contents.
            SizeF adjust = PositionAdjustment();
            for (int index = 0; index < shapes.Count; index++)
            {
                // The offset moves each shape's bounds corner onto its computed position.
                SizeF offset = new SizeF(positions[index].X + adjust.Width - shapes[index].Bounds.X, positions[index].Y + adjust.Height - shapes[index].Bounds.Y);
                // Shapes that are already in place are skipped, so neither Edit nor a move is
                // applied to them.
                if (offset.IsEmpty)
                    continue;
                // Edit is called on the transaction before the move; with a null transaction the
                // shape is moved without that call.
                transaction?.Edit(shapes[index]);
                shapes[index].ApplyTransformation(new TransformMove(offset));
            }
            base.FinishedModifyingContents(transaction, move);
        }

        /// <summary>Completes the positions of the shapes from first to last, which form one line (hidden if it does not fit)</summary>
        protected virtual void FinishLine(int first, int last, PointF[] positions, float lineWidth, float length, bool hidden)
        {
            for (int index = first; index <= last; index++)
                if (hidden)
                    positions[index].X -= 10000;
            // The line is recorded in m_Lines even when it is hidden.
            m_Lines.Add(new Line { FirstIndex = first, Width = lineWidth, Length = length });
        }

        /// <summary>An offset applied to all of the positions</summary>
        protected virtual SizeF PositionAdjustment() => SizeF.Empty;

        public override void Load(DataReader reader)
        {
            base.Load(reader);
            // Read after the Container fields, in the same order that Save writes them.
            Direction = (Directions)reader.ReadByte();
            Alignment = (StringAlignment)reader.ReadByte();
        }

        public override void Save(DataWriter writer)
        {
            base.Save(writer);
            writer.Write((byte)Direction);
            writer.Write((byte)Alignment);
        }

        public override void CopyFrom(Datum other, CopyDepth depth, Mapping mapID)
        {
            // Only Direction and Alignment are copied here; m_Lines is left as it is.
            base.CopyFrom(other, depth, mapID);
            Flow flow = (Flow)other;
            Direction = flow.Direction;
            Alignment = flow.Alignment;
        }
    }
}
