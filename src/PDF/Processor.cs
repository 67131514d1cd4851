/*
 * Interprets a content stream in two passes. ParseStream turns the bytes into a list of
 * GfxOperations, collecting operands until an operator token arrives. ExecuteAll then replays that
 * list, dispatching each operation by its operator group. The handlers keep a graphics state with
 * a q/Q stack, a path that is built figure by figure and committed only when it is painted or
 * abandoned, the text and line matrices, and an optional-content visibility flag. Forms and
 * transparency groups run in child processors linked through m_Outer, which share the root's image
 * cache and copy its cancellation token. Content must be parsed before Execute is called.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Linq;
using System.Threading;
using Splash.PDF.Fonts;
using Splash.PDF.Graphics;
using GraphicsState = Splash.PDF.Graphics.GraphicsState;
using Codes = Splash.PDF.Graphics.GfxOperator.Codes;

namespace Splash.PDF
{
    /// <summary>
    /// Interprets a PDF content stream (of a page, form, pattern or glyph): parses it into operations, then executes them,
    /// keeping the graphics state, the path under construction and the text position.  What is drawn is handed to the
    /// derived class through PaintPath, ShowString, RenderImage and the other abstract members
    /// </summary>
    public abstract class Processor : IDisposable
    {
        /// <summary>
        /// The level of the content stream that the operations have reached
        /// </summary>
        public enum CommandStates
        {
            /// <summary>
            /// Outside any path or text object; ResetPath and ET return to this state.
            /// </summary>
            Page,
            /// <summary>
            /// Set by every path construction operator except n, which resets the path and returns
            /// to Page.
            /// </summary>
            Path,
            /// <summary>
            /// Set by BT and left again at ET.
            /// </summary>
            Text
        }

        /// <summary>Millimetres per PDF point</summary>
        private const float MMPERPOINT = 0.35277778f;

        /// <summary>The processor of the page, which owns the shared resources such as the image cache</summary>
        public Processor Root { get; }

        /// <summary>The bounding box of the content, in its own coordinates</summary>
        public RectangleF BoundingBox { get; }

        /// <summary>Maps content coordinates to output as given when the processor was created</summary>
        protected Matrix RenderOutputMatrix { get; }
        /// <summary>
        /// The bounding box passed through RenderOutputMatrix, that is, the box covering the
        /// content in output units.
        /// </summary>
        protected RectangleF RenderOutputBox { get; }

        /// <summary>Maps content coordinates to the output actually drawn (adjusted by derived classes, e.g. for a bitmap's origin)</summary>
        protected Matrix GraphicsOutputMatrix { get; }
        /// <summary>
        /// Settable so derived classes can narrow it; DoShading fills this area when a shading
        /// gives no bounds of its own.
        /// </summary>
        protected RectangleF GraphicsOutputBox { get; set; }

        /// <summary>
        /// Replaced wholesale by Q and when a sub-processor is set up, so code should not keep a
        /// reference to it across operations.
        /// </summary>
        public GraphicsState CurrentState { get; set; }
        /// <summary>
        /// Taken from the outer processor unless the content supplies its own; every lookup guards
        /// with ?. because it can be null.
        /// </summary>
        public ResourceDictionary Resources { get; set; }

        /// <summary>
        /// q pushes a clone, so later changes to CurrentState leave the saved copy untouched.
        /// </summary>
        protected readonly Stack<GraphicsState> StateStack = new Stack<GraphicsState>();
        protected CommandStates CommandState = CommandStates.Page;
        /// <summary>
        /// Null until the first text operator, which creates it together with TextLineMatrix.
        /// </summary>
        protected Matrix TextMatrix;
        protected Matrix TextLineMatrix;

        /// <summary>The parsed content stream</summary>
        protected List<GfxOperation> Operations = new List<GfxOperation>();

        /// <summary>
        /// Copied from the outer processor at construction and replaced by Execute; it is checked
        /// before each operation.
        /// </summary>
        protected CancellationToken m_Cancellation;

        /// <summary>False within marked content which optional content hides</summary>
        protected bool m_ContentVisible = true;
        /// <summary>
        /// BMC and BDC save the visibility here so that EMC restores the enclosing value. Content
        /// nested inside hidden content stays hidden, because the value saved for it is already
        /// false.
        /// </summary>
        private readonly Stack<bool> m_VisibilityStack = new Stack<bool>();

        /// <summary>Glyph outlines of text shown with a clipping mode, applied as a clip at the end of the text object</summary>
        protected GraphicsPath m_PartialTextClip;

        /// <summary>The current point, and the points of the figure under construction (its first point starts it)</summary>
        protected PointF m_CurrentPosition;
        /// <summary>
        /// Holds only the figure in progress; Endfigure moves finished figures into m_GraphicsPath.
        /// </summary>
        protected List<PointF> m_Path = new List<PointF>();
        /// <summary>
        /// Kept parallel to m_Path: each entry is the PathPointType of the point at the same index.
        /// </summary>
        private readonly List<byte> m_PathTypes = new List<byte>();
        /// <summary>Completed figures of the path under construction</summary>
        private GraphicsPath m_GraphicsPath = new GraphicsPath();
        /// <summary>The rectangle, if the path is so far a single re</summary>
        private RectangleF m_PathRectangle;
        /// <summary>
        /// Set by W or W*, and consumed by the next painting operator or by n.
        /// </summary>
        private bool m_PendingClip;
        /// <summary>
        /// A second W or W* before the path is painted overrides the mode chosen by the first.
        /// </summary>
        private FillMode m_ClipFillMode;

        /// <summary>Images already decoded, kept by the root processor</summary>
        protected Dictionary<ImageObject, Bitmap> ImageCache;

        /// <summary>
        /// The chain of enclosing processors, walked by DoFormOperation to detect a form that draws
        /// itself.
        /// </summary>
        private readonly Processor m_Outer;
        /// <summary>The form this processor executes, if any</summary>
        private FormObject m_Form;

        protected Processor(Matrix outputMatrix, RectangleF bbox, Processor outer = null)
        {
            m_Outer = outer;
            // A processor with no outer processor is its own root; children inherit the outermost
            // one.
            Root = outer?.Root ?? this;
            BoundingBox = bbox;
            // Within another processor (a form, glyph or mask), the output matrix is relative to the other's current coordinates
            Matrix output = outputMatrix.Clone();
            // Appending applies the given matrix first and the outer CTM second. For example, if
            // the outer CTM scales by 2, a form matrix that translates by (10, 0) places the
            // form's origin at x = 20 in the output.
            if (outer?.CurrentState != null)
                output.Multiply(outer.CurrentState.CTMWithoutPreScale, MatrixOrder.Append);
            RenderOutputMatrix = output;
            // A separate copy, so that a derived class adjusting GraphicsOutputMatrix does not
            // change RenderOutputMatrix.
            GraphicsOutputMatrix = output.Clone();
            RenderOutputBox = output.TransformRectangle(bbox);
            GraphicsOutputBox = RenderOutputBox;
            Resources = outer?.Resources;
            m_Cancellation = outer?.m_Cancellation ?? CancellationToken.None;
            // Only a processor made without an outer one creates a cache; children reach it
            // through Root.ImageCache.
            if (outer == null)
                ImageCache = new Dictionary<ImageObject, Bitmap>();
            CurrentState = new GraphicsState();
            // Content coordinates initially map straight to the output actually drawn.
            CurrentState.SetCTM(GraphicsOutputMatrix);
        }

        /// <summary>
        /// The matrix from a PDF page to millimetres (y downwards), placed on the Splash page if one is given
        /// </summary>
        protected static Matrix MatrixForConstructorMMOutput(Page pdfPage, Splash.Page splashPage = null)
        {
            // Scale prepends by default, so points are first converted to millimetres with y
            // negated, and then pass through the page's rotation matrix.
            Matrix matrix = pdfPage.GetRotationMatrix();
            // For example, 72 points × 0.35277778 gives about 25.4 mm.
            matrix.Scale(MMPERPOINT, -MMPERPOINT);
            if (splashPage != null)
            {
                RectangleF output = matrix.TransformRectangle(pdfPage.BoundingBox);
                // Appended, so this shift happens last, in millimetres: it moves the top-left
                // corner of the transformed page box onto the top-left corner of the Splash page's
                // bounds.
                matrix.Translate(splashPage.Bounds.X - output.X, splashPage.Bounds.Y - output.Y, MatrixOrder.Append);
            }
            return matrix;
        }

        #region Parsing
        /// <summary>
        /// Reads the content, if any, and its resources
        /// </summary>
        protected internal virtual void InitialiseFromPDF(IGraphicsStreamContainer PDF)
        {
            // If the content has no resources of its own, it keeps those inherited from the outer
            // processor.
            Resources = PDF.Resources ?? Resources;
            ParseStream(PDF.GetByteContents());
        }

        /// <summary>
        /// Parses a content stream, adding its operations to Operations
        /// </summary>
        protected void ParseStream(byte[] data)
        {
            // Recreated if a derived class has cleared it; otherwise a second stream's operations
            // are appended after the first's.
            if (Operations == null)
                Operations = new List<GfxOperation>();
            // With no data, the existing operations are left as they are.
            if (data == null)
                return;
            var parameters = new List<Element>();
            using (var reader = new Reader(data))
            {
                while (!reader.EOF())
                {
                    Element element = reader.ReadNext(false, false);
                    if (element == null || element is PDFComment)
                        continue;
                    // Anything other than a token is an operand, kept until the next operator
                    // token.
                    if (!(element is PDFToken token))
                    {
                        parameters.Add(element);
                        continue;
                    }
                    // BI is followed by raw image bytes that cannot be tokenised, so
                    // ReadInlineImage consumes everything through EI before parsing resumes.
                    if (token.Content == "BI")
                        AddOperation(GfxOperator.Operators["BI"], new Element[] { ReadInlineImage(reader) });
                    else if (GfxOperator.Exists(token.Content))
                    {
                        GfxOperator op = GfxOperator.Operators[token.Content];
                        // With too few operands, the operator is reported and dropped. With too
                        // many, only the last MaximumParameters are kept: with a maximum of 2 and
                        // operands a b c d, the operation gets c d.
                        if (parameters.Count < op.MinimumParameters)
                            Globals.NonFatalOperationalError($"PDF operator {op.Command} has {parameters.Count} parameters, needs {op.MinimumParameters}", true);
                        else
                            AddOperation(op, parameters.Skip(Math.Max(0, parameters.Count - op.MaximumParameters)).ToArray());
                    }
                    // Cleared after every operator, known or not, so operands never carry over; an
                    // unknown operator simply discards its operands.
                    parameters.Clear();
                }
            }
        }

        private void AddOperation(GfxOperator op, Element[] parameters)
        {
            // Number records the operation's position in the list at the moment it is added.
            Operations.Add(new GfxOperation(op, parameters) { Number = Operations.Count });
        }

        /// <summary>
        /// Reads an inline image, BI has been read: the abbreviated dictionary to ID, then the data to EI
        /// </summary>
        private ImageObject ReadInlineImage(Reader reader)
        {
            var contents = new Dictionary<string, Element>();
            while (true)
            {
                Element key = reader.ReadNext(false, false);
                // ID ends the dictionary; any key that is not a name throws, and the exception
                // ends parsing of the whole stream.
                if (key is PDFToken token && token.Content == "ID")
                    break;
                if (!(key is PDFName name))
                    throw new Reader.ReaderException("Inline image: expected a key or ID");
                // Abbreviated keys are expanded to their full names; if a key is repeated, the
                // later value wins.
                contents[InlineImageKey(name.Content)] = reader.ReadNext(false, false);
            }
            // The raw bytes up to EI, taken as they stand.
            byte[] data = reader.ReadInlineImageData(false);
            // Marks the dictionary as an image; the result of CreateStream is then cast to
            // ImageObject.
            contents["Subtype"] = new PDFName("Image");
            // The colour space may be named in the resources
            if (contents.TryGetValue("ColorSpace", out Element space) && space is PDFName spaceName
                && Resources?.LookUpResourceName(ResourceDictionary.LookupTypes.ColorSpace, spaceName.Content) is Element named)
                contents["ColorSpace"] = named;
            // The content reader serves as the source of the image stream.
            return (ImageObject)PDFStream.CreateStream(new PDFDictionary(reader, contents), data, reader);
        }

        private static string InlineImageKey(string key)
        {
            // Any key not listed, whether already a full name or some other abbreviation, passes
            // through unchanged.
            switch (key)
            {
                case "BPC": return "BitsPerComponent";
                case "CS": return "ColorSpace";
                case "D": return "Decode";
                case "DP": return "DecodeParms";
                case "F": return "Filter";
                case "H": return "Height";
                case "IM": return "ImageMask";
                case "I": return "Interpolate";
                case "W": return "Width";
                default: return key;
            }
        }
        #endregion

        #region Execution
        /// <summary>
        /// Executes all the operations and returns the output
        /// </summary>
        public virtual object Execute(CancellationToken cancel)
        {
            // Stored so that ExecuteAll, and any sub-processor created during execution, which
            // copies it at construction, observe this token.
            m_Cancellation = cancel;
            ExecuteAll();
            return FinaliseOutput();
        }

        /// <summary>
        /// Executes all the operations parsed; an operation which fails is reported and skipped
        /// </summary>
        protected virtual void ExecuteAll()
        {
            if (Operations == null)
                return;
            foreach (GfxOperation op in Operations)
            {
                // Checked between operations, so a cancellation never interrupts an operation
                // halfway.
                m_Cancellation.ThrowIfCancellationRequested();
                try
                {
                    ExecuteOperation(op);
                }
                catch (Exception ex) when (!(ex is OperationCanceledException))
                {
                    // The filter lets cancellation propagate. Any other failure is reported, and
                    // execution continues with the next operation, keeping whatever state the
                    // failed operation had already changed.
                    Globals.NonFatalOperationalError("PDF operation " + op + " failed: " + ex.Message, true);
                }
            }
        }

        public virtual void ExecuteOperation(GfxOperation op)
        {
            // A group with no case here does nothing.
            switch (op.Operator.Group)
            {
                case GfxOperator.Groups.State:
                    ExecuteStateOperation(op);
                    break;
                case GfxOperator.Groups.Path:
                    ExecutePathOperation(op);
                    break;
                case GfxOperator.Groups.PathPaint:
                    ExecutePathPaintOperation(op);
                    break;
                case GfxOperator.Groups.PathClip:
                    ExecuteClipOperation(op);
                    break;
                case GfxOperator.Groups.Colour:
                    ExecuteColourOperation(op);
                    break;
                case GfxOperator.Groups.TextState:
                    ExecuteTextStateOperation(op);
                    break;
                case GfxOperator.Groups.Text:
                    ExecuteTextOperation(op);
                    break;
                case GfxOperator.Groups.Object:
                    ExecuteObjectOperation(op);
                    break;
                case GfxOperator.Groups.Other:
                    ExecuteMarkedContentOperation(op);
                    break;
                // Operations in the Splash group are expected to be GroupOperation objects that
                // run themselves against this processor.
                case GfxOperator.Groups.Splash:
                    ((GroupOperation)op).ExecuteOn(this);
                    break;
                    // d0 and d1 only matter to the Type 3 renderer
            }
        }

        private static Matrix MatrixFromParameters(GfxOperation op)
        {
            // The operands a b c d e f map to the Matrix constructor in the same order.
            return new Matrix(op.GetFloatParameter(0), op.GetFloatParameter(1), op.GetFloatParameter(2), op.GetFloatParameter(3), op.GetFloatParameter(4), op.GetFloatParameter(5));
        }

        private static PointF PointFromParameters(GfxOperation op, int index)
        {
            // Reads the operand pair index and index + 1 as x and y; c passes indices 0, 2 and 4
            // for its three points.
            return new PointF(op.GetFloatParameter(index), op.GetFloatParameter(index + 1));
        }

        protected virtual void ExecuteStateOperation(GfxOperation op)
        {
            switch (op.Operator.Code)
            {
                case Codes.q_PushState:
                    // The state is pushed as a clone, so later changes to CurrentState do not
                    // alter the saved copy.
                    StateStack.Push(CurrentState.Clone());
                    break;
                case Codes.Q_PullState:
                    // An unmatched Q is ignored instead of throwing.
                    if (StateStack.Count > 0)
                        CurrentState = StateStack.Pop();
                    break;
                case Codes.cm_AppendCTM:
                    CurrentState.AdjustCTM(MatrixFromParameters(op));
                    break;
                case Codes.w_LineWidth:
                    // Clamped, so a negative width becomes 0 and an excessive one becomes
                    // MAXLINEWIDTH.
                    CurrentState.LineWidth = op.GetFloatParameter(0).LimitTo(0, GraphicsState.MAXLINEWIDTH);
                    break;
                case Codes.J_LineCap:
                    // Truncated to an integer, then clamped to 0 to 2, so 3 becomes 2 and 1.9
                    // becomes 1; line join below follows the same rule.
                    CurrentState.LineCap = ((int)op.GetFloatParameter(0)).LimitTo(0, 2);
                    break;
                case Codes.j_LineJoin:
                    CurrentState.LineJoin = ((int)op.GetFloatParameter(0)).LimitTo(0, 2);
                    break;
                case Codes.M_MitreLimit:
                    CurrentState.MitreLimit = op.GetFloatParameter(0).LimitTo(0, GraphicsState.MAXMITRELIMIT);
                    break;
                case Codes.d_DashPattern:
                    float[] pattern = ((PDFArray)op.Parameters[0].Actualise()).ToFloatArray();
                    // An empty array means a solid line and is stored as null.
                    CurrentState.DashPattern = pattern.Length == 0 ? null : pattern;
                    CurrentState.DashStartPhase = op.GetFloatParameter(1);
                    break;
                case Codes.ri_Intent:
                    CurrentState.RenderingIntent = GraphicsState.IntentFromName((PDFName)op.Parameters[0]);
                    break;
                case Codes.i_Flatness:
                    // The flatness operand is accepted and has no effect.
                    break;
                case Codes.gs_StateDictionary:
                    // The name is resolved in the ExtGState resources, and the result is created
                    // as an ExtGState through the type code.
                    ExtGState state = Resources?.LookUpResourceName(ResourceDictionary.LookupTypes.ExtGState, op.GetNameParameter(0))?.Actualise<ExtGState>("ExtGState");
                    if (state == null)
                    {
                        Globals.NonFatalOperationalError("ExtGState not found: " + op.GetNameParameter(0), true);
                        break;
                    }
                    state.ApplyToState(CurrentState);
                    // The soft mask is prepared as soon as any gs leaves one in the state, before
                    // anything is drawn with it.
                    if (CurrentState.SoftMask != null)
                        EnsureSoftMaskPrepared();
                    break;
            }
            // Reached by every state operator, including i and a gs whose dictionary was not
            // found.
            CurrentState.SetChanged();
        }
        #endregion

        #region Paths
        protected virtual void ExecutePathOperation(GfxOperation op)
        {
            switch (op.Operator.Code)
            {
                case Codes.m_StartFigure:
                    // m closes nothing: it ends the figure in progress unclosed. A bare m followed
                    // by another m leaves one point, which Endfigure drops.
                    Endfigure(false);
                    m_CurrentPosition = PointFromParameters(op, 0);
                    AddPathPoint(m_CurrentPosition, PathPointType.Start);
                    break;
                case Codes.l_Line:
                    // After h, or at the very start, l begins a new figure at the current point.
                    StartFigureIfNeeded();
                    m_CurrentPosition = PointFromParameters(op, 0);
                    AddPathPoint(m_CurrentPosition, PathPointType.Line);
                    break;
                case Codes.c_CubicBezier:
                    CurveTo(PointFromParameters(op, 0), PointFromParameters(op, 2), PointFromParameters(op, 4));
                    break;
                case Codes.v_BezierUseStartAsControl:
                    // v takes the current point as the first control point.
                    CurveTo(m_CurrentPosition, PointFromParameters(op, 0), PointFromParameters(op, 2));
                    break;
                case Codes.y_BezierUseEndAsControl:
                    PointF end = PointFromParameters(op, 2);
                    // y uses the end point as the second control point.
                    CurveTo(PointFromParameters(op, 0), end, end);
                    break;
                case Codes.h_CloseFigure:
                    Endfigure(true);
                    break;
                case Codes.re_Rectangle:
                    // Any figure in progress is ended first, so the rectangle is always a figure
                    // of its own.
                    Endfigure(false);
                    var rectangle = new RectangleF(op.GetFloatParameter(0), op.GetFloatParameter(1), op.GetFloatParameter(2), op.GetFloatParameter(3));
                    // Captured before the rectangle's own points are added: it is true only when
                    // no earlier figure has been completed.
                    bool only = m_GraphicsPath.PointCount == 0;
                    m_CurrentPosition = rectangle.Location;
                    AddPathPoint(rectangle.Location, PathPointType.Start);
                    AddPathPoint(new PointF(rectangle.Right, rectangle.Top), PathPointType.Line);
                    AddPathPoint(new PointF(rectangle.Right, rectangle.Bottom), PathPointType.Line);
                    AddPathPoint(new PointF(rectangle.Left, rectangle.Bottom), PathPointType.Line);
                    Endfigure(true);
                    // Set after the closing Endfigure, which had just cleared it. For example, re
                    // 10 10 -5 20 is stored as x 5 to 10, y 10 to 30. A later figure of two or
                    // more points clears it again.
                    m_PathRectangle = only ? RectangleF.FromLTRB(Math.Min(rectangle.Left, rectangle.Right), Math.Min(rectangle.Top, rectangle.Bottom),
                        Math.Max(rectangle.Left, rectangle.Right), Math.Max(rectangle.Top, rectangle.Bottom)) : RectangleF.Empty;
                    break;
                case Codes.n_AbandonPath:
                    // n paints nothing, but a pending W still takes effect on a copy of the path.
                    // The early return skips setting the Path state, since ResetPath has already
                    // returned to Page.
                    Endfigure(false);
                    ApplyPendingClip(m_PendingClip ? (GraphicsPath)m_GraphicsPath.Clone() : null);
                    ResetPath();
                    return;
            }
            // Every path construction operator, except n, marks the processor as inside a path.
            CommandState = CommandStates.Path;
        }

        private void AddPathPoint(PointF point, PathPointType type)
        {
            m_Path.Add(point);
            m_PathTypes.Add((byte)type);
        }

        private void StartFigureIfNeeded()
        {
            // After h the next segment starts a new figure at the current point
            if (m_Path.Count == 0)
                AddPathPoint(m_CurrentPosition, PathPointType.Start);
        }

        private void CurveTo(PointF control1, PointF control2, PointF end)
        {
            // Starts a figure at the current point if none is in progress, as after h or at the
            // start.
            StartFigureIfNeeded();
            AddPathPoint(control1, PathPointType.Bezier);
            AddPathPoint(control2, PathPointType.Bezier);
            AddPathPoint(end, PathPointType.Bezier);
            m_CurrentPosition = end;
        }

        /// <summary>
        /// Ends the figure under construction, adding it to the path
        /// </summary>
        protected virtual void Endfigure(bool close)
        {
            // A figure of a single point, from a bare m, is discarded rather than added.
            if (m_Path.Count > 1)
            {
                byte[] types = m_PathTypes.ToArray();
                // The CloseSubpath flag is combined into the type of the last point, which keeps
                // its own type.
                if (close)
                    types[types.Length - 1] |= (byte)PathPointType.CloseSubpath;
                // AddPath copies the points, so the temporary figure can be disposed; passing
                // false keeps the figure separate from the previous one.
                using (var figure = new GraphicsPath(m_Path.ToArray(), types))
                    m_GraphicsPath.AddPath(figure, false);
                // Any real figure clears the rectangle; re sets it again after its own Endfigure.
                m_PathRectangle = RectangleF.Empty;
            }
            // Closing moves the current point back to the figure's first point.
            if (close && m_Path.Count > 0)
                m_CurrentPosition = m_Path[0];
            m_Path.Clear();
            m_PathTypes.Clear();
        }

        /// <summary>
        /// Discards the path under construction
        /// </summary>
        protected void ResetPath()
        {
            m_Path.Clear();
            m_PathTypes.Clear();
            // The old path holds native GDI+ resources, so it is disposed rather than dropped.
            m_GraphicsPath.Dispose();
            m_GraphicsPath = new GraphicsPath();
            m_PathRectangle = RectangleF.Empty;
            // A pending clip that was not consumed is discarded along with the path.
            m_PendingClip = false;
            if (CommandState == CommandStates.Path)
                CommandState = CommandStates.Page;
        }

        protected virtual void ExecutePathPaintOperation(GfxOperation op)
        {
            bool close = false, fill = false, stroke = false;
            // Winding is the nonzero rule; the starred operators switch to Alternate, the even-odd
            // rule.
            FillMode mode = FillMode.Winding;
            switch (op.Operator.Code)
            {
                case Codes.S_Stroke:
                    stroke = true;
                    break;
                case Codes.s_CloseStroke:
                    close = stroke = true;
                    break;
                case Codes.f_Fill:
                    fill = true;
                    break;
                case Codes.fstar_FillEvenOdd:
                    fill = true;
                    mode = FillMode.Alternate;
                    break;
                case Codes.B_FillStroke:
                    fill = stroke = true;
                    break;
                case Codes.Bstar_FillStrokeEvenOdd:
                    fill = stroke = true;
                    mode = FillMode.Alternate;
                    break;
                case Codes.b_CloseFillStroke:
                    close = fill = stroke = true;
                    break;
                case Codes.bstar_CloseFillStrokeEvenOdd:
                    close = fill = stroke = true;
                    mode = FillMode.Alternate;
                    break;
            }
            // s, b and b* close the last figure here, before it is painted.
            Endfigure(close);
            // The painting may alter the path, but a pending clip uses it as it was
            GraphicsPath clip = m_PendingClip ? (GraphicsPath)m_GraphicsPath.Clone() : null;
            // Hidden content and empty paths skip painting, but the clip is still applied and the
            // path is still reset.
            if (m_ContentVisible && m_GraphicsPath.PointCount > 0)
            {
                // The fill rule is set on the path itself, so PaintPath reads it from the path.
                m_GraphicsPath.FillMode = mode;
                PaintPath(m_GraphicsPath, fill, stroke);
            }
            // The clip is applied after painting, so the path's own painting is not clipped by it.
            ApplyPendingClip(clip);
            ResetPath();
        }

        protected virtual void ExecuteClipOperation(GfxOperation op)
        {
            // The clip takes effect once the path is painted or abandoned
            m_PendingClip = true;
            // W selects the nonzero rule and W* the even-odd rule.
            m_ClipFillMode = op.Operator.Code == Codes.Wstar_ClipEvenOdd ? FillMode.Alternate : FillMode.Winding;
        }

        private void ApplyPendingClip(GraphicsPath clip)
        {
            if (clip == null)
                return;
            clip.FillMode = m_ClipFillMode;
            // When the path is a single rectangle, its normalised bounds are passed along with the
            // path.
            if (!m_PathRectangle.IsEmpty)
                CurrentState.ClipTo(clip, m_PathRectangle);
            else
                CurrentState.ClipTo(clip);
        }
        #endregion

        #region Colour
        protected virtual void ExecuteColourOperation(GfxOperation op)
        {
            bool stroke = false;
            switch (op.Operator.Code)
            {
                case Codes.CS_ColourSpaceStroke:
                case Codes.cs_ColourSpaceFill:
                    {
                        // cs and CS share one handler; the operator code decides whether the
                        // stroke or the fill side changes.
                        stroke = op.Operator.Code == Codes.CS_ColourSpaceStroke;
                        ColourSpace space = FindColourSpace(op.Parameters[0]);
                        CurrentState.SetColourSpace(space, stroke);
                        // A space with a default colour resets the colour; otherwise the previous
                        // colour is kept.
                        if (space.DefaultColour != null)
                            CurrentState.SetColour(space.DefaultColour, stroke);
                        break;
                    }
                case Codes.SC_ColourStroke:
                case Codes.SCN_ColourExStroke:
                case Codes.sc_ColourFill:
                case Codes.scn_ColourExFill:
                    {
                        stroke = op.Operator.Code == Codes.SC_ColourStroke || op.Operator.Code == Codes.SCN_ColourExStroke;
                        ColourSpace space = stroke ? CurrentState.StrokeColourSpace : CurrentState.FillColourSpace;
                        if (space is ColourSpace.PatternSpace patternSpace)
                        {
                            // Only the last operand, the pattern's name, is used for a Pattern
                            // space.
                            string name = op.GetNameParameter(op.Parameters.Length - 1);
                            var pattern = Resources?.LookUpResourceName(ResourceDictionary.LookupTypes.Pattern, name)?.Actualise() as PDFDictionary;
                            if (pattern == null)
                                Globals.NonFatalOperationalError("Pattern not found: " + name, true);
                            else
                                CurrentState.SetColour(patternSpace.CreateColour(pattern, this), stroke);
                        }
                        else
                            CurrentState.SetColour(space.CreateColour(op.Parameters.Select(p => p.ReadNumber()).ToArray()), stroke);
                        break;
                    }
                case Codes.G_GrayStroke:
                case Codes.RG_RGBStroke:
                case Codes.K_CMYKStroke:
                case Codes.g_GrayFill:
                case Codes.rg_RGBFill:
                case Codes.k_CMYKFill:
                    {
                        stroke = op.Operator.Code == Codes.G_GrayStroke || op.Operator.Code == Codes.RG_RGBStroke || op.Operator.Code == Codes.K_CMYKStroke;
                        // The space is chosen from the number of operands (1 for G and g, 3 for RG
                        // and rg, 4 for K and k) rather than from the operator code.
                        ColourSpace space = ColourSpace.GetDefaultForNComponents(op.Parameters.Length);
                        CurrentState.SetColourSpace(space, stroke);
                        CurrentState.SetColour(space.CreateColour(op.Parameters.Select(p => p.ReadNumber()).ToArray()), stroke);
                        break;
                    }
            }
        }

        /// <summary>
        /// The colour space of a CS/cs operand: a device space or Pattern, else one named in the resources
        /// </summary>
        private ColourSpace FindColourSpace(Element definition)
        {
            // The device names and Pattern skip the resource lookup, even if the resources define
            // a space with the same name.
            if (definition is PDFName name)
            {
                switch (name.Content)
                {
                    case "DeviceRGB":
                    case "DeviceGray":
                    case "DeviceCMYK":
                    case "Pattern":
                        break;
                    default:
                        Element named = Resources?.LookUpResourceName(ResourceDictionary.LookupTypes.ColorSpace, name.Content);
                        // A name missing from the resources falls through to GetColourSpace with
                        // the name element itself.
                        if (named != null)
                            return ColourSpace.GetColourSpace(named);
                        break;
                }
            }
            return ColourSpace.GetColourSpace(definition);
        }

        /// <summary>
        /// The colour of a tiling pattern; this processor draws no tiles
        /// </summary>
        public virtual PDFColour GetTileColour(ColourSpace space, PDFDictionary pattern)
        {
            // A colour that is not rendered, given because this base class draws no tiles.
            return new ColourSpace.NonRenderDummyColour(space);
        }
        #endregion

        #region Text
        protected virtual void ExecuteTextStateOperation(GfxOperation op)
        {
            switch (op.Operator.Code)
            {
                case Codes.Tc_CharSpace:
                    CurrentState.CharacterSpacing = op.GetFloatParameter(0);
                    break;
                case Codes.Tw_WordSpace:
                    CurrentState.WordSpacing = op.GetFloatParameter(0);
                    break;
                case Codes.Tz_HorizontalScale:
                    // Stored as a percentage where 100 is normal width; the TJ adjustment divides
                    // by 100.
                    CurrentState.HorizontalScaling = op.GetFloatParameter(0);
                    break;
                case Codes.TL_Leading:
                    CurrentState.Leading = op.GetFloatParameter(0);
                    break;
                case Codes.Tf_Font:
                    string name = op.GetNameParameter(0);
                    var font = Resources?.LookUpResourceName(ResourceDictionary.LookupTypes.Font, name)?.Actualise() as PDFFont;
                    if (font == null)
                    {
                        Globals.NonFatalOperationalError("Font not found: " + name, true);
                        break;
                    }
                    // The resource name is recorded and Prepare is called each time Tf selects the
                    // font, not only the first time.
                    font.ResourceName = name;
                    font.Prepare();
                    CurrentState.SetFont(font, op.GetFloatParameter(1));
                    break;
                case Codes.Tr_Render:
                    // Cast straight to the enum with no range check.
                    CurrentState.TextRenderingMode = (GraphicsState.TextRenderingModes)(int)op.GetFloatParameter(0);
                    break;
                case Codes.Ts_Rise:
                    CurrentState.TextRise = op.GetFloatParameter(0);
                    break;
            }
            CurrentState.SetChanged();
        }

        protected virtual void ExecuteTextOperation(GfxOperation op)
        {
            // Text operators outside BT still get identity matrices, so content that omits BT can
            // be shown. An ET on its own creates none.
            if (TextMatrix == null && op.Operator.Code != Codes.ET_EndText)
            {
                TextMatrix = new Matrix();
                TextLineMatrix = new Matrix();
            }
            switch (op.Operator.Code)
            {
                case Codes.BT_BeginText:
                    // BT resets both matrices to identity.
                    TextMatrix = new Matrix();
                    TextLineMatrix = new Matrix();
                    CommandState = CommandStates.Text;
                    break;
                case Codes.ET_EndText:
                    // The outlines gathered by clipping render modes during the text object become
                    // one clip here, and are then released.
                    if (m_PartialTextClip != null)
                    {
                        CurrentState.ClipTo(m_PartialTextClip);
                        m_PartialTextClip.Dispose();
                        m_PartialTextClip = null;
                    }
                    CommandState = CommandStates.Page;
                    break;
                case Codes.Td_TextLine:
                    MoveTextLine(op.GetFloatParameter(0), op.GetFloatParameter(1));
                    break;
                case Codes.TD_TextLineSetLeading:
                    // The leading is the negative of ty, so TD 0 -14 sets a leading of 14, and
                    // each later T* moves down 14.
                    CurrentState.Leading = -op.GetFloatParameter(1);
                    MoveTextLine(op.GetFloatParameter(0), op.GetFloatParameter(1));
                    break;
                case Codes.Tm_TextMatrix:
                    TextLineMatrix = MatrixFromParameters(op);
                    // Tm replaces both matrices outright instead of multiplying them with the
                    // current ones.
                    TextMatrix = TextLineMatrix.Clone();
                    break;
                case Codes.Tstar_TextLineDefault:
                    // T* moves to the next line by (0, -leading).
                    MoveTextLine(0, -CurrentState.Leading);
                    break;
                case Codes.Tj_ShowString:
                    ShowText(op.Parameters[0]);
                    break;
                case Codes.SingleQuote_LineAndShowString:
                    MoveTextLine(0, -CurrentState.Leading);
                    ShowText(op.Parameters[0]);
                    break;
                case Codes.DoubleQuote_ShowStringWithBellsAndWhistles:
                    CurrentState.WordSpacing = op.GetFloatParameter(0);
                    CurrentState.CharacterSpacing = op.GetFloatParameter(1);
                    MoveTextLine(0, -CurrentState.Leading);
                    ShowText(op.Parameters[2]);
                    break;
                case Codes.TJ_ShowStringWithPositioning:
                    foreach (Element item in ((PDFArray)op.Parameters[0].Actualise()).Contents)
                    {
                        if (item is PDFString)
                            ShowText(item);
                        else
                        {
                            // Numbers move the text back, in thousandths of the font size
                            float adjust = -item.ReadNumber() / 1000 * CurrentState.TextFontSize * CurrentState.PreScale * CurrentState.HorizontalScaling / 100;
                            // For example, 250 with a font size of 12, PreScale 1 and Tz 100 gives
                            // an adjustment of -3. Translate prepends, so the shift is in text
                            // space.
                            TextMatrix.Translate(adjust, 0);
                        }
                    }
                    break;
            }
        }

        private void MoveTextLine(float x, float y)
        {
            // The offset is prepended, so it is in the line matrix's own space and is scaled by
            // any Tm. The text matrix then restarts at the new line.
            TextLineMatrix.Translate(x, y);
            TextMatrix = TextLineMatrix.Clone();
        }

        private void ShowText(Element text)
        {
            // Hidden text, or text with no font selected, draws nothing and does not advance the
            // text matrix.
            if (!m_ContentVisible || CurrentState.TextFont == null)
                return;
            // An operand that is not a string throws here, and ExecuteAll reports the failure.
            ShowString(((PDFString)text.Actualise()).Content);
        }
        #endregion

        #region Objects
        protected virtual void ExecuteObjectOperation(GfxOperation op)
        {
            // Inside hidden optional content, Do, sh and inline images are skipped entirely.
            if (!m_ContentVisible)
                return;
            switch (op.Operator.Code)
            {
                case Codes.Do_Object:
                    DoObjectOperation(op.GetNameParameter(0));
                    break;
                case Codes.sh_Shade:
                    DoShading(op.GetNameParameter(0));
                    break;
                case Codes.BI_InlineImage:
                    DoImageOperation((ImageObject)op.Parameters[0], null, false);
                    break;
            }
        }

        /// <summary>
        /// Draws the named XObject: an image, form or transparency group
        /// </summary>
        protected virtual void DoObjectOperation(string name)
        {
            Element found = Resources?.LookUpResourceName(ResourceDictionary.LookupTypes.XObject, name)?.Actualise();
            // Cases match in order, so any TransparencyGroup goes to DoTransparencyGroup even if
            // it would also match FormObject.
            switch (found)
            {
                case ImageObject image:
                    DoImageOperation(image, name, false);
                    break;
                case TransparencyGroup group:
                    DoTransparencyGroup(group, name);
                    break;
                case FormObject form:
                    DoFormOperation(form, name);
                    break;
                // Reached both when the name is missing and when the object is of another type.
                default:
                    Globals.NonFatalOperationalError("XObject not found or not supported: " + name, true);
                    break;
            }
        }

        protected virtual void DoImageOperation(ImageObject stream, string name, bool suppressErrors)
        {
            // Failures propagate to ExecuteAll unless suppressErrors is set, in which case the
            // image is silently skipped.
            try
            {
                bool isMask = stream.GetBoolean("ImageMask");
                Dictionary<ImageObject, Bitmap> cache = Root.ImageCache;
                // Decoded once per image object in the root's cache, so a repeated Do reuses the
                // bitmap. A null result is cached too. If the cache has been disposed, the image
                // is decoded every time.
                if (cache == null || !cache.TryGetValue(stream, out Bitmap image))
                {
                    image = stream.CreateImage(isMask);
                    cache?.Add(stream, image);
                }
                if (image == null)
                    return;
                // An image mask is painted in the current fill colour.
                if (isMask)
                    RenderStencilImage(stream, image, CurrentState.FillColour.OutputColour);
                else
                    RenderImage(stream, image);
            }
            catch (Exception) when (suppressErrors)
            {
            }
        }

        /// <summary>
        /// Attributes drawing an image mask in the colour: samples of 0 paint (1 if Decode is [1 0]) and the others are transparent
        /// </summary>
        protected ImageAttributes MakeStencilImageAttributes(ImageObject stream, Color outputColour)
        {
            // Inversion is detected from the first Decode entry being 1.
            bool inverted = stream.GetArray("Decode")?.FirstOrDefault()?.ReadNumber() == 1;
            // For example, an opaque colour with a fill alpha constant of 0.5 gives an alpha of
            // 0.5.
            float alpha = outputColour.A / 255f * CurrentState.FillAlphaConstant;
            // Output alpha is the red input times the first row's fourth value, plus the fourth
            // value of the last row. Not inverted: black (red 0) gives alpha and white (red 1)
            // gives 0. Inverted: the reverse. The last row fixes RGB to the colour.
            var matrix = new ColorMatrix(new[]
            {
                new[] { 0f, 0, 0, inverted ? alpha : -alpha, 0 },
                new[] { 0f, 0, 0, 0, 0 },
                new[] { 0f, 0, 0, 0, 0 },
                new[] { 0f, 0, 0, 0, 0 },
                new[] { outputColour.R / 255f, outputColour.G / 255f, outputColour.B / 255f, inverted ? 0 : alpha, 1 }
            });
            var attributes = new ImageAttributes();
            attributes.SetColorMatrix(matrix);
            return attributes;
        }

        /// <summary>
        /// Executes a form XObject in a sub-processor sharing this output, with the current state
        /// </summary>
        /// <returns>The sub-processor, or null if the form cannot be drawn</returns>
        internal virtual Processor DoFormOperation(FormObject form, string name)
        {
            // Walks outwards through every enclosing processor, so indirect recursion such as A
            // drawing B drawing A is caught as well.
            for (Processor outer = this; outer != null; outer = outer.m_Outer)
                if (outer.m_Form == form)
                {
                    Globals.NonFatalOperationalError("PDF form draws itself: " + name, true);
                    return null;
                }
            // A form without a Matrix uses the identity.
            Matrix matrix = (form["Matrix"]?.Actualise() as PDFArray)?.ToMatrix() ?? new Matrix();
            Processor sub = CreateSubProcessor(this, matrix, form);
            if (sub == null)
                return null;
            sub.m_Form = form;
            sub.Resources = Resources;
            // The state is cloned, so changes made by the form do not leak out. The form matrix is
            // then concatenated, and drawing is clipped to the form's BBox in form space.
            sub.CurrentState = CurrentState.Clone();
            sub.CurrentState.AdjustCTM(matrix);
            sub.CurrentState.ClipTo(RectanglePath(form.BoundingBox), form.BoundingBox);
            // Parsed and executed at once, drawing into this processor's output.
            sub.InitialiseFromPDF(form);
            sub.ExecuteAll();
            return sub;
        }

        /// <summary>
        /// Draws a transparency group into an independent output, then composites that onto this one
        /// </summary>
        protected virtual Processor DoTransparencyGroup(TransparencyGroup form, string name)
        {
            Matrix matrix = (form["Matrix"]?.Actualise() as PDFArray)?.ToMatrix() ?? new Matrix();
            Processor sub = CreateIndependentProcessor(this, matrix, form, Color.Transparent);
            if (sub == null)
                return null;
            // Only a non-isolated group is given the backdrop it is drawn over.
            if (!form.Isolated)
                RenderTransparencyGroupInitialBackground(form, sub);
            sub.m_Form = form;
            sub.Resources = Resources;
            // Alpha, blending and soft mask apply when the result is composited, not within the group
            sub.CurrentState = CurrentState.Clone();
            sub.CurrentState.BlendMode = Blending.Modes.Normal;
            sub.CurrentState.FillAlphaConstant = 1;
            sub.CurrentState.StrokeAlphaConstant = 1;
            sub.CurrentState.SoftMask = null;
            // The outer clip is dropped because the group draws into its own output; the group's
            // BBox clip below replaces it.
            sub.CurrentState.ClearClip();
            // The CTM restarts from the sub-processor's own output matrix instead of the cloned
            // outer CTM.
            sub.CurrentState.SetCTM(sub.GraphicsOutputMatrix);
            sub.CurrentState.ClipTo(RectanglePath(form.BoundingBox), form.BoundingBox);
            sub.InitialiseFromPDF(form);
            sub.ExecuteAll();
            // The group's output is composited over the area it covered, then disposed if it is
            // disposable.
            object result = sub.FinaliseOutput();
            RenderTransparencyGroupResult(sub.RenderOutputBox, result);
            (result as IDisposable)?.Dispose();
            return sub;
        }

        private static GraphicsPath RectanglePath(RectangleF rectangle)
        {
            var path = new GraphicsPath();
            path.AddRectangle(rectangle);
            return path;
        }

        /// <summary>
        /// Fills the shading's bounding box, or else everything visible, with a shading
        /// </summary>
        private void DoShading(string name)
        {
            var shading = Resources?.LookUpResourceName(ResourceDictionary.LookupTypes.Shading, name)?.Actualise() as PDFDictionary;
            if (shading == null)
            {
                Globals.NonFatalOperationalError("Shading not found: " + name, true);
                return;
            }
            (PDFColour colour, RectangleF bounds) = ColourSpace.PatternSpace.CreateShadingColour(shading);
            // With no bounds, the whole visible output is mapped back through the inverse CTM, so
            // the fill covers it in current user space.
            if (bounds.IsEmpty)
                bounds = CurrentState.CTM.GetInverse().TransformRectangle(GraphicsOutputBox);
            // The fill colour is swapped only for this painting; the finally block restores it
            // even if PaintPath throws.
            PDFColour fillColour = CurrentState.FillColour;
            CurrentState.FillColour = colour;
            try
            {
                using (GraphicsPath path = RectanglePath(bounds))
                    PaintPath(path, true, false);
            }
            finally
            {
                CurrentState.FillColour = fillColour;
            }
        }
        #endregion

        #region Marked content
        /// <summary>
        /// Tracks marked content, hiding what optional content (BDC /OC) makes invisible
        /// </summary>
        protected virtual void ExecuteMarkedContentOperation(GfxOperation op)
        {
            switch (op.Operator.Code)
            {
                case Codes.BMC_BeginMarked:
                    // BMC pushes the unchanged visibility, so that its EMC pops a matching entry.
                    m_VisibilityStack.Push(m_ContentVisible);
                    break;
                case Codes.BDC_BeginMarkedWithProps:
                    m_VisibilityStack.Push(m_ContentVisible);
                    if ((op.Parameters[0] as PDFName)?.Content == "OC")
                    {
                        // The properties operand is either a name to look up in the Properties
                        // resources, or an inline dictionary.
                        Element properties = op.Parameters[1] is PDFName propertiesName
                            ? Resources?.LookUpResourceName(ResourceDictionary.LookupTypes.Properties, propertiesName.Content)
                            : op.Parameters[1];
                        // Only hides content; it never makes visible content that an enclosing
                        // group has hidden.
                        if (properties?.Actualise() is IOptionalContent optional && !optional.Visible)
                            m_ContentVisible = false;
                    }
                    break;
                case Codes.EMC_EndMarked:
                    // An unmatched EMC is ignored.
                    if (m_VisibilityStack.Count > 0)
                        m_ContentVisible = m_VisibilityStack.Pop();
                    break;
            }
        }
        #endregion

        #region Output, implemented by derived classes
        /// <summary>Draws the path (in content coordinates) with the current state</summary>
        protected abstract void PaintPath(GraphicsPath path, bool fill, bool stroke);

        /// <summary>Draws a string of character codes at the text matrix, and advances the text matrix past it</summary>
        protected abstract void ShowString(string text);

        /// <summary>Draws an image into the unit square of the current coordinates</summary>
        protected abstract void RenderImage(ImageObject image, Bitmap img);

        /// <summary>Draws an image mask in the colour into the unit square of the current coordinates</summary>
        protected abstract void RenderStencilImage(ImageObject stream, Bitmap img, Color outputColour);

        /// <summary>Composites the output of a transparency group, which covered the given bounds of the output</summary>
        protected abstract void RenderTransparencyGroupResult(RectangleF graphicsOutputBounds, object result);

        /// <summary>Gives a non-isolated transparency group the backdrop it is drawn over</summary>
        protected abstract void RenderTransparencyGroupInitialBackground(TransparencyGroup form, Processor sub);

        /// <summary>Converts the output of a soft mask's group into the mask</summary>
        protected abstract void PostProcessSoftMask(object image, SMask mask);

        /// <summary>Makes sure the soft mask of the current state has been calculated</summary>
        protected abstract void EnsureSoftMaskPrepared();

        /// <summary>A processor drawing a form, whose matrix is given, into this processor's output</summary>
        protected abstract Processor CreateSubProcessor(Processor outerPage, Matrix requestedMatrix, IGraphicsStreamContainer form);

        /// <summary>A processor drawing a form, whose matrix is given, into an output of its own with the given background, or null if nothing would be visible</summary>
        protected abstract Processor CreateIndependentProcessor(Processor outerPage, Matrix requestedMatrix, IGraphicsStreamContainer form, Color background);

        /// <summary>The output once all operations have been executed</summary>
        protected abstract object FinaliseOutput();
        #endregion

        public void Dispose()
        {
            // Releases the cached bitmaps and paths now, without waiting for finalisation.
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // Only a processor that created a cache disposes its bitmaps; children, which share
            // the root's cache, have none of their own.
            if (ImageCache != null)
            {
                foreach (Bitmap image in ImageCache.Values)
                    image?.Dispose();
                ImageCache = null;
            }
            // Set to null after disposal, so a second Dispose does nothing.
            m_GraphicsPath?.Dispose();
            m_GraphicsPath = null;
            m_PartialTextClip?.Dispose();
            m_PartialTextClip = null;
        }
    }
}
