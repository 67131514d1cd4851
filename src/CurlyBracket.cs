/*
 * Draws a curly brace between two end vertices, with its tip pushed sideways from their midpoint.
 * CacheValues derives the length, the sideways offset, the perpendicular vector and the tip from
 * the two vertices and the direction. Each method here that floats, completes, moves, tidies,
 * loads, copies or transforms the vertices calls it afterwards, so drawing and bounds stay in
 * step. While the shape is being created, the tip side comes from the drag direction times a
 * requested direction that Increment or Decrement flips. Once the shape is complete, the order of
 * the two vertices alone decides the side, so flipping or mirroring swaps them.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.IO;
using Splash.Functions;

namespace Splash
{
    public class CurlyBracket : Orthogonal
    {
        /// <summary>
        /// Fixed part of the tip offset. CacheValues uses min(length / 2, BASESIDE + length / 15),
        /// so the tip grows only slowly as the bracket gets longer.
        /// </summary>
        private const float BASESIDE = 3;

        /// <summary>
        /// Side of the tip, +1 or -1, set by CacheValues. A zero result is replaced by 1, and after
        /// completion it is always 1.
        /// </summary>
        int m_Direction = +1;
        /// <summary>
        /// Toggled by Increment or Decrement during creation and multiplied into m_Direction, so
        /// the tip can be put on the other side of the drag.
        /// </summary>
        int m_RequestedDirection = +1;

        /// <summary>
        /// Cached by CacheValues. m_Length is the distance between the two vertices, and m_Side is
        /// the tip's sideways offset, which also sizes the curve's inner offsets.
        /// </summary>
        private float m_Side, m_Length;
        /// <summary>
        /// Perpendicular to the end-to-end vector, on the m_Direction side, scaled to length
        /// m_Side.
        /// </summary>
        private SizeF m_Orthogonal;
        /// <summary>
        /// Point of the bracket: the midpoint of the two ends moved by m_Orthogonal.
        /// </summary>
        private PointF m_Tip;

        /// <summary>
        /// Holds one point type per entry of the 15-point array built in InternalDraw. The table
        /// and the array must keep the same length and order for the GraphicsPath constructor.
        /// </summary>
        private static byte[] g_PathTypes = new byte[] { 0, 3, 3, 3, 1, 3, 3, 3, 3, 3, 3, 1, 3, 3, 3 };

        #region Provided methods
        public override Shapes ShapeCode { get { return Shapes.CurlyBracket; } }
        public override AllowedActions Allows
        {
            get
            {
                // Reverse is removed. The direction is flipped through Increment and Decrement in
                // OtherVerb instead.
                return base.Allows & ~AllowedActions.CanReverse;
            }
        }

        public override int GetMinVersionToWrite() { return base.GetMinVersionToWrite(); }

        public override VerbResult Start(ClickPosition position)
        {
            VerbResult result = base.Start(position);
            // Each new bracket starts at the second standard line width, scaled down by 100.
            LineStyle.Width = ParameterSupport.StandardLineWidths[1] / 100f;
            return result;
        }

        public override List<Prompt> GetPrompts()
        {
            List<Prompt> prompts = new List<Prompt>() 
            {
                new Prompt(ShapeVerbs.Complete, "CurlyBracket_Finish", "CurlyBracket_Finish", ""),
                new Prompt(ShapeVerbs.Cancel, "CancelAll", "CancelAll", "")
            };
            prompts.Add(new Prompt(ShapeVerbs.Increment, "CurlyBracket_IncDec"));
            return prompts;
        }

        //
        // Override to allow incrementing and decrementing on a complete shape
        //
        public override bool AllowVerbWhenComplete(Functions.Codes code)
        {
            if (code == Codes.Increment || code == Codes.Decrement)
                return true;
            return base.AllowVerbWhenComplete(code);
        }

        //
        // Override so that incrementing or decrementing reverses the direction of the bracket
        //
        public override VerbResult OtherVerb(ClickPosition position, Codes code)
        {
            if (code == Codes.Increment || code == Codes.Decrement)
            {
                // Called once before the change and again after it, so a repaint is requested for
                // the shape both as it was and as it becomes.
                Parent.NotifyIndirectChange(this, ChangeAffects.RepaintNeeded);
                // During creation only the requested direction flips, and CacheValues then folds
                // it into m_Direction.
                if (Status <= StatusValues.Creating)
                    m_RequestedDirection = -m_RequestedDirection;
                else                                        // If complete, change the direction of the tip and invert the angle of orientation
                {
                    Utilities.SwapList(Vertices, 0, 1);
                }
                // Recomputed before the bounds are cleared, so the later bounds calculation sees
                // the new tip.
                CacheValues();
                m_Bounds = RectangleF.Empty;                // Forcing CalculateBounds() when completed
                Parent.NotifyIndirectChange(this, ChangeAffects.RepaintNeeded);
                return VerbResult.Continuing;
            }
            return base.OtherVerb(position, code);
        }

        public override void SetStyleParameter(Parameters parameter, int newValue, StyleBase.Reason reason)
        {
            // Page-wide line width changes are ignored. Any other parameter, or a line width
            // change for another reason, passes to the base.
            if (parameter == Parameters.LineWidth && reason == StyleBase.Reason.ApplyToPage)  // Changing the behaviour to be much less affected by the line width
                return;
            base.SetStyleParameter(parameter, newValue, reason);
        }

        //
        // Recalculate constants whenever changed
        //
        void CacheValues()
        {
            if (Status <= StatusValues.Creating)
            {
                // Example for a horizontal drag: vertices at X=10 and X=50 give Sign(40) = +1, and
                // with m_RequestedDirection -1 the tip goes to the other side. Ends at the same X
                // give 0, which is replaced by 1.
                if (IsVertical)
                    m_Direction = Math.Sign(Vertices[0].Y - Vertices[1].Y);
                else
                    m_Direction = Math.Sign(Vertices[1].X - Vertices[0].X);
                m_Direction *= m_RequestedDirection;
                if (m_Direction == 0)
                    m_Direction = 1;
            }
            else
                m_Direction = 1;
            // Example: length 30 gives m_Side = min(15, 3 + 2) = 5, and length 4 gives min(2,
            // 3.27) = 2.
            m_Length = Geometry.DirtyDistance(Vertices[0], Vertices[1]);
            m_Side = Math.Min(m_Length / 2.0f, BASESIDE + m_Length / 15.0f);
            m_Orthogonal = Geometry.ChangeLength(Geometry.Perpendicular(
                Geometry.VectorTo(Vertices[0], Vertices[1]), m_Direction), m_Side);
            m_Tip = Geometry.MidPoint(Vertices[0], Vertices[1]) + m_Orthogonal;
        }
        public override VerbResult Float(ClickPosition position)
        {
            VerbResult result = base.Float(position);
            CacheValues();
            return result;
        }
        public override VerbResult Complete(ClickPosition position) => Finish(base.Complete(position));
        public override VerbResult CompleteRetrospective() => Finish(base.CompleteRetrospective());
        //
        // Once complete, the order of the ends alone gives the side of the tip, so they are put in the order which keeps the tip where it was drawn
        //
        private VerbResult Finish(VerbResult result)
        {
            CacheValues();
            // Only a completed result is normalised. With direction -1, swapping the ends lets the
            // complete shape, whose direction is then 1, keep its tip on the side where it was
            // drawn.
            if (result == VerbResult.Completed && m_Direction < 0)
            {
                Utilities.SwapList(Vertices, 0, 1);
                CacheValues();
            }
            return result;
        }
        public override void ApplyTransformation(Transformation transformation)
        {
            base.ApplyTransformation(transformation);
            int direction = 1;
            // Transforming a unit direction shows whether the transformation reverses orientation.
            transformation.TransformDirection(ref direction);
            if (direction < 0)                              // a mirror keeps the order of the ends, which alone gives the side of the tip
                Utilities.SwapList(Vertices, 0, 1);
            CacheValues();
        }
        protected internal override void DoGrabMove(GrabMovement move)
        {
            base.DoGrabMove(move);
            CacheValues();
        }
        public override bool Tidy(SnapModes mode, Page page)
        {
            bool changed = base.Tidy(mode, page);
            CacheValues();
            return changed;
        }
        protected override float GetAngularStep(Page page)
        {
            // Rotation snaps in quarter turns.
            return (float)Math.PI / 2;
        }
        #region Intersections
        // METHOD   :   IsCut
        // NOTES    :   CurlyBracket does not have scissor support
        public override bool IsCut(Scissors scissors)
        {
            return false;
        }
        public override void CheckIntersectionsWith(Shape shape)
        {
        }
        #endregion
        #region Hit test and Bounds
        public override bool HitTestDetailed(PointF clickPoint, float scale, bool treatAsFilled)
        {
            // Any point that reaches the detailed test counts as a hit.
            return true;
        }

        // METHOD   :   CalculateBounds
        // PURPOSE  :   This method has been overridden in Curly Bracket classes to ensure the bounding area includes
        //              the extent of the bracket's tip.
        protected override RectangleF CalculateBounds()
        {
            RectangleF bounds = Geometry.UnionPoints(Vertices);
            // Below length 1 the tip is left out of the bounds. InternalDraw draws a plain line
            // below length 2, so no tip is drawn there either.
            if (m_Length > 1)
                Geometry.Extend(ref bounds, m_Tip);
            return bounds;
        }

        #endregion
        protected override void InternalDraw(Canvas gr, DrawResources resources)
        {
            if (Vertices.Count < 2)
                return;
            if (resources.MainPen != null)
            {
                // Too short for the curve, so a straight line is drawn between the ends.
                if (m_Length < 2)
                {
                    gr.DrawLine(Vertices[0], Vertices[1], resources.MainPen);
                    return;
                }
                // Example: m_Side 6 gives offsets of 3 and 2, both along the bracket and toward
                // the tip. The points run from Vertices[0] out to m_Tip and back to Vertices[1],
                // mirrored about the tip.
                float side3 = m_Side / 3;
                SizeF Vhalf = Geometry.ChangeLength(Geometry.VectorTo(Vertices[0], Vertices[1]), m_Side / 2);
                SizeF Vthird = Geometry.ChangeLength(Geometry.VectorTo(Vertices[0], Vertices[1]), side3);
                SizeF Ohalf = Geometry.ChangeLength(m_Orthogonal, m_Side / 2);
                SizeF Othird = Geometry.ChangeLength(m_Orthogonal, side3);
                PointF[] points ={
                      Vertices[0],                          //top              
                      Vertices[0] + Othird,                  //tiny tip
                      Vertices[0] + Ohalf + Vhalf - Vthird,  
                      Vertices[0] + Ohalf + Vhalf,          //bulb
                      m_Tip - Ohalf - Vhalf,                 //tip
                      m_Tip - Ohalf - Vhalf + Vthird,
                      m_Tip - Othird,                       //tiny tip
                      m_Tip,
                      m_Tip - Othird,
                      m_Tip - Ohalf + Vhalf - Vthird,
                      m_Tip - Ohalf + Vhalf,                //bulb
                      Vertices[1] + Ohalf - Vhalf,
                      Vertices[1] + Ohalf - Vhalf + Vthird,
                      Vertices[1] + Othird,                  //tiny tip
                      Vertices[1]};                         //bottom                      
                using (GraphicsPath path = new GraphicsPath(points, g_PathTypes))
                {
                    gr.Path(path, resources.MainPen, null);
                }
            }
        }

        public override void Load(DataReader reader)
        {
            base.Load(reader);
            // Cached values are not read from the data, so they are rebuilt from the loaded
            // vertices.
            CacheValues();
        }
        public override void CopyFrom(Datum other, CopyDepth depth, Mapping mapID)
        {
            base.CopyFrom(other, depth, mapID);
            CurlyBracket oth = (CurlyBracket)other;
            // Directions are copied before CacheValues, so the recomputed tip matches the source.
            m_Direction = oth.m_Direction;
            m_RequestedDirection = oth.m_RequestedDirection;
            CacheValues();
        }
        #endregion
    }
}
