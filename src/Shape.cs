using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Splash.Functions;

namespace Splash
{
    /// <summary>
    /// The base of every object drawn on a page.  A shape is created by the user through a sequence of verbs
    /// (Start, Float as the mouse moves, Choose for each click, then Complete or Cancel), is drawn through a Canvas, and can be
    /// selected, moved (ApplyTransformation), edited through its grab spots and styled through the parameters
    /// </summary>
    public abstract partial class Shape : Datum, IDisposable
    {
        protected Shape()
        { }

        #region Identity
        public abstract Shapes ShapeCode { get; }

        public override byte TypeByte => (byte)ShapeCode;

        public StatusValues Status = StatusValues.Unused;

        /// <summary>The page, or containing shape, which holds this</summary>
        public IShapeParent Parent;

        /// <summary>The page containing this shape (through any containing shapes), or null</summary>
        public Page FindPage()
        {
            IShapeParent parent = Parent;
            while (parent != null)
            {
                if (parent is Page page)
                    return page;
                parent = (parent as Shape)?.Parent;
            }
            return null;
        }

        /// <summary>The class of shape which the shape code identifies</summary>
        public static Classes GetClass(Shapes shape)
        {
            switch (shape)
            {
                case Shapes.TransformMove:
                case Shapes.TransformMoveVH:
                case Shapes.TransformRotate:
                case Shapes.TransformScale:
                case Shapes.TransformMirror:
                    return Classes.Transformation;
                case Shapes.Selector:
                case Shapes.SelectionBox:
                case Shapes.JigsawSelector:
                    return Classes.Selector;
                case Shapes.Protractor:
                case Shapes.Ruler:
                case Shapes.Geodreieck:
                    return Classes.Measure;
                case Shapes.Eraser:
                case Shapes.Scissors:
                    return Classes.Special;
            }
            return Classes.Normal;
        }

        /// <summary>Creates a new empty shape of the kind given (as when loading a file, or starting to create one)</summary>
        public static Shape CreateShape(Shapes shape)
        {
            switch (shape)
            {
                case Shapes.JigsawPiece:
                    return new Jigsaw.Piece();
                case Shapes.MaskedImage:
                    return new MaskedImage();
                case Shapes.Image:
                    return new ImageShape();
                case Shapes.Path:
                    return new PolyPath();
                case Shapes.Group:
                    return new Group();
                case Shapes.Line:
                    return new Line();
                case Shapes.PolyLine:
                    return new PolyLine();
                case Shapes.IrregularPolygon:
                    return new IrregularPolygon();
                case Shapes.Triangle:
                    return new Triangle();
                case Shapes.Square:
                    return new Square();
                case Shapes.Rectangle:
                    return new RectangleShape();
                case Shapes.OrthogonalRectangle:
                    return new OrthogonalRectangle();
                case Shapes.TransformMove:
                    return new TransformMove();
                case Shapes.TransformMoveVH:
                    return new TransformMoveVH();
                case Shapes.TransformRotate:
                    return new TransformRotate();
                case Shapes.TransformScale:
                    return new TransformScale();
                case Shapes.TransformMirror:
                    return new TransformMirror();
                case Shapes.Circle:
                    return new Circle();
                case Shapes.Ellipse:
                    return new Ellipse();
                case Shapes.Arc:
                    return new Arc();
                case Shapes.Semicircle:
                    return new Semicircle();
                case Shapes.Pie:
                    return new Pie();
                case Shapes.Marker:
                    return new Marker();
                case Shapes.Protractor:
                    return new Protractor();
                case Shapes.AngleLabel:
                    return new AngleLabel();
                case Shapes.Axis:
                    return new Axis();
                case Shapes.CurlyBracket:
                    return new CurlyBracket();
                case Shapes.InfiniteLine:
                    return new InfiniteLine();
                case Shapes.Orthogonal:
                    return new Orthogonal();
                case Shapes.Ruler:
                    return new Ruler();
                case Shapes.Eraser:
                    return new Eraser();
                case Shapes.Scissors:
                    return new Scissors();
                case Shapes.Stack:
                    return new ShapeStack();
                case Shapes.NumberLine:
                    return new NumberLine();
                case Shapes.NumberArcLine:
                    return new NumberArcLine();
                case Shapes.NumberArc:
                    return NumberArcLine.CreateArcObject();
                case Shapes.NumberGrid:
                    return new NumberGrid();
                case Shapes.Equation:
                    return new Equations.Equation();
                case Shapes.TextLine:
                    return new TextLine();
                case Shapes.GraphText:
                    return new GraphText();
                case Shapes.Table:
                    return new Table();
                case Shapes.TableCell:
                    return new TableCell();
                case Shapes.CellText:
                    return new CellText();
            }
            throw new InvalidDataException("Cannot create shape: " + shape);
        }

        /// <summary>What the user can do with this shape</summary>
        public virtual AllowedActions Allows => AllowedActions.Standard;

        /// <summary>A shape with an inside (one which can be filled) is an area in which shapes can be created</summary>
        public virtual GeneralFlags Flags => (Allows & AllowedActions.Fill) != 0 ? GeneralFlags.EntryAreaMeaningful : GeneralFlags.None;

        public virtual LabelModes LabelMode => LabelModes.NotSupported;

        public virtual LabelPositions LabelPosition => LabelPositions.TextShape;

        /// <summary>True if the shape has no real extent (e.g. a line of zero length), in which case it is discarded when created</summary>
        public virtual bool Degenerate => Bounds.Width <= 0 && Bounds.Height <= 0;
        #endregion

        #region Protection
        protected ProtectOptions m_Protect = ProtectOptions.None;

        public virtual ProtectOptions Protect
        {
            get { return m_Protect; }
            set { m_Protect = value; }
        }

        /// <summary>True if protection is in force and the shape is protected by (any of) the given options</summary>
        public bool IsProtected(ProtectOptions options)
        {
            return Globals.Root.Protect && (Protect & options) != 0;
        }
        #endregion

        #region Bounds
        protected RectangleF m_Bounds = RectangleF.Empty;

        /// <summary>The area covered by the shape (excluding line widths)</summary>
        public RectangleF Bounds
        {
            get
            {
                if (m_Bounds.IsEmpty)
                    m_Bounds = CalculateBounds();
                return m_Bounds;
            }
        }

        protected virtual RectangleF CalculateBounds()
        {
            return RectangleF.Empty;
        }

        /// <summary>
        /// The area which must be redrawn for this shape: the bounds, including line widths and highlights (and the shadow if requested)
        /// </summary>
        public virtual RectangleF RefreshBounds(bool withShadow = false)
        {
            RectangleF bounds = Bounds;
            bounds.Inflate(GraphicsUtilities.HIGHLIGHTEXTRAWIDTH + 1, GraphicsUtilities.HIGHLIGHTEXTRAWIDTH + 1);
            if (withShadow)
            {
                bounds.Width += GraphicsUtilities.SHADOWXOFFSET;
                bounds.Height += GraphicsUtilities.SHADOWXOFFSET;
            }
            return bounds;
        }

        /// <summary>Discards the cached bounds so that they are recalculated when next needed</summary>
        protected internal virtual void DiscardBounds()
        {
            m_Bounds = RectangleF.Empty;
        }

        public virtual PointF Centre => Geometry.Centre(Bounds);
        #endregion

        #region Verbs
        /// <summary>The first click (or key) creating the shape</summary>
        public virtual VerbResult Start(ClickPosition position) => VerbResult.Unexpected;

        /// <summary>The mouse moves during creation</summary>
        public virtual VerbResult Float(ClickPosition position) => VerbResult.Unexpected;

        /// <summary>A click during creation</summary>
        public virtual VerbResult Choose(ClickPosition position) => VerbResult.Unexpected;

        /// <summary>The user ends creation (e.g. double click or Enter)</summary>
        public virtual VerbResult Complete(ClickPosition position) => VerbResult.Unexpected;

        /// <summary>The user cancels (e.g. Esc); for a shape being created this normally discards it</summary>
        public virtual VerbResult Cancel(ClickPosition position) => VerbResult.Destroyed;

        /// <summary>Completes the shape when the user moves on to something else, without any position</summary>
        public virtual VerbResult CompleteRetrospective() => VerbResult.Completed;

        /// <summary>A click on an existing (complete) shape with this tool</summary>
        public virtual VerbResult ClickExisting(ClickPosition position) => VerbResult.Unexpected;

        /// <summary>Any other verb, identified by its code</summary>
        public virtual VerbResult OtherVerb(ClickPosition position, Codes code) => VerbResult.Unexpected;

        /// <summary>Whether the verb can be applied to this shape once complete</summary>
        public virtual bool AllowVerbWhenComplete(Codes code) => false;

        /// <summary>Whether the path editing verb can be applied to the given part of this shape</summary>
        public virtual bool VertexVerbApplicable(Codes code, Target target) => false;

        /// <summary>Whether the key could change this shape (used to decide whether typing would edit it)</summary>
        public virtual bool CombinedKeyCouldEdit(Keys key, char ch) => false;

        public virtual bool IsKeyApplicable(Keys key) => false;

        /// <summary>The new shape to continue with after VerbResult.Spawn</summary>
        public virtual Shape Spawn() => null;

        /// <summary>Which snapping to use for the next point, given what the user requested</summary>
        public virtual SnapModes SnapNext(SnapModes requested) => requested;

        /// <summary>The point snapped to the nearest angle step from the previous point of the shape</summary>
        public virtual PointF DoSnapAngle(PointF newPoint) => newPoint;

        /// <summary>Called when the shape is modified by the editor (rather than by its own verbs)</summary>
        public virtual void EditorModified()
        {
            DiscardBounds();
        }

        public virtual void NotifyEnvironmentChanged(EnvironmentChanges change)
        { }

        public virtual void NotifySelectedChanged(bool selected)
        { }

        /// <summary>Called when a transaction which changed this shape is concluded</summary>
        public virtual void OnConclude(Transaction transaction)
        { }

        /// <summary>Called when a shape linked to this one has changed; returns true if this changed in response</summary>
        public virtual bool AffectedByLinkedChanges(Transaction transaction) => false;

        /// <summary>Other shapes to select when this is selected alone with the given selector tool (null if none)</summary>
        public virtual List<Shape> ExpandSelectionWhenSingleSelected(Page page, Shapes selectorToolInUse) => null;

        internal virtual void AddToFlatList(List<Shape> list, FlatListPurpose purpose)
        {
            list.Add(this);
        }
        #endregion

        #region Prompts and information
        public virtual List<Prompt> GetPrompts() => new List<Prompt>();

        /// <summary>A description of the shape's size etc. for the status bar</summary>
        public virtual string StatusInformation(bool ongoing) => "";

        /// <summary>Which palettes should be shown (expanded) when this shape is selected or being created</summary>
        public virtual PalettePurpose[] GetPalettesToExpand(bool onSelection) => null;

        public virtual void Diagnostic(StringBuilder output)
        {
            output.AppendLine(ShapeCode + " " + ID + " " + Status + " bounds " + Bounds);
        }
        #endregion

        #region Styles
        public virtual void SetStyleParameter(Parameters parameter, int newValue, StyleBase.Reason reason)
        {
            StyleObjectForParameter(parameter)?.SetParameterValue(newValue, parameter, reason);
        }

        /// <summary>The value of the style parameter; 0 if the shape has no such parameter</summary>
        public int GetStyleParameter(Parameters parameter)
        {
            return StyleObjectForParameter(parameter)?.ParameterValue(parameter) ?? 0;
        }

        /// <summary>Copies every style of the other shape which this shape also has</summary>
        public virtual void CopyAllStylesFrom(Shape other)
        {
            foreach (Parameters parameter in new[] { Parameters.LineColour, Parameters.FillColour, Parameters.TextColour })
            {
                StyleBase mine = StyleObjectForParameter(parameter);
                StyleBase theirs = other.StyleObjectForParameter(parameter);
                if (mine != null && theirs != null && mine.GetType() == theirs.GetType())
                    mine.CopyFrom(theirs);
            }
        }

        /// <summary>True if the shape still has the default styles, which have not been set from the palettes</summary>
        public virtual bool DefaultStylesApplied() => false;
        #endregion

        #region Links
        /// <summary>A link from this shape to another which depends on it</summary>
        public class Link
        {
            public Shape Shape;
            public int Index;
            internal Guid ID;

            public Link(Shape shape, int index)
            {
                Shape = shape;
                Index = index;
                ID = shape?.ID ?? Guid.Empty;
            }
        }

        protected List<Link> m_Links;

        public void AddLink(Shape shape, int index)
        {
            if (m_Links == null)
                m_Links = new List<Link>();
            m_Links.Add(new Link(shape, index));
        }

        public bool HasLinkTo(Shape shape) => m_Links?.Any(link => link.Shape == shape) ?? false;
        #endregion

        #region Highlight and caret
        /// <summary>The colour used to highlight the selected shape</summary>
        public static Color CurrentHighlightColour = Color.FromArgb(255, 0, 120, 215);

        /// <summary>The shape which currently has the text caret (null if none)</summary>
        public static Shape CaretShape { get; protected set; }

        /// <summary>After undo or redo: if the shape with the caret was changed by the transaction it is told, so that the caret is placed within its new state</summary>
        public static void RestoreCaretState(Transaction transaction)
        {
            if (CaretShape != null && transaction.Contains(CaretShape))
                CaretShape.EditorModified();
        }
        #endregion

        #region Transformation, intersections, targets
        /// <summary>Moves, rotates etc. the shape</summary>
        public virtual void ApplyTransformation(Transformation transformation)
        {
            m_Bounds = transformation.TransformRectangle(m_Bounds);
        }

        protected List<Intersection> m_Intersections = new List<Intersection>();

        internal virtual void AddIntersection(Intersection intersection)
        {
            m_Intersections.Add(intersection);
        }

        /// <summary>Removes every intersection of this shape, also from the other shapes involved</summary>
        public void DeleteIntersections()
        {
            foreach (Intersection intersection in m_Intersections.ToList())
                intersection.OtherShape(this)?.m_Intersections.Remove(intersection);
            m_Intersections.Clear();
        }

        public virtual void CheckIntersectionsWith(Shape shape)
        { }

        /// <summary>Checks for intersections with one straight line of another shape</summary>
        public virtual void CheckIntersectionsWithLine(Shape shape, int shapeIndex, float shapeParameter, PointF ptA, PointF ptB, bool ignoreEnd)
        { }

        /// <summary>Checks for intersections with one Bezier curve of another shape (Q holds its 4 control points)</summary>
        public virtual void CheckIntersectionsWithBezier(Shape shape, int shapeIndex, PointF[] Q)
        { }

        public virtual void CheckIntersectionsWithSelf()
        { }

        /// <summary>Adds to the list the other intersections of this shape at the same point</summary>
        public virtual void ConcurrentIntersections(PointF intersectionPoint, List<Intersection> list)
        {
            list.AddRange(m_Intersections.Where(intersection => Geometry.ApproxEqual(intersection.Position, intersectionPoint)));
        }

        /// <summary>The points to which another shape (described by floating) could snap on this shape</summary>
        public virtual List<Target> GenerateTargets(UserSocket floating) => null;

        /// <summary>The points of this shape which snap to targets when it is moved</summary>
        public virtual List<UserSocket> GetPointsWhichSnapWhenMoving() => new List<UserSocket>();

        public virtual List<Socket> GetSockets() => new List<Socket>();
        #endregion

        #region Grab spots
        public virtual List<GrabSpot> GetGrabSpots(float scale) => null;

        /// <summary>Called when the user starts dragging a grab spot; false to refuse</summary>
        public virtual bool StartGrabMove(GrabMovement grab) => true;

        /// <summary>Applies a drag of a grab spot</summary>
        protected internal virtual void DoGrabMove(GrabMovement move)
        {
            if (move.Transform != null)
                ApplyTransformation(move.Transform);
        }

        /// <summary>Snaps the drag of a grab spot to angles (when the user asks for angle snapping)</summary>
        public virtual void DoGrabAngleSnap(GrabMovement move)
        {
            move.Current.Snapped = Geometry.AngleSnapPoint(move.Current.Exact, move.Start.Exact);
        }

        /// <summary>Adds the spots at the corners and edges of the rectangle, as allowed</summary>
        public static void AddBoundingGrabSpotsForRectangle(List<GrabSpot> list, RectangleF rectangle, AllowedActions allows, float scale, bool includeRotation, Shape shape, bool includeEdges)
        {
            if ((allows & AllowedActions.TransformScale) == 0 && (allows & AllowedActions.TransformLinearStretch) == 0)
                return;
            PointF[] corners = { rectangle.Location, new PointF(rectangle.Right, rectangle.Top), new PointF(rectangle.Right, rectangle.Bottom), new PointF(rectangle.Left, rectangle.Bottom) };
            for (int i = 0; i < 4; i++)
                list.Add(new GrabSpot(shape, GrabTypes.Corner, corners[i], Geometry.Centre(rectangle), i));
            if (includeEdges && (allows & AllowedActions.TransformLinearStretch) != 0)
            {
                list.Add(new GrabSpot(shape, GrabTypes.EdgeMoveV, new PointF(rectangle.Left + rectangle.Width / 2, rectangle.Top), 0));
                list.Add(new GrabSpot(shape, GrabTypes.EdgeMoveH, new PointF(rectangle.Right, rectangle.Top + rectangle.Height / 2), 1));
                list.Add(new GrabSpot(shape, GrabTypes.EdgeMoveV, new PointF(rectangle.Left + rectangle.Width / 2, rectangle.Bottom), 2));
                list.Add(new GrabSpot(shape, GrabTypes.EdgeMoveH, new PointF(rectangle.Left, rectangle.Top + rectangle.Height / 2), 3));
            }
            if (includeRotation && (allows & AllowedActions.TransformRotate) != 0)
                list.Add(new GrabSpot(shape, GrabTypes.Rotate, new PointF(rectangle.Left + rectangle.Width / 2, rectangle.Top - 20 / scale), Geometry.Centre(rectangle), 0));
        }

        protected void AddBoundingGrabSpots(List<GrabSpot> list, float scale, bool includeRotation)
        {
            AddBoundingGrabSpotsForRectangle(list, Bounds, Allows, scale, includeRotation, this, true);
        }
        #endregion

        #region Hit testing
        /// <summary>True if the point (in data coordinates) is on the shape, as drawn at the given scale</summary>
        public virtual bool HitTestDetailed(PointF click, float scale, bool treatAsFilled)
        {
            RectangleF bounds = Bounds;
            bounds.Inflate(2 / scale, 2 / scale);
            return bounds.Contains(click);
        }
        #endregion

        #region Drawing
        /// <summary>
        /// The pens etc. prepared for drawing one shape; created by Draw and passed to PrepareDraw, InternalDraw and DrawLabel
        /// </summary>
        public class DrawResources : IDisposable
        {
            public readonly Canvas Graphics;
            public readonly float Scale;
            public readonly float CoordScale;
            public readonly InvalidationBuffer Buffer;
            public readonly int FillAlpha;
            public readonly int EdgeAlpha;
            /// <summary>True when drawing the highlight of a selected shape, rather than the shape itself</summary>
            public readonly bool Highlight;
            /// <summary>True if the view being drawn is the one the user is working in</summary>
            public readonly bool ViewIsFocal;
            public readonly StaticView View;
            public Stroke MainPen;
            public Fill MainBrush;
            public Stroke CustomPen;
            public Fill CustomBrush;
            public Stroke CentrePen;
            public Fill TextBrush;
            public Stroke TextBoundsPen;
            public Font Font;

            /// <summary>Extra width of lines drawn as highlights, in data units</summary>
            public float HIGHLIGHTEXTRAWIDTH => GraphicsUtilities.HIGHLIGHTEXTRAWIDTH;

            public DrawResources(Canvas graphics, float scale, float coordScale, StaticView view, InvalidationBuffer buffer, int fillAlpha, int edgeAlpha, bool highlight)
            {
                Graphics = graphics;
                Scale = scale;
                CoordScale = coordScale;
                View = view;
                Buffer = buffer;
                FillAlpha = fillAlpha;
                EdgeAlpha = edgeAlpha;
                Highlight = highlight;
                ViewIsFocal = view != null && view.Focused;
            }

            /// <summary>Resources for drawing outside the normal drawing of the shape (such as a hover highlight)</summary>
            public DrawResources(Canvas graphics, float scale, float coordScale)
                : this(graphics, scale, coordScale, null, InvalidationBuffer.Current, 255, 255, false)
            { }

            public void Dispose()
            {
                MainPen?.Dispose();
                MainBrush?.Dispose();
                CustomPen?.Dispose();
                CustomBrush?.Dispose();
                CentrePen?.Dispose();
                TextBrush?.Dispose();
                TextBoundsPen?.Dispose();
                Font?.Dispose();
            }
        }

        /// <summary>
        /// Draws the shape.  Scale is the number of pixels per data unit; coordScale is the scaling already applied by the
        /// canvas transform (so lengths in pixels are divided by it)
        /// </summary>
        public virtual void Draw(Canvas gr, float scale, float coordScale, StaticView view, InvalidationBuffer buffer, int fillAlpha = 255, int edgeAlpha = 255)
        {
            using (DrawResources resources = new DrawResources(gr, scale, coordScale, view, buffer, fillAlpha, edgeAlpha, false))
            {
                if (buffer == InvalidationBuffer.ExcludedArea)
                {
                    // Only the area of the shape, in white (see Page.DrawPermittedAreaShapes)
                    resources.MainBrush = gr.CreateFill(Color.White);
                    InternalDraw(gr, resources);
                    return;
                }
                PrepareDraw(resources);
                if (PrepareShadow(resources))
                {
                    gr.TranslateTransform(GraphicsUtilities.SHADOWXOFFSET, GraphicsUtilities.SHADOWXOFFSET);
                    InternalDraw(gr, resources);
                    gr.EndTransform();
                    PrepareDraw(resources);
                }
                InternalDraw(gr, resources);
                DrawLabel(gr, resources);
                ReleaseDraw();
            }
        }

        /// <summary>Draws the highlight shown around the selected shape (or just the one part of it given)</summary>
        public virtual void DrawHighlight(Canvas gr, float scale, float coordScale, Target singleElement)
        {
            using (DrawResources resources = new DrawResources(gr, scale, coordScale, null, InvalidationBuffer.Selection, 255, 255, true))
            {
                PrepareHighlight(resources);
                if (resources.MainPen == null && resources.MainBrush == null)
                    return;
                InternalDraw(gr, resources);
                ReleaseDraw();
            }
        }

        /// <summary>Sets up the resources (pens etc.) for drawing the shape</summary>
        protected virtual void PrepareDraw(DrawResources resources)
        { }

        /// <summary>Sets up the resources for drawing the highlight</summary>
        protected virtual void PrepareHighlight(DrawResources resources)
        {
            resources.MainPen = resources.Graphics.CreateStroke(CurrentHighlightColour, GraphicsUtilities.HIGHLIGHTEXTRAWIDTH / resources.CoordScale);
        }

        /// <summary>Sets up the resources for drawing the shadow of a shape being moved; false if no shadow is drawn</summary>
        protected virtual bool PrepareShadow(DrawResources resources) => false;

        protected virtual void InternalDraw(Canvas gr, DrawResources resources)
        { }

        /// <summary>Releases anything allocated in PrepareDraw which is not in the resources</summary>
        protected virtual void ReleaseDraw()
        { }

        /// <summary>Sets the main pen from the line style</summary>
        protected void DefaultPrepareLineDraw(DrawResources resources, LineStyleC lineStyle)
        {
            if (lineStyle == null || lineStyle.Colour.A == 0 || lineStyle.Width <= 0)
                return;
            resources.MainPen = resources.Graphics.CreateStroke(lineStyle.Colour, lineStyle.Width, resources.EdgeAlpha);
            if (lineStyle.Pattern != System.Drawing.Drawing2D.DashStyle.Solid)
                resources.MainPen.DashStyle = lineStyle.Pattern;
        }

        /// <summary>Sets the text brush from the text style (if the shape has one)</summary>
        protected void DefaultPrepareDrawForText(DrawResources resources)
        {
            TextStyleC style = StyleObjectForParameter(Parameters.TextColour) as TextStyleC;
            resources.TextBrush = resources.Graphics.CreateFill(Color.FromArgb(resources.EdgeAlpha * (style?.Colour.A ?? 255) / 255, style?.Colour ?? Color.Black));
        }
        #endregion

        #region Data
        public override void Load(DataReader reader)
        {
            base.Load(reader);
            m_Protect = (ProtectOptions)reader.ReadInt32();
            int links = reader.ReadInt32();
            if (links > 0)
            {
                m_Links = new List<Link>();
                for (int i = 0; i < links; i++)
                    m_Links.Add(new Link(null, reader.ReadInt32()) { ID = reader.ReadGuid() });
            }
            LoadText(reader);
            Status = StatusValues.Complete;
        }

        public override void Save(DataWriter writer)
        {
            base.Save(writer);
            writer.Write((int)m_Protect);
            writer.Write(m_Links?.Count ?? 0);
            if (m_Links != null)
                foreach (Link link in m_Links)
                {
                    writer.Write(link.Index);
                    writer.Write(link.Shape?.ID ?? link.ID);
                }
            SaveText(writer);
        }

        public override void CopyFrom(Datum other, CopyDepth depth, Mapping mapID)
        {
            base.CopyFrom(other, depth, mapID);
            Shape shape = (Shape)other;
            m_Protect = shape.m_Protect;
            m_Bounds = shape.m_Bounds;
            if (shape.Status != StatusValues.Unused && Status == StatusValues.Unused)
                Status = shape.Status == StatusValues.Moved ? StatusValues.Complete : shape.Status;
            m_Links = shape.m_Links?.Select(link => new Link(link.Shape, link.Index)).ToList();
            if (depth >= CopyDepth.Text)
                CopyTextFrom(shape);
        }

        public override void UpdateReferencesObjectsCreated(Document document, DataReader reader)
        {
            base.UpdateReferencesObjectsCreated(document, reader);
            if (m_Links != null)
                foreach (Link link in m_Links)
                    if (link.Shape == null && !link.ID.Equals(Guid.Empty))
                        link.Shape = document.FindShape(link.ID);
        }

        public override void UpdateReferencesIDsChanged(Mapping mapID, Document document)
        {
            base.UpdateReferencesIDsChanged(mapID, document);
            if (m_Links != null)
                foreach (Link link in m_Links)
                    if (link.Shape != null && mapID.ContainsKey(link.Shape.ID))
                        link.Shape = (Shape)mapID[link.Shape.ID];
        }
        #endregion

        #region Disposal
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        { }
        #endregion
    }
}
