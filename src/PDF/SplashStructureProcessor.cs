/*
 * Walks PDF content to track graphics state and text position without drawing anything: painting,
 * image, soft-mask and transparency callbacks do nothing, and ShowString only moves the text
 * matrix by each glyph's advance. StartExecuteFragment records a fragment's starting state on the
 * first pass and restores it on later passes, so a fragment can be rerun from where it began.
 * Forms run in sub-processors linked to this one as their container, while independent processors
 * and FinaliseOutput throw NotSupportedException.
 */
using System.Drawing;
using System.Drawing.Drawing2D;
using Splash.PDF.Fonts;
using Splash.PDF.Graphics;
using GraphicsState = Splash.PDF.Graphics.GraphicsState;

namespace Splash.PDF
{
    /// <summary>
    /// A processor that just cares about the path and present parts of the state
    /// </summary>
    internal class SplashStructureProcessor : Processor, ISplashProcessor
    {
        internal SplashStructureProcessor(Page pdfPage)
            : this(MatrixForConstructorMMOutput(pdfPage), pdfPage.BoundingBox)
        {
            Resources = pdfPage.Resources;
        }

        protected SplashStructureProcessor(Matrix outputMatrix, RectangleF bbox, Processor container = null)
            : base(outputMatrix, bbox, container) { }
        /// <summary>
        /// Resets to a fresh state whose CTM is the output matrix. Call this before running a
        /// page's content from its start.
        /// </summary>
        public void InitialiseForPage()
        {
            CurrentState = new GraphicsState();
            CurrentState.SetCTM(GraphicsOutputMatrix);
        }
        /// <summary>
        /// Reads fragment.InitialState, so that state must already be recorded, for example by
        /// StartExecuteFragment. Cloning keeps the stored snapshot unchanged while the fragment
        /// runs.
        /// </summary>
        public void InitialiseForFragment(PDFFragment fragment)
        {
            CurrentState = fragment.InitialState.Clone();
            Resources = fragment.Resources;
            CommandState = fragment.InitialCommandState;
            TextMatrix = fragment.TextMatrix?.Clone();
            TextLineMatrix = fragment.TextLineMatrix?.Clone();
            EnsureSoftMaskPrepared();
        }
        public virtual void StartExecuteFragment(PDFFragment fragment)
        {
            // The first visit stores clones of the current state and matrices. Later visits copy
            // from that store, so repeated passes start from the same state.
            if (fragment.InitialState == null)
            {
                fragment.InitialState = CurrentState.Clone();
                fragment.TextMatrix = TextMatrix?.Clone();
                fragment.TextLineMatrix = TextLineMatrix?.Clone();
                fragment.InitialCommandState = CommandState;
            }
            else
            {
                CurrentState = fragment.InitialState.Clone();
                CommandState = fragment.InitialCommandState;
                TextMatrix = fragment.TextMatrix?.Clone();
                TextLineMatrix = fragment.TextLineMatrix?.Clone();
            }
            // Clears any partly built path so it does not carry into the fragment.
            ResetPath();
        }
        protected override Processor CreateSubProcessor(Processor outerPage, Matrix requestedMatrix, IGraphicsStreamContainer form)
        {
            return new SplashStructureProcessor(requestedMatrix, form.BoundingBox, (SplashStructureProcessor)outerPage);
        }
        protected override Processor CreateIndependentProcessor(Processor outerPage, Matrix requestedMatrix, IGraphicsStreamContainer form, Color background)
        {
            throw new System.NotSupportedException();
        }

        /// <summary>
        /// These empty overrides leave no output, so only state and the text matrix change.
        /// </summary>
        protected override void EnsureSoftMaskPrepared() { }

        protected override object FinaliseOutput() => throw new System.NotSupportedException();

        protected override void PaintPath(GraphicsPath path, bool fill, bool stroke) { }

        protected override void ShowString(string text)
        {
            // Empty strings and text in Invisible mode return here without moving the text matrix.
            if (text == "" || CurrentState.TextRenderingMode == GraphicsState.TextRenderingModes.Invisible)
                return;

            var preScale = CurrentState.PreScale;

            var font = CurrentState.TextFont;
            var fontSize = CurrentState.TextFontSize * preScale;
            // Advances are summed over the recoded characters, one width per character.
            text = font.RecodeStringForRender(text);
            foreach (var c in text)
            {
                var w0 = font.GetStringWidth(c);
                // For example, fontSize 12, HorizontalScaling 100 and w0 0.5 give 6, and
                // CharacterSpacing 0.5 makes it 6.5. A space then also adds WordSpacing.
                var tx = fontSize * CurrentState.HorizontalScaling / 100 * w0;
                tx += CurrentState.CharacterSpacing * preScale;

                if (c == ' ')
                    tx += CurrentState.WordSpacing * preScale;

                TextMatrix.Translate(tx, 0f);
            }
        }

        protected override void RenderTransparencyGroupInitialBackground(TransparencyGroup form, Processor sub) { }

        protected override void RenderTransparencyGroupResult(RectangleF graphicsOutputBounds, object result) { }

        protected override void RenderImage(ImageObject image, Bitmap img) { }

        protected override void PostProcessSoftMask(object image, SMask mask) { }

        protected override void RenderStencilImage(ImageObject stream, Bitmap img, Color outputColour) { }
    }
}
