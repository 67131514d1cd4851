/*
 * Implements an on-page protractor measure that is built in stages. Floating the pointer steers
 * the base direction from a fixed origin, and a click fixes that base. Further floating then
 * places a third point, whose direction from the origin gives a signed angle, and a final click or
 * enter completes it. Float and the grab handlers feed points into CalculateCoordFields, which
 * derives radius, direction and angle and rebuilds both ends of the base diameter from them.
 * Drawing, bounds and hit testing read those derived fields and switch from a half circle to a
 * full circle once the angle passes half a turn or the protractor is in fixed mode. CopyFrom, Save
 * and Load carry the same fields, and Load recomputes the derived ones afterward.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

namespace Splash
{
    /// <summary>
    /// An angle measuring device - a half-circle and set of degree markings.
    /// Before the base is fixed, a line from the origin indicates the base direction.
    /// Once the base is fixed, the angle is measured from the base line, and the protractor becomes a full circle beyond 180 degrees.
    /// </summary>
    public class Protractor : Measure
    {
        /// <summary>
        /// CalculateCoordFields never leaves the radius below this, so small protractors still have
        /// room for ticks and labels.
        /// </summary>
        const float MINIMUMRADIUS = 50f;
        /// <summary>
        /// Tick lengths inward from the rim: the short tick for intermediate marks, the long one at
        /// every multiple of 10 degrees.
        /// </summary>
        const float SMALLTICK = 3f, BIGTICK = 8f;

        /// <summary>
        /// Signed angle in radians from the base line; with direction -1 it is stored negative,
        /// e.g. -π/2 for a quarter turn, and Value reports its magnitude.
        /// </summary>
        float m_Angle;	// is not the displayed angle
        /// <summary>
        /// 0 means the direction is not yet decided, which happens right after the base is fixed or
        /// after the pointer returns to the base line while creating.
        /// </summary>
        int m_Direction; // -1 for clockwise
        float m_Radius;
        /// <summary>
        /// Direction of the base line from the origin, in radians; every tick, the fill and the
        /// angle line are measured from it.
        /// </summary>
        float m_BaseAngle;
        /// <summary>
        /// Opposite end of the base diameter, always rebuilt together with m_End as origin minus
        /// the radius vector.
        /// </summary>
        PointF m_OtherEnd;
        /// <summary>
        /// Set by CompleteRetrospective and Load, cleared by the first Cancel.
        /// </summary>
        bool m_Completed;
        public bool FixedMode { get; private set; } = false;
        /// <summary>
        /// Empty until the third point is floated; Cancel and CompleteRetrospective use that
        /// emptiness to tell the stages apart.
        /// </summary>
        PointF m_Third = PointF.Empty;

        #region Creation and Identity
        /*-------------------------------------------------------------------------------*\
        |*							General Methods										 *|
        \*-------------------------------------------------------------------------------*/
        /// <summary>
        /// Constructor
        /// </summary>
        public Protractor(): base()
        {
        }
        /// <summary>
        /// Constructor - fix will be to the vertical through centre
        /// </summary>
        /// <param name="centre">Anchor point</param>
        public Protractor(PointF centre)
        {
            // Starts as a finished full circle of radius 60 whose base runs from the centre along
            // the offset (0, -60); angle at a full turn, direction 1 and fixed mode make Is360
            // true from the outset.
            this.m_Origin = centre;
            this.m_End = centre + new SizeF(0, -60f);
            this.m_OtherEnd = centre - new SizeF(0, -60f);
            this.m_Third = this.m_End;
            this.m_BaseAngle = Geometry.VectorAngle(Geometry.VectorTo(this.m_Origin, this.m_End));
            this.m_Radius = 60f;
            this.m_EndFixed = true;
            this.m_Angle = (float)(2.0 * Math.PI);
            this.FixedMode = true;
            this.m_Direction = 1;
        }
        /// <summary>
        /// What is the shape doing (The Shape interface)
        /// Is not the value (angle), so have to over-ride here.
        /// </summary>
        public override Shape.Shapes ShapeCode { get { return Shape.Shapes.Protractor; } }
        #endregion

        #region Measure/Tableable facilities
        /// <summary>
        /// Report the value (angle of this protractor)
        /// Always positive. The direction is held separately.
        /// </summary>
        public override float Value { get { return Math.Abs(m_Angle); } }
        /// <summary>
        /// Report the value - the angle - in string form
        /// </summary>
        /// <param name="ongoing">True if a valid angle</param>
        /// <returns>The display string</returns>
        public override string StatusInformation(bool ongoing)
        {
            // Nothing is shown until the base is fixed, since no angle exists before then.
            if (!m_EndFixed)
                return "";
            return Measures.FormatAngle(Value);
        }

        /// <summary>
        /// True if the protractor shows a full circle
        /// </summary>
        private bool Is360
        {
            // && binds tighter than ||, so fixed mode alone gives a full circle; otherwise a
            // decided direction and an angle magnitude beyond π are needed, e.g. m_Angle = -3.5
            // with direction -1.
            get { return FixedMode || m_Direction != 0 && Math.Abs(m_Angle) > Math.PI; }
        }
        /// <summary>
        /// Customised flags (which override those set at base)
        /// </summary>
        public override GeneralFlags Flags
        {
            get
            {
                // Only keyboard users who have already fixed the base get the extra flag added to
                // the base flags.
                if (Globals.Root.CurrentConfig.Keyboard_User && m_EndFixed)
                    return base.Flags | Shape.GeneralFlags.StoreIfAbandoned;
                else
                    return base.Flags;
            }
        }

        public override List<Shape.Prompt> GetPrompts()
        {
            var result = new List<Shape.Prompt>();
            // Prompts follow the stages: base not yet fixed, base fixed while still creating, and
            // completed but not permanent outside PDF import; any other state gives an empty list.
            if (m_EndFixed == false) {
                result.Add(new Shape.Prompt(Shape.ShapeVerbs.Choose, "Protractor_Choose", "Protractor_Choose"));
                result.Add(new Shape.Prompt(Shape.ShapeVerbs.Cancel, "Protractor_Cancel1", "Protractor_Cancel1"));
            }
            else if (Status == Shape.StatusValues.Creating) {
                result.Add(new Shape.Prompt(Shape.ShapeVerbs.Choose, "Protractor_Complete", "Protractor_Complete"));
                result.Add(new Shape.Prompt(Shape.ShapeVerbs.Cancel, "Protractor_Cancel2", "Protractor_Cancel2"));
                result.Add(new Shape.Prompt(Shape.ShapeVerbs.Info, "Prompts_Protractor_360", "Prompts_Protractor_360"));
            }
            else if (Status == Shape.StatusValues.Complete && !this.Permanent && !Activities.IsPDFImport) {
                result.Add(new Shape.Prompt(Shape.ShapeVerbs.Info, "Prompts_Measure_NotPermanent", "TOOLIMG_64_PROTRACTOR"));
                result.Add(new Shape.Prompt(Shape.ShapeVerbs.Info, "Prompts_Measure_MakePermanent", "TOOLIMG_64_SELECTOR"));
            }

            return result;
        }
        /// <summary>
        /// Socket and angle snapping are switched off while constructing.
        /// </summary>
        public override SnapModes SnapNext(SnapModes requested)
        {
            if (requested == SnapModes.Socket || requested == SnapModes.Angle)
                return SnapModes.Off;
            return requested;
        }
        #endregion

        #region Constructive along a series of stages
        /*-------------------------------------------------------------------------------*\
        |*							Constructive Methods								 *|
        \*-------------------------------------------------------------------------------*/

        public override Shape.VerbResult Start(ClickPosition position)
        {
            RemoveExistingMeasure(position.Page);
            return base.Start(position);
        }

        public override Shape.VerbResult Cancel(ClickPosition position)
        {
            // Cancel steps back one stage at a time: a completed protractor is reopened, and a
            // placed third point is cleared and the base unfixed so it floats again. Only with no
            // third point is the shape destroyed, which includes a fixed base before any third
            // point has been floated.
            if (m_Completed) {
                m_Completed = false;
                return Shape.VerbResult.Continuing;
            }
            else if (m_Third.IsEmpty == false) {
                m_Third = PointF.Empty;
                m_EndFixed = false;
                return Shape.VerbResult.Continuing;
            }
            else
                return Shape.VerbResult.Destroyed;
        }

        /// <summary>
        /// Click - fixes the base line first, then completes the angle
        /// </summary>
        /// <param name="position">The click specifier</param>
        /// <returns>Result code</returns>
        public override Shape.VerbResult Choose(ClickPosition position)
        {
            // The click is floated first so the base or third point reflects where it landed. The
            // first click fixes the base unless the end is still within 0.05 of the origin; the
            // direction resets to 0 so the next float decides it.
            Float(position);
            if (m_EndFixed == false) {
                if (Geometry.DirtyDistance(m_Origin, m_End) < 0.05f)
                    return Shape.VerbResult.Rejected;
                else {
                    m_EndFixed = true;
                    m_Direction = 0;
                    return Shape.VerbResult.Continuing;
                }
            }
            else {
                return CompleteRetrospective();
            }
        }

        /// <summary>
        /// Hard complete - enter key
        /// </summary>
        public override Shape.VerbResult Complete(ClickPosition position)
        {
            // Unlike Choose, this skips the base-fixing stage and goes straight to the completion
            // checks.
            Float(position);
            return CompleteRetrospective();
        }

        public override Shape.VerbResult CompleteRetrospective()
        {
            // Completion needs a third point, an angle of at least 0.0005 radians and a decided
            // direction; a point left on the base line keeps direction 0 and is rejected.
            if (m_Third.IsEmpty) {
                return Shape.VerbResult.Rejected;
            }
            else if (Math.Abs(m_Angle) < 0.0005f || m_Direction == 0) {
                return Shape.VerbResult.Rejected;
            }
            else {
                m_Completed = true;
                return Shape.VerbResult.Completed;
            }
        }
        #endregion

        #region Float and CalcCoordFields

        public override Shape.VerbResult Float(ClickPosition position)
        {
            // Cached bounds are reset on every float because the geometry may change below.
            this.m_Bounds = RectangleF.Empty;
            PointF pt = position.Snapped;
            // Before the base is fixed the point steers m_End and the base angle; afterward it
            // becomes the third point. In both stages a point within 0.05 of the origin is
            // ignored, which keeps the direction vectors nonzero.
            if (m_EndFixed == false) {
                if (Geometry.DirtyDistance(m_Origin, pt) > 0.05f) {
                    m_End = pt;
                    m_BaseAngle = Geometry.VectorAngle(Geometry.VectorTo(m_Origin, pt));
                }
                else
                    return Shape.VerbResult.Unchanged;
            }
            else {
                if (Geometry.DirtyDistance(m_Origin, pt) < 0.05f)
                    return Shape.VerbResult.Unchanged;
                m_Third = pt;
                CalculateCoordFields();
            }
            
            return Shape.VerbResult.Continuing;
        }

        private void CalculateCoordFields()
        {
            // The radius is the third point's distance from the origin, pushed out to at least
            // MINIMUMRADIUS by scaling along the same direction: a third point 25 from the origin
            // is moved out to 50, doubling its offset.
            var vec = Geometry.VectorTo(m_Origin, m_Third);
            this.m_Radius = Geometry.Length(vec);
            if (this.m_Radius < MINIMUMRADIUS) {
                this.m_Third = m_Origin + Geometry.MultiplyBy(vec, (MINIMUMRADIUS / this.m_Radius));
                this.m_Radius = MINIMUMRADIUS;
                vec = Geometry.VectorTo(m_Origin, this.m_Third);
            }
            // angleToCorrect is the third point's direction measured from the base; beyond π the
            // point is on the negative side, so newDir is -1. distanceToCorrect is the angular gap
            // to the base line on either side. Example: base 0 and a third point at 3π/2 give
            // angleToCorrect 3π/2, newDir -1 and distance π/2.
            float angle = Geometry.VectorAngle(vec);
            float angleToCorrect = Geometry.NormaliseAngle(angle - m_BaseAngle);
            int newDir = angleToCorrect > Math.PI ? -1 : 1;
            float distanceToCorrect = Math.Abs(Geometry.NormaliseAnglePlusMinus180(angleToCorrect));
            // Lying within 0.01 radians of the base line only counts while the shape is still
            // being created.
            bool OriginInitiallyUndone = distanceToCorrect < 0.01f && Status == StatusValues.Creating;
            // In full circle mode, a point on or just past the base line in the direction of motion counts as 360
            if (Is360) {
                // Is360 reads the previous angle and direction, so once past half a turn, landing
                // on the base or up to 20 degrees past it in the same direction pins a full turn:
                // direction 1 gives 2π, and direction -1 gives 0, which becomes -2π below.
                if (angleToCorrect == 0)
                    angleToCorrect = m_Direction < 0 ? 0f : 2f * (float)Math.PI;
                else if (newDir == m_Direction && distanceToCorrect < Geometry.Radians(20))
                    angleToCorrect = m_Direction < 0 ? 0f : 2f * (float)Math.PI;
            }

            if (m_Direction == 0) { // direction not yet decided
                // Returning here leaves angle, direction and both base ends unchanged.
                if (OriginInitiallyUndone)
                    return;     // still on the base line
                else {
                    // as soon as the point leaves the base line, the direction is set
                    m_Direction = newDir;
                    // Continuing the example, direction -1 stores 3π/2 - 2π = -π/2, so Value
                    // reports π/2.
                    m_Angle = m_Direction < 0 ? angleToCorrect - (float)(2*Math.PI) : angleToCorrect;
                }
            }
            else {
                // This reset applies only while creating and below a full circle; past half a
                // turn, the full-circle pinning above applies instead.
                if (OriginInitiallyUndone && !Is360 && Status == StatusValues.Creating) {
                    m_Angle = m_Direction = 0;   // go back to the base, direction undecided again
                    return;
                }
                m_Angle = m_Direction < 0 ? angleToCorrect - (float)(2.0 * Math.PI) : angleToCorrect;
            }
            vec = Geometry.ScalarToVector(m_Radius, m_BaseAngle);     // Set the coordinate fields from the base
            // Both ends of the base diameter are rebuilt at the current radius, so dragging the
            // third point outward also lengthens the base line.
            m_End = PointF.Add(m_Origin, vec);
            m_OtherEnd = PointF.Subtract(m_Origin, vec);
        }

        #endregion
        #region Draw

        protected override RectangleF CalculateBounds()
        {
            // Before the base is fixed, the bounds span origin to end; a full circle gives the
            // square around the origin, and a half circle gives its chord plus any axis extreme it
            // crosses.
            if (m_EndFixed == false) {
                var result = new RectangleF(m_Origin.X, m_Origin.Y, 1f, 1f);
                Geometry.Extend(ref result, this.m_End);
                return result;
            }
            else if (Is360)
                return Geometry.RectangleFromPoint(m_Origin, m_Radius);
            else {
                // The chord runs from m_End to m_OtherEnd. The arc checks below add one extreme
                // point for each of 0, π/2, π and 3π/2 that the arc covers, pairing angle 0 with
                // offset (0, -radius) and π/2 with (radius, 0). With the direction still 0, only
                // the chord is used.
                var result = new RectangleF(m_End, new SizeF(1f, 1f));
                Geometry.Extend(ref result, this.m_OtherEnd);
                // add circle sectors if extend beyond
                if (m_Direction != 0) {
                    // also add at 0, 90, 180 and 270 if includes
                    if (PartCircle.ArcIncludes(m_BaseAngle, m_BaseAngle + m_Direction * (float)Math.PI, m_Direction, 0))
                        Geometry.Extend(ref result, PointF.Add(m_Origin, new SizeF(0f, -m_Radius)));
                    if (PartCircle.ArcIncludes(m_BaseAngle, m_BaseAngle + m_Direction * (float)Math.PI, m_Direction, (float)Math.PI / 2.0f))
                        Geometry.Extend(ref result, PointF.Add(m_Origin, new SizeF(m_Radius, 0f)));
                    if (PartCircle.ArcIncludes(m_BaseAngle, m_BaseAngle + m_Direction * (float)Math.PI, m_Direction, (float)Math.PI))
                        Geometry.Extend(ref result, PointF.Add(m_Origin, new SizeF(0f, m_Radius)));
                    if (PartCircle.ArcIncludes(m_BaseAngle, m_BaseAngle + m_Direction * (float)Math.PI, m_Direction, (float)Math.PI * 3.0f / 2.0f))
                        Geometry.Extend(ref result, PointF.Add(m_Origin, new SizeF(-m_Radius, 0f)));
                }
                return result;
            }
        }
        /// <summary>
        /// Over-ride Measure class based on Line to implement pie shape hit test
        /// </summary>
        /// <returns>True if the semi-circle segment indicated is hit</returns>
        public override bool HitTestDetailed(PointF ptClick, float scale, bool treatAsFilled)
        {
            // a click on the origin is always a hit
            float dist = Geometry.DistanceBetween(ptClick, m_Origin);
            // Anything beyond the radius misses. For a half circle, the click's direction from the
            // origin must lie on the arc swept half a turn from the base in m_Direction; a full
            // circle accepts any direction inside the radius.
            if (dist > m_Radius)
                return false;
            else if (dist < 0.05f)
                return true;
            float angle = Geometry.VectorAngle(m_Origin, ptClick);
            if (!Is360 && !PartCircle.ArcIncludes(m_BaseAngle, m_BaseAngle + m_Direction * (float)Math.PI, m_Direction, angle))
                return false;
            else
                return true;
        }

        public override List<GrabSpot> GetGrabSpots(float scale)
        {
            // Index 1 is the base end and index 2 the third point, both referenced to the origin;
            // DoGrabMove switches on these same indices.
            List<GrabSpot> result = new List<GrabSpot>();
            result.Add(new GrabSpot(this, GrabTypes.SingleVertex, this.m_End, this.m_Origin, 1));
            result.Add(new GrabSpot(this, GrabTypes.SingleVertex, this.m_Third, this.m_Origin, 2));
            return result;
        }

        public override bool StartGrabMove(GrabMovement grab)
        {
            base.StartGrabMove(grab);
            // Only shape and angle snapping survive a grab; any other mode is switched off.
            if (grab.SnapMode != SnapModes.Shape && grab.SnapMode != SnapModes.Angle)
                grab.SnapMode = SnapModes.Off;
            return true;
        }

        /// <summary>
        /// Over ride ... single vertex moves snap their angle relative to the origin
        /// </summary>
        /// <param name="move"></param>
        public override void DoGrabAngleSnap(GrabMovement move)
        {
            if (move.GrabType == GrabTypes.SingleVertex)
                move.Current.Snapped = Geometry.AngleSnapPoint(move.Current.Exact, this.m_Origin, -1f);
            else
                base.DoGrabAngleSnap(move);
        }

        protected internal override void DoGrabMove(GrabMovement move)
        {
            // A whole-shape move transforms every stored point and then recomputes, keeping radius
            // and angle consistent with the moved third point.
            switch (move.GrabType) {
                case Shape.GrabTypes.Move:
                    move.Transform.TransformPoint(ref m_Origin);
                    move.Transform.TransformPoint(ref m_End);
                    move.Transform.TransformPoint(ref m_OtherEnd);
                    move.Transform.TransformPoint(ref m_Third);
                    CalculateCoordFields();
                    break;
                case Shape.GrabTypes.SingleVertex:
                case Shape.GrabTypes.Invisible:
                    switch (move.ShapeIndex) {
                        case 0:
                            m_Origin = move.Current.Snapped;
                            break;
                        case 1:
                            m_End = move.Current.Snapped;
                            // Dragging the base end turns the base and puts the third point at the
                            // old signed angle from it, at the new end's distance, so the measured
                            // angle is kept as the protractor rotates. A zero offset returns
                            // before the recompute.
                            SizeF diff = Geometry.VectorTo(m_Origin, m_End);
                            if (diff.IsEmpty)
                                return;
                            m_BaseAngle = Geometry.VectorAngle(diff);
                            m_Third = m_Origin + Geometry.RotateBy(diff, m_Angle);
                            break;
                        case 2:
                            m_Third = move.Current.Snapped;
                            break;
                    }
                    // Every vertex case recomputes radius, direction and angle from the updated
                    // points.
                    CalculateCoordFields();
                    break;
            }
        }

        /// <summary>
        /// Over ride of the defaulted version
        /// </summary>
        public override PointF Middle
        {
            get { return this.m_Origin; } // the centre - NOT (Start.pt+End.pt)/2;
        }

        /// <summary>
        /// The sockets that will snap when this shape is moved: only the origin
        /// </summary>
        /// <returns></returns>
        public override List<UserSocket> GetPointsWhichSnapWhenMoving()
        {
            return new List<UserSocket> { UserSocket.CreateForPoint(m_Origin) };
        }

        protected override void PrepareDraw(Shape.DrawResources resources)
        {
            base.PrepareDraw(resources);
            // The centre pen draws the base line and its perpendicular; the highlight version in
            // PrepareHighlight uses a thinner 0.36 stroke against 0.44 here.
            resources.CentrePen = resources.Graphics.CreateStroke(Color.Black, 0.44f, resources.FillAlpha);
        }

        protected override void PrepareHighlight(Shape.DrawResources resources)
        {
            base.PrepareHighlight(resources);
            resources.CentrePen = resources.Graphics.CreateStroke(Color.Black, 0.36f, resources.FillAlpha);
        }

        protected override void InternalDraw(Canvas gr, Shape.DrawResources resources)
        {
            if (!this.m_EndFixed || this.m_Direction == 0) {  // line indicates the base direction and is ready to fix end point
                if (resources.MainPen != null)
                    gr.DrawLine(this.m_Origin, this.m_End, resources.MainPen);
                return;
            }
            // bounds is the square around the circle. A half circle is filled as a 180-degree pie
            // starting a quarter turn before the base direction, swept with the sign of
            // m_Direction.
            var bounds = new RectangleF(m_Origin.X - m_Radius, m_Origin.Y - m_Radius, m_Radius * 2f, m_Radius * 2f);
            if (resources.MainBrush != null) {
                if (Is360)
                    gr.Ellipse(bounds, null, resources.MainBrush); // full ellipse
                else
                    gr.FillPie(new RectangleF(bounds.X, bounds.Y, bounds.Width, bounds.Height), Geometry.Degrees(m_BaseAngle - (float)Math.PI / 2.0f), 180 * m_Direction, resources.MainBrush);
            }
            if (resources.MainPen == null)
                return;

            // With large text, small protractors only label every 20 degrees
            bool doubleTicks = Globals.Root.CurrentConfig.ReadBoolean("Measure_Large_Text", false);
            // The every-20-degrees labelling applies only up to radius 65.
            if (m_Radius > 65f)
                doubleTicks = false;
            // Draw the graduated perimeter line
            int stride = 5;
            // Tick density follows the on-screen radius: above 80 the step is 1 degree, below 25
            // it is 10 degrees, otherwise 2 degrees. Example: radius 60 at scale 1 gives stride 5
            // and a 2-degree step.
            if (this.m_Radius * resources.Scale > 80f)
                stride = 10;
            else if (this.m_Radius * resources.Scale < 25f)
                stride = 1;
            int halfArc = this.Is360 ? 360 : 180;
            // Ticks run from 0 up to 180 or 360 degrees inclusive, each turned from the base by
            // m_Direction.
            for (int count = 0; count <= halfArc; count += 10 / stride) {
                float angle = m_BaseAngle + Geometry.Radians(count) * m_Direction;
                PointF outer = PointF.Add(m_Origin, Geometry.ScalarToVector(m_Radius, angle));
                float offset = count % 10 == 0 ? BIGTICK : SMALLTICK;
                PointF inner = PointF.Add(m_Origin, Geometry.ScalarToVector(m_Radius - offset, angle));
                gr.DrawLine(inner, outer, resources.MainPen);
                // Labels go on multiples of 10 except 0, 180 and 360. Because && binds first,
                // beyond 180 or with doubleTicks only multiples of 20 are labelled. Each label
                // sits 12 units in from the rim, centred in a 14-by-14 box.
                if (count % 10 == 0 && (count % 180) > 0 && resources.Font != null && resources.TextBrush != null) {
                    if (!doubleTicks && count <= 180 || (count % 20) == 0) {
                        PointF labPos = PointF.Add(m_Origin, Geometry.ScalarToVector(m_Radius - offset * 1.5f, angle));
                        string label = count.ToString(Splash.Measures.DegreesString);
                        var labelRect = new RectangleF(labPos.X - 7, labPos.Y - 7, 14f, 14f);
                        gr.DrawString(label, resources.Font, resources.TextBrush, labelRect, Measure.TextLayout);
                    }
                }
            }
            if (resources.CentrePen != null) {
                // Draw the base line and the perpendicular
                gr.DrawLine(this.m_End, this.m_OtherEnd, resources.CentrePen);
                // The perpendicular points a quarter turn from the base in m_Direction, toward the
                // measured side.
                gr.DrawLine(this.m_Origin, PointF.Add(this.m_Origin, Geometry.ScalarToVector(this.m_Radius, m_BaseAngle + m_Direction * (float)Math.PI / 2f)), resources.CentrePen);
            }
            // The angle line follows m_BaseAngle plus the signed m_Angle, so a negative angle is
            // drawn on the negative side.
            if (resources.CustomPen != null && !FixedMode) {
                // Draw the actual angle line (never on fixed protractors)
                PointF actual = PointF.Add(m_Origin, Geometry.ScalarToVector(m_Radius, m_BaseAngle + this.m_Angle));
                gr.DrawLine(this.m_Origin, actual, resources.CustomPen);
            }
        }
        #endregion

        #region Serialising and CopyFrom
        public override void CopyFrom(Datum other, Datum.CopyDepth depth, Mapping mapID)
        {
            // The cast requires other to be a Protractor; only the fields declared in this class
            // are copied after the base call.
            base.CopyFrom(other, depth, mapID);
            var prot = (Protractor)other;
            this.m_Third = prot.m_Third;
            this.m_Angle = prot.m_Angle;
            this.m_Direction = prot.m_Direction;
            this.m_Radius = prot.m_Radius;
            this.m_BaseAngle = prot.m_BaseAngle;
            this.m_OtherEnd = prot.m_OtherEnd;
            this.m_Completed = prot.m_Completed;
            this.FixedMode = prot.FixedMode;
        }

        public override void Save(DataWriter writer)
        {
            base.Save(writer);
            // Written in the order Load reads them. Direction, angle and base angle are written
            // only from version 142 onward; radius, m_OtherEnd and FixedMode are not written.
            writer.Write(this.m_Third);
            if (writer.Version >= 142) {
                writer.Write(this.m_Direction);
                writer.Write(this.m_Angle);
                writer.Write(this.m_BaseAngle);
            }
        }

        public override void Load(DataReader reader)
        {
            base.Load(reader);
            this.m_Third = reader.ReadPointF();
            // With older data, these three fields keep whatever values they held before Load.
            if (reader.Version >= 142) {
                this.m_Direction = reader.ReadInt32();
                this.m_Angle = reader.ReadSingle();
                this.m_BaseAngle = reader.ReadSingle();
            }
            // A loaded protractor counts as completed. The recompute derives the radius from the
            // stored points and, unless it returns early, the angle and both base ends too.
            m_Completed = true;
            CalculateCoordFields();
        }
        #endregion
    }
}
