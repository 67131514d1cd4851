using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using Splash.PDF.Fonts;
using Splash.PDF.Graphics;
using GraphicsState = Splash.PDF.Graphics.GraphicsState;

namespace Splash.PDF
{
    /// <summary>
    /// Processor which takes a PDFPage representation and generates a bitmap representing it
    /// </summary>
    internal class SplashRenderProcessor : RenderProcessor, ISplashProcessor
    {
        /// <summary>
        /// Millimetres per PDF point
        /// </summary>
        private const float MMPerPoint = 0.35277778f;

        /// <summary>
        /// Scale from millimetres to output pixels when rendering into a bitmap
        /// </summary>
        private const float RenderScale = 5.6692915f;

        /// <summary>
        /// The clipping region of the output canvas, specified by Splash for SplashRenderProcessors
        /// </summary>
        private Region m_SplashClip;

        /// <summary>
        /// If true, show vector content as highlighter rather than inked (when rendering onto a SolidCanvas via an UnderneathCanvas)
        /// </summary>
        public bool RenderHighlight;

        /// <summary>
        /// If true, show the areas where markings are permitted to by placed by the Data Entry engine
        /// </summary>
        public bool RenderPermittedAreas;

        /// <summary>
        /// Pixels are rendered with strokeAlphaModifier as transparency, for ram fonts and such like
        /// </summary>
        public float StrokeAlphaModifier;

        /// <summary>
        /// Pixels are rendered with fillAlphaModifier as transparency, for ram fonts and such like
        /// </summary>
        public float FillAlphaModifier;

        /// <summary>
        /// For existing PDFs, a mapping from output colours to replace - page turner
        /// </summary>
        public ColourMap ColourMapping;

        /// <summary>
        /// Used to start executing the content of a PDF page, drawing it into Splash - will usually be the result of
        /// PDFPage.ConvertContent or ConvertAnnotations
        /// </summary>
        /// <param name="splashPage">A Page object with a PDFPage property, which will be rendered onto the Canvas, ignoring splash shapes</param>
        /// <param name="output">The Canvas to draw the element of the Page onto (override the own graphics of the Page)</param>
        /// <returns>The processor object: make sure to call Dispose at the end of the execution of the content</returns>
        public static SplashRenderProcessor ForPageIntoCanvas(Splash.Page splashPage, Canvas output)
        {
            var pdfPage = splashPage as PageWithPDF ?? throw new InvalidOperationException();
            var netCanvas = output as NetCanvas;
            if (netCanvas == null)
                throw new UserException("Cannot print or export a page containing PDF content - it must be saved as Splash first", false);
            var xform = pdfPage.FromPDFPage.GetRotationMatrix();
            xform.Scale(MMPerPoint, -MMPerPoint);
            var graphics = netCanvas.Underlying;
            var proc = new SplashRenderProcessor(xform, pdfPage.FromPDFPage.BoundingBox, graphics.Transform.Clone())
            {
                m_SplashClip = graphics.ClipBounds.Width < 50000 ? graphics.Clip : null
            };
            proc.InitialiseOnExistingGraphics(graphics);
            proc.SetNoLogging();
            return proc;
        }

        /// <summary>
        /// Used to render the PDF page for editing for some actions
        /// </summary>
        /// <param name="page">The page to render (has a PDF page to render)</param>
        /// <returns>The graphics processor with the output of the 'canvas'</returns>
        public static SplashRenderProcessor ForPageIntoBitmap(Page page)
        {
            var pageHeight = page.BoundingBoxWithRotate.Height * MMPerPoint;
            var xform = page.GetRotationMatrix();
            xform.Scale(MMPerPoint, -MMPerPoint);
            //now we have xform that goes from the PDF fragment space into netSpace, but by
            //rotating '90' or similar it also rotates the origin, we need to translate by some
            //amounts to move the origin back again
            var xformToPage = new Matrix();
            xformToPage.Scale(RenderScale, RenderScale);
            var shift = (int)(pageHeight * RenderScale);
            xformToPage.Translate(0, shift, MatrixOrder.Append);
            //then scale it by the render resolution to produce an output Matrix
            var proc = new SplashRenderProcessor(xform, page.BoundingBox, xformToPage);
            proc.CreateImage(Color.White, true);
            return proc;
        }

        internal Bitmap FinalisePDFConversion() => (Bitmap)FinaliseOutput();

        private SplashRenderProcessor(Matrix outputMatrix, RectangleF bbox, Matrix externalMatrix)
            : base(outputMatrix, bbox, externalMatrix)
        {
            StrokeAlphaModifier = 1;
            FillAlphaModifier = 1;
        }
        private SplashRenderProcessor(Matrix outputMatrix, RectangleF bbox, SplashRenderProcessor container):
            base(outputMatrix, bbox, container)
        {
            StrokeAlphaModifier = 1;
            FillAlphaModifier = 1;
        }
        public void StartExecuteFragment(PDFFragment fragment)
        {
            StateStack.Clear();
            CurrentState = fragment.InitialState.Clone();
            TextMatrix = fragment.TextMatrix?.Clone();
            TextLineMatrix = fragment.TextLineMatrix?.Clone();
            CommandState = fragment.InitialCommandState;
            Resources = fragment.Resources;
            ColourMapping = fragment.GetResultingColourMap();
            EnsureSoftMaskPrepared();
        }
        protected override void SetOutputXformAndClip()
        {
            m_RenderGraphics.Transform = ExternalMatrix.Clone();
            if (m_SplashClip != null)
                m_RenderGraphics.Clip = m_SplashClip.Clone();
            else
                m_RenderGraphics.ResetClip();
            m_RenderGraphics.MultiplyTransform(CurrentState.CTM, MatrixOrder.Prepend);
            if (CurrentState.ClippingPath != null)
                m_RenderGraphics.IntersectClip(CurrentState.ClippingPath);
        }
        protected override Processor CreateIndependentProcessor(Processor outerPage, Matrix requestedMatrix, IGraphicsStreamContainer form, Color backColour)
        {
            if (!(outerPage is SplashRenderProcessor outerProc))
                throw new ArgumentException("Expected RenderProcessor");
            var proc = new SplashRenderProcessor(requestedMatrix, form.BoundingBox, outerProc);
            if (!proc.CreateImage(backColour, true))
                return null;
            return proc;
        }
        protected override Processor CreateSubProcessor(Processor outerPage, Matrix requestedMatrix, IGraphicsStreamContainer form)
        {
            var parent = (SplashRenderProcessor)outerPage;
            var proc = new SplashRenderProcessor(requestedMatrix, form.BoundingBox, parent)
            {
                m_Graphics = parent.m_Graphics,
                m_img = parent.m_img,
            };
#pragma warning disable IDE0059 // Unnecessary assignment of a value
            var dummy = LogForm;
#pragma warning restore IDE0059 // Unnecessary assignment of a value
            return proc;
        }
        protected override void PaintPath(GraphicsPath path, bool fill, bool stroke)
        {
            var netAFill = CurrentState.StrokeAlphaConstant;
            var netAStroke = CurrentState.FillAlphaConstant;
            var alphaSourceIsShape = CurrentState.AlphaSourceIsShape;
            var fillColour = CurrentState.FillColour;
            var strokeColour = CurrentState.StrokeColour;
            if (RenderPermittedAreas)
            {
                CurrentState.StrokeAlphaConstant = 0;
                CurrentState.FillAlphaConstant = 1;
                CurrentState.FillColour = ColourSpace.DeviceRGB.CreateColour(new float[] { 1, 1, 1 });
            }
            else
            {
                if (stroke && RenderHighlight)
                {
                    CurrentState.StrokeColour = ColourSpace.DeviceRGB.FromNetColour(Shape.CurrentHighlightColour);
                    CurrentState.StrokeAlphaConstant = Shape.CurrentHighlightColour.A / 255f;
                    CurrentState.AlphaSourceIsShape = false;
                }
                else
                {
                    if (ColourMapping?.HasMappingFor(strokeColour.OutputColour) ?? false)
                        CurrentState.StrokeColour = ColourSpace.DeviceRGB.FromNetColour(ColourMapping[strokeColour.OutputColour]);
                    CurrentState.StrokeAlphaConstant *= StrokeAlphaModifier;
                }
                if (fill && RenderHighlight && !IsWhite(CurrentState.FillColour.OutputColour))
                {
                    CurrentState.FillColour = ColourSpace.DeviceRGB.FromNetColour(Shape.CurrentHighlightColour);
                    CurrentState.FillAlphaConstant = Shape.CurrentHighlightColour.A / 255f;
                    CurrentState.AlphaSourceIsShape = false;
                }
                else
                {
                    if (ColourMapping?.HasMappingFor(fillColour.OutputColour) ?? false)
                        CurrentState.FillColour = ColourSpace.DeviceRGB.FromNetColour(ColourMapping[fillColour.OutputColour]);
                    CurrentState.FillAlphaConstant *= FillAlphaModifier;
                }
            }


            base.PaintPath(path, fill || RenderPermittedAreas, stroke && !RenderPermittedAreas);

            CurrentState.StrokeAlphaConstant = netAFill;
            CurrentState.StrokeColour = strokeColour;
            CurrentState.FillAlphaConstant = netAStroke;
            CurrentState.FillColour = fillColour;
            CurrentState.AlphaSourceIsShape = alphaSourceIsShape;
        }
        protected override void ShowString(string text)
        {
            if (RenderPermittedAreas)
                return;
            var fillAlpha = CurrentState.FillAlphaConstant;
            var textAlphaSourceIsShape = CurrentState.AlphaSourceIsShape;
            var fillColour = CurrentState.FillColour;
            var strokeColour = CurrentState.StrokeColour;

            if (CurrentState.TextRenderingMode == GraphicsState.TextRenderingModes.Fill && RenderHighlight && !IsWhite(CurrentState.FillColour.OutputColour))
            {
                CurrentState.FillColour = ColourSpace.DeviceRGB.FromNetColour(Shape.CurrentHighlightColour);
                CurrentState.FillAlphaConstant = Shape.CurrentHighlightColour.A / 255f;
                CurrentState.AlphaSourceIsShape = false;
            }
            else
            {
                if (ColourMapping?.HasMappingFor(strokeColour.OutputColour) ?? false)
                    CurrentState.StrokeColour = ColourSpace.DeviceRGB.FromNetColour(ColourMapping[strokeColour.OutputColour]);
                if (ColourMapping?.HasMappingFor(fillColour.OutputColour) ?? false)
                    CurrentState.FillColour = ColourSpace.DeviceRGB.FromNetColour(ColourMapping[fillColour.OutputColour]);
            }

            base.ShowString(text);
            CurrentState.FillAlphaConstant = fillAlpha;
            CurrentState.AlphaSourceIsShape = textAlphaSourceIsShape;
            CurrentState.FillColour = fillColour;
            CurrentState.StrokeColour = strokeColour;
        }
        private static bool IsWhite(Color col) => col.R + col.B + col.G >= 759;
    }
}
