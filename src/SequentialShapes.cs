using System;
using System.Collections.Generic;
using System.Drawing;

namespace Splash
{
    /// <summary>
    /// Lines joining any number of points: each click adds a vertex, and Complete ends the shape
    /// </summary>
    public class PolyLine : Sequential
    {
        public PolyLine()
        { }

        public PolyLine(List<PointF> points)
        {
            m_Vertices = new List<PointF>(points);
            m_DefinedVertices = m_Vertices.Count;
        }

        public override Shapes ShapeCode => Shapes.PolyLine;

        protected override LineLogics LineLogic => LineLogics.Open;

        public override AllowedActions Allows => base.Allows & ~(AllowedActions.Fill | AllowedActions.FillCombo);

        protected override bool UseBaseline() => false;

        /// <summary>The fewest vertices of the complete shape</summary>
        protected virtual int MinimumVertices => 2;

        public override List<Prompt> GetPrompts()
        {
            List<Prompt> prompts = new List<Prompt> { new Prompt(ShapeVerbs.Choose, "PolyLine_Choose", "PolyLine_Choose") };
            if (m_DefinedVertices >= MinimumVertices)
                prompts.Add(new Prompt(ShapeVerbs.Complete, "PolyLine_Finish", "PolyLine_Finish"));
            prompts.Add(new Prompt(ShapeVerbs.Cancel, "PolyLine_Cancel", "PolyLine_Cancel"));
            return prompts;
        }

        /// <summary>Ends the shape at the last vertex chosen, dropping the one which follows the mouse</summary>
        public override VerbResult CompleteRetrospective()
        {
            if (m_DefinedVertices < MinimumVertices)
                return VerbResult.Rejected;
            SetLength(m_DefinedVertices);
            return VerbResult.Completed;
        }

        protected override void PrepareDraw(DrawResources resources)
        {
            DefaultPrepareLineDraw(resources, LineStyle);
        }
    }

    /// <summary>
    /// A closed shape with any number of vertices: each click adds a vertex, and Complete closes the shape
    /// </summary>
    public class IrregularPolygon : PolyLine
    {
        public IrregularPolygon()
        { }

        public IrregularPolygon(List<PointF> points)
            : base(points)
        { }

        public override Shapes ShapeCode => Shapes.IrregularPolygon;

        protected override LineLogics LineLogic => LineLogics.Closed;

        public override AllowedActions Allows => base.Allows | AllowedActions.Fill;

        protected override int MinimumVertices => 3;

        protected override void PrepareDraw(DrawResources resources)
        {
            DefaultPrepareLineDraw(resources, LineStyle);
            DefaultPrepareFillDraw(FillStyle, resources, false);
        }
    }

    /// <summary>
    /// A triangle: two clicks place the base, and the third the apex
    /// </summary>
    public class Triangle : Sequential
    {
        public override Shapes ShapeCode => Shapes.Triangle;

        protected override int FixedVerticesLength() => 3;

        public override List<Prompt> GetPrompts()
        {
            return new List<Prompt>
            {
                new Prompt(ShapeVerbs.Choose, m_DefinedVertices < 2 ? "Baseline_Choose" : ShapeCode + "_Choose", m_DefinedVertices < 2 ? "Baseline_Choose" : ShapeCode + "_Choose"),
                new Prompt(ShapeVerbs.Cancel, "CancelAll", "CancelAll")
            };
        }

        public override VerbResult Float(ClickPosition pt)
        {
            VerbResult result = base.Float(pt);
            if (m_DefinedVertices >= 2)
                m_Acceptable = !VerticesFormLine(0);
            return result;
        }
    }

    /// <summary>
    /// A rectangle: two clicks place one side, and the third sets the other side (from the distance of the mouse from the first)
    /// </summary>
    public class RectangleShape : Sequential
    {
        public RectangleShape()
        { }

        /// <summary>Creates a rectangle from its four corners, in order round it</summary>
        public RectangleShape(PointF[] corners)
        {
            m_Vertices = new List<PointF>(corners);
            m_DefinedVertices = 4;
        }

        public RectangleShape(RectangleF rectangle)
            : this(new[] { rectangle.Location, new PointF(rectangle.Right, rectangle.Top), new PointF(rectangle.Right, rectangle.Bottom), new PointF(rectangle.Left, rectangle.Bottom) })
        { }

        public override Shapes ShapeCode => Shapes.Rectangle;

        protected override int FixedVerticesLength() => 4;

        public override List<Prompt> GetPrompts()
        {
            return new List<Prompt>
            {
                new Prompt(ShapeVerbs.Choose, m_DefinedVertices < 2 ? "Baseline_Choose" : ShapeCode + "_Choose", m_DefinedVertices < 2 ? "Baseline_Choose" : ShapeCode + "_Choose"),
                new Prompt(ShapeVerbs.Cancel, "CancelAll", "CancelAll")
            };
        }

        /// <summary>The distance across from the first side to the opposite one, positive to its right</summary>
        protected virtual float Across(PointF point)
        {
            SizeF baseline = Geometry.VectorTo(Vertices[0], Vertices[1]);
            SizeF vector = Geometry.VectorTo(Vertices[1], point);
            float length = Geometry.Length(baseline);
            return length == 0 ? 0 : (baseline.Width * vector.Height - baseline.Height * vector.Width) / length;
        }

        public override VerbResult Float(ClickPosition pt)
        {
            if (m_DefinedVertices < 2)
                return base.Float(pt);
            DiscardPath();
            float across = Across(pt.Snapped);
            SizeF side = Geometry.ChangeLength(Geometry.Perpendicular(Geometry.VectorTo(Vertices[0], Vertices[1]), 1), across);
            Vertices[2] = Vertices[1] + side;
            Vertices[3] = Vertices[0] + side;
            m_Acceptable = Math.Abs(across) >= Geometry.NEGLIGIBLE;
            return VerbResult.Continuing;
        }
    }

    /// <summary>
    /// A square: two clicks place one side, and the third chooses on which side of it the square lies
    /// </summary>
    public class Square : RectangleShape
    {
        public override Shapes ShapeCode => Shapes.Square;

        protected override float Across(PointF point)
        {
            float across = base.Across(point);
            if (Math.Abs(across) < Geometry.NEGLIGIBLE)
                return 0;
            return Math.Sign(across) * Geometry.DistanceBetween(Vertices[0], Vertices[1]);
        }
    }
}
