/*
 * Draws and edits a filled pie slice whose vertex 0 is the centre, vertex 1 the moving radius end
 * and vertex 2 the fixed radius end, built on the arc behaviour of the base class. Drawing runs
 * Start, then Choose for each radius, and each completed slice is answered with Spawn so a copy
 * begins at the previous slice's far edge; Complete on a later slice closes it back to the angle
 * and direction recorded from the first slice. A single protractor, held in a static field, may be
 * placed at the first click and is removed on cancel or completion. The rest supplies path
 * building, tidying, snap targets, sockets, intersection checks against circles, lines and
 * beziers, and region segments walked round arc and radii.
 */
namespace Splash
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Drawing.Drawing2D;
    using System.Text;

    public class Pie : Arc
    {
        #region Member variables
        /// <summary>
        /// Turning direction of the first completed slice; 0 means not yet recorded, and spawned
        /// slices copy it so the last one closes the same way.
        /// </summary>
        private int m_ReferenceDirection;
        /// <summary>
        /// Static, so only one auto protractor exists across all pies at a time, and any pie may
        /// remove it.
        /// </summary>
        private static Protractor m_AutoProtractor = null;
        /// <summary>
        /// Start angle of the first completed slice; the initial -1 marks it as unset, and
        /// GetPrompts and Choose test for a negative value.
        /// </summary>
        private float m_ReferenceAngle = -1;
        #endregion

        #region Constructors
        /// <summary>
        /// Constructor for use in serialization. This just creates a shape with
        /// defaults - it doesn't create a useful shape.
        /// </summary>
        /// 
        public Pie ()
        {
        }
        #endregion


        #region Overridden Shape functions

        /// <summary>
        /// Record the first point of the shape, given the position of the click
        /// defining the point, in the current Page. If the Snap property
        /// is set, the position of the click may be adjusted first to magnetise
        /// it to the grid.
        /// </summary>
        /// <param name="position">The posn of the click defining the point.</param>
        public override VerbResult Start(ClickPosition position)
        {
            // The protractor is only added when the base start left the shape still being drawn,
            // so a failed start never leaves one behind.
            VerbResult ok = base.Start (position);

            // Skip if gone wrong - null will cause crash if autoprotractor is off
            if (ok == VerbResult.Continuing &&
                Globals.Root.CurrentConfig.ReadBoolean("Pie_Protractor", false))
            {
                // Any protractor already on the page is removed first, so repeated starts do not
                // stack protractors.
                position.Page.RemoveMeasure(Shapes.Protractor, position.Transaction);
                m_AutoProtractor = new Protractor(position.Snapped);
                position.Transaction.Create(m_AutoProtractor);
                position.Page.AddNew(m_AutoProtractor, position.Transaction);
            }

            return ok;
        }

        public override VerbResult Cancel (ClickPosition position)
        {
            RemoveAutoProtractor(position.Page);
            // A first slice cancels normally, but a spawned slice still being drawn is thrown away
            // whole.
            return m_First? base.Cancel (position): VerbResult.Destroyed;
        }

        /// <summary>
        /// With no page given, the shape's own page is looked up; the static field is cleared even
        /// when no page is found, so a later start is not blocked.
        /// </summary>
        private void RemoveAutoProtractor(Page page = null)
        {
            if (m_AutoProtractor != null)
            {
                Page p = page ?? FindPage();
                if (p != null)
                    p.RemoveMeasure(Shapes.Protractor, null);
                m_AutoProtractor = null;
            }
        }

        public override Shape Spawn ()
        {
            //Start a new line, duplicating this one so that extended properties etc.
            //are preserved. Rectangles and Ellipses are the same.
            Pie newone = new Pie();
            // Copying the whole shape keeps fill, line style and other extended properties the
            // same on every slice.
            newone.CopyFrom (this, Datum.CopyDepth.Duplicate, new Mapping());
            // spawn from the start angle using the other fixed vtxs of the pie
            newone.Vertices[1] = newone.Vertices[2];
            newone.SetInformation();
            newone.m_ReferenceAngle = m_ReferenceAngle;   // same reference angle
            newone.m_ReferenceDirection = m_ReferenceDirection;   // same reference direction

            // now need to set up so the new one needs one and then two more points
            newone.m_DefinedVertices = 2;
            newone.m_First = false;
            return newone;
        }

        /// <summary>
        /// Handle the second and subsequent clicks of defining point. On return,
        /// the shape will be in one of the states defined by VerbResult.
        /// </summary>
        /// <param name="position">The posn of the click defining the point.</param>
        /// <returns>The state of the shape on return.</returns>
        public override VerbResult Choose (ClickPosition position)
        {
            VerbResult ok = base.Choose (position);

            if (ok == VerbResult.Completed || ok == VerbResult.Spawn)
            {
                // Only the first completed slice records these; spawned copies inherit them
                // already set, so the values stay those of the first slice.
                if (m_ReferenceAngle < 0)
                    m_ReferenceAngle = m_StartAngle;   // reference angle = start angle for first
                if (m_ReferenceDirection == 0)
                    m_ReferenceDirection = m_Direction;
                // Even a Completed result is turned into Spawn, so drawing always goes on with
                // another slice until Complete is used.
                return VerbResult.Spawn;
            }
            if (ok == VerbResult.Substitute)
            {
                // after the Substitute of the position of the first vertex, we delete the effects of
                // the first and second choosing, and go back to waiting for the first (cw) click
                m_DefinedVertices = 1;
                return VerbResult.Rejected;
            }
            return ok;
        }

        /// <summary>
        /// Called to finish the shape. After the first pie this closes the
        /// shape back to the reference angle.
        /// </summary>
        /// <param name="position">The position the mouse was released in.</param>
        /// <returns>The VerbResult.</returns>
        public override VerbResult Complete (ClickPosition position)
        {
            if (! m_First)
            {
                RemoveAutoProtractor(position.Page);
                // Marking three vertices defined lets CompleteRetrospective pass its guard and
                // close the slice.
                m_DefinedVertices = 3;
                return CompleteRetrospective();
            }
            return base.Complete (position);
        }

        public override VerbResult CompleteRetrospective()
        {
            // The shape may be interned due to Reject from Finished()
            if (m_DefinedVertices < 3)
                return VerbResult.Destroyed;

            if (! m_First)
            {
                RemoveAutoProtractor(null);
                EnsureBounds();
                // The last slice ends on the first slice's starting radius. For example, with a
                // reference angle of 0 and this slice starting at 4.0 radians, it sweeps from 4.0
                // round to 0 in the reference direction and the slices together fill the circle.
                m_EndAngle = m_ReferenceAngle;   // starts as the reference (cw) angle
                m_Direction = m_ReferenceDirection; // and reference direction
                SetPointsFromAngles();
                m_DefinedVertices = 3;
                // Clearing the bounds after the points move means the bounds are not kept at the
                // pre-closing size.
                m_Bounds = RectangleF.Empty;
                return VerbResult.Completed;
            }

            return base.CompleteRetrospective();
        }
        #endregion


        #region Drawing functions
        /// <summary>
        /// The path runs arc, then radius into the centre, then radius out, and CloseFigure joins
        /// back to where the arc began, giving one closed outline in either direction.
        /// </summary>
        protected override void CreatePath()
        {
            // Make the path from the various components as a Pie
            m_Path = new GraphicsPath();
            m_Path.StartFigure();
            EnsureBounds();

            if (m_Direction == 1)   // anticlockwise
            {
                // The arc is skipped when the two radii lie within 0.01 radians of each other, so
                // a slice with no sweep draws as lines only.
                if (Math.Abs(m_StartAngle - m_EndAngle) > 0.01)
                    m_Path.AddArc(CircleRectangle(), Geometry.DotNetAngle(m_StartAngle),
                        Geometry.Degrees(Geometry.AngleBetween(m_StartAngle, m_EndAngle, false)));
                if (Vertices.Count > 2)
                    m_Path.AddLine(Vertices[2], Vertices[0]); // fixed cw line
                // In this branch the direction is positive, so the moving radius is always added.
                if (m_Direction > 0 || Vertices.Count <= 2)
                    m_Path.AddLine(Vertices[0], Vertices[1]); // active moving line
            }
            else if (m_Direction == 0)
            {
                // Just the moving line
                m_Path.AddLine(Vertices[0], Vertices[1]); // active moving line
            }
            else // direction = -1
            {
                // For a clockwise slice the arc runs from the end angle to the start angle, so the
                // same anticlockwise sweep draws it and the radii are added in the mirrored order.
                if (Math.Abs(m_StartAngle - m_EndAngle) > 0.01)
                    m_Path.AddArc(CircleRectangle(), Geometry.DotNetAngle(m_EndAngle),
                      Geometry.Degrees(Geometry.AngleBetween(m_EndAngle, m_StartAngle, false)));
                if (m_Direction<0 || Vertices.Count <= 2)
                    m_Path.AddLine(Vertices[1], Vertices[0]); // active moving line
                if (Vertices.Count > 2)
                    m_Path.AddLine(Vertices[0], Vertices[2]); // fixed cw line
            }
            m_Path.CloseFigure(); // back to the centre
        }

        protected override void InternalDraw(Canvas gr, DrawResources resources)
        {
            InternalDrawFromPath(gr, resources);
        }

        protected override void PrepareDraw(DrawResources resources)
        {
            base.PrepareDraw(resources);
            // Fill preparation also takes whether the shape holds text.
            Filled.DefaultPrepareFillDraw(FillStyle, resources, HasText(true));
        }
        #endregion


        #region Tidying functions
        public override bool Tidy(SnapModes mode, Page page)
        {
            // After the base tidies the vertices, the angles and radius are rebuilt from the
            // tidied centre and vertex 1.
            bool ok = base.TidyVertices(mode, page, 1);
            if (ok)
            {
                // move the end point to maintain the angle begtween the two radii
                m_EndAngle = Geometry.NormaliseAngle(m_EndAngle - m_StartAngle + Geometry.VectorAngle(Vertices[0], Vertices[1]));
                m_StartAngle = Geometry.VectorAngle(Vertices[0], Vertices[1]);
                m_Radius = Geometry.DistanceBetween(Vertices[0], Vertices[1]);
            }
            if (ok)
            {
                // Vertex 2 is rebuilt from the kept end angle and the possibly changed radius, and
                // the cached path is dropped so the next draw uses the new points.
                Vertices[2] = Vertices[0] + Geometry.ScalarToVector(m_Radius, m_EndAngle);
                DiscardPath();
            }
            return ok;
        }
        #endregion

        #region Properties
        public override bool IsFilled
        {
            // A shape with no direction is only a single line, so it never counts as filled,
            // whatever the fill colour.
            get { return m_Direction != 0 && !FillStyle.Colour.IsEmpty; }
        }

        public override Shapes ShapeCode => Shapes.Pie;

        public override AllowedActions Allows	// What can we do with this shape?
		{
			// And binds tighter than or here, so CanIntersect is taken from the base actions and
			// Tidy is then added.
			get => base.Allows & ~AllowedActions.CanIntersect | AllowedActions.Tidy;
		}
        #endregion

        #region Diagnostic functions
        public override void Diagnostic (StringBuilder output)
        {
            // Only the reference values are written; base diagnostics are not called.
            output.AppendLine ("Reference angle = " + m_ReferenceAngle.ToString("0.###"));
            output.AppendLine("Reference direction = " + m_ReferenceDirection.ToString());
        }

        /// <summary>
        /// Get the list of prompts (they're fairly specific).
        /// </summary>
        /// <returns>The list of prompts.</returns>
        public override List<Prompt> GetPrompts()
        {
            var prompts = new List<Prompt> ();
            // With only the centre placed, the prompts are for choosing the first radius or
            // cancelling the whole action.
            if (m_DefinedVertices == 1)
            {
                prompts.Add (new Prompt(ShapeVerbs.Choose, "Pie_Choose1", "Pie_Choose1", ""));
                prompts.Add (new Prompt(ShapeVerbs.Cancel, "CancelAll", "CancelAll", ""));
                return prompts;
            }
            prompts.Add (new Prompt(ShapeVerbs.Choose, "Pie_ChooseN", "Pie_ChooseN", ""));
            prompts.Add(new Prompt(ShapeVerbs.Increment | ShapeVerbs.Decrement, "Pie_IncDec", "Pie_IncDec", ""));
            // A recorded reference angle means at least one slice is finished, so the finish and
            // cancel prompts are the ones for a slice after the first.
            if (m_ReferenceAngle >= 0)
            {
                prompts.Add(new Prompt(ShapeVerbs.Complete, "Pie_Finish", "Pie_Finish", ""));
                prompts.Add(new Prompt(ShapeVerbs.Cancel, "Pie_CancelN", "Pie_CancelN", ""));
            }
            else
            {
                prompts.Add (new Prompt(ShapeVerbs.Cancel, "Pie_Cancel1", "Pie_Cancel1", ""));
            }
            return prompts;
        }

        /// <summary>
        /// Halfway between the centre and the middle of the arc, which lies inside the slice.
        /// </summary>
        public override PointF Middle => Geometry.MidPoint (Centre, MidArcPoint ());
        #endregion


        #region Selection/targetting functions

        /// <summary>
        /// Generate a list of targets for this object at which the line can be
        /// anchored. Typically one at each corner and mid-side. These will
        /// be good for the current page at the current zoom.
        /// </summary>
        /// <param name="floating">The line being snapped.</param>
        /// <returns>A list of targets whose position is roughly preferred.</returns>
        public override List<Target> GenerateTargets(UserSocket floating)
        {
            List<Target> targets = base.GenerateTargets(floating);

            // Centre and both radius ends are offered as vertex targets, in addition to whatever
            // the base class gives for the arc.
            targets.Add (new Target(this, Centre, Target.Types.Centre,
                floating, Target.Priorities.Vertex, 0.5F * Sx.PI));

            targets.Add (new Target(this, Vertices[1], Target.Types.Vertex,   // b
                floating, Target.Priorities.Vertex, 0.5F * Sx.PI));

            targets.Add (new Target(this, Vertices[2], Target.Types.Vertex,   // c
                floating, Target.Priorities.Vertex, 0.5F * Sx.PI));

            // don't do arc midpoints here
            // this can be a target on both lines - as if simply AB line
            for (int i = 1; i <= 2; ++i)
            {
                // The loop index i is passed as the target's line number and is read back as
                // ShapeIndex in DrawLineTarget to find which radius to draw.
                Target target = Lined.GenerateTargetOnOneLine(this,
                    floating, Vertices[0], Vertices[i], targets, i);
                if (target != null) targets.Add (target);
            }

            return targets;
        }

        public override void DrawLineTarget (Target target, Graphics gr, Pen pn, int activePhase)
        {
            // A negative index marks a target that is not on either radius, so drawing is left to
            // the base class.
            if (target.ShapeIndex < 0)
                base.DrawLineTarget(target, gr, pn, activePhase);
            else // 1 or 2. target.ShapeIndex needs to be set in Line.CreateTarget()
                Lined.DrawLineTargetGivenPoints(gr, pn, activePhase, target.Position,
                    this.Vertices[0], this.Vertices[target.ShapeIndex]);
        }


        /// <summary>
        /// Returns a list of sockets (for block diagrams) associated with
        /// this shape. The socket at the middle comes first.
        /// </summary>
        /// <returns>A list of sockets.</returns>
        public override List<Socket> GetSockets()
        {
            List<Socket> s = new List<Socket> ();
            s.Add (new Socket(this, 0, Centre));
            s.Add (new Socket(this, 1, Vertices[1]));
            s.Add (new Socket(this, 2, Vertices[2]));
            // Sockets keep fixed index numbers even when optional ones are left out. For example,
            // a 20 degree slice with radius 50 gets sockets 0, 1, 2, 4 and 5 but not 3, because 20
            // degrees is under the 30 degree limit.
            if (Geometry.AngleBetween (m_StartAngle, m_EndAngle, false) > Math.PI / 6.0)
                s.Add (new Socket(this, 3, MidArcPoint()));
            // Radius midpoint sockets appear only when the radius is over 20, so small slices get
            // no crowded sockets.
            if (m_Radius > 20)
            {
                s.Add (new Socket(this, 4, Geometry.MidPoint (Centre, Vertices[1])));
                s.Add (new Socket(this, 5, Geometry.MidPoint (Centre, Vertices[2])));
            }
            return s;
        }
        #endregion


        #region Intersection Functions
        /// <summary>
        /// Check for intersections of this shape with another - the two
        /// shapes are partners in crime.
        /// </summary>
        /// <param name="shape">The other partner.</param>
        public override void CheckIntersectionsWith(Shape shape)
        {
            switch (shape.ShapeCode)
            {
                case Shapes.Circle:
                case Shapes.Arc:
                case Shapes.Semicircle:
                case Shapes.Pie:
                    // For circular partners the arc is checked against their circle, the other
                    // shape checks both radii of this slice as lines, and then the other shape's
                    // straight parts are checked against this circle.
                    CheckIntersectionsWithCircular((Circular) shape);
                    if (Vertices.Count >= 3)
                        shape.CheckIntersectionsWithLine(this, 2, 0, Vertices[2], Vertices[0], true);
                    shape.CheckIntersectionsWithLine(this, 1, 0, Vertices[0], Vertices[1], false);
                    ((Circular) shape).CheckStraightsAgainCircular(this);
                    break;
                // no need to check vs marker/clocks
                case Shapes.Marker:
                    break;
                default:
                    // For other shapes the other one does the work, so each shape type only needs
                    // to know how to meet lines, circles and beziers.
                    shape.CheckIntersectionsWith(this);
                    break;
            }
        }

        /// <summary>
        /// Check for intersections of the two radii of this shape with a line
        /// of another shape, as well as the arc.
        /// </summary>
        /// <param name="shapeIndex">The other partner.</param>
        public override void CheckIntersectionsWithLine(Shape shape, int shapeIndex,
            float shapeParameter, PointF ptA, PointF ptB, bool ignoreEnd)
        {
            base.CheckIntersectionsWithLine(shape, shapeIndex, shapeParameter, ptA, ptB, ignoreEnd);
            DefaultCheckIntersectionBetweenLines
                (shape, Vertices[0], Vertices[1], true, 1, 0,
                    ptA, ptB, ignoreEnd, shapeIndex, shapeParameter);
            DefaultCheckIntersectionBetweenLines
                (shape, Vertices[2], Vertices[0], true, 2, 0,
                    ptA, ptB, ignoreEnd, shapeIndex, shapeParameter);
        }

        /// <summary>
        /// Check to see if the lines hit the circle, and if so
        /// register the intersections. This is common for all circles
        /// so it is easier to do the calcs once.
        /// </summary>
        /// <param name="circular">The "Partner" in this collision.</param>
        internal override void CheckStraightsAgainCircular(Circular circular)
        {
            // Each radius is tried against the other circle; radius 2 passes true, like the
            // ignored end flag used for radius 2 in CheckIntersectionsWith.
            for (int i = 1; i <= 2; ++i)
            {
                float u = 0F;
                List<PointF> iPoints;

                if (i == 1)
                {
                    iPoints = Intersection.Circle_LineIntersection(circular.Centre,
                        circular.Radius, Vertices[0], Vertices[1], false, ref u);
                }
                else
                {
                    iPoints = Intersection.Circle_LineIntersection(circular.Centre,
                        circular.Radius, Vertices[2], Vertices[0], true, ref u);
                }

                if (iPoints != null && iPoints.Count > 0)
                {
                    foreach (PointF point in iPoints)
                    {
                        // Points the circular shape does not accept are dropped; accepted ones are
                        // added to both shapes' lists so each sees the same crossing.
                        if (circular.IntersectionAcceptable(point))
                        {
                            Intersection ix = new Intersection(point, this, i, 0, circular, 0, 0, u);
                            m_Intersections.Add (ix);
                            circular.AddIntersection (ix);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Check for line intersections with a bezier.
        /// </summary>
        /// <param name="shape">The other shape as a background.</param>
        /// <param name="shapeIndex">The segment of the background shape.</param>
        /// <param name="Q">The other corners of the bezier.</param>
        public override void CheckIntersectionsWithBezier(Shape shape,
            int shapeIndex, PointF[] Q)
        {
            base.CheckIntersectionsWithBezier (shape, shapeIndex, Q);
            // Radii are checked with the same index numbers as elsewhere, 1 for centre to vertex 1
            // and 2 for vertex 2 to centre.
            DoCheckIntersectionsLineWithBezier (shape, shapeIndex, Q, Vertices[0], Vertices[1], 1);
            DoCheckIntersectionsLineWithBezier (shape, shapeIndex, Q, Vertices[2], Vertices[0], 2);
        }
        #endregion

        #region Region defining functions
        // documented in the base class
        /// <summary>
        /// Make and return a segment starting from the given
        /// intersection, and going either forward or back down
        /// the chain. This is in the context of a region dump.
        /// </summary>
        /// <param name="from">Context to fetch next segment.</param>
        /// <param name="forward">Direction.</param>
        public override Segment GetSegment(Intersection fromIntersection, bool forward)
        {
            // if we come from the arc, do that part 
            if (fromIntersection.Index (this) == 0)
            {
                // A null arc segment means there is no more arc to walk from here, so the walk
                // goes on from the same point along radius 2 when moving forward or radius 1 when
                // moving back.
                Segment s = GetSegmentInArc (fromIntersection, forward);
                if (s == null) return GetSegment (new Intersection (fromIntersection.Position,
                    this, forward? 2: 1, 0), forward);
                // An arc segment with no end intersection finishes on a radius end, so one is made
                // there on the radius the walk enters next.
                if (s.EndIntersection == null)
                    s.EndIntersection = new Intersection (s.EndPoint, this, forward? 2: 1, 0);
                return s;
            }

            PointF to;
            int lineIndex = fromIntersection.Index (this);
            // Forward travel follows the outline vertex 2, centre, vertex 1; backward runs the
            // opposite way.
            if (lineIndex == 1)
                to = forward? Vertices[1]: Vertices[0];
            else
                to = forward? Vertices[0]: Vertices[2];
            // The end point is passed by reference and may be pulled back to the nearest
            // intersection on this radius.
            Intersection endIntersection = FindLineSegmentIntersection
                (lineIndex, fromIntersection.Position, ref to);

            // No intersection found, the end must be a proper geometrical point
            if (endIntersection == null)
            {
                int index;
                // With no intersection the walk moves to the next edge in cycle order: forward
                // goes 2 to 1 to the arc, backward goes 1 to 2 to the arc, so the outline is
                // always closed.
                if (forward)
                    index = lineIndex - 1;
                else
                    index = (lineIndex + 1)%3;
                endIntersection = new Intersection (to, this, index, 0);
            }

            // No movement, so skip for the next one
            if (!fromIntersection.Termination && Geometry.ApproxEqual (fromIntersection.Position, to))
                return GetSegment (endIntersection, forward);
            return new Segment (this, fromIntersection.Position,
                to, lineIndex, forward, endIntersection);
        }
        /// <summary>
        /// Answer true if the line segment we are given is part of this shape's
        /// edge, and is in the right direction.
        /// </summary>
        /// <param name="segment">The segment to check.</param>
        /// <returns>True if it's part of this shape.</returns>
        public override bool ContainsSegment(Segment segment)
        {
            if (segment.IsBezier)
                return base.ContainsSegment (segment);

            // Straight segments match only when both ends equal the radius ends exactly, with no
            // tolerance; either radius is accepted in either order.
            if (segment.Points[0].Equals (Vertices[0]) &&
                segment.Points[1].Equals (Vertices[1]))
                return true;
            if (segment.Points[0].Equals (Vertices[0]) &&
                segment.Points[1].Equals (Vertices[2]))
                return true;
            if (segment.Points[0].Equals (Vertices[1]) &&
                segment.Points[1].Equals (Vertices[0]))
                return true;
            if (segment.Points[0].Equals (Vertices[2]) &&
                segment.Points[1].Equals (Vertices[0]))
                return true;
            return false;
        }

        /// <summary>
        /// Method to get points on (or in the boundary of) this shape.
        /// This is only used for the Find&Replace Text in Objects.
        /// All obcjects provide at least one.
        /// </summary>
        public override IEnumerable<PointF> GetSamplePoints ()
        {
            // Returns the centre and the two radius ends rebuilt from the radius and the stored
            // start and end angles.
            return new PointF[] { Vertices[0], Vertices[0]
                + Geometry.ScalarToVector (m_Radius, m_StartAngle),
                Vertices[0] + Geometry.ScalarToVector(m_Radius, m_EndAngle) };
        }
        #endregion
    }
}
