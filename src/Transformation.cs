using System;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace Splash
{
    /// <summary>
    /// A transformation applied to shapes (move, rotate, scale, mirror...).  It is also the tool which the user drags to
    /// apply it, hence a Shape
    /// </summary>
    public abstract class Transformation : Shape
    {
        public enum Modes
        {
            /// <summary>The shapes are moved</summary>
            Move,
            /// <summary>Copies of the shapes are made, and moved</summary>
            Copy
        }

        public readonly Modes Mode;

        /// <summary>True if the transformation tools make copies of the shapes (rather than moving them)</summary>
        public static bool CopyMode;

        /// <summary>The matrix of the transformation</summary>
        protected Matrix m_Transformation = new Matrix();

        protected Transformation(Modes mode)
        {
            Mode = mode;
        }

        public Matrix GetMatrix() => m_Transformation;

        /// <summary>False if the transformation does nothing (e.g. the mouse has not moved yet)</summary>
        public virtual bool Active() => !m_Transformation.IsIdentity;

        /// <summary>What a shape must allow for this transformation to be applied to it</summary>
        public abstract AllowedActions RequiredAllowed { get; }

        /// <summary>The protection which prevents this transformation</summary>
        protected abstract ProtectOptions RequiredProtectFlag { get; }

        /// <summary>The message explaining why a shape cannot be transformed</summary>
        protected abstract string RequiredAllowedMessage { get; }

        public void TransformPoint(ref PointF point)
        {
            PointF[] points = { point };
            m_Transformation.TransformPoints(points);
            point = points[0];
        }

        public void TransformPoints(PointF[] points)
        {
            if (points.Length > 0)
                m_Transformation.TransformPoints(points);
        }

        /// <summary>The bounding rectangle of the transformed rectangle</summary>
        public RectangleF TransformRectangle(RectangleF rectangle)
        {
            if (rectangle.IsEmpty)
                return rectangle;
            return Geometry.TransformRectangle(m_Transformation, rectangle);
        }

        /// <summary>Scales a length (e.g. a line width) by the scale of the transformation</summary>
        public virtual void TransformScalar(ref float length)
        {
            float[] elements = m_Transformation.Elements;
            float scale = (float)Math.Sqrt(Math.Abs(elements[0] * elements[3] - elements[1] * elements[2]));
            length *= scale;
        }

        public virtual void TransformAngle(ref float angle)
        {
            float[] elements = m_Transformation.Elements;
            angle += (float)Math.Atan2(elements[1], elements[0]);
        }

        /// <summary>Reverses the direction (clockwise or not) if the transformation is a reflection</summary>
        public virtual void TransformDirection(ref int direction)
        {
            float[] elements = m_Transformation.Elements;
            if (elements[0] * elements[3] - elements[1] * elements[2] < 0)
                direction = -direction;
        }

        /// <summary>True if the shape can be changed by this transformation</summary>
        public bool Permits(Shape shape)
        {
            return (shape.Allows & RequiredAllowed) == RequiredAllowed && !shape.IsProtected(RequiredProtectFlag);
        }

        /// <summary>The text explaining why none of the shapes can be changed by this transformation</summary>
        public string RefusalText => Strings.Item(RequiredAllowedMessage);

        #region As a tool
        /// <summary>Where the user pressed the tool, and the centre of the selected shapes (about which it rotates, scales...)</summary>
        protected PointF m_Start, m_Centre;

        public override VerbResult Start(ClickPosition position)
        {
            m_Start = position.Snapped;
            RectangleF bounds = RectangleF.Empty;
            foreach (Shape shape in position.Page.SelectedShapes)
                bounds = bounds.IsEmpty ? shape.Bounds : RectangleF.Union(bounds, shape.Bounds);
            m_Centre = Geometry.Centre(bounds);
            return VerbResult.Continuing;
        }

        /// <summary>Sets the transformation from the point where the tool was pressed to the mouse</summary>
        public override VerbResult Float(ClickPosition position)
        {
            m_Transformation.Reset();
            SetTransformation(position.Snapped);
            return VerbResult.Continuing;
        }

        /// <summary>Sets m_Transformation (which is reset) for the tool dragged from m_Start to current</summary>
        protected virtual void SetTransformation(PointF current)
        { }
        #endregion

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                m_Transformation.Dispose();
            base.Dispose(disposing);
        }
    }

    /// <summary>
    /// Moves shapes by a fixed offset
    /// </summary>
    public class TransformMove : Transformation
    {
        public TransformMove(float x, float y)
            : base(Modes.Move)
        {
            m_Transformation.Translate(x, y);
        }

        public TransformMove(SizeF offset)
            : this(offset.Width, offset.Height)
        { }

        /// <summary>The tool, which moves shapes by the distance which it is dragged</summary>
        public TransformMove()
            : base(Modes.Move)
        { }

        protected override void SetTransformation(PointF current)
        {
            m_Transformation.Translate(current.X - m_Start.X, current.Y - m_Start.Y);
        }

        public override Shapes ShapeCode => Shapes.TransformMove;

        public override AllowedActions RequiredAllowed => AllowedActions.TransformMove;

        protected override ProtectOptions RequiredProtectFlag => ProtectOptions.Move;

        protected override string RequiredAllowedMessage => "Transform_CannotMove";

        public override void TransformScalar(ref float length)
        { }

        public override void TransformAngle(ref float angle)
        { }

        public override void TransformDirection(ref int direction)
        { }
    }

    /// <summary>
    /// The tool which moves shapes horizontally or vertically only (whichever way it has been dragged further)
    /// </summary>
    public class TransformMoveVH : TransformMove
    {
        public override Shapes ShapeCode => Shapes.TransformMoveVH;

        protected override void SetTransformation(PointF current)
        {
            if (Math.Abs(current.X - m_Start.X) >= Math.Abs(current.Y - m_Start.Y))
                current.Y = m_Start.Y;
            else
                current.X = m_Start.X;
            base.SetTransformation(current);
        }
    }

    /// <summary>
    /// The tool which rotates shapes about their centre, by the angle through which it is dragged around the centre
    /// </summary>
    public class TransformRotate : Transformation
    {
        public TransformRotate()
            : base(Modes.Move)
        { }

        public override Shapes ShapeCode => Shapes.TransformRotate;

        public override AllowedActions RequiredAllowed => AllowedActions.TransformRotate;

        protected override ProtectOptions RequiredProtectFlag => ProtectOptions.Move;

        protected override string RequiredAllowedMessage => "Transform_CannotRotate";

        protected override void SetTransformation(PointF current)
        {
            float angle = Geometry.VectorAngle(m_Centre, current) - Geometry.VectorAngle(m_Centre, m_Start);
            m_Transformation.RotateAt(Geometry.Degrees(angle), m_Centre);
        }
    }

    /// <summary>
    /// The tool which scales shapes about their centre, by the ratio of the mouse's distance from the centre to that of where it was pressed
    /// </summary>
    public class TransformScale : Transformation
    {
        public TransformScale()
            : base(Modes.Move)
        { }

        public override Shapes ShapeCode => Shapes.TransformScale;

        public override AllowedActions RequiredAllowed => AllowedActions.TransformScale;

        protected override ProtectOptions RequiredProtectFlag => ProtectOptions.Resize;

        protected override string RequiredAllowedMessage => "Transform_CannotScale";

        protected override void SetTransformation(PointF current)
        {
            float before = Geometry.DistanceBetween(m_Centre, m_Start);
            float scale = Geometry.DistanceBetween(m_Centre, current) / before;
            if (before < Geometry.NEGLIGIBLE || scale < Geometry.NEGLIGIBLE)
                return;
            m_Transformation.Translate(m_Centre.X, m_Centre.Y);
            m_Transformation.Scale(scale, scale);
            m_Transformation.Translate(-m_Centre.X, -m_Centre.Y);
        }
    }

    /// <summary>
    /// The tool which reflects shapes in the line along which it is dragged
    /// </summary>
    public class TransformMirror : Transformation
    {
        public TransformMirror()
            : base(Modes.Move)
        { }

        public override Shapes ShapeCode => Shapes.TransformMirror;

        public override AllowedActions RequiredAllowed => AllowedActions.Flip;

        protected override ProtectOptions RequiredProtectFlag => ProtectOptions.Move;

        protected override string RequiredAllowedMessage => "Transform_CannotMirror";

        protected override void SetTransformation(PointF current)
        {
            if (Geometry.DistanceBetween(m_Start, current) < Geometry.NEGLIGIBLE)
                return;
            double angle = 2 * Math.Atan2(current.Y - m_Start.Y, current.X - m_Start.X);
            float cos = (float)Math.Cos(angle), sin = (float)Math.Sin(angle);
            m_Transformation.Translate(m_Start.X, m_Start.Y);
            using (Matrix reflection = new Matrix(cos, sin, sin, -cos, 0, 0))
                m_Transformation.Multiply(reflection);
            m_Transformation.Translate(-m_Start.X, -m_Start.Y);
        }
    }
}
