using System;
using System.Drawing;

namespace Splash
{
    /// <summary>
    /// An ellipse, dragged out by its bounding rectangle
    /// </summary>
    public class Ellipse : BoundsDefinesWithVerbs
    {
        public LineStyleC LineStyle = new LineStyleC();
        public FillStyleC FillStyle = new FillStyleC();

        public Ellipse()
        { }

        public Ellipse(RectangleF bounds)
        {
            m_Bounds = bounds;
        }

        public override Shapes ShapeCode => Shapes.Ellipse;

        public override AllowedActions Allows => base.Allows | AllowedActions.Fill;

        public override bool IsFilled => FillStyle.Pattern != FillStyleC.Patterns.Empty && FillStyle.Colour.A > 0;

        public override string StatusInformation(bool ongoing)
        {
            return Strings.Item("Info_Width") + ": " + Measures.FormatLength(m_Bounds.Width) + ", " + Strings.Item("Info_Height") + ": " + Measures.FormatLength(m_Bounds.Height);
        }

        public override StyleBase StyleObjectForParameter(Parameters parameter, bool applyingDefault = false)
        {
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

        public override RectangleF RefreshBounds(bool withShadow = false)
        {
            RectangleF bounds = base.RefreshBounds(withShadow);
            bounds.Inflate(LineStyle.Width / 2, LineStyle.Width / 2);
            return bounds;
        }

        public override bool HitTestDetailed(PointF click, float scale, bool treatAsFilled)
        {
            float tolerance = Math.Max(LineStyle.Width, 4 / scale);
            float a = m_Bounds.Width / 2, b = m_Bounds.Height / 2;
            PointF centre = Centre;
            // the scaled distance: 1 on the outline
            double distance = Math.Sqrt(Math.Pow((click.X - centre.X) / (a + tolerance), 2) + Math.Pow((click.Y - centre.Y) / (b + tolerance), 2));
            if (distance > 1)
                return false;
            if (treatAsFilled || IsFilled)
                return true;
            return a <= tolerance || b <= tolerance || Math.Sqrt(Math.Pow((click.X - centre.X) / (a - tolerance), 2) + Math.Pow((click.Y - centre.Y) / (b - tolerance), 2)) >= 1;
        }

        public override void ApplyTransformation(Transformation transformation)
        {
            base.ApplyTransformation(transformation);
            transformation.TransformScalar(ref LineStyle.Width);
        }

        protected override void PrepareDraw(DrawResources resources)
        {
            DefaultPrepareLineDraw(resources, LineStyle);
            Filled.DefaultPrepareFillDraw(FillStyle, resources, false);
        }

        protected override void InternalDraw(Canvas gr, DrawResources resources)
        {
            gr.Ellipse(m_Bounds, resources.MainPen, Lined.WireFrame && resources.Buffer != InvalidationBuffer.NotApplicable ? null : resources.MainBrush);
        }

        public override void Load(DataReader reader)
        {
            base.Load(reader);
            LineStyle = LineStyleC.Read(reader);
            FillStyle = FillStyleC.Read(reader, out m_TextureID);
        }

        public override void Save(DataWriter writer)
        {
            base.Save(writer);
            LineStyle.Write(writer);
            FillStyle.Write(writer);
        }

        private Guid m_TextureID;

        public override void UpdateReferencesObjectsCreated(Document document, DataReader reader)
        {
            base.UpdateReferencesObjectsCreated(document, reader);
            if (!m_TextureID.Equals(Guid.Empty))
                FillStyle.Texture = document.FindSharedImage(m_TextureID);
        }

        public override void CopyFrom(Datum other, CopyDepth depth, Mapping mapID)
        {
            base.CopyFrom(other, depth, mapID);
            Ellipse ellipse = (Ellipse)other;
            LineStyle = ellipse.LineStyle.Clone();
            FillStyle = new FillStyleC();
            FillStyle.CopyFrom(ellipse.FillStyle);
        }
    }
}
