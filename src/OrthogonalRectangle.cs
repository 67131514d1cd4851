/*
 * An axis-aligned rectangle whose geometry is the m_Bounds kept by its base class; this class adds
 * the line and fill styles, drawing, hit testing and storage of those styles. A texture fill is
 * read in Load only as an identifier and is turned into the shared image in
 * UpdateReferencesObjectsCreated, so the identifier must survive between the two calls. Style
 * edits reach the styles through StyleObjectForParameter.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

namespace Splash
{
    /// <summary>
    /// A rectangle with its sides along the page's axes, dragged out from one corner to the opposite one (as used for answer boxes)
    /// </summary>
    public class OrthogonalRectangle : BoundsDefinesWithVerbs
    {
        public LineStyleC LineStyle = new LineStyleC();
        public FillStyleC FillStyle = new FillStyleC();
        /// <summary>
        /// The texture identifier read by Load; Guid.Empty when the fill has no texture.
        /// </summary>
        private Guid m_TextureID;

        public override Shapes ShapeCode => Shapes.OrthogonalRectangle;

        public override AllowedActions Allows => base.Allows | AllowedActions.Fill;

        /// <summary>
        /// Counts as filled only with a pattern and a colour that is not fully transparent.
        /// </summary>
        public override bool IsFilled => FillStyle.Pattern != FillStyleC.Patterns.Empty && FillStyle.Colour.A > 0;

        public override List<Prompt> GetPrompts()
        {
            return new List<Prompt>
            {
                new Prompt(ShapeVerbs.Choose, "OrthogonalRectangle_Choose", "OrthogonalRectangle_Choose"),
                new Prompt(ShapeVerbs.Cancel, "CancelAll", "CancelAll")
            };
        }

        /// <summary>
        /// The bounds are widened by the line width.
        /// </summary>
        public override RectangleF RefreshBounds(bool withShadow = false) => Lined.RefreshBoundsFromBounds(this, withShadow, LineStyle.Width);

        public override bool HitTestDetailed(PointF click, float scale, bool treatAsFilled)
        {
            // The tolerance is half the larger of the line width and 4 / scale; with width 1 and
            // scale 2 it is 1.
            float tolerance = Math.Max(LineStyle.Width, 4 / scale) / 2;
            RectangleF outer = m_Bounds;
            outer.Inflate(tolerance, tolerance);
            if (!outer.Contains(click))
                return false;
            RectangleF inner = m_Bounds;
            inner.Inflate(-tolerance, -tolerance);
            // An unfilled rectangle is hit only in a band along its edges. When the rectangle is
            // narrower than twice the tolerance, the inner rectangle gets a negative size and
            // contains nothing, so every click inside the outer rectangle hits.
            return treatAsFilled || IsFilled || !inner.Contains(click);
        }

        protected override void PrepareDraw(DrawResources resources)
        {
            DefaultPrepareLineDraw(resources, LineStyle);
            Filled.DefaultPrepareFillDraw(FillStyle, resources, false);
        }

        protected override void InternalDraw(Canvas gr, DrawResources resources)
        {
            // Draws only when there is a pen or a brush.
            if (resources.MainPen != null || resources.MainBrush != null)
                gr.Rectangle(m_Bounds, resources.MainPen, resources.MainBrush);
        }

        public override StyleBase StyleObjectForParameter(Parameters parameter, bool applyingDefault = false)
        {
            // Line parameters go to LineStyle and fill parameters to FillStyle; anything else goes
            // to the base.
            switch (parameter)
            {
                case Parameters.LineColour:
                case Parameters.LineWidth:
                case Parameters.LinePattern:
                    return LineStyle;
                case Parameters.FillColour:
                case Parameters.FillPattern:
                    return FillStyle;
            }
            return base.StyleObjectForParameter(parameter, applyingDefault);
        }

        public override void Load(DataReader reader)
        {
            base.Load(reader);
            // The read order must match Save: line style, then fill style.
            LineStyle = LineStyleC.Read(reader);
            FillStyle = FillStyleC.Read(reader, out m_TextureID);
        }

        public override void Save(DataWriter writer)
        {
            base.Save(writer);
            LineStyle.Write(writer);
            FillStyle.Write(writer);
        }

        public override void UpdateReferencesObjectsCreated(Document document, DataReader reader)
        {
            base.UpdateReferencesObjectsCreated(document, reader);
            // The texture is looked up only after every object in the document exists.
            if (!m_TextureID.Equals(Guid.Empty))
                FillStyle.Texture = document.FindSharedImage(m_TextureID);
        }

        public override void CopyFrom(Datum other, CopyDepth depth, Mapping mapID)
        {
            base.CopyFrom(other, depth, mapID);
            OrthogonalRectangle rectangle = (OrthogonalRectangle)other;
            // The styles are copied, not shared, so editing the copy leaves the original
            // unchanged.
            LineStyle = rectangle.LineStyle.Clone();
            FillStyle = new FillStyleC();
            FillStyle.CopyFrom(rectangle.FillStyle);
        }
    }
}
