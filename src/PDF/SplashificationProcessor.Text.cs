using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Text;
using System.Linq;
using Splash.PDF.Fonts;
using Splash.PDF.Graphics;
using GraphicsState = Splash.PDF.Graphics.GraphicsState;

namespace Splash.PDF
{
    /// <summary>
    /// Splashification processor that converts PDF text into text shapes
    /// </summary>
    internal class SplashificationTextProcessor : SplashificationProcessor
    {
        /// <summary>
        /// Millimetres per PDF point
        /// </summary>
        private const float MMPerPoint = 0.35277778f;

        private TextLine m_CurrentShape;
        private RichTextEngineWithPDF m_TextEngine;
        private PointF m_ExpectedPosition;
        private PrivateFontCollection m_Fonts;
        private bool m_FirstLine;
        private float m_LargestAscent;
        private readonly PointF[] m_MatrixBuffer = new PointF[1];

        public SplashificationTextProcessor(PageWithPDF splashPage) : base(splashPage) { }

        protected override void ShowString(string text)
        {
            if (text == "")
                return;
            var preScale = CurrentState.PreScale;
            var font = CurrentState.TextFont;
            var fontSize = CurrentState.TextFontSize * preScale;
            using var offsetTransform = new Matrix(CurrentState.HorizontalScaling / 100, 0, 0, 1, 0, CurrentState.TextRise * preScale);

            RequireSetting(CurrentState.HorizontalScaling, 100);

            var textPosition = GetOutputPosition();
            if (m_CurrentShape == null)
                StartShape();
            else if (!CloseEnough(m_ExpectedPosition, textPosition))
            {
                //new position is not as expected coming from the current string or the current line, either start a new shape, or a new line
                //within the existing shape
                if (CloseEnough(m_TextEngine.GetNextLineStart(GetTextStyle()), textPosition))
                {
                    //we use GetNextLineStart() with the current style because we expect the new text to continue using that style
                    m_TextEngine?.StartNewLine();
                    m_FirstLine = false;
                }
                else
                    StartShape();
            }

            m_Fonts ??= new PrivateFontCollection();
            if (!(font is Type3Font))
                font.EnsureFontFamily(m_Fonts);

            float width = 0;

            var renderText = font.RecodeStringForRender(text);
            foreach (var c in renderText)
            {
                var w0 = font.GetStringWidth(c);
                width += w0 * CurrentState.TextFontSize + CurrentState.CharacterSpacing;
                if (c == ' ')
                    width += CurrentState.WordSpacing;
            }
            width = CurrentState.HorizontalScaling / 100 * width;
            var height = CurrentState.TextFontSize * (font.GetCellAscent() + font.GetCellDescent()) / font.GetEmHeight() * preScale;

            if (m_FirstLine)
                m_LargestAscent = Math.Max(m_LargestAscent, font.GetCellAscent() / font.GetEmHeight() * preScale);

            if (font is Type3Font t3Font)
            {
                throw new NotSupportedException("Cannot splashify Type3Font");
            }
            else
            {
                var to_unicode = font.ToUnicode(text);

                //this check is a bit of a workaround; we should really do a per-character match
                if (to_unicode.Contains('\r') || to_unicode.Contains('\0') || !font.HasMeaningfulUnicodeMapping)
                {
                    //can't really have any text in shapes - 
                    LimitQuality(PDFFragment.ConversionQualities.Failed);
                    return;
                }

                if (CurrentState.ClippingPath != null && !string.IsNullOrWhiteSpace(to_unicode))
                {
                    //we are clipping - if we fall outside the bounds, mark this as imperfect
                    //just need to check if we're fully within the rectangle
                    if (CurrentState.ClipSimpleRectangle.IsEmpty)
                        LimitQuality(PDFFragment.ConversionQualities.Imperfect);
                    else
                    {
                        //instead of doing a full check of the outline, we're going to just check if we're within the bbox of the clip
                        var cellRect = new RectangleF(0, -font.GetCellAscent() * fontSize / font.GetEmHeight() * Math.Sign(fontSize), width, height);
                        cellRect = Geometry.TransformRectangle(offsetTransform, cellRect);
                        if (fontSize > 0)
                            //we need to flip the cellRect about the X-axis
                            using (var flipTransform = new Matrix(1, 0, 0, -1, 0, 0))
                                cellRect = Geometry.TransformRectangle(flipTransform, cellRect);
                        cellRect = Geometry.TransformRectangle(TextMatrix, cellRect);
                        if (!Geometry.ContainsApprox(CurrentState.ClipSimpleRectangle, cellRect, 0.05f))
                        {
                            LimitQuality(PDFFragment.ConversionQualities.Imperfect);
                            System.Diagnostics.Debug.WriteLine("TextPath extends beyond clipping region");
                        }
                    }
                }

                TextMatrix.Translate(width, 0f);
                m_ExpectedPosition = GetOutputPosition();
                m_CurrentShape.IncludePoint(m_ExpectedPosition);
                m_TextEngine.AddPDFText(to_unicode, GetTextStyle());

                switch (CurrentState.TextRenderingMode)
                {
                    case GraphicsState.TextRenderingModes.Invisible:
                        LimitQuality(PDFFragment.ConversionQualities.InvisibleOnly);
                        break;
                    case GraphicsState.TextRenderingModes.Fill:
                    case GraphicsState.TextRenderingModes.FillAndStroke:
                    //we don't do strokes this year
                        break;
                    default:
                        LimitQuality(PDFFragment.ConversionQualities.InvisibleOnly);
                        break;
                }
            }
        }

        private void StartShape()
        {
            EndShape();
            m_ExpectedPosition = GetOutputPosition();
            m_CurrentShape = new TextLine(m_ExpectedPosition, true);
            m_FirstLine = true;
            m_LargestAscent = 0;
            m_TextEngine = (RichTextEngineWithPDF)m_CurrentShape.Text;
            m_CurrentShape.TextStyle.SetDefaults();
            m_CurrentShape.TextStyle.Alignment = StringAlignment.Near;
            m_TextEngine.SetText("");
            ResultingShapes.Add(m_CurrentShape);
        }

        private void EndShape()
        {
            if (m_CurrentShape == null)
                return;
            m_TextEngine.EndPDFText(); //this converts text bounds and positions to baseline
            m_TextEngine = null;
            if (string.IsNullOrWhiteSpace(m_CurrentShape.LabelText))
                ResultingShapes.Remove(m_CurrentShape);
            m_CurrentShape = null;
        }

        private Shape.TextStyleC GetTextStyle()
        {
            var origin = GetOutputPosition(PointF.Empty);
            var oneUserUp = GetOutputPosition(new PointF(0, CurrentState.TextFontSize));
            var dist = Geometry.DistanceBetween(origin, oneUserUp);
            var splashSize = dist / MMPerPoint;
            splashSize = (float)Math.Round(splashSize, 2); //to deal with half-pixel accuracy issues
            Shape.TextStyleC style;
            if (FontIdentificationPDF.SavedMatches.ContainsKey(CurrentState.TextFont.FontName))
            {
                style = new Shape.TextStyleC()
                {
                    Face = "Arial",
                    Style = FontStyle.Regular
                };
                var fontMatch = FontIdentificationPDF.SavedMatches[CurrentState.TextFont.FontName];
                if (fontMatch.Quality >= FontIdentificationPDF.Qualities.OK)
                {
                    style.Face = fontMatch.WindowsName;
                    style.Style = fontMatch.WindowsStyle; //NB. does not support the concept of underline, overstrike, strikeout, like this
                }
                else if (fontMatch.Quality == FontIdentificationPDF.Qualities.NoMatch)
                {
                    //can't have text not in shapes, so can't be perfect
                    LimitQuality(PDFFragment.ConversionQualities.InvisibleOnly);
                }
            }
            else
            {
                //We do this explicitly to get failed match flags
                style = new PDFFragment.TextStyleWithPDF(CurrentState.TextFont);
            }
            style.Colour = CurrentState.FillColour.OutputColour;
            style.Alignment = StringAlignment.Near;
            style.Size = splashSize;
            return style;
        }

        private PointF GetOutputPosition() => GetOutputPosition(new PointF(0, CurrentState.TextRise));

        private PointF GetOutputPosition(PointF textPosition)
        {
            m_MatrixBuffer[0] = textPosition;
            TextMatrix.TransformPoints(m_MatrixBuffer);
            CurrentState.CTM.TransformPoints(m_MatrixBuffer);
            return m_MatrixBuffer[0];
        }

        private bool CloseEnough(PointF expected, PointF actual) => Math.Abs(expected.X - actual.X) < 1 && Math.Abs(expected.Y - actual.Y) < .5;

        private void RequireSetting(float actualValue, float requiredValue)
        {
            const double tolerance = 1.01; //allow 1% departure from expected or ideal values before downgrading conversion quality
            const double tolerance2 = 1.15; //anything but clear departure from expected value means it's simply invisible

            var ratio = actualValue.PositiveRatio(requiredValue);
            if (ratio > tolerance2)
            {
                LimitQuality(PDFFragment.ConversionQualities.InvisibleOnly);
                return;
            }
            if (ratio > tolerance)
                LimitQuality(PDFFragment.ConversionQualities.Imperfect);
        }

        protected override void PaintPath(GraphicsPath path, bool fill, bool stroke)
        {
            if (System.Diagnostics.Debugger.IsAttached) System.Diagnostics.Debugger.Break();
            throw new NotSupportedException();
        }

        protected override void EndExecuteFragment() => EndShape();

        protected override void Dispose(bool disposing)
        {
            EndShape();
            base.Dispose(disposing);

            m_Fonts?.Dispose();
            m_Fonts = null;
        }
    }
}
