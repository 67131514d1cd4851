using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Drawing.Text;
using System.Linq;
using Splash.PDF;
using Splash.PDF.Fonts;

namespace Splash.PDF.Graphics
{
    /// <summary>
    /// Specialised renderer for type 3 fonts, so that the Type3 text drawing commands can produce a rendered
    /// graphic and then that can be used as a character definition.  This is Resolution independent as each
    /// rendered character will be used as a path/fill element.
    /// This only supports the essential commands needed for this process and will ignore the rest.
    /// Note that no colour is specified throughout this process and this is entirely driven by the surrounding file.
    /// </summary>
    class Type3Renderer : Processor
    {
        public Type3Renderer(Type3Font font, GraphicsState outerState, System.Drawing.Graphics renderGraphics, Matrix outerTextMatrix, RectangleF bbox, LoggingProcessor outer)
        : base(outerTextMatrix, bbox, outer)
        {
            Resources = font.ActualiseField<ResourceDictionary>("Resources", "ResourceDictionary");
            CurrentState = outerState.Clone();      // shallow clone should be fine
            CurrentState.SetCTM(GraphicsOutputMatrix);
            CurrentState.AdjustCTM(font.Matrix, true);        //  The coordinate transform is T * Font.Matrix, where T is outer text space
            //  However any character definition can change the outer state with global args, so we therefore
            //  need to restore this on each char
            CurrentState.FillAlphaConstant = 1;
            if (outerState.ClippingPath != null)
            {
                var pen = outerState.ClippingPath.Clone();
                pen.Transform(outerTextMatrix);
                pen.Transform(font.Matrix);         //  Probably usually just the scale factor, but let's not assume!
                CurrentState.SetClip(pen);
            }
            m_Font = font;      //  Metadata about the current glyph bounding stuff
            m_RenderGraphics = renderGraphics;
        }

        public void LoadChar(PDFStream charProc)
        {
            Operations.Clear();
            ParseStream(charProc.GetByteContents());
        }

        public float RenderString(string text, float size)
        {
            float scale = CurrentState.PreScale;
            CurrentState.CTM.Scale(size, size, MatrixOrder.Prepend);
            float xOffset = 0;
            foreach (var c in text)
            {
                LoadChar(m_Font.GetCharProc(c));
                ExecuteAll();
                float w = m_Font.GetCharWidth((char)c);
                w += CurrentState.CharacterSpacing * scale;
                if (c == ' ')
                    w += CurrentState.WordSpacing * scale;
                w *= CurrentState.HorizontalScaling / 100f;
                CurrentState.CTM.Translate(w, 0);               // offset by the amount of the x advance
                xOffset += w;
            }
            CurrentState.CTM.Scale(1 / size, 1 / size, MatrixOrder.Prepend);
            xOffset *= m_Font.Matrix.Elements[0] * size;
            return xOffset;
        }


        protected override object FinaliseOutput()
        {
            return null;
        }

        private System.Drawing.Graphics m_RenderGraphics;
        private readonly Type3Font m_Font;

        //We ignore colour commands wholesale when rendering a type 3 font, since they can be ignored without
        //affecting the shape of the glyphs, which follows from colours occurring separately outside char rendering
        private bool m_NoColour;


        protected override void PaintPath(GraphicsPath path, bool fill, bool stroke)
        {
            //  render it
            //transform it according to the transformations made in the PDF - we need to flip y axis
            m_RenderGraphics.Transform = CurrentState.CTM.Clone();
            m_RenderGraphics.ResetClip();
            float scale = CurrentState.PreScale;
            if (scale != 1)
                path.Transform(new Matrix(scale, 0, 0, scale, 0, 0));       //  Since we can't reasonably guess what the transformations are going to be after an arbitrary 1000-scale render, we send ourselves back up by 1000 before finally rendering to the hardware
            if (fill)
            {
                using (var brush = CurrentState.FillColour.CreateBrush(CurrentState.FillAlphaConstant, scale))
                {
                    m_RenderGraphics.FillPath(brush, path);
                }
            }
            if (stroke)
            {
                using (var pen = CurrentState.StrokeColour.CreatePen(CurrentState.LineWidth * scale, CurrentState.StrokeAlphaConstant))
                {
                    pen.MiterLimit = CurrentState.MitreLimit * scale;
                    pen.LineJoin = CurrentState.NetLineJoin;
                    //  Instead of using Pen.Linecap, we have to use Graphics.DrawPath for that, which won't draw the required
                    //  end caps for some reason.
                    var cap = CurrentState.NetLineCap;
                    pen.SetLineCap(cap, cap, CurrentState.NetDashCap);
                    if (CurrentState.DashPattern != null && CurrentState.DashPattern.Length > 0)
                    {
                        //  Dash pattern is in terms of scaling of line width, but the Line Width is already 
                        //  scaled by the CTM when drawing.  So it needs adjusting back to make it work with
                        //  scaled dash array elements
                        var nrml = CurrentState.DashPattern.Select(d => d <= 0 ? .01f : d / CurrentState.LineWidth).ToArray();
                        //  Terrible hack for PDF Files that want a working dot gap (ie interval > 0) - when we do that it's weird
                        //  It also can't work with a scale of one, since we might have a really small setting...
                        if (cap == LineCap.Round && nrml.Length == 2)
                            nrml[1] = Math.Max(nrml[1] - 1, .001f);
                        pen.DashPattern = nrml;
                        //  And the dash pattern has a phase that needs to be used as well.  Confusingly it's in the other direction too
                        pen.DashOffset = -CurrentState.DashStartPhase / CurrentState.LineWidth;
                    }
                    m_RenderGraphics.DrawPath(pen, path);
                }
            }
        }

        protected override void RenderStencilImage(ImageObject stream, Bitmap img, Color outputColour)
        {
            float scale = CurrentState.PreScale;
            var toScaledPixel = new Matrix(scale / img.Width, 0, 0, -scale / img.Height, 0, scale);
            m_RenderGraphics.Transform = CurrentState.CTM.Clone();
            m_RenderGraphics.MultiplyTransform(toScaledPixel, MatrixOrder.Prepend);
            using (var imgAttributes = MakeStencilImageAttributes(stream, outputColour))
            {
                m_RenderGraphics.DrawImage(img, new RectangleF(0, 0, img.Width, img.Height), imgAttributes);
            }
        }

        protected override void RenderImage(ImageObject image, Bitmap img)
        {
            float scale = CurrentState.PreScale;
            var toScaledPixel = new Matrix(scale / img.Width, 0, 0, -scale / img.Height, 0, scale);
            m_RenderGraphics.Transform = CurrentState.CTM.Clone();
            m_RenderGraphics.MultiplyTransform(toScaledPixel, MatrixOrder.Prepend);
            m_RenderGraphics.DrawImage(img, new RectangleF(0, 0, img.Width, img.Height));
        }


        public override void ExecuteOperation(GfxOperation op)
        {
            switch (op.Operator.Group)
            {
                case GfxOperator.Groups.Colour:
                    if (m_NoColour) return;
                    break;
                case GfxOperator.Groups.Type3Font:
                    m_NoColour = op.Operator.Code == GfxOperator.Codes.d1_Type3Font;        //  Only leave color commands operative if operator is d0; the operators themselves are never executed within a character
                    return;
            }
            base.ExecuteOperation(op);
        }

        protected override void ShowString(string text)     //  Called within a TJ operator
        {
            throw new Exception("Text output not applicable within Type3");
        }

        protected override void RenderTransparencyGroupResult(RectangleF graphicsOutputBounds, object result)
        {
            throw new Exception("Transparency and masking not applicable within Type3");
        }

        protected override void RenderTransparencyGroupInitialBackground(TransparencyGroup form, Processor sub)
        {
            throw new Exception("Transparency and masking not applicable within Type3");
        }

        protected override void PostProcessSoftMask(object image, SMask mask)
        {
            throw new Exception("Transparency and masking not applicable within Type3");
        }

        protected override Processor CreateSubProcessor(Processor outerPage, Matrix requestedMatrix, IGraphicsStreamContainer form)
        {
            throw new Exception("Type 3 cannot create sub-processors");
        }

        protected override Processor CreateIndependentProcessor(Processor outerPage, Matrix requestedMatrix, IGraphicsStreamContainer form, Color background)
        {
            throw new Exception("Type 3 cannot create sub-processors");
        }

        protected internal override void InitialiseFromPDF(IGraphicsStreamContainer PDF)
        {
            throw new InvalidOperationException();
        }

        protected override void EnsureSoftMaskPrepared()
        {
            throw new InvalidOperationException("SoftMask in type 3 fonts not expected");
        }
    }
}
