/*
 * Renders a PDF content stream into a 32-bit ARGB bitmap with System.Drawing, overriding the base
 * processor's drawing hooks for text, paths, images, transparency groups, soft masks and tiling
 * patterns. The text, path and image hooks follow one order. PrepareRenderOperation picks a
 * surface: the shared page Graphics, or a temporary transparent bitmap when a soft mask or a
 * non-normal blend mode is active. SetOutputXformAndClip then loads the CTM, ExternalMatrix and
 * clip, drawing goes to m_RenderGraphics, and EndRenderOperation composites any temporary bitmap
 * pixel by pixel onto m_img. Nested forms draw straight onto the outer bitmap, while transparency
 * groups, soft masks and pattern tiles get their own processors and bitmaps. The root processor
 * holds the set of soft masks whose cached bitmaps it releases on dispose.
 */
using Splash.PDF.Fonts;
using Splash.PDF.Graphics;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Drawing.Text;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using static Splash.PDF.Graphics.ColourSpace;
using static Splash.PDF.Graphics.GraphicsState;
using GraphicsState = Splash.PDF.Graphics.GraphicsState;

namespace Splash.PDF
{
    public class RenderProcessor : LoggingProcessor
    {
        /// <summary>
        /// Graphics bound to the output surface; nested form processors receive the outer
        /// processor's instance rather than creating one.
        /// </summary>
        private protected System.Drawing.Graphics m_Graphics;
        /// <summary>
        /// True only when CreateImage made m_Graphics, so Dispose never disposes a Graphics that
        /// was handed in or shared from an outer processor.
        /// </summary>
        private bool m_DisposeGraphics;
        /// <summary>
        /// Output bitmap; FinaliseOutput hands it to the caller and clears the field, so a later
        /// Dispose does not touch it.
        /// </summary>
        private protected Bitmap m_img;
        /// <summary>
        /// Font collection created by the root and passed to every nested processor, so fonts
        /// loaded for one form stay available to the others.
        /// </summary>
        private PrivateFontCollection m_fonts;
        /// <summary>
        /// Pixels per 1/96 inch; ForPageIntoBitmap multiplies it by 4/3 to get pixels per PDF
        /// point.
        /// </summary>
        public const float NOMINALRESOLUTION = 2f;

        /// <summary>
        /// Maps graphics-output coordinates (after the CTM) to bitmap pixels; identity for a page
        /// bitmap, since the page scale is already inside the output matrix.
        /// </summary>
        internal Matrix ExternalMatrix;

        /// <summary>
        /// Created only on the root processor; each soft mask whose bitmap gets calculated is added
        /// here so the root's Dispose can drop the cached copies.
        /// </summary>
        public HashSet<SMask> m_RenderedSMasks;

        /// <summary>
        /// Surface for the current drawing operation: either m_Graphics or a Graphics over
        /// m_IntermediateBitmap; EndRenderOperation sets it back to null.
        /// </summary>
        protected System.Drawing.Graphics m_RenderGraphics;
        /// <summary>
        /// Set by PrepareRenderOperation and read by EndRenderOperation, so the two calls must
        /// bracket a single drawing operation.
        /// </summary>
        private bool m_IntermediateRender;
        private Bitmap m_IntermediateBitmap;
        /// <summary>
        /// Area of the current intermediate bitmap in graphics-output coordinates; left empty for
        /// direct drawing, which makes its origin offset zero.
        /// </summary>
        private RectangleF m_IntermediateGraphicsOutputBounds;
        /// <summary>
        /// The same area in pixels after ExternalMatrix, rounded to whole pixels; it sets the
        /// intermediate bitmap's size.
        /// </summary>
        private Rectangle m_IntermediateExternalOutputBounds;

        /// <summary>
        /// Shared constructor. The external matrix comes from the explicit argument, then from the
        /// outer processor, then defaults to identity.
        /// </summary>
        private RenderProcessor(Matrix outputMatrix, RectangleF bbox, RenderProcessor outerPage, Matrix providedExternalMatrix)
            : base(outputMatrix, bbox, outerPage)
        {
            ExternalMatrix = providedExternalMatrix ?? outerPage?.ExternalMatrix ?? new Matrix();
            m_fonts = outerPage?.m_fonts ?? new PrivateFontCollection();
            // Root is resolved by the base constructor, so at this point only a processor with no
            // outer page creates the soft-mask registry.
            if (Root == this)
            {
                m_RenderedSMasks = new HashSet<SMask>();
            }
        }
        /// <summary>
        /// Builds a root processor with an identity external matrix and loads its content from the
        /// given stream; CreateImage or InitialiseOnExistingGraphics must still supply a surface.
        /// </summary>
        protected RenderProcessor(IGraphicsStreamContainer stream, Matrix outputMatrix, RectangleF bbox)
            : this(outputMatrix, bbox, null, new Matrix())
        {
            InitialiseFromPDF(stream);
        }

        /// <summary>
        /// Nested processor that inherits the outer processor's external matrix and font
        /// collection.
        /// </summary>
        protected RenderProcessor(Matrix outputMatrix, RectangleF bbox, RenderProcessor outerPage)
            : this(outputMatrix, bbox, outerPage, null)
        {
        }

        /// <summary>
        /// Root processor with a caller-chosen external matrix and no content loaded yet.
        /// </summary>
        protected RenderProcessor(Matrix outputMatrix, RectangleF bbox, Matrix externalMatrix)
            : this(outputMatrix, bbox, null, externalMatrix)
        {
        }

        /// <summary>
        /// Builds a root processor that renders a page onto a white bitmap; calling Execute returns
        /// that bitmap.
        /// </summary>
        public static RenderProcessor ForPageIntoBitmap(Page page, Size maxSize = default)
        {
            // 2 × 4/3 ≈ 2.667 pixels per point, so a 612×792 point page becomes about 1632×2112
            // pixels.
            var scale = NOMINALRESOLUTION * 4f / 3f;
            var actualSize = page.BoundingBoxWithRotate.Size.MultiplyBy(scale);
            if (!maxSize.IsEmpty)
            {
                // Shrinks the size to fit maxSize, then recomputes the scale from the fitted width
                // so both axes share one factor.
                actualSize = GraphicsUtilities.CalcDestSize(actualSize.ToSize(), maxSize);
                scale = actualSize.Width / page.BoundingBoxWithRotate.Width;
            }
            // Rotation first, then a scale with y negated, then a shift down by the full height,
            // so PDF's bottom-up y axis maps onto the bitmap's top-down rows.
            var outputMatrix = page.GetRotationMatrix(true);
            outputMatrix.Scale(scale, -scale, MatrixOrder.Append);
            outputMatrix.Translate(0, actualSize.Height, MatrixOrder.Append);
            var proc = new RenderProcessor(page, outputMatrix, page.BoundingBox);
            // The page image is created without the external matrix, because outputMatrix already
            // carries the full page-to-pixel scale.
            proc.CreateImage(Color.White);
            return proc;
        }

        /// <summary>
        /// A nested form shares the outer processor's Graphics, bitmap and external matrix, so its
        /// output lands directly on the outer surface; m_DisposeGraphics stays false for it.
        /// </summary>
        protected override Processor CreateSubProcessor(Processor outerPage, Matrix requestedMatrix, IGraphicsStreamContainer form)
        {
            var proc = (RenderProcessor)outerPage;
            var sub = new RenderProcessor(requestedMatrix, form.BoundingBox, proc, proc.ExternalMatrix)
            {
                m_Graphics = proc.m_Graphics,
                m_img = proc.m_img
            };
            return sub;
        }

        /// <summary>
        /// Gives a transparency group or soft mask its own bitmap, sized by mapping the form's
        /// bounds through the inherited external matrix.
        /// </summary>
        protected override Processor CreateIndependentProcessor(Processor outerPage, Matrix requestedMatrix, IGraphicsStreamContainer form, Color backColour)
        {
            if (!(outerPage is RenderProcessor proc))
                throw new ArgumentException("Expected RenderProcessor");
            var sub = new RenderProcessor(requestedMatrix, form.BoundingBox, proc);
            // Returns null when the group would be under one pixel in either direction, so callers
            // must check before using it.
            if (!sub.CreateImage(backColour, true))
                return null;
            return sub;
        }

        /// <summary>
        /// Disposes the Graphics only when this processor created it. Only the root's set of soft
        /// masks is non-null, so cached mask bitmaps are released once, from the root.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            if (m_DisposeGraphics) m_Graphics?.Dispose();
            m_Graphics = null;
            m_fonts?.Dispose();
            m_fonts = null;
            if (m_RenderedSMasks != null)
            {
                foreach (var m in m_RenderedSMasks)
                {
                    m.RemoveCalculatedCopy();
                }
            }
            m_RenderedSMasks = null;
        }

        /// <summary>
        /// Allocates m_img at the pixel size of GraphicsOutputBox and re-anchors the output mapping
        /// so that pixel (0,0) of the new bitmap is the box's origin.
        /// </summary>
        protected bool CreateImage(Color background, bool useExternalMatrix = false)
        {
            var matrix = useExternalMatrix ? ExternalMatrix : new Matrix();
            var pixelPage = matrix.TransformRectangle(GraphicsOutputBox);
            var size = pixelPage.Size;
            // A box smaller than one pixel either way allocates nothing and returns false; the
            // size is then truncated to whole pixels.
            if (size.Width < 1 || size.Height < 1)
                return false;
            m_img = new Bitmap((int)size.Width, (int)size.Height, PixelFormat.Format32bppArgb);
            m_Graphics = System.Drawing.Graphics.FromImage(m_img);
            m_DisposeGraphics = true;
            m_Graphics.Clear(background);
            m_Graphics.TextRenderingHint = TextRenderingHint.AntiAlias;
            m_Graphics.CompositingQuality = CompositingQuality.HighQuality;
            m_Graphics.SmoothingMode = SmoothingMode.AntiAlias;

            // Box corners are mapped back from the pixel rectangle. With an identity matrix and a
            // box at (10,20) of size 100×50, the output matrix shifts by (−10,−20) and the box
            // becomes (0,0,100,50).
            var externalWhole = new RectangleF(PointF.Empty, size);
            var internalWhole = matrix.GetInverse().TransformRectangle(externalWhole);
            GraphicsOutputMatrix.Translate(internalWhole.X - GraphicsOutputBox.X,
                internalWhole.Y - GraphicsOutputBox.Y, MatrixOrder.Append);
            GraphicsOutputBox = internalWhole;
            return true;
        }

        /// <summary>
        /// Lets a subclass draw onto a Graphics it owns; m_DisposeGraphics stays false and no
        /// bitmap is created, so ManualRender later goes through its temporary-bitmap path.
        /// </summary>
        protected void InitialiseOnExistingGraphics(System.Drawing.Graphics gr)
        {
            m_Graphics = gr;
        }

        /// <summary>
        /// Starts from a fresh graphics state whose CTM is the output matrix, runs every operation,
        /// then returns the bitmap.
        /// </summary>
        public override object Execute(CancellationToken cancel)
        {
            m_Cancellation = cancel;
            StateStack.Clear();
            CurrentState = new GraphicsState();
            CurrentState.SetCTM(GraphicsOutputMatrix);
            ExecuteAll();
            return FinaliseOutput();
        }
        /// <summary>
        /// Releases the Graphics and hands back m_img; fonts are disposed only by the root, because
        /// nested processors share its collection.
        /// </summary>
        protected override object FinaliseOutput()
        {
            m_Graphics?.Dispose();
            m_Graphics = null;
            if (Root == this) m_fonts?.Dispose();
            m_fonts = null;
            var t = m_img;
            m_img = null;
            return t;
        }

        /// <summary>
        /// Draws one text string under the current text state, advances the text matrix by its
        /// width, and may add the glyph outlines to the pending text clip.
        /// </summary>
        protected override void ShowString(string text)
        {
            // Invisible text is skipped before any surface is prepared, so PrepareRenderOperation
            // and EndRenderOperation are not called for it.
            if (CurrentState.TextRenderingMode == TextRenderingModes.Invisible || text == "")
                return; // nothing to do
            var preScale = CurrentState.PreScale;
            var pdfFont = CurrentState.TextFont;
            // Font size in prescaled units; its sign also decides the vertical flip applied
            // further down.
            var size = CurrentState.TextFontSize * preScale;
            // Horizontal scaling as a fraction on x (150 becomes 1.5) and the text rise as a y
            // offset; it is prepended last, so it acts nearest the glyphs.
            var matrixTextEffects = new Matrix(
                CurrentState.HorizontalScaling / 100f, 0, 0, 1,
                0, CurrentState.TextRise * preScale);
            // The bounds callback only runs when an intermediate bitmap is needed; it estimates
            // the string's box in graphics-output space to size that bitmap.
            if (!PrepareRenderOperation(() =>
            {
                pdfFont.EnsureFontFamily(m_fonts);
                var textWidth = 0f;
                // Each character adds its glyph width times size plus character spacing, and a
                // space also adds word spacing. Size 10, width 0.5 and spacing 1 give 6 per
                // character.
                foreach (var ccode in text)
                {
                    var w0 = pdfFont.GetStringWidth(ccode);
                    textWidth += w0 * size + CurrentState.CharacterSpacing * preScale;
                    if (ccode == ' ')
                        textWidth += CurrentState.WordSpacing * preScale;
                }
                textWidth = CurrentState.HorizontalScaling / 100f * textWidth;
                // Cell ascent plus descent in em units, scaled to size: ascent 800, descent 200,
                // em 1000 and size 12 give a height of 12 with the top at −9.6.
                var textHeight = size * (pdfFont.GetCellAscent() + pdfFont.GetCellDescent()) / pdfFont.GetEmHeight();
                var textBox = new RectangleF(0, -pdfFont.GetCellAscent() * size / pdfFont.GetEmHeight() * Math.Sign(size), textWidth, textHeight);
                textBox = matrixTextEffects.TransformRectangle(textBox);
                // For positive sizes the box is flipped to match the y flip applied to the render
                // transform below, so the estimate and the drawing agree.
                if (size > 0)
                {
                    //Type 3 fonts don't use the same direction
                    textBox = new Matrix(1, 0, 0, -1, 0, 0).TransformRectangle(textBox);
                }
                textBox = TextMatrix.TransformRectangle(textBox);
                textBox = CurrentState.CTM.TransformRectangle(textBox);
                return textBox;
            }))
                return;

            SetOutputXformAndClip();
            // Transforms are prepended in this order so a glyph point meets the text effects
            // first, then the flip, then the text matrix, then the CTM and external matrix.
            m_RenderGraphics.MultiplyTransform(TextMatrix, MatrixOrder.Prepend);
            if (size > 0)
            {
                //Type 3 fonts don't use the same direction
                m_RenderGraphics.ScaleTransform(1, -1, MatrixOrder.Prepend);
            }
            m_RenderGraphics.MultiplyTransform(matrixTextEffects, MatrixOrder.Prepend);
            // Type 3 glyphs are content streams drawn by their own renderer, not by a Windows
            // font.
            if (pdfFont is Type3Font t3Font)
            {
                ShowStringType3(text, t3Font, size);
            }
            else
            {
                // The Windows font is asked for at the absolute size; orientation comes only from
                // the transform.
                using (var wf = pdfFont.GetWindowsFont(m_fonts, Math.Abs(size)))
                {
                    text = pdfFont.RecodeStringForRender(text);
                    // Without a usable font nothing is drawn, but EndRenderOperation still runs so
                    // any intermediate bitmap is released.
                    if (wf == null)
                    {
                        EndRenderOperation();
                        return;
                    }
                    switch (CurrentState.TextRenderingMode)
                    {
                        case TextRenderingModes.Fill:
                            // A fill colour with an extra matrix needs a path so its brush can be
                            // placed in that matrix's space; plain fills use DrawString.
                            if (CurrentState.FillColour.ExtraMatrix == null)
                                RenderTextNormally(text, pdfFont, wf, size);
                            else
                                RenderTextUsingPath(text, pdfFont, wf, size, true, false, false);
                            break;

                        case TextRenderingModes.FillAndStroke:
                            RenderTextUsingPath(text, pdfFont, wf, size, true, true, false);
                            break;

                        case TextRenderingModes.Stroke:
                            RenderTextUsingPath(text, pdfFont, wf, size, false, true, false);
                            break;

                        case TextRenderingModes.Clip:
                            RenderTextUsingPath(text, pdfFont, wf, size, false, false, true);
                            break;

                        case TextRenderingModes.FillAndClip:
                            RenderTextUsingPath(text, pdfFont, wf, size, true, false, true);
                            break;

                        case TextRenderingModes.StrokeAndClip:
                            RenderTextUsingPath(text, pdfFont, wf, size, false, true, true);
                            break;

                        case TextRenderingModes.FillStrokeAndClip:
                            RenderTextUsingPath(text, pdfFont, wf, size, true, true, true);
                            break;

                        // Any mode not listed above is reported as a non-fatal error and draws
                        // nothing; the text matrix is not advanced either.
                        default:
                            //let's not bother to implement the other render modes
                            Globals.NonFatalOperationalError("Text rendering mode not supported: " + CurrentState.TextRenderingMode.ToString(), true);
                            break;
                    }
                }
            }
            EndRenderOperation();
        }

        /// <summary>
        /// Draws Type 3 glyphs and moves the text matrix by the advance the renderer reports,
        /// prepended so the shift is in text space.
        /// </summary>
        private void ShowStringType3(string text, Type3Font pdfFont, float size)
        {
            text = pdfFont.RecodeStringForRender(text);
            var r = new Type3Renderer(pdfFont, CurrentState, m_RenderGraphics, TextMatrix, BoundingBox, this);
            var adv = r.RenderString(text, size);
            TextMatrix.Translate(adv, 0, MatrixOrder.Prepend);
        }

        /// <summary>
        /// Fills text with a brush through DrawString, keeping the text matrix and the drawing
        /// position in step.
        /// </summary>
        private void RenderTextNormally(string text, PDFFont pdfFont, Font windowsFont, float size)
        {
            // DrawString places the top of the cell at the given point, so the start is raised by
            // the ascent and the baseline lands on y = 0.
            var emAscent = pdfFont.GetCellAscent() * size / pdfFont.GetEmHeight();
            var loc = new PointF(0f, -emAscent * Math.Sign(size));
            var preScale = CurrentState.PreScale;
            // Breaks into an attached debugger when the text holds a carriage return or line feed;
            // with no debugger attached this has no effect.
            if (text.Contains('\r') || text.Contains('\n'))
            {
                if (System.Diagnostics.Debugger.IsAttached) System.Diagnostics.Debugger.Break();
            }            
            using (var br = CurrentState.FillColour.CreateBrush(CurrentState.FillAlphaConstant, preScale))
            {
                // With no extra spacing the whole string is drawn at once. If drawing throws, the
                // error is reported only when the font size times the transform's y-scale exceeds
                // 1.5, and the text matrix is then left unadvanced.
                if (CurrentState.CharacterSpacing == 0 && CurrentState.WordSpacing == 0)
                {
                    try
                    {
                        m_RenderGraphics.DrawString(text, windowsFont, br, loc, StringFormat.GenericTypographic);
                        var w = pdfFont.GetStringWidth(text);
                        // Advance equals size times the font's width for the string times
                        // horizontal scaling; size 12, width 2.5 and scaling 100 give 30.
                        TextMatrix.Translate(size * w * CurrentState.HorizontalScaling / 100, 0);
                    }
                    catch (Exception ex)
                    {
                        //if the resulting text was small, dump the message and quietly move on
                        if (windowsFont.SizeInPoints * m_RenderGraphics.Transform.Elements[3] > 1.5)
                            Globals.NonFatalOperationalError("Text render failed: " + ex.Message, true);
                        return;
                    }
                }
                else
                {
                    // Character by character: with size 10, scaling 100, width 0.5, character
                    // spacing 1 and word spacing 2, a space advances 5 + 1 + 2 = 8.
                    foreach (var ch in text)
                    {
                        var s = ch.ToString();
                        m_RenderGraphics.DrawString(s, windowsFont, br, loc, StringFormat.GenericTypographic);
                        var w0 = pdfFont.GetStringWidth(s);
                        w0 = size * CurrentState.HorizontalScaling / 100 * w0;
                        w0 += CurrentState.CharacterSpacing * preScale;
                        if (ch == ' ')
                            w0 += CurrentState.WordSpacing * preScale;
                        // The graphics transform already holds a copy of the text matrix taken
                        // before the loop, so loc must move too; changing TextMatrix alone would
                        // not shift the next glyph.
                        TextMatrix.Translate(w0, 0);
                        loc.X += w0;
                    }
                }
            }
        }
        /// <summary>
        /// Builds glyph outlines as a path so text can be filled with a patterned brush, stroked,
        /// or added to the clip, advancing the text matrix the same way as RenderTextNormally.
        /// </summary>
        private void RenderTextUsingPath(string text, PDFFont pdfFont, Font windowsFont, float size, bool fill, bool stroke, bool clip)
        {
            var preScale = CurrentState.PreScale;
            var emAscent = pdfFont.GetCellAscent() * size / pdfFont.GetEmHeight();
            var loc = new PointF(0f, -emAscent * Math.Sign(size));
            using (var gp = new GraphicsPath())
            {
                // The path gets the font's em size in world units; the text matrix already on the
                // graphics transform scales it into place.
                if (CurrentState.CharacterSpacing == 0 && CurrentState.WordSpacing == 0)
                {
                    gp.AddString(text, windowsFont.FontFamily, (int)windowsFont.Style, windowsFont.Size, loc, StringFormat.GenericTypographic);
                    var w0 = pdfFont.GetStringWidth(text);
                    w0 = size * CurrentState.HorizontalScaling / 100 * w0;
                    TextMatrix.Translate(w0, 0);
                    loc.X += w0;
                }
                else
                {
                    foreach (var ch in text)
                    {
                        var s = ch.ToString();
                        gp.AddString(s, windowsFont.FontFamily, (int)windowsFont.Style, windowsFont.Size, loc, StringFormat.GenericTypographic);
                        var w0 = pdfFont.GetStringWidth(s);
                        w0 = size * CurrentState.HorizontalScaling / 100 * w0;
                        w0 += CurrentState.CharacterSpacing * preScale;
                        if (ch == ' ')
                            w0 += CurrentState.WordSpacing * preScale;
                        TextMatrix.Translate(w0, 0);
                        loc.X += w0;
                    }
                }
                // A run with no outlines, such as only spaces, has still advanced the text matrix
                // before this return.
                if (gp.PointCount == 0)
                    return; // nothing to do
                // The fill may transform the path in place only when neither the stroke nor the
                // clip will read the path afterwards.
                if (fill)
                    FillPathWithExtraMatrix(gp, !clip && !stroke);
                if (stroke)
                {
                    // The render transform already includes the text matrix, so dividing by its
                    // approximate scale keeps the stroke width in user-space units.
                    using (var pen = CurrentState.StrokeColour.CreatePen(CurrentState.LineWidth * preScale / TextMatrix.ApproxSingleScale(),
                        CurrentState.StrokeAlphaConstant))
                    {
                        m_RenderGraphics.DrawPath(pen, gp);
                    }
                }

                // Maps the outlines from glyph space into the CTM's input space so they can join
                // the clip on a later change of clipping state.
                if (clip)
                {
                    var combinedMatrix = TextMatrix.Clone();
                    // The text matrix has already moved past the run, so it is shifted back by the
                    // run's total advance, which equals loc.X, to the run's start.
                    combinedMatrix.Translate(-loc.X, 0);
                    if (CurrentState.TextFontSize > 0)
                        combinedMatrix.Scale(1, -1, MatrixOrder.Prepend);
                    var charHunkMatrix = new Matrix(
                       CurrentState.HorizontalScaling / 100, 0, 0, 1,
                       0, CurrentState.TextRise);
                    combinedMatrix.Multiply(charHunkMatrix, MatrixOrder.Prepend);
                    gp.Transform(combinedMatrix);
                    // Removes the prescale, so the stored clip outline is in unscaled user units.
                    gp.Transform(new Matrix(1 / preScale, 0, 0, 1 / preScale, 0, 0));
                    if (m_PartialTextClip == null)
                    {
                        m_PartialTextClip = new GraphicsPath();
                    }
                    // Outlines from successive text operations collect in the same path until the
                    // base processor consumes it.
                    m_PartialTextClip.AddPath(gp, false); // This keeps appending successive clips
                }
            }
        }

        /// <summary>
        /// When a soft mask or blend mode forces pixel compositing, a TJ array becomes a single Tj
        /// of its joined strings, so the whole run composites once; the numeric position
        /// adjustments are dropped.
        /// </summary>
        protected override void ExecuteTextOperation(GfxOperation op)
        {
            if (op.Operator.Code == GfxOperator.Codes.TJ_ShowStringWithPositioning && StateRequiresManualRender && m_ContentVisible)
            {
                //for manual render, concatenate the bits of text
                var s = string.Join("", (op.Parameters[0].Actualise() as PDFArray).Where(element => element is PDFString).Select(
                    element => ((PDFString)element).Content));
                ExecuteOperation(new GfxOperation(GfxOperator.Operators["Tj"], new Element[] { new PDFString(s, false) }));
                return;
            }
            else
            {
                base.ExecuteTextOperation(op);
            }
        }

        /// <summary>
        /// Fills and strokes a path. The path is prescaled in place, so the caller's path object is
        /// modified.
        /// </summary>
        protected override void PaintPath(GraphicsPath path, bool fill, bool stroke)
        {
            var preScale = CurrentState.PreScale;
            if (preScale != 1f)
                path.Transform(new Matrix(preScale, 0, 0, preScale, 0, 0));
            // The bounds callback returns the path extent under the CTM, widened by a pen of the
            // unscaled line width, to size an intermediate bitmap.
            if (!PrepareRenderOperation(() =>
            {
                using (var p = new Pen(Color.White, CurrentState.LineWidth))
                    return path.GetBounds(CurrentState.CTM, p);
            }))
                return;

            SetOutputXformAndClip();
            if (LogRenderCoords)
            {
                var path2 = (GraphicsPath)path.Clone();
                path2.Transform(new Matrix(preScale, 0, 0, preScale, 0, 0));
                path2.Transform(CurrentState.CTM);
                path2.Transform(new Matrix(1, 0, 0, 1, -m_IntermediateGraphicsOutputBounds.X, -m_IntermediateGraphicsOutputBounds.Y));
            }

            // The fill may consume the path in place only when no stroke follows.
            if (fill)
                FillPathWithExtraMatrix(path, !stroke);
            if (stroke)
            {
                using (var pen = CurrentState.StrokeColour.CreatePen(CurrentState.LineWidth * preScale, CurrentState.StrokeAlphaConstant))
                {
                    // Mitre limit and line width are both prescaled, so their ratio is unchanged.
                    pen.MiterLimit = CurrentState.MitreLimit * preScale;
                    pen.LineJoin = CurrentState.NetLineJoin;
                    var lc = CurrentState.NetLineCap;
                    pen.SetLineCap(lc, lc, CurrentState.NetDashCap);
                    if (CurrentState.DashPattern?.Length > 0)
                    {
                        // GDI+ dash lengths are multiples of pen width, so PDF lengths are divided
                        // by the line width; zero or negative entries become 0.01. Width 2 with
                        // pattern [6,4] gives [3,2].
                        var dashPattern = CurrentState.DashPattern.Select(d => d <= 0 ? .01f : d / CurrentState.LineWidth).ToArray();
                        // Round caps stretch every dash by half a width at each end, so a
                        // two-entry pattern loses one width of gap, never below 0.001; [3,2]
                        // becomes [3,1].
                        if (lc == LineCap.Round && dashPattern.Length == 2)
                            dashPattern[1] = Math.Max(dashPattern[1] - 1, .001f);
                        pen.DashPattern = dashPattern;
                        if (CurrentState.LineWidth > 0)
                        {
                            // Phase is converted to pen widths as well, and the sign is flipped to
                            // match GDI+'s offset direction.
                            pen.DashOffset = -CurrentState.DashStartPhase / CurrentState.LineWidth;
                        }
                    }
                    m_RenderGraphics.DrawPath(pen, path);
                }
            }
            EndRenderOperation();
        }

        /// <summary>
        /// Fills with the current colour. When the colour has an extra matrix, the brush works in
        /// that matrix's space while the path lands in its usual place.
        /// </summary>
        private void FillPathWithExtraMatrix(GraphicsPath preScaledPath, bool canAlterPath = false)
        {
            var extraMatrix = CurrentState.FillColour.ExtraMatrix;
            var preScale = CurrentState.PreScale;
            // The render transform gets the extra matrix prepended and the path gets its inverse,
            // so the two cancel for geometry but not for the brush pattern.
            if (extraMatrix != null)
            {
                var oldXfrm = m_RenderGraphics.Transform;
                var clonedXfrm = oldXfrm.Clone();
                //now the matrices specified in the summary of Colour.FillMatrix()
                clonedXfrm.Multiply(extraMatrix);
                // Transforming in place would change the caller's path, so it is cloned unless the
                // caller allows changes.
                var path = canAlterPath ? preScaledPath : (GraphicsPath)preScaledPath.Clone();
                path.Transform(CurrentState.FillColour.InverseExtraMatrix);
                m_RenderGraphics.Transform = clonedXfrm;
                using (var br = CurrentState.FillColour.CreateBrush(CurrentState.FillAlphaConstant, preScale))
                {
                    m_RenderGraphics.FillPath(br, path);
                }
                // The saved transform is restored so later drawing in the same operation is not
                // affected by the extra matrix.
                m_RenderGraphics.Transform = oldXfrm;
            }
            else
            {
                using (var br = CurrentState.FillColour.CreateBrush(CurrentState.FillAlphaConstant, preScale))
                {
                    m_RenderGraphics.FillPath(br, preScaledPath);
                }
            }
        }

        /// <summary>
        /// Draws a decoded image into the unit square of image space mapped by the CTM; a null
        /// bitmap draws nothing.
        /// </summary>
        protected override void RenderImage(ImageObject image, Bitmap img)
        {
            if (img == null)
                return;
            // The unit square under the CTM is the image's footprint in graphics-output space.
            if (!PrepareRenderOperation(() => CurrentState.CTM.TransformRectangle(new RectangleF(0, 0, 1, 1))))
                return;

            var preScale = CurrentState.PreScale;
            // Maps pixel rows onto the prescaled unit square with y flipped: for a 200×100 image
            // at prescale 1, pixel (0,0) goes to (0,1) and (200,100) to (1,0), so the top row is
            // drawn at the top.
            var flip = new Matrix(preScale / img.Width, 0f, 0f, -preScale / img.Height, 0f, preScale);
            SetOutputXformAndClip();
            m_RenderGraphics.MultiplyTransform(flip, MatrixOrder.Prepend);
            if (LogRenderCoords)
            {
                var r = new RectangleF(0, 0, img.Width, img.Height);
                r = m_RenderGraphics.Transform.TransformRectangle(r);
                r.X -= m_IntermediateGraphicsOutputBounds.X;
                r.Y -= m_IntermediateGraphicsOutputBounds.Y;
            }
            m_RenderGraphics.DrawImage(img, new Rectangle(0, 0, img.Width, img.Height));
            EndRenderOperation();
        }

        /// <summary>
        /// Draws a one-bit stencil image, painting its set pixels in outputColour through image
        /// attributes built by the base processor.
        /// </summary>
        protected override void RenderStencilImage(ImageObject stream, Bitmap img, Color outputColour)
        {
            var preScale = CurrentState.PreScale;
            // Unlike RenderImage, the bounds use a square prescaled in advance, matching the flip
            // matrix that follows.
            if (!PrepareRenderOperation(() => CurrentState.CTM.TransformRectangle(new RectangleF(0, 0, preScale, preScale))))
                return;

            var flip = new Matrix(preScale / img.Width, 0f, 0f, -preScale / img.Height, 0f, preScale);

            SetOutputXformAndClip();
            m_RenderGraphics.MultiplyTransform(flip, MatrixOrder.Prepend);
            using var ia = MakeStencilImageAttributes(stream, outputColour);
            if (LogRenderCoords)
            {
                var r = new RectangleF(0, 0, img.Width, img.Height);
                r = m_RenderGraphics.Transform.TransformRectangle(r);
                r.X -= m_IntermediateGraphicsOutputBounds.X;
                r.Y -= m_IntermediateGraphicsOutputBounds.Y;
            }
            GUIExtensions.DrawImage(m_RenderGraphics, img, new RectangleF(0, 0, img.Width, img.Height), ia);
            EndRenderOperation();
        }

        /// <summary>
        /// Soft masks and non-normal blend modes cannot be done with plain GDI+ drawing, so they go
        /// through an intermediate bitmap and ManualRender.
        /// </summary>
        private bool StateRequiresManualRender => CurrentState.SoftMask != null || CurrentState.BlendMode != Blending.Modes.Normal;

        // Work out if this actually needs to draw via a separate, temporary pixel store, and initialise if it does.
        private bool PrepareRenderOperation(Func<RectangleF> GetBounds, bool forceIntermediateRender = false)
        {
            // Both flags are evaluated with no short-circuit, giving a fresh decision for every
            // drawing operation.
            m_IntermediateRender = StateRequiresManualRender | forceIntermediateRender;
            m_IntermediateGraphicsOutputBounds = RectangleF.Empty;
            if (m_IntermediateRender)
            {
                //work out the size of the buffer required
                var bufferPixelArea = GetBounds(); // this is a drawing space co-ordinates

                //crop to soft mask bbox if need be
                if (CurrentState.SoftMask != null)
                {
                    m_IntermediateRender = true;
                    // A soft mask cannot show anything outside its group's bounds, so the buffer
                    // is cut to that area.
                    var smb = CurrentState.CTM.TransformRectangle(CurrentState.SoftMask.Group.BoundingBox);
                    bufferPixelArea = RectangleF.Intersect(smb, bufferPixelArea);
                }

                m_IntermediateGraphicsOutputBounds = bufferPixelArea;
                // Returns false with no surface set when the area is under one pixel; callers then
                // return without calling EndRenderOperation.
                if (m_IntermediateGraphicsOutputBounds.Width < 1 || m_IntermediateGraphicsOutputBounds.Height < 1)
                {
                    m_IntermediateRender = false;
                    return false;
                }

                // The bounds are taken through the external matrix and rounded, so the bitmap is
                // sized in real pixels.
                m_IntermediateExternalOutputBounds = ExternalMatrix.TransformRectangle(m_IntermediateGraphicsOutputBounds).ToRectangle();
                m_IntermediateBitmap = new Bitmap(m_IntermediateExternalOutputBounds.Width, m_IntermediateExternalOutputBounds.Height, PixelFormat.Format32bppArgb);
                // The temporary surface starts fully transparent, so only what the operation draws
                // has alpha for ManualRender to blend.
                m_RenderGraphics = System.Drawing.Graphics.FromImage(m_IntermediateBitmap);
                m_RenderGraphics.Clear(Color.Transparent);
            }
            else
            {
                // Direct drawing leaves the intermediate bounds empty, so the origin shift in
                // SetOutputXformAndClip is zero.
                m_RenderGraphics = m_Graphics;
            }
            return true;
        }

        /// <summary>
        /// Loads the render surface with the CTM followed by the external matrix, sets the clip
        /// from the graphics state, and then subtracts the intermediate area's origin after all
        /// other transforms.
        /// </summary>
        protected virtual void SetOutputXformAndClip()
        {
            // The CTM is prepended, so a point passes through the CTM first and the external
            // matrix second.
            if (!ExternalMatrix.IsIdentity)
            {
                m_RenderGraphics.Transform = ExternalMatrix;
                m_RenderGraphics.MultiplyTransform(CurrentState.CTM, MatrixOrder.Prepend);
            }
            else
            {
                m_RenderGraphics.Transform = CurrentState.CTM;
            }
            // A clone of the state's region is assigned, so later changes to the surface's clip do
            // not reach the graphics state.
            if (CurrentState.ClippingPath != null)
                m_RenderGraphics.Clip = CurrentState.ClippingPath.Clone() as Region;
            else
                m_RenderGraphics.ResetClip();

            //account for the cache area
            m_RenderGraphics.TranslateTransform(-m_IntermediateGraphicsOutputBounds.X,
                -m_IntermediateGraphicsOutputBounds.Y, MatrixOrder.Append);
        }

        static int m_InterSaveIndex = 1;

        /// <summary>
        /// Closes an operation opened by PrepareRenderOperation: an intermediate bitmap is
        /// composited onto m_img and then released, and a direct operation just drops the shared
        /// reference.
        /// </summary>
        private void EndRenderOperation()
        {
            if (m_IntermediateRender)
            {
                ManualRender(m_IntermediateBitmap, m_IntermediateGraphicsOutputBounds, m_IntermediateExternalOutputBounds);
                m_RenderGraphics.Dispose();
                m_RenderGraphics = null;
                m_IntermediateBitmap.Dispose();
                m_IntermediateBitmap = null;
            }
            else
                m_RenderGraphics = null;
        }

        /// <summary>
        /// Puts a finished transparency group's bitmap onto this surface, either by pixel
        /// compositing or by a direct draw with optional constant alpha.
        /// </summary>
        protected override void RenderTransparencyGroupResult(RectangleF graphicsOutputBounds, object result)
        {
            var img = (Bitmap)result;
            // A group under a soft mask or blend mode goes through the same compositing path as a
            // single drawing operation.
            if (StateRequiresManualRender)
            {
                var rect = ExternalMatrix.TransformRectangle(graphicsOutputBounds).ToRectangle();
                ManualRender(img, graphicsOutputBounds, rect);
            }
            else
            {
                // The group bitmap is laid out in graphics-output coordinates, so only the
                // external matrix is needed to reach pixels.
                m_Graphics.Transform = ExternalMatrix.Clone();
                m_Graphics.SmoothingMode = SmoothingMode.Default;
                m_Graphics.CompositingQuality = CompositingQuality.HighSpeed;
                if (CurrentState.FillAlphaConstant < 1)
                {
                    // Constant alpha is scaled to 0–255 and truncated, so 0.5 becomes 127.
                    using (var ia = GraphicsUtilities.GetImageAttrForAlpha((int)(CurrentState.FillAlphaConstant * 255)))
                        GUIExtensions.DrawImage(m_Graphics, img, graphicsOutputBounds, ia);
                }
                else
                {
                    m_Graphics.DrawImage(img, graphicsOutputBounds);
                }
                m_Graphics.SmoothingMode = SmoothingMode.AntiAlias;
            }
        }
        /// <summary>
        /// Seeds a group's bitmap: transparent when blending or when there is no page image,
        /// otherwise a copy of the page pixels behind the group.
        /// </summary>
        protected override void RenderTransparencyGroupInitialBackground(TransparencyGroup form, Processor sub)
        {
            var subProc = (RenderProcessor)sub;
            if (CurrentState.BlendMode != Blending.Modes.Normal || m_img == null)
            {
                subProc.m_Graphics.Clear(Color.Transparent);
                //this makes things easier for blending
            }
            else
            {
                var area = CurrentState.CTM.TransformRectangle(form.BoundingBox);
                // The transform is reset so the copy is placed in the group bitmap's own pixel
                // coordinates.
                subProc.m_Graphics.Transform = new Matrix(); // draw with pixel co-ordinates
                subProc.m_Graphics.DrawImage(m_img, subProc.m_img.Bounds(), area, GraphicsUnit.Pixel);
            }
        }

        #region Manual Render

        /// <summary>
        /// Composites content onto m_img over targetPixelBounds using the soft mask, constant alpha
        /// and blend mode of the current state.
        /// </summary>
        private void ManualRender(Bitmap content, RectangleF targetGraphicsBounds, Rectangle targetPixelBounds)
        {
            // A processor with no bitmap of its own composites into a temporary bitmap, which is
            // then drawn onto its Graphics.
            if (m_img == null)
            {
                ManualRenderViaTemporaryBitmap(content, targetGraphicsBounds, targetPixelBounds);
                return;
            }
            Indent++;
            // The target takes the content's own pixel size, so rounding in the caller cannot make
            // the target and source sizes differ.
            targetPixelBounds.Width = content.Width;
            targetPixelBounds.Height = content.Height;

            // Only the part of the target inside the page bitmap can be written; when nothing is
            // left, an error is reported and nothing is drawn.
            var joint = Rectangle.Intersect(targetPixelBounds, m_img.Bounds());
            if (joint.IsZeroSize())
            {
                Globals.NonFatalOperationalError("ManualRender has no overlap between target bounds specified and actual graphics area", true);
                return;
            }

            Bitmap contentMask = null;
            var maskRectSaved = Rectangle.Empty;
            if (CurrentState.SoftMask != null)
            {
                // A mask already found empty hides everything, so nothing is drawn.
                if (CurrentState.SoftMask.CalculatedEmpty)
                    return;
                // The mask's pixel rectangle is its group bounds through the CTM and the external
                // matrix, cut to the output box in pixels; the writable area is cut to it as well.
                var smTransform = CurrentState.CTM.MultiplyBy(ExternalMatrix, MatrixOrder.Append);
                contentMask = (Bitmap)CurrentState.SoftMask.CalculatedMask;
                var maskRect = smTransform.TransformRectangle(CurrentState.SoftMask.Group.BoundingBox);
                var maskRectOut = ExternalMatrix.TransformRectangle(GraphicsOutputBox);
                maskRect.Intersect(maskRectOut);
                maskRectSaved = maskRect.ToRectangle();
                joint.Intersect(maskRectSaved);
            }

            // joint is already adjusted relative to target space in point 0,0. It's still in "graphics units". Needs to be in "bitmap pixel units"
            joint.Offset(-targetPixelBounds.X, -targetPixelBounds.Y);
            // The area, now relative to the content's origin, is also limited to the mask and
            // content bitmaps, so no pixel index can fall outside any locked region.
            if (contentMask != null)
            {
                joint.Intersect(contentMask.Bounds());
            }

            joint.Intersect(content.Bounds());

            if (joint.IsZeroSize())
            {
                Globals.NonFatalOperationalError("ManualRender has no overlap between target, source and mask", true);
                return;
            }

            // Now we are actually going to need the whole actual AlphaBlend function, so let's just write it ourselves rather than have to copy out Bitmaps.
            ManualRenderDoPixels(content, contentMask, joint, targetPixelBounds, maskRectSaved);
            Indent--;
        }

        /// <summary>
        /// Blends content into the page bitmap one pixel at a time inside 'usable', which is given
        /// in content coordinates.
        /// </summary>
        private void ManualRenderDoPixels(Bitmap content, Bitmap mask, Rectangle usable, Rectangle targetPixelBounds, Rectangle drawnMaskBounds)
        {
            var alpha = CurrentState.FillAlphaConstant;
            var blend = Graphics.Blending.GetFunction(CurrentState.BlendMode);

            BitmapData targetData = null;
            BitmapData sourceData = null;
            BitmapData maskData = null;

            int[] targetBits = null;
            int[] maskBits = null;
            int[] sourceBits = null;

            try
            {

                var realTargetArea = usable;
                // usable is in target pixels
                realTargetArea.Offset(targetPixelBounds.Location);

                // Only the target rectangle is locked, so row 0 of the array is the top row of
                // that rectangle, not of the page.
                targetData = m_img.LockBits(realTargetArea, ImageLockMode.ReadWrite, PixelFormat.Format32bppArgb);
                // Whole rows up to the last, plus the width of the last row, avoiding padding past
                // the final pixel: stride 400 bytes, height 3 and width 60 give 100·2 + 60 = 260
                // ints.
                var targetLength = targetData.Stride / 4 * (targetData.Height - 1) + realTargetArea.Width;

                targetBits = new int[targetLength];
                Marshal.Copy(targetData.Scan0, targetBits, 0, targetLength);

                //The rest of this algorithm's performance sucks, but at least we can pinpoint that it's smarter to cache the content to pixels
                sourceData = content.LockBits(usable, ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
                var contentLength = sourceData.Stride / 4 * (sourceData.Height - 1) + usable.Width;

                sourceBits = new int[contentLength];
                Marshal.Copy(sourceData.Scan0, sourceBits, 0, contentLength);


                if (mask != null)
                {
                    // The mask bitmap starts at the mask's drawn rectangle, so the area is moved
                    // to page pixels and then made relative to that rectangle.
                    var usableInMask = usable;
                    usableInMask.Offset(targetPixelBounds.Location);
                    usableInMask.Offset(-drawnMaskBounds.X, -drawnMaskBounds.Y);
                    maskData = mask.LockBits(usableInMask, ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
                    var maskLength = maskData.Stride / 4 * (maskData.Height - 1) + usableInMask.Width;

                    maskBits = new int[maskLength];
                    Marshal.Copy(maskData.Scan0, maskBits, 0, maskLength);
                }

                // Loop coordinates are in content space; every index subtracts usable's origin
                // because each array starts at its locked rectangle's corner.
                for (var y = usable.Top; y < usable.Bottom; y++)
                {
                    var tRow = (y - usable.Y) * targetData.Stride / 4;
                    var sRow = (y - usable.Y) * sourceData.Stride / 4;
                    for (var x = usable.X; x < usable.Right; x++)
                    {
                        var tn = tRow + x - usable.X;
                        var src = Color.FromArgb(sourceBits[sRow + x - usable.X]);
                        var srca = (float)src.A / 255;
                        var dest = Color.FromArgb(targetBits[tn]);
                        var desta = (float)dest.A / 255;

                        // Mask alpha multiplies source alpha, so a half-transparent mask pixel
                        // over an opaque source gives 0.5.
                        if (mask != null)
                        {
                            var maskPixel = Color.FromArgb(maskBits[(y - usable.Y) * maskData.Stride / 4 + x - usable.X]);
                            srca = srca * (float)maskPixel.A / 255;
                        }
                        // Constant fill alpha applies after the mask; alpha 0.5 with mask 0.5
                        // leaves 0.25.
                        srca *= alpha;
                        // Union of the two coverages: source 0.5 over destination 0.5 gives 1 −
                        // 0.5·0.5 = 0.75.
                        var resa = 1 - (1 - desta) * (1 - srca);
                        Color res;
                        // Near-zero combined alpha gives transparent black, and a transparent
                        // source leaves the destination as it was.
                        if (resa < .001f)
                            res = Color.FromArgb(0);
                        else if (srca <= 0)
                            res = dest;
                        else
                        {
                            // Result colour = (1 − αs/αr)·backdrop + (αs/αr)·((1 − αb)·source +
                            // αb·blend). Half-alpha red over opaque white, with a blend returning
                            // the source, gives R 255 and G, B 127.
                            var blend1 = blend.Calculate(dest, src);
                            var compOneMinAlphaB = 1 - srca / resa;
                            var r = compOneMinAlphaB * dest.R + (srca / resa) * ((1 - desta) * src.R + desta * blend1.R);
                            var g = compOneMinAlphaB * dest.G + (srca / resa) * ((1 - desta) * src.G + desta * blend1.G);
                            var b = compOneMinAlphaB * dest.B + (srca / resa) * ((1 - desta) * src.B + desta * blend1.B);
                            res = Color.FromArgb((int)(255 * resa), (int)r, (int)g, (int)b);
                        }

                        // Results go to the buffer only; the finally block writes the buffer back
                        // into the bitmap.
                        targetBits[tn] = res.ToArgb();
                    }
                }

                return;
            }
            catch (Exception ex) when (!Globals.Root.AsDebug)
            {
                //in debug, we want to see the exceptions
                Globals.NonFatalOperationalError("ManualRender failed: " + ex.Message, true);
                // Outside debug builds a failure is reported and the target area is filled grey,
                // and rendering of the page goes on.
                using (var gr = System.Drawing.Graphics.FromImage(m_img))
                {
                    gr.FillRectangle(Brushes.Gray, targetPixelBounds);
                }
                return; // the bug doesn't cause us to give up on the page
            }
            finally
            {
                // Copies the buffers back and releases each lock that was taken, whether or not
                // the loop finished.
                if (targetData != null)
                {
                    Marshal.Copy(targetBits, 0, targetData.Scan0, targetBits.Length);
                    m_img.UnlockBits(targetData);
                }
                if (maskData != null)
                {
                    Marshal.Copy(maskBits, 0, maskData.Scan0, maskBits.Length);
                    mask.UnlockBits(maskData);
                }
                if (sourceData != null)
                {
                    Marshal.Copy(sourceBits, 0, sourceData.Scan0, sourceBits.Length);
                    content.UnlockBits(sourceData);
                }
            }
        }

        /// <summary>
        /// Composites into a transparent bitmap the size of the content, then draws that bitmap
        /// onto m_Graphics over the target's graphics bounds.
        /// </summary>
        private void ManualRenderViaTemporaryBitmap(Bitmap content, RectangleF targetGraphicsBounds, Rectangle targetPixelBounds)
        {
            m_img = new Bitmap(content.Width, content.Height, PixelFormat.Format32bppArgb);
            var WasExternalMatrix = ExternalMatrix.Clone();
            try
            {
                using (var gr = System.Drawing.Graphics.FromImage(m_img)) gr.Clear(Color.Transparent);
                ExternalMatrix = ExternalMatrix.Clone();
                // Shifting the external matrix by the target's pixel origin makes mask placement
                // inside the recursive call relative to the temporary bitmap.
                ExternalMatrix.Translate(-targetPixelBounds.X, -targetPixelBounds.Y, MatrixOrder.Append);
                // m_img is now set, so the recursive call takes the pixel path instead of coming
                // back here.
                ManualRender(content, targetGraphicsBounds, new Rectangle(Point.Empty, content.Size));

                m_Graphics.DrawImage(m_img, targetGraphicsBounds);
            }
            finally
            {
                // The saved matrix and a null m_img are restored even on failure, so later
                // operations see the original state.
                ExternalMatrix = WasExternalMatrix;
                m_img?.Dispose();
                m_img = null;
            }
        }

        #endregion

        /// <summary>
        /// Turns a rendered soft-mask bitmap into an alpha mask by writing a coverage value into
        /// every pixel's alpha byte.
        /// </summary>
        protected override void PostProcessSoftMask(object image, SMask mask)
        {
            var img = (Bitmap)image;
            PDFFunction transferFunc = null;
            if (mask.ContainsKey("TR"))
                transferFunc = (PDFFunction)mask.Contents["TR"].Actualise();
            // The weighting below assumes RGB, so any other group colour space is only reported
            // and processing continues.
            if (mask.Group.GroupObject["CS"] is not null && !(mask.Group.GetCS(null) is Graphics.ColourSpace.RGB))
                Globals.NonFatalOperationalError("PostProcess mask: works in RGB, but group CS = " + mask.Group.GetCS(null).GetType()?.ToString(), true);
            var targetData = img.LockBits(img.Bounds(), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
            var count = targetData.Stride * targetData.Height;
            var targetBits = new byte[count];
            Marshal.Copy(targetData.Scan0, targetBits, 0, count);
            var n = 0;
            var inp = new float[1];
            // Rows are walked with no padding skipped, which relies on 32-bit rows being exactly
            // width·4 bytes; bytes run B, G, R, A in memory.
            for (var row = 0; row < img.Height; row++)
            {
                for (var col = 0; col < img.Width; col++)
                {
                    // Alpha masks start from the pixel's own alpha.
                    var lum = targetBits[n + 3] / 255f; //alpha
                    if (mask.Luminosity)
                    {   //note that if the SMask is built from DCT images, this is going to look funny
                        // Luminosity masks weight red .3, green .59 and blue .11: white gives 1
                        // and pure red gives .3, stored as alpha 76.
                        lum = (.3f * targetBits[n + 2] + .59f * targetBits[n + 1] + .11f * targetBits[n]
                               ) / 255;
                    }
                    if (transferFunc != null)
                    {
                        inp[0] = lum;
                        lum = transferFunc.Calculate(inp)[0];
                    }
                    // With shape as the alpha source, an alpha mask is inverted; luminosity masks
                    // are left as computed.
                    if (CurrentState.AlphaSourceIsShape && !mask.Luminosity)
                        lum = 1 - lum;
                    targetBits[n + 3] = (byte)(lum * 255);
                    n += 4;
                }
            }
            Marshal.Copy(targetBits, 0, targetData.Scan0, count);
            img.UnlockBits(targetData);
        }

        /// <summary>
        /// Makes sure the current soft mask has a bitmap at the right pixel size, rendering its
        /// group with an independent processor when needed.
        /// </summary>
        protected override void EnsureSoftMaskPrepared()
        {
            // The log indent rises only when a mask is about to be computed, and the finally block
            // lowers it under the same condition.
            var logging = CurrentState.SoftMask != null && CurrentState.SoftMask.CalculatedMask == null;
            if (logging)
            {
                if (LogForm || LogManualRender)
                {
                    Indent += 2;
                }
            }
            try
            {
                var sm = CurrentState.SoftMask;
                // No mask, or one already known to be empty, needs no work.
                if (sm == null || sm.CalculatedEmpty) return;
                m_CurrentFormName = "SMASK";
                if (sm.CalculatedMask != null)
                {
                    // A cached bitmap is reused when its size still matches within two pixels;
                    // otherwise it is discarded and rendered again, then recorded on the root so
                    // Dispose can release it.
                    if (IsSMaskCacheCorrectSize(sm))
                        return;
                    sm.RemoveCalculatedCopy();
                }
                ((RenderProcessor)Root).m_RenderedSMasks.Add(sm);
                var fillColour = sm.BackgroundColour?.OutputColour ?? Color.Transparent;
                var savedLogProcCoords = LogProcCoords;
                // Processor-coordinate logging is switched on for the mask render when
                // manual-render logging is on, and restored straight after.
                LogProcCoords = LogManualRender || LogProcCoords;
                // The mask group renders onto a bitmap filled with the mask's background colour,
                // or transparent when there is none.
                var p = CreateIndependentProcessor(this, new Matrix(), sm.Group, fillColour) as RenderProcessor;
                LogProcCoords = savedLogProcCoords;
                if (p != null && !p.RenderOutputBox.IsEmpty)
                {
                    p.InitialiseFromPDF(sm.Group);
                    sm.CalculatedMask = p.Execute(m_Cancellation);
                    // Luminosity masks and masks with a transfer function need post-processing;
                    // other alpha masks are used as rendered.
                    if (sm.Luminosity || sm.ContainsKey("TR"))
                    {
                        //this sends the colours through a TR function, it could also make the backdrop transparent instead of opaque, so this step is required even if TR function ends up null
                        PostProcessSoftMask(sm.CalculatedMask, sm);
                    }
                }
                else
                {
                    // A group too small to render is marked empty, which later makes ManualRender
                    // skip drawing under this mask.
                    sm.CalculatedEmpty = true;
                    sm.CalculatedMask = null;
                }
            }
            finally
            {
                m_CurrentFormName = "";
                if (logging)
                {
                    if (LogForm || LogManualRender)
                    {
                        Indent -= 2;
                        MaskIndex++;
                    }
                }
            }
        }

        /// <summary>
        /// Compares a cached mask bitmap with the pixel size the mask group would have now: bounds
        /// through the unprescaled CTM, cut to the output box, then through the external matrix.
        /// </summary>
        protected bool IsSMaskCacheCorrectSize(SMask mask)
        {
            //if the page has changed dimensions since the last time, 
            //need to invalidate the mask. Also the case if render settings changed.
            var calcedMask = (Bitmap)mask.CalculatedMask;
            var maskRect = CurrentState.CTMWithoutPreScale.TransformRectangle(mask.Group.BoundingBox);
            maskRect.Intersect(GraphicsOutputBox);
            maskRect = ExternalMatrix.TransformRectangle(maskRect);
            var maskSize = maskRect.Size;
            // Two pixels of tolerance allows for rounding: an expected 100.6 by 50 matches a
            // 100×49 bitmap.
            return Math.Abs(maskSize.Width - calcedMask.Width) < 2f
                && Math.Abs(maskSize.Height - calcedMask.Height) < 2f;
        }

        /// <summary>
        /// Rendered tiles keyed by pattern dictionary; each processor keeps its own cache.
        /// </summary>
        protected Dictionary<PDFDictionary, TiledColour> TileCache;

        /// <summary>
        /// Renders a tiling pattern's cell once into a bitmap and wraps it, with the pattern
        /// matrix, as a tiled colour.
        /// </summary>
        public override PDFColour GetTileColour(ColourSpace space, PDFDictionary pattern)
        {
            if (TileCache == null)
                TileCache = new Dictionary<PDFDictionary, TiledColour>();
            if (TileCache.ContainsKey(pattern))
                return TileCache[pattern];
            var bbox = ((PDFArray)pattern["BBox"]).ToRectangle();
            var mtx = ((PDFArray)pattern.Contents["Matrix"]).ToMatrix();
            ((LoggingProcessor)Root).Indent += 4;
            // The tile is rendered ten times larger for detail: a 20×20 bounding box becomes about
            // 200×200 pixels, and the pattern matrix is shrunk by ten so the tile maps back to its
            // real size.
            const float tileMult = 10f;
            bbox.Width *= tileMult;
            bbox.Height *= tileMult;
            mtx.Scale(1 / tileMult, 1 / tileMult);

            var sub = new RenderProcessor((IGraphicsStreamContainer)pattern, new Matrix(), bbox);
            sub.CreateImage(Color.Transparent);
            // A fresh state with no soft mask and full alpha keeps the tile independent of the
            // state where the pattern is used.
            sub.CurrentState = new GraphicsState()
            {
                SoftMask = null,
                FillAlphaConstant = 1f,
                StrokeAlphaConstant = 1f
            };
            // The tenfold scale is prepended after CreateImage has set up the output matrix, and
            // the CTM is copied from it afterwards.
            sub.GraphicsOutputMatrix.Scale(tileMult, tileMult, MatrixOrder.Prepend);
            sub.CurrentState.SetCTM(sub.GraphicsOutputMatrix);
            // ExecuteAll is called rather than Execute, because Execute would replace the state
            // prepared above.
            sub.ExecuteAll();
            var image = (Bitmap)sub.FinaliseOutput();

            var tc = new TiledColour(space, image, mtx);
            TileCache.Add(pattern, tc);
            ((LoggingProcessor)Root).Indent -= 4;

            return tc;
        }
    }
}
