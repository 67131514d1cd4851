/*
 * Builds an arc of a circle interactively and keeps it editable afterwards. The user verbs move
 * the shape through three phases, tracked by m_DefinedVertices: with the centre alone the mouse
 * sets the start angle and radius; with the start fixed it sets the end angle and direction;
 * FinishArc then completes it. m_Direction holds 0 while the direction is undecided and 1 or -1
 * once it is chosen. Every change to the angles or radius is followed by SetPointsFromAngles, and
 * usually by clearing m_Bounds. Grab spots, targets, sockets and the drawn path are all derived
 * from the centre, the two angles, the radius and the direction.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Text;
using Splash.Functions;

namespace Splash
{
    /// <summary>
    /// An arc of a circle: the first click places the centre, the second the start of the arc (giving the radius), and the third
    /// the end; the side towards which the mouse first moves from the start decides the direction of the arc
    /// </summary>
    public class Arc : PartCircle
    {
        /// <summary>False for a shape spawned to continue from a previous one</summary>
        protected bool m_First = true;
        /// <summary>Set once the user changes the radius with Increment or Decrement, after which the mouse no longer changes it</summary>
        protected static bool g_RadiusLocked;
        /// <summary>The step by which Increment and Decrement change the radius</summary>
        private const float RADIUSSTEP = 1;

        public override Shapes ShapeCode => Shapes.Arc;

        /// <summary>
        /// Arcs can be intersected but never filled, so both fill actions are removed from whatever
        /// the base allows.
        /// </summary>
        public override AllowedActions Allows => (base.Allows | AllowedActions.CanIntersect) & ~(AllowedActions.Fill | AllowedActions.FillCombo);

        public override bool IsFilled => false;

        /// <summary>Within this distance of the line through the centre and the start, the direction of the arc is not yet decided</summary>
        protected virtual float ZeroDirectionTolerance => 2;

        public override List<Prompt> GetPrompts()
        {
            List<Prompt> prompts = new List<Prompt>();
            // One defined vertex means only the centre is fixed and the start is being chosen;
            // otherwise the end is being chosen.
            if (m_DefinedVertices <= 1)
            {
                prompts.Add(new Prompt(ShapeVerbs.Choose, "Arc_Choose1", "Arc_Choose1"));
                prompts.Add(new Prompt(ShapeVerbs.Cancel, "CancelAll", "CancelAll"));
            }
            else
            {
                prompts.Add(new Prompt(ShapeVerbs.Choose, "Arc_Choose2", "Arc_Choose2"));
                prompts.Add(new Prompt(ShapeVerbs.Increment | ShapeVerbs.Decrement, "Arc_IncDec", "Arc_IncDec"));
                prompts.Add(new Prompt(ShapeVerbs.Cancel, "Arc_Cancel1", "Arc_Cancel1"));
            }
            return prompts;
        }

        #region Verbs
        public override VerbResult Start(ClickPosition position)
        {
            base.Start(position);
            m_Radius = 0;
            m_Direction = 0;
            m_First = true;
            return VerbResult.Continuing;
        }

        public override VerbResult Float(ClickPosition position)
        {
            PointF point = position.Snapped;
            // At the centre the angle to the mouse is undefined, so the move is ignored.
            if (Geometry.ApproxEqual(point, Vertices[0]))
                return VerbResult.Unchanged;
            float angle = Geometry.VectorAngle(Vertices[0], point);
            if (m_DefinedVertices <= 1)
            {
                m_StartAngle = angle;
                // Once Increment or Decrement has locked the radius, the mouse only turns the
                // start; a radius of zero or less is still taken from the mouse.
                if (!g_RadiusLocked || m_Radius <= 0)
                    m_Radius = Geometry.DistanceBetween(Vertices[0], point);
                m_EndAngle = m_StartAngle;
            }
            else
            {
                SizeF vector = Geometry.VectorTo(Vertices[0], point);
                SizeF startUnit = Geometry.ScalarToVector(1, m_StartAngle);
                // along is the dot product with the unit vector at the start angle, and across is
                // the size of the cross product, which is the distance from the start line. Points
                // behind the centre have along <= 0, so they never reset the direction.
                float along = vector.Width * startUnit.Width + vector.Height * startUnit.Height;
                float across = Math.Abs(vector.Width * startUnit.Height - vector.Height * startUnit.Width);
                if (along > 0 && across < ZeroDirectionTolerance)
                    m_Direction = 0; // back on the start line: the user may choose the direction again
                else if (m_Direction == 0)
                    m_Direction = Geometry.NormaliseAnglePlusMinus180(angle - m_StartAngle) >= 0 ? 1 : -1;
                m_EndAngle = m_Direction == 0 ? m_StartAngle : angle;
            }
            SetPointsFromAngles();
            m_Bounds = RectangleF.Empty;
            return VerbResult.Continuing;
        }

        public override VerbResult Choose(ClickPosition position)
        {
            if (Geometry.ApproxEqual(position.Snapped, Vertices[0]))
                return VerbResult.Rejected;
            // Float runs first, so the angles come from the clicked point rather than the last
            // mouse move.
            Float(position);
            if (m_DefinedVertices <= 1)
            {
                // The shape grows to three vertices for the end point. The direction is cleared so
                // that the next phase decides it afresh.
                SetLength(3);
                m_DefinedVertices = 2;
                m_Direction = 0;
                SetPointsFromAngles();
                return VerbResult.Continuing;
            }
            return FinishArc();
        }

        public override VerbResult Complete(ClickPosition position)
        {
            // In the first phase, completing only fixes the start (Choose continues), because an
            // arc needs an end before it can finish.
            if (m_DefinedVertices <= 1)
                return Choose(position);
            Float(position);
            return FinishArc();
        }

        public override VerbResult CompleteRetrospective()
        {
            return FinishArc();
        }

        /// <summary>Completes the arc at its current end, if it has a direction</summary>
        private VerbResult FinishArc()
        {
            // An arc is rejected until the start is fixed, the direction is decided, the sweep is
            // more than a tiny angle and the radius is positive.
            if (m_DefinedVertices < 2 || m_Direction == 0 || Sweep < 0.0001f || m_Radius <= 0)
                return VerbResult.Rejected;
            m_DefinedVertices = 3;
            DiscardPath();
            return VerbResult.Completed;
        }

        public override VerbResult Cancel(ClickPosition position)
        {
            if (Status == StatusValues.Complete)
                return VerbResult.Unchanged;
            if (m_DefinedVertices <= 1)
                return VerbResult.Destroyed;
            // Cancelling while the end is being chosen steps back to choosing the start, dropping
            // the third vertex. Cancelling while the start is being chosen removes the shape.
            m_DefinedVertices = 1;
            m_Direction = 0;
            SetLength(2);
            DiscardPath();
            return VerbResult.Continuing;
        }

        /// <summary>Increment and Decrement change the radius</summary>
        public override VerbResult OtherVerb(ClickPosition position, Codes code)
        {
            if (code != Codes.Increment && code != Codes.Decrement || Vertices.Count < 2)
                return VerbResult.Unexpected;
            // For example, a radius of 1.5 decremented gives 0.5, which is below the step, so the
            // change is rejected and the radius stays at 1.5.
            float radius = m_Radius + (code == Codes.Increment ? RADIUSSTEP : -RADIUSSTEP);
            if (radius < RADIUSSTEP)
                return VerbResult.Rejected;
            m_Radius = radius;
            // The lock is static, so it is shared by all Arc instances rather than held by this
            // one.
            g_RadiusLocked = true;
            SetPointsFromAngles();
            m_Bounds = RectangleF.Empty;
            return VerbResult.Continuing;
        }

        /// <summary>Sets up the arc from the vertices which have been placed in it (rather than by the user's verbs)</summary>
        public virtual void InitialiseFreeStanding()
        {
            // For an arc built directly from vertices, every vertex counts as defined. An
            // undecided direction defaults to 1.
            m_DefinedVertices = Vertices.Count;
            SetInformation();
            if (m_Direction == 0)
                m_Direction = 1;
        }

        public override bool Tidy(SnapModes mode, Page page)
        {
            bool ok = TidyVertices(mode, page, 1);
            if (ok)
            {
                // keep the angle of the arc, turning the end with the start
                m_EndAngle = Geometry.NormaliseAngle(m_EndAngle - m_StartAngle + Geometry.VectorAngle(Vertices[0], Vertices[1]));
                m_StartAngle = Geometry.VectorAngle(Vertices[0], Vertices[1]);
                m_Radius = Geometry.DistanceBetween(Vertices[0], Vertices[1]);
                SetPointsFromAngles();
            }
            return ok;
        }
        #endregion

        #region Grab spots, targets and sockets
        public override List<GrabSpot> GetGrabSpots(float scale)
        {
            List<GrabSpot> list = new List<GrabSpot>
            {
                new GrabSpot(this, GrabTypes.Move, Vertices[0], 0),
                new GrabSpot(this, GrabTypes.SingleVertex, Vertices[1], Vertices[0], 1),
            };
            if (Vertices.Count > 2)
                list.Add(new GrabSpot(this, GrabTypes.SingleVertex, Vertices[2], Vertices[0], 2));
            // The radius grab spot sits at the middle of the arc, measured from the centre.
            list.Add(new GrabSpot(this, GrabTypes.Radius, MidArcPoint(), Vertices[0], 0));
            return list;
        }

        protected internal override void DoGrabMove(GrabMovement move)
        {
            PointF point = move.Current.Snapped;
            switch (move.GrabType)
            {
                case GrabTypes.Radius:
                    // Dragging the radius cannot make it smaller than one step.
                    m_Radius = Math.Max(RADIUSSTEP, Geometry.DistanceBetween(Vertices[0], point));
                    break;
                case GrabTypes.SingleVertex:
                    // A vertex dragged onto the centre has no angle, so the move is ignored.
                    if (Geometry.ApproxEqual(point, Vertices[0]))
                        return;
                    if (move.ShapeIndex == 1)
                        m_StartAngle = Geometry.VectorAngle(Vertices[0], point);
                    else if (move.ShapeIndex == 2)
                        m_EndAngle = Geometry.VectorAngle(Vertices[0], point);
                    break;
                default:
                    // Other grab types are handled entirely by the base, so the points are not
                    // recalculated here.
                    base.DoGrabMove(move);
                    return;
            }
            SetPointsFromAngles();
            m_Bounds = RectangleF.Empty;
        }

        public override List<Target> GenerateTargets(UserSocket floating)
        {
            List<Target> list = new List<Target>();
            // Until the arc has a direction and a radius it offers no targets.
            if (m_Direction == 0 || m_Radius <= 0)
                return list;
            list.Add(new Target(this, MidArcPoint(), Target.Types.Vertex, floating, Target.Priorities.Vertex, Sx.PI / 2));
            // the nearest point on the arc
            float angle = Geometry.VectorAngle(Centre, floating.Centre);
            // The nearest point on the circle is at the angle from the centre towards the floating
            // socket. Its target direction is the tangent there, a quarter turn on. ShapeIndex -1
            // marks it so that DrawLineTarget draws the whole arc for it.
            if (IntersectionAcceptable(PointAtAngle(angle)))
                list.Add(new Target(this, PointAtAngle(angle), Target.Types.Line, floating, Target.Priorities.Standard, Geometry.NormaliseAngle(angle + Sx.PI / 2)) { ShapeIndex = -1 });
            return list;
        }

        public override void DrawLineTarget(Target target, Graphics gr, Pen pn, int activePhase)
        {
            if (target.ShapeIndex >= 0 || m_Direction == 0)
            {
                base.DrawLineTarget(target, gr, pn, activePhase);
                return;
            }
            // The arc is drawn from whichever end makes the sweep run in one sense: from the start
            // when the direction is positive, otherwise from the end.
            float start = m_Direction > 0 ? m_StartAngle : m_EndAngle;
            gr.DrawArc(pn, CircleRectangle(), Geometry.DotNetAngle(start), Geometry.Degrees(Sweep));
        }

        public override List<Socket> GetSockets()
        {
            List<Socket> list = new List<Socket> { new Socket(this, 0, Centre), new Socket(this, 1, Vertices[1]) };
            // The end and the midpoint sockets exist only once the third vertex has been added.
            if (Vertices.Count > 2)
            {
                list.Add(new Socket(this, 2, Vertices[2]));
                list.Add(new Socket(this, 3, MidArcPoint()));
            }
            return list;
        }
        #endregion

        #region Segments
        public override Segment GetSegment(Intersection fromIntersection, bool forward)
        {
            // Segments are given only from an intersection at index 0 of this shape. An open end
            // gets an intersection at the end point with index -1.
            if (fromIntersection.Index(this) != 0)
                return null;
            Segment segment = GetSegmentInArc(fromIntersection, forward);
            if (segment != null && segment.EndIntersection == null)
                segment.EndIntersection = new Intersection(segment.EndPoint, this, -1, 0);
            return segment;
        }
        #endregion

        #region Drawing
        public override PointF Middle => MidArcPoint();

        protected override void CreatePath()
        {
            m_Path = new GraphicsPath();
            // Before the direction is known, the path is the straight radius line from the centre
            // to the start.
            if (m_DefinedVertices < 2 || m_Direction == 0 || m_Radius <= 0)
                m_Path.AddLine(Vertices[0], Vertices[1]);
            else
                m_Path.AddArc(CircleRectangle(), Geometry.DotNetAngle(m_Direction > 0 ? m_StartAngle : m_EndAngle), Geometry.Degrees(Sweep));
        }

        protected override void PrepareDraw(DrawResources resources)
        {
            DefaultPrepareLineDraw(resources, LineStyle);
        }

        protected override void InternalDraw(Canvas gr, DrawResources resources)
        {
            InternalDrawFromPath(gr, resources);
        }

        public override void Diagnostic(StringBuilder output)
        {
            base.Diagnostic(output);
            output.AppendLine("Start angle = " + Geometry.Degrees(m_StartAngle).ToString(DiagnosticFormat) + ", end angle = " + Geometry.Degrees(m_EndAngle).ToString(DiagnosticFormat) + ", direction = " + m_Direction + ", radius = " + m_Radius.ToString(DiagnosticFormat));
        }
        #endregion

        public override void CopyFrom(Datum other, CopyDepth depth, Mapping mapID)
        {
            base.CopyFrom(other, depth, mapID);
            // m_First is the only field Arc adds to the copy. Everything else is copied by the
            // base.
            m_First = ((Arc)other).m_First;
        }
    }
}
