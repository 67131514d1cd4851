/*
 * Wraps a System.Drawing Matrix as a Transformation that moves, scales or linearly stretches
 * shapes. Shape-specific members throw InvalidOperationException, and scalar or angle transforms
 * only log an error, leaving the value unchanged.
 */
using System;
using System.Drawing.Drawing2D;

namespace Splash
{
    public class TransformAffine : Transformation
    {
        /// <summary>
        /// The matrix is stored as given, and the mode goes to the base class.
        /// </summary>
        public TransformAffine(Modes mode, Matrix matrix) : base(mode)
        {
            m_Transformation = matrix;
        }

        public override Shape.Shapes ShapeCode => throw new InvalidOperationException();

        public override Shape.VerbResult Float(ClickPosition position)
        {
            throw new InvalidOperationException();
        }

        protected override Shape.ProtectOptions RequiredProtectFlag => throw new InvalidOperationException();

        /// <summary>
        /// Shapes must permit all three of these actions for this transformation to apply.
        /// </summary>
        public override Shape.AllowedActions RequiredAllowed => Shape.AllowedActions.TransformMove | Shape.AllowedActions.TransformScale | Shape.AllowedActions.TransformLinearStretch;

        protected override string RequiredAllowedMessage => throw new InvalidOperationException();

        public override bool Active()
        {
            return true;
        }

        public override void TransformScalar(ref float length)
        {
            PlatformUtilities.LogSubError("TransformAngle ignored for TransformAffine", false, false, false);
        }

        public override void TransformAngle(ref float angle)
        {
            PlatformUtilities.LogSubError("TransformAngle ignored for TransformAffine", false, false, false);
        }

        public override void TransformDirection(ref int direction)
        {
            float[] elements = this.m_Transformation.Elements;
            // A negative determinant of the 2x2 linear part means a mirroring. For example,
            // elements -1,0,0,1 give -1, so the direction is negated.
            if (elements[0] * elements[3] - elements[1] * elements[2] < 0f)
            {
                direction = -direction;
            }
        }
    }
}
