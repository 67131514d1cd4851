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
}
