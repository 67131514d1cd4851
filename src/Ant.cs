using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace Splash
{
  /// <summary>
  /// An Ant is an object which explores a graph outlining malegria paths
  /// </summary>
  public class Ant : Shape
  {
    // Pens used for the paint routine
    private static readonly Pen pnLine;
    private static readonly Pen pnCurrent;
    private static readonly Pen pnContinue;
    private static readonly Pen pnBestContinue;
    private static readonly Pen pnDeadEnd;

    public static bool WalkNow;

    // baseline for intersections
    private PointF m_Start;
    protected PointF m_LineEnd = PointF.Empty;

    // intersections along the baseline
    private readonly List<Intersection> m_IntersectionsWithBaseLine = new List<Intersection>();

    // The best continuation from the end of the current line
    private Segment m_BestContinuation;

    // The current line
    private Segment m_Current = null;

    // Alternative continuations from the last intersection
    private readonly List<Segment> m_Continuations = new List<Segment>();

    // The successful trail of segments
    protected List<Segment> m_Segments = new List<Segment>();

    // Success
    protected bool m_Success = false;

    // Way back to get out of dead ends
    private readonly List<Segment> m_DeadEnds = new List<Segment>();

    // Step counter - sanity checking algorithm
    private int m_Steps;
    private const int MAXIMUMSTEPS = 100;  // no shape should be more complex than this
    protected bool m_Failed = false;

    private readonly bool m_Independent;
    private readonly bool m_RequireContainment;
    private readonly Shape m_IgnoreShape;

    /// <summary>
    /// Creates an ant for tracing
    /// </summary>
    /// <param name="independent">Independent path, or is it being managed by a higher authority</param>
    /// <param name="requireContainment">Require that the start point is within the final trace</param>
    /// <param name="ignoreShape">The shape to ignore when finding paths</param>
    public Ant(bool independent, bool requireContainment, Shape ignoreShape = null)
    {
      this.m_Independent = independent;
      this.m_RequireContainment = requireContainment;
      this.m_IgnoreShape = ignoreShape;
    }
    public override Shape.Shapes ShapeCode
    {
      get
      {
        return Shapes.Ant;
      }
    }

    /// <summary>
    /// The found segments
    /// </summary>
    public List<Segment> Segments { get { return m_Segments; } }


    /// <summary>
    /// Returns the snap mode to use for finding possible follow ons
    /// </summary>
    /// <param name="requested">The requested snap mode</param>
    /// <returns></returns>
    public override SnapModes SnapNext(SnapModes requested)
    {
      if (requested != SnapModes.Shape)
        return requested;

      return SnapModes.Off;
    }

    /// <summary>
    /// Returns the segment that follows, reached by moving away from the specified intersection
    /// </summary>
    /// <param name="fromIntersection">The intersection point</param>
    /// <param name="forward">Is the direction forward (reading) or back (writing)</param>
    /// <returns>The segment</returns>
    public override Segment GetSegment(Intersection fromIntersection, bool forward)
    {
      return null;
    }

    /// <summary>
    /// Show an status dialog
    /// </summary>
    /// <param name="message">The message</param>
    protected void ShowStatus(string message)
    {
      if (m_Independent)
        PlatformUtilities.Message(message);
    }

    /// <summary>
    /// Appends diagnostic information
    /// </summary>
    /// <param name="output">The string builder to use</param>
    public override void Diagnostic(System.Text.StringBuilder output)
    {
      output.Append("Start: ");

      if (m_Success)
      {
        output.AppendLine("**Finished**");

        output.AppendLine("Segments: ");
        for (int ii = 0; ii <= m_Segments.Count - 1; ii++)
        {
          output.Append("[").Append(ii.ToString()).Append("] ");

          var S = m_Segments[ii];

          output.Append("(").Append(S.Points[0].X.ToString(DiagnosticFormat)).Append(", ").Append(S.Points[0].Y.ToString(DiagnosticFormat)).Append(")");
          if (S.IsLine)
            output.Append("-");
          else
            output.Append("...");

          var P = S.Points[S.Points.Length - 1];
          output.Append("(").Append(P.X.ToString(DiagnosticFormat)).Append(", ").Append(P.Y.ToString(DiagnosticFormat)).Append(")");

          output.Append(" in ").AppendLine(S.Shape.GetHashCode().ToString("x"));
        }
      }
      else
      {
        if (m_Current != null)
        {
          output.AppendLine(m_IntersectionsWithBaseLine.Count.ToString() + " Intersections: ");
          foreach (var O in m_IntersectionsWithBaseLine)
          {
            output.Append(O.ShapeB.GetHashCode().ToString("x") + " (IndexB=" + O.IndexB.ToString() + ") @ ");
          }
          output.AppendLine("-------");
        }

        output.AppendLine(m_DeadEnds.Count.ToString() + " dead end segments");

        output.AppendLine("Current segment: ");
        if (m_Current == null)
          output.AppendLine("Nothing");
        else
        {
          m_Current.Diagnostic(output);
          output.AppendLine("EndAngle=" + m_Current.EndAngle.ToString());
        }

        output.AppendLine("-------");

        output.AppendLine(m_Continuations.Count.ToString() + " Continuations: ");

        foreach (var A in m_Continuations)
        {
          if (A == null)
            output.AppendLine("[Nothing]");
          else
          {
            if (A == m_BestContinuation)
            {
              output.Append("* ");
            }
            A.Diagnostic(output);
          }

          output.AppendLine();
        }
      }
    }

    /// <summary>
    /// Starts the defining path
    /// </summary>
    /// <param name="position">The current position</param>
    /// <returns>VerbResult code</returns>
    public override VerbResult Start(ClickPosition position)
    {
      m_Start = position.Snapped;
      if (!position.Exact.IsEmpty)
        InitialStep(position.Page);

      return VerbResult.Completed;
    }

    public override VerbResult Cancel(ClickPosition position)
    {
      return VerbResult.Unexpected;
    }


    public override VerbResult Choose(ClickPosition position)
    {
      return VerbResult.Unexpected;
    }


    public override VerbResult Complete(ClickPosition position)
    {
      return VerbResult.Unexpected;
    }


    public override VerbResult CompleteRetrospective()
    {
      return VerbResult.Unexpected;
    }


    /// <summary>
    /// Stop the path, and allow it to resume and select more points to track
    /// </summary>
    /// <param name="position">The position</param>
    public override VerbResult Float(ClickPosition position)
    {
      return VerbResult.Unexpected;
    }


    /// <summary>
    /// Load the variables from the reader
    /// </summary>
    /// <param name="reader">The data reader</param>
    public override void Load(DataReader reader)
    {
      throw new InvalidOperationException("The ant cannot be loaded or saved");
    }


    /// <summary>
    /// Save the variables to the writer
    /// </summary>
    /// <param name="writer">The data writer</param>
    public override void Save(DataWriter writer)
    {
      throw new InvalidOperationException("The ant cannot be loaded or saved");
    }


    /// <summary>
    /// Copy the variables from the other ant
    /// </summary>
    /// <param name="other">The other ant</param>
    /// <param name="depth">Depth of the copy</param>
    /// <param name="mapID">ID mapping for the copy</param>
    public override void CopyFrom(Datum other, Datum.CopyDepth depth, Mapping mapID)
    {
      base.CopyFrom(other, depth, mapID);

      var ant = (Ant)other;

      m_Bounds = ant.m_Bounds;
    }

    /// <summary>
    /// Smallest area that this shape is known to cover - so we know which shapes to hit test against
    /// </summary>
    /// <returns>The bounding rectangle</returns>
    protected override RectangleF CalculateBounds()
    {
      // Apologies - doing a sort of line that comes around from the right
      return new RectangleF(0, -1000, 1000, 1000);
    }


    public override bool HitTestDetailed(PointF clickPoint, float scale, bool treatAsFilled)
    {
      return Geometry.DistanceBetween(clickPoint, m_Start) < 10;
    }


    public override List<GrabSpot> GetGrabSpots(float scale)
    {
      return null;
    }

    static Ant()
    {
      pnLine = new Pen(Color.FromArgb(128, Color.Green), 0.5f);
      pnCurrent = new Pen(Color.FromArgb(128, Color.Blue), 0.5f);
      pnContinue = new Pen(Color.FromArgb(128, Color.Yellow), 0.2f);
      pnBestContinue = new Pen(Color.FromArgb(128, Color.Cyan), 0.4f);
      pnDeadEnd = new Pen(Color.FromArgb(128, Color.Red), 1.2f);
      pnDeadEnd.DashStyle = System.Drawing.Drawing2D.DashStyle.Dot;
    }


    protected  override void InternalDraw(Canvas grX, DrawResources resources)
    {
      if (!(grX is NetCanvas))
        return;

      // Sniff under the hood to use the 1.1 features
      var gr = ((NetCanvas)grX).Underlying;

      var r = new RectangleF(m_Start.X - 4, m_Start.Y - 4, 8, 8);
      gr.DrawImage(Resources.AM.TOOLIMG_ANT, r);

      if (!m_LineEnd.IsEmpty)
        gr.DrawLine(pnLine, m_Start, m_LineEnd);

      if (m_Success)
      {
        foreach (var S in m_Segments)
          S.Draw(gr, pnBestContinue);
      }

      m_Current?.Draw(gr, pnCurrent);

      foreach (var S in m_Continuations)
      {
        if (S == null)
          continue;

        if (S == m_BestContinuation)
          continue;

        if (SegmentInDeadEnds(S))
          S.Draw(gr, pnDeadEnd);
      }

      // Draw these second, otherwise inverse dead ends are covered by white inverts
      foreach (var S in m_Continuations)
      {

        if (S == null)
          continue;

        if (S == m_BestContinuation)
        {
          S.Draw(gr, pnBestContinue);
          continue;
        }

        if (SegmentInDeadEnds(S))
          continue;

        S.Draw(gr, pnContinue);
      }
    }


    /// <summary>
    /// Tries to outline the shape, using all the known intersection points to find a way round
    /// </summary>
    /// <returns>True if the shape was completed;  False if no path completely outlined the shape</returns>
    public bool WalkToEnd()
    {
      while (!m_Failed && !m_Success)
        Walk();

      return m_Success;
    }

    /// <summary>
    /// Does the first step along, setting things up correctly
    /// </summary>
    private void InitialStep(Page page)
    {
      m_LineEnd = new PointF(m_Start.X + 1000, m_Start.Y);
      m_Bounds = CalculateBounds();

      // Make sure the path and base line are initialised
      m_IntersectionsWithBaseLine.Clear();
      page.UpdateIntersectionsWith(this, false);

      // Sort the intersections with the start line from left to right
      m_IntersectionsWithBaseLine.Sort(delegate (Intersection a, Intersection b) { return a.Position.X.CompareTo(b.Position.X); });

      StartFromBaseLineIntersection();
    }

    private void StartFromBaseLineIntersection()
    {
      m_Segments.Clear();
      m_DeadEnds.Clear();

      // Check that the current shape isn't the ignore shape
      while (m_IntersectionsWithBaseLine.Count > 0 && m_IntersectionsWithBaseLine[0].OtherShape(this) == m_IgnoreShape)
        m_IntersectionsWithBaseLine.RemoveAt(0);

      if (m_IntersectionsWithBaseLine.Count > 0)
      {
        var I = m_IntersectionsWithBaseLine[0];
        m_Current = new Segment(this, m_Start, I.Position, 0, true, I);
        CheckContinuations();
      }
      else
      {
        m_BestContinuation = null;
        m_Current = null;
        m_Continuations.Clear();
      }
    }

    private void TryNextIntersection()
    {
      var involved = Segment.GetInvolvedShapes(m_Segments);

      if (m_IntersectionsWithBaseLine.Count > 0)
      {
        // It's no good going down this road again
        m_IntersectionsWithBaseLine.RemoveAt(0);
      }

      for (; ; )
      {
        if (m_IntersectionsWithBaseLine.Count <= 0)
          break;

        if (!involved.Contains(m_IntersectionsWithBaseLine[0].OtherShape(this)) && (m_IgnoreShape == null || m_IntersectionsWithBaseLine[0].OtherShape(this) != m_IgnoreShape))
          break;

        m_IntersectionsWithBaseLine.RemoveAt(0);
      }

      if (m_IntersectionsWithBaseLine.Count > 0)
        StartFromBaseLineIntersection();
      else
      {
        ShowStatus("No more intersections - failed.");
        m_Current = null;
        m_Segments.Clear();
      }
    }

    /// <summary>
    /// Do one step along the path
    /// </summary>
    protected void Walk()
    {
      if ((m_Success) || (m_Failed))
        return;

      m_Steps += 1;
      if (m_Steps == MAXIMUMSTEPS) // happens for outline cardinals
        ShowStatus("Sanity check failed - excessive number of steps");

      if (m_Steps >= MAXIMUMSTEPS)
      {
        m_Failed = true;
        return;
      }

      if (m_Current == null)
      {
        ShowStatus("No current segment");
        m_Failed = true;
        return;
      }

      if (m_BestContinuation == null)
      {
        if (m_Segments.Count <= 1)
        {
          // If we're at the start of not many segments - and there is no sensible continuation
          // Then we probably have an irregular shape, such as isolated infinity, or a curve that comes
          // back on itself

          if (Geometry.ApproxEqual(m_Current.EndPoint, m_Current.Points[0]) && (m_Current.Points.Length > 2))
          {
            // Single segment return to self
            m_Success = true;
            ShowStatus("Appears to be single segment looping back to self");
          }
          else
          {
            ShowStatus("No best continuation, and have rewound effectively to start - shape does not appear to be closed.  Trying next intersection");
            TryNextIntersection();
          }
        }
        else
        {
          // We've reached a dead end

          // Declare this dead
          m_DeadEnds.Add(m_Current);

          // Go back to last decision point of m_Current segment
          m_Segments.RemoveAt(m_Segments.Count - 1);

          // Mirror that in the current segment decision
          m_Current = m_Segments[m_Segments.Count - 1];

          // Find new continuations that don't involve dead end stuff
          CheckContinuations();
        }
      }
      else if (m_Segments.Count > 1 && m_BestContinuation.EqualButOpposite(m_Segments[0]))
      {
        // We've effectively already reached the start - we just have to go back 
        // and tidy up by removing the inner dead end, in reverse order because
        // removing segments is quicker from the end

        m_Segments.Add(m_BestContinuation);
        while (m_Segments.Count > 2 && m_Segments[m_Segments.Count - 1].EqualButOpposite(m_Segments[0]))
        {
          m_Segments.RemoveAt(0);
          m_Segments.RemoveAt(m_Segments.Count - 1);
        }
        m_Success = true;
        m_Current = m_Segments[m_Segments.Count - 1];
        ShowStatus("Arrived at start after tidying up internal dead end");
      }
      else
      {
        m_Current = m_BestContinuation;
        m_Segments.Add(m_Current);

        if (m_Segments.Count > 1 && m_Current.EndMatches(m_Segments[0]))
		{
          ShowStatus("Shape closed.");
          // Now remove segment 0. - the return effectively cut off the loop 
          m_Segments.RemoveAt(0);
          m_Success = true;
        }
        else
          CheckContinuations();
      }

      if (m_Success)
      {
        // to make it easier to diagnose how it went wrong
        m_Continuations.Clear();
        m_BestContinuation = null;
      }

      if (m_Success && m_RequireContainment)
      {
        // Just check that desired start point is within the found outline - originally
        // needed for magic wand only
        var gpSegment = Segment.CreatePathFromSegments(m_Segments);
        if (!gpSegment.IsVisible(m_Start))
        {
          if (!gpSegment.IsOutlineVisible(m_Start, Pens.Black))
          {
            ShowStatus("Original point not within the shape, try again.");
            m_Success = false;
            TryNextIntersection();
          }
        }
        gpSegment.Dispose();
      }

      Parent?.NotifyIndirectChange(this, ChangeAffects.RepaintNeeded | ChangeAffects.Bounds);
    }

    /// <summary>
    /// Another check for coincident lines, see also problem_coincident.hermes
    /// </summary>
    /// <param name="intersectionPoint">The intersection point to check for</param>
    /// <param name="list">The list of existing intersections to augment</param>
    public override void ConcurrentIntersections(PointF intersectionPoint, List<Intersection> list)
    {
      foreach (var I in m_IntersectionsWithBaseLine)
      {
        if ((Geometry.ApproxEqual(intersectionPoint, I.Position)) && (!list.Contains(I)))
        {
          bool already = false;
          var otherShape = I.OtherShape(this);
          foreach (var Ie in list)
          {
            if (Ie.OtherShape(this) == otherShape)
              already = true;
          }
          if (!already)
            list.Add(I);
        }
      }
    }

    /// <summary>
    /// Find the best continuation from the current one - as in whichever involved shape turns more
    /// to the right.  Dead ends must be considered too.
    /// </summary>
    private void CheckContinuations()
    {
      // Remember the last one so that we have to keep going else back on top of itself
      m_Continuations.Clear();

      // OOPS!!! Was looking at the intersections of the involved shape only, whereas the current one
      // may be in the middle of a shape, with other shapes passing through it
      List<Intersection> concurrents = new List<Intersection>();
      if (m_Current.EndIntersection != null)
      {
        concurrents.Add(m_Current.EndIntersection);
        var ipt = m_Current.EndIntersection.Position;

        // A subtle thing here about when the intersection is a self-intersect - originally happening
        // in spring.hermes v0.4.3 - sometimes the order changes
        if (m_Current.EndIntersection.ShapeA != m_Current.EndIntersection.ShapeB)
        {
          m_Current.EndIntersection.ShapeA?.ConcurrentIntersections(ipt, concurrents);
          m_Current.EndIntersection.ShapeB?.ConcurrentIntersections(ipt, concurrents);
        }

        m_Continuations.Add(m_Current.Shape.GetSegment(m_Current.EndIntersection, m_Current.Forward));

        // using concurrents to get around issue where lines intersect curves at three overlapping points
        // problemidea.hermes v0.3.0 ellipses rectangles and lines is a case in point - and also
        // the self intersection points of the path are extremely convoluted to determine why
        // 1 star - 18 March make c4 and c5 a polyline combination
        // and then taking it out again on the original problematic file 1_ball_migrating_to_next_side_of_spring_ellipse_behind_2_points
        for (int i = 0; i <= concurrents.Count - 1; i++)
        {
          var I = concurrents[i];

          // We are only interested in the segment that leads away from this intersection
          // in the opposite direction of the current shape

          if (I.ContainsShape(m_Current.Shape))
          {
            // Both shapes are involved in the intersection
            // Check the other one (may be the same if it's an outline bisecting a cut - e.g. outline_bisect.hermes)

            // An intersection itself is a termination - but another particular bit is not
            if (!I.Termination)
            {
              var S = I.OtherShape(m_Current.Shape);
              if (S != m_IgnoreShape)
              {
                AddContinuation(S.GetSegment(I.FlipSameShape(), true));
                AddContinuation(S.GetSegment(I.FlipSameShape(), false));
              }
            }
          }
          else
          {
            if (I.ShapeA != m_IgnoreShape)
            {
              AddContinuation(I.ShapeA.GetSegment(I, true));
              AddContinuation(I.ShapeA.GetSegment(I, false));
            }
            if (I.ShapeB != m_IgnoreShape)
            {
              AddContinuation(I.ShapeB.GetSegment(I, true));
              AddContinuation(I.ShapeB.GetSegment(I, false));
            }
          }
        }
      }

      ChooseBestContinuation();
    }

    private void AddContinuation(Segment objContinuation)
    {
      m_Continuations.Add(objContinuation);
    }

    /// <summary>
    /// Chooses the best continuation as that which turns leftmost - while avoiding the dead ends
    /// and disregarding that which will take it back onto itself.  Dodgy - uses three
    /// different things - but needs three as it's a bit complex.
    /// </summary>
    private void ChooseBestContinuation()
    {
      var slope = m_Current.EndAngle;
      var lastDirection = Geometry.VectorAngle(m_Current.Points[0], m_Current.EndPoint);
      int bestIndex = -1;
      float minimum = float.MaxValue;

      int pass = 1;
      float blur = 0.010f;
      do
      {
        for (int i = 0; i <= m_Continuations.Count - 1; i++)
        {
          if (m_Continuations[i] == null)
            continue;

          if (SegmentInDeadEnds(m_Continuations[i]))
            continue;

          float newSlope = m_Continuations[i].StartAngle;
          float turn = Geometry.AngleBetween(slope, newSlope, false);

          // Syzgy hermes v0.4.0 gets itself mixed up with the intersection points at the ends of its 
          // long rectangles there on pass 1, so on return - but the best continuation is actually
          // one of two tiny arcs blur away from it - have decided to apply a de facto multiplication
          // factor that counts in its favour - as it is actually a circle - so see if this is
          // a worry point in the future
          if (pass == 1 && (turn < 0.099999994f) && (Geometry.DirtyDistance(m_Current.Points[0], m_Continuations[i].EndPoint) < 0.05f))
            turn += (float)(Math.PI * 2);

          if ((turn > blur) && (turn < minimum))
          {
            // the equals case is in case we return from a dead end, we end up back on ourselves, which is 
            // the rational answer - used to be by gaping from left to return segment

            // Stop going back into itself
            if (pass == 2 || turn > Geometry.AbsoluteAngularDifference(lastDirection, Geometry.VectorAngle(m_Current.Points[0], m_Continuations[i].Points[0])) + 0.010f)
            {
              minimum = turn;
              bestIndex = i;
            }
          }

        }

        pass += 1;
        blur = -0.010f;
      } while (!(pass > 2 || bestIndex >= 0));

      if (bestIndex >= 0)
        m_BestContinuation = m_Continuations[bestIndex];
      else
        m_BestContinuation = null;
    }

    /// <summary>
    /// Slightly cunning way of checking if a segment is within the known dead end list
    /// </summary>
    /// <param name="segment">The proposition segment</param>
    /// <returns>True if so;  False if not</returns>
    /// <remarks>Original just checked which Segment[] the object was within</remarks>
    private bool SegmentInDeadEnds(Segment segment)
    {
      foreach (var dead in m_DeadEnds)
      {
        if (dead == segment)
          return true;

        if (dead.Equals(segment))
          return true;
      }

      return false;
    }

    /// <summary>
    /// Check intersections with the given shape - to start off with (and in case the ants move)
    /// </summary>
    /// <param name="shape">The shape to check for</param>
    public override void CheckIntersectionsWith(Shape shape)
    {
      shape.CheckIntersectionsWithLine(this, 0, 0, m_Start, m_LineEnd, false);
    }

    /// <summary>
    /// Add a new intersection
    /// </summary>
    /// <param name="intersection">The intersection</param>
    internal override void AddIntersection(Intersection intersection)
    {
      m_IntersectionsWithBaseLine.Add(intersection);

      // Remove the other one
      intersection.OtherShape(this).RemoveIntersection(intersection);
    }

    /// <summary>
    /// Check for a line to line intersection with the given shape
    /// </summary>
    /// <param name="shape">The shape</param>
    /// <param name="shapeIndex">The index</param>
    /// <param name="shapeParameter">The parameter of the intersection on the given shape</param>
    /// <param name="ptA">The start of the line</param>
    /// <param name="ptB">The end of the line</param>
    /// <param name="ignoreEnd">Whether to include an intersection at the end of the line</param>
    public override void CheckIntersectionsWithLine(Shape shape, int shapeIndex, float shapeParameter, PointF ptA, PointF ptB, bool ignoreEnd)
    {
      var otherParameterValue = float.MaxValue;
      var otherLine = Intersection.Line_LineIntersection(ptA, ptB, ignoreEnd, m_Start, m_LineEnd, false, false, false, out var Dummy, out otherParameterValue);
      if (!otherLine.IsEmpty)
      {
        // Store the intersection in Cartesian coordinate space
        m_IntersectionsWithBaseLine.Add(new Intersection(otherLine, this, 0, 0, shape, shapeIndex, shapeParameter, otherParameterValue));
      }
    }

    /// <summary>
    /// Given the bezier control points and another shape, checks for intersections 
    /// </summary>
    /// <param name="shape">The shape to check against</param>
    /// <param name="shapeIndex">The index of the bezier curve (all curves are sequentially ordered behind the scenes)</param>
    /// <param name="Q">The original control points</param>
    public override void CheckIntersectionsWithBezier(Shape shape, int shapeIndex, PointF[] Q)
    {
      var lsI = Intersection.Bezier_LineIntersection(Q, m_Start, m_LineEnd);
      if (lsI != null && lsI.Count > 0)
      {
        // Changed from interpoint, as it's better to have proper fractions - managing this in 
        // conjunction with the original control points is slightly awkward in the other code
        foreach (var I in lsI)
        {
          var tp = I.Tp;
          var intPoint = Bezier.GetPoint(Q, tp);

          m_IntersectionsWithBaseLine.Add(new Intersection(intPoint, this, 0, 0, shape, shapeIndex, tp, I.Certainty));
        }
      }
    }


    /// <summary>
    /// Merges the shapes together
    /// </summary>
    /// <param name="shapes">The shapes to merge</param>
    /// <param name="error">An error message</param>
    /// <returns>A graphics path with the result if successful</returns>
    public static System.Drawing.Drawing2D.GraphicsPath MergeShapes(IEnumerable<Shape> shapes, out string error)
    {
      error = "";

      using (var page = new Page())
      {
        // We selectively create horrible duplicates - wasteful but gets around almost all the merging and self intersecting nightmare scenarios
        var duplicates = new List<Shape>();

        bool disallowed = false;
        foreach (var S in shapes)
        {
          if ((S.Allows & AllowedActions.Merge) == 0)
          {
            disallowed = true;
            break;
          }
          var dupe = (Shape)S.Clone(Mapping.Ignore);
          duplicates.Add(dupe);
          page.AddNew(dupe, null);  // fast
        }
        if (disallowed)
        {
          error = "Merge_DisallowedShape";
          return null;
        }

        page.SelectOnly(duplicates);
        var R = page.SelectedBounds(false); // for determination of start point

        // Start the ant just to the left of the shape (fleetingly)
        // Y_ OFFSET IS VERY CRITICAL        the bounds are not sensitive enough, must always start on one point
        var start = new PointF(R.X - 10, R.Y + R.Height / 2);

        // Next go looking for a path
        using (var ant = new Ant(false, false, null))
        {
          ant.Start(new ClickPosition(start, page, 1, SnapModes.Off, SnapModes.Off, null, ClickPosition.Sources.Irrelevant));

          if (!ant.WalkToEnd())
          {
            error = "Merge_OutlineFailed";
            return null;
          }

          // Now check that it actually outlined all the shapes
          var involved = Segment.GetInvolvedShapes(ant.Segments);
          var pathBounds = RectangleF.Empty;
          foreach (var S in involved)
            Geometry.Extend(ref pathBounds, S.Bounds);

          var path = Segment.CreatePathFromSegments(ant.Segments);


          foreach (var S in duplicates)
          {
            if (involved.Contains(S))
              continue;

            var pts = S.GetSamplePoints();
            if (pts == null)
              continue;

            if (!pts.All(x => path.IsVisible(x)))
            {
              error = "Merge_ShapeNotIncluded";
              path.Dispose();
              return null;
            }
          }

          return path;
        }
      }
    }
  }
}
