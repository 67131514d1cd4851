/*
 * Measures a distance on the page with a two-click shape. Start puts both points at the snapped
 * click, Float moves the end with the pointer, and Choose or Complete fix the end through
 * CompleteRetrospective, which rejects a length under 0.05. The origin, the end and the fixed flag
 * are shared by grab moves, hit testing, drawing and saving, and every change to a point resets
 * the cached m_Bounds to empty. Selecting a completed measure makes it permanent, and that flag is
 * saved with it. Ruler builds its value, its body and its ticks from the same two points.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

namespace Splash
{
    /// <summary>
    /// A measuring instrument placed on the page: defined by an origin and an end, the first click placing the origin and the
    /// second fixing the end.  A measure is temporary (only one of each kind is kept on a page) until the user selects it,
    /// which makes it permanent
    /// </summary>
    public abstract class Measure : Shape
    {
        /// <summary>
        /// The first clicked point; the ruler counts its millimetres from here.
        /// </summary>
        protected PointF m_Origin;
        /// <summary>
        /// The second point, which follows the pointer until m_EndFixed is set.
        /// </summary>
        protected PointF m_End;
        /// <summary>
        /// False while the end still follows the pointer; once it is true, Float ignores movement
        /// and the prompts change.
        /// </summary>
        protected bool m_EndFixed;

        /// <summary>True once the measure is kept on the page (rather than replaced by the next measure of the same kind)</summary>
        public bool Permanent;

        /// <summary>How the numbers on measures are laid out: centred on their position</summary>
        public static readonly StringFormat TextLayout = new StringFormat { Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Center };

        /// <summary>The value measured (a length or angle)</summary>
        public abstract float Value { get; }

        public override AllowedActions Allows => AllowedActions.TransformMove | AllowedActions.TransformRotate | AllowedActions.Delete;

        public override GeneralFlags Flags => base.Flags | GeneralFlags.NoSelectAfterCreate | GeneralFlags.NoIntersections;

        public override PointF Middle => Geometry.MidPoint(m_Origin, m_End);

        /// <summary>Removes the measure of this kind which the page already has (unless it is permanent)</summary>
        protected void RemoveExistingMeasure(Page page)
        {
            // Does nothing when there is no page.
            page?.RemoveMeasure(ShapeCode, null);
        }

        public override void NotifySelectedChanged(bool selected)
        {
            base.NotifySelectedChanged(selected);
            // Only a completed measure becomes permanent, so selection during creation does not
            // count; deselecting never clears the flag again.
            if (selected && Status == StatusValues.Complete)
                Permanent = true;
        }

        /// <summary>
        /// Three cases: while the end is loose, prompts to choose or cancel; when complete but
        /// temporary, an information prompt; when permanent, an empty list.
        /// </summary>
        public override List<Prompt> GetPrompts()
        {
            List<Prompt> prompts = new List<Prompt>();
            if (!m_EndFixed)
            {
                prompts.Add(new Prompt(ShapeVerbs.Choose, "Measure_Choose", "Measure_Choose"));
                prompts.Add(new Prompt(ShapeVerbs.Cancel, "CancelAll", "CancelAll"));
            }
            else if (Status == StatusValues.Complete && !Permanent)
                prompts.Add(new Prompt(ShapeVerbs.Info, "Prompts_Measure_NotPermanent", "Prompts_Measure_NotPermanent"));
            return prompts;
        }

        #region Verbs
        public override VerbResult Start(ClickPosition position)
        {
            // Both points start at the click, so the measure has zero length until the pointer
            // moves.
            m_Origin = position.Snapped;
            m_End = position.Snapped;
            m_EndFixed = false;
            m_Bounds = RectangleF.Empty;
            return VerbResult.Continuing;
        }

        public override VerbResult Float(ClickPosition position)
        {
            // Reports Unchanged once the end is fixed, or when the snapped pointer has not moved
            // since the last call.
            if (m_EndFixed || m_End.Equals(position.Snapped))
                return VerbResult.Unchanged;
            m_End = position.Snapped;
            m_Bounds = RectangleF.Empty;
            return VerbResult.Continuing;
        }

        public override VerbResult Choose(ClickPosition position)
        {
            // The result of Float is ignored: it only moves the end to this click (unless the end
            // is already fixed) before completion is tried.
            Float(position);
            return CompleteRetrospective();
        }

        public override VerbResult Complete(ClickPosition position)
        {
            return Choose(position);
        }

        public override VerbResult CompleteRetrospective()
        {
            // A click too close to the origin (for example, a second click on the same spot) is
            // rejected and leaves the end loose, so a later click can still complete the measure.
            if (Geometry.DirtyDistance(m_Origin, m_End) < 0.05f)
                return VerbResult.Rejected;
            m_EndFixed = true;
            return VerbResult.Completed;
        }

        public override VerbResult Cancel(ClickPosition position)
        {
            // Cancelling destroys the measure at any stage.
            return VerbResult.Destroyed;
        }
        #endregion

        #region Bounds, hit testing, movement
        protected override RectangleF CalculateBounds()
        {
            return Geometry.RectangleFromPoints(m_Origin, m_End);
        }

        public override bool HitTestDetailed(PointF ptClick, float scale, bool treatAsFilled)
        {
            // Hit when the click is within 4 / scale of the segment; for example, at scale 2 the
            // click must be within 2 units of the segment.
            return Geometry.DistanceBetween(Geometry.ClosestPointOnLineLimited(m_Origin, m_End, ptClick, false), ptClick) <= 4 / scale;
        }

        public override List<GrabSpot> GetGrabSpots(float scale)
        {
            // Index 0 drags the origin and index 1 drags the end; DoGrabAngleSnap and DoGrabMove
            // rely on this numbering through ShapeIndex.
            return new List<GrabSpot>
            {
                new GrabSpot(this, GrabTypes.SingleVertex, m_Origin, m_End, 0),
                new GrabSpot(this, GrabTypes.SingleVertex, m_End, m_Origin, 1)
            };
        }

        public override void DoGrabAngleSnap(GrabMovement move)
        {
            // The dragged end snaps its angle around the other end, which stays still.
            if (move.GrabType == GrabTypes.SingleVertex)
                move.Current.Snapped = Geometry.AngleSnapPoint(move.Current.Exact, move.ShapeIndex == 0 ? m_End : m_Origin);
            else
                base.DoGrabAngleSnap(move);
        }

        protected internal override void DoGrabMove(GrabMovement move)
        {
            // A move transforms both points; a vertex grab replaces only the dragged point. Any
            // other grab type changes no point but still clears the bounds.
            switch (move.GrabType)
            {
                case GrabTypes.Move:
                    move.Transform.TransformPoint(ref m_Origin);
                    move.Transform.TransformPoint(ref m_End);
                    break;
                case GrabTypes.SingleVertex:
                    if (move.ShapeIndex == 0)
                        m_Origin = move.Current.Snapped;
                    else
                        m_End = move.Current.Snapped;
                    break;
            }
            m_Bounds = RectangleF.Empty;
        }

        /// <summary>Measures are moved as if by their move grab spot</summary>
        public override void ApplyTransformation(Transformation transformation)
        {
            // Routes the transformation through the Move case of DoGrabMove, so both points change
            // exactly as they do when the whole measure is dragged.
            DoGrabMove(new GrabMovement(new GrabSpot(this, GrabTypes.Move, Middle), null, SnapModes.Off, null) { Transform = transformation });
            m_Bounds = RectangleF.Empty;
        }

        public override List<UserSocket> GetPointsWhichSnapWhenMoving()
        {
            // Both ends can snap to other objects while the measure is moved.
            return new List<UserSocket> { UserSocket.CreateForPoint(m_Origin), UserSocket.CreateForPoint(m_End) };
        }
        #endregion

        #region Drawing
        protected override void PrepareDraw(DrawResources resources)
        {
            resources.MainPen = resources.Graphics.CreateStroke(Color.Black, 0.25f, resources.EdgeAlpha);
            // The fill alpha is scaled down to about a quarter; for example, a FillAlpha of 128
            // gives 128 * 60 / 255 = 30 after integer division.
            resources.MainBrush = resources.Graphics.CreateFill(Color.FromArgb(resources.FillAlpha * 60 / 255, Color.LightSkyBlue));
            resources.CustomPen = resources.Graphics.CreateStroke(Color.Red, 0.3f, resources.EdgeAlpha);
            resources.TextBrush = resources.Graphics.CreateFill(Color.FromArgb(resources.EdgeAlpha, Color.Black));
            bool large = Globals.Root.CurrentConfig.ReadBoolean("Measure_Large_Text", false);
            // The font size is in world units, so the numbers scale with the page; the setting
            // chooses between 4.5 and 3.2.
            resources.Font = new Font(FontFamily.GenericSansSerif, large ? 4.5f : 3.2f, FontStyle.Regular, GraphicsUnit.World);
        }

        protected override void InternalDraw(Canvas gr, DrawResources resources)
        {
            // The base draws only the measured line; Ruler replaces this drawing.
            if (resources.MainPen != null)
                gr.DrawLine(m_Origin, m_End, resources.MainPen);
        }
        #endregion

        #region Data
        public override void Load(DataReader reader)
        {
            base.Load(reader);
            m_Origin = reader.ReadPointF();
            m_End = reader.ReadPointF();
            // Saved data holds no fixed flag, so a loaded measure is always treated as finished;
            // the read order must match Save.
            m_EndFixed = true;
            Permanent = reader.ReadBoolean();
        }

        public override void Save(DataWriter writer)
        {
            base.Save(writer);
            writer.Write(m_Origin);
            writer.Write(m_End);
            writer.Write(Permanent);
        }

        public override void CopyFrom(Datum other, CopyDepth depth, Mapping mapID)
        {
            base.CopyFrom(other, depth, mapID);
            // The cast assumes that other is a Measure; copying the fixed flag lets a copy made
            // during creation keep its end loose.
            Measure measure = (Measure)other;
            m_Origin = measure.m_Origin;
            m_End = measure.m_End;
            m_EndFixed = measure.m_EndFixed;
            Permanent = measure.Permanent;
        }
        #endregion
    }

    /// <summary>
    /// A ruler laid along the line from the origin to the end, marked in millimetres and numbered in centimetres
    /// </summary>
    public class Ruler : Measure
    {
        /// <summary>
        /// The width of the ruler body, measured across from the measured line.
        /// </summary>
        private const float WIDTH = 12;

        public override Shapes ShapeCode => Shapes.Ruler;

        /// <summary>The length measured (mm)</summary>
        public override float Value => Geometry.DistanceBetween(m_Origin, m_End);

        public override string StatusInformation(bool ongoing)
        {
            return Measures.FormatLength(Value);
        }

        /// <summary>The corners of the body of the ruler, which lies to the right of the measured line</summary>
        private PointF[] Body()
        {
            // A vector of length WIDTH perpendicular to the line; the corners run origin, end,
            // then the same two points shifted by it.
            SizeF across = Geometry.ChangeLength(Geometry.Perpendicular(Geometry.VectorTo(m_Origin, m_End), 1), WIDTH);
            return new[] { m_Origin, m_End, m_End + across, m_Origin + across };
        }

        protected override RectangleF CalculateBounds()
        {
            // The bounds cover the whole body, not just the measured line.
            return Geometry.UnionPoints(Body());
        }

        public override bool HitTestDetailed(PointF ptClick, float scale, bool treatAsFilled)
        {
            using (System.Drawing.Drawing2D.GraphicsPath path = new System.Drawing.Drawing2D.GraphicsPath())
            {
                path.AddPolygon(Body());
                // Hit anywhere inside the body, or within the base tolerance of the measured line.
                return path.IsVisible(ptClick) || base.HitTestDetailed(ptClick, scale, treatAsFilled);
            }
        }

        protected override void InternalDraw(Canvas gr, DrawResources resources)
        {
            PointF[] body = Body();
            // Uses the same 0.05 threshold as completion, so the zero-length ruler shown right
            // after Start is not drawn.
            if (Value < 0.05f)
                return;
            gr.Polygon(body, resources.MainPen, resources.MainBrush);
            // The body may still be filled without a pen, but ticks and numbers need one.
            if (resources.MainPen == null)
                return;
            SizeF unit = Geometry.ChangeLength(Geometry.VectorTo(m_Origin, m_End), 1);
            // This uses the same perpendicular call as Body, so the ticks point into the body.
            SizeF across = Geometry.Perpendicular(unit, 1);
            // One tick for each whole unit from 0 to floor(Value); a length of 23.7 gives 24
            // ticks, numbered 0 to 23.
            for (int mm = 0; mm <= (int)Value; mm++)
            {
                // Ticks are 4 long at every tenth mark, 3 at every fifth and 1.5 otherwise; for
                // example, marks 0, 5 and 7 get 4, 3 and 1.5.
                float tick = mm % 10 == 0 ? 4 : mm % 5 == 0 ? 3 : 1.5f;
                PointF point = m_Origin + Geometry.MultiplyBy(unit, mm);
                gr.DrawLine(point, point + Geometry.MultiplyBy(across, tick), resources.MainPen);
                if (mm % 10 == 0 && resources.Font != null && resources.TextBrush != null)
                {
                    // The number sits 7 across, inside the body, centred in an 8 × 6 box; mark 20
                    // is labelled "2".
                    PointF label = point + Geometry.MultiplyBy(across, 7);
                    gr.DrawString((mm / 10).ToString(), resources.Font, resources.TextBrush, new RectangleF(label.X - 4, label.Y - 3, 8, 6), TextLayout);
                }
            }
        }
    }
}
