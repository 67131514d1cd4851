/*
 * Manages shapes made of straight segments, where clicks define vertices one after another and one
 * undefined vertex after the defined ones follows the mouse. Choose either fixes each new vertex
 * or, when a baseline is used, takes a second point and then lets the rest float until
 * m_Acceptable allows completion. Cancel steps back one vertex, and Complete and
 * CompleteRetrospective finish the shape once the vertex list has its fixed length. Every change
 * to Vertices discards the cached path, so that CreatePath rebuilds it from Vertices and Closed().
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace Splash
{
    public abstract class Sequential: Filled
    {
        // Abstract class of shapes defined as a sequence of straight 
        // lines from one vertex to the next.
        protected bool m_Acceptable;            // True if current length is acceptable

        // Overrides ------------------------------
        public override Shape.VerbResult Cancel(ClickPosition position)
        {
            // A completed shape has nothing to undo.
            if (Status == Shape.StatusValues.Complete)
                return Shape.VerbResult.Unchanged;
            
            // With one or no defined vertices there is nothing to step back to, so the whole shape
            // goes.
            if (m_DefinedVertices <= 1)             // One is the last
                return Shape.VerbResult.Destroyed;

            m_DefinedVertices--;
            // Trims the list so one undefined vertex remains after the defined ones; for example,
            // 3 defined become 2 defined with a list length of 3.
            SetLength(m_DefinedVertices + 1);
            return Shape.VerbResult.Continuing;
        }

        public override Shape.VerbResult CompleteRetrospective()
        {
            // Completion needs the list to be at its fixed length and m_Acceptable to be true; any
            // other case falls through to Rejected.
            if (Vertices.Count == FixedVerticesLength())
            {   // Complete was selected previously even though it was 
                // not acceptable, but we now have more Vertices than
                // we realise.
                if (m_Acceptable)
                {
                    m_DefinedVertices = FixedVerticesLength();
                    // The path is discarded because every vertex now counts as defined.
                    DiscardPath();
                    return Shape.VerbResult.Completed;
                }
            }
            return Shape.VerbResult.Rejected;
        }

        public override Shape.VerbResult Complete(ClickPosition position)
        {   // When Complete is selected in a Retrospective situation
            // The result of Choose is ignored, so the retrospective check alone decides the
            // outcome.
            Choose(position);
            return CompleteRetrospective();
        }

        public override Shape.VerbResult Choose(ClickPosition position)
        {
            PointF pt = position.Snapped;
            // A click on the last defined point is rejected, because it would make a zero-length
            // segment.
            if (Geometry.ApproxEqual(pt, LastDefined))
                return Shape.VerbResult.Rejected;

            DiscardPath();
            if (!UseBaseline())
            {
                FixVertex();
                return Shape.VerbResult.Continuing;
            }
            else if (m_DefinedVertices == 1)
            {   // First time : the second point is accepted and the third point follows.
                // The baseline's second point is taken from the click, and the list grows to its
                // fixed length so that Float can place the remaining vertices from the same
                // position.
                Vertices[1] = pt;
                SetLength(FixedVerticesLength());
                m_DefinedVertices = 2;
                Float(position);
                return Shape.VerbResult.Continuing;       // Second is accepted, but awaiting a third
            }
            else
            {   // Subsequent changes
                Float(position);
                // Float runs before m_Acceptable is read, and a rejected click leaves
                // m_DefinedVertices unchanged so the user can try again.
                if (!m_Acceptable)
                    return Shape.VerbResult.Rejected;

                // Last point chosen, shape is complete.
                m_DefinedVertices = FixedVerticesLength();
                return Shape.VerbResult.Completed;
            }
        }

        public override Shape.VerbResult Float(ClickPosition pt)
        {
            DiscardPath();
            return base.Float(pt);
        }

        protected virtual bool UseBaseline()
        {   // If subclass does not use this we do not need a baseline,
            // just the shape of the items within. Use a derived override.
            return true;
        }

        public override string StatusInformation(bool ongoing)
        {   // Generic 
            if (ongoing)
            {
                // There is no undefined vertex after the defined ones, so there is no segment
                // being drawn to measure.
                if (m_DefinedVertices >= Vertices.Count)
                    return "";

                // Measures from the last defined vertex to the undefined one that follows it,
                // which needs m_DefinedVertices of at least 1.
                return Strings.Item("Info_Length") + ": " +
                    Measures.FormatLength(Geometry.DistanceBetween(Vertices[m_DefinedVertices - 1], Vertices[m_DefinedVertices]));
            }
            else
            {   // Total length over all vertices
                float total = 0;
                // Adds up the consecutive segments. For a 10-unit square, the open total is 30,
                // and closing adds the last-to-first side to give a perimeter of 40.
                for (int i = 0; i <= Vertices.Count - 2; i++)
                    total += Geometry.DistanceBetween(Vertices[i], Vertices[i + 1]);

                if (Closed())
                    total += Geometry.DistanceBetween(Vertices[Vertices.Count - 1], Vertices[0]);

                if (Closed())
                    return Strings.Item("Info_Perimeter") + ": " + Measures.FormatLength(total);
                else
                    return Strings.Item("Info_TotalLength") + ": " + Measures.FormatLength(total);
            }
        }

        // Verbs 
        public override Shape.AllowedActions Allows
        {
            get
            {
                // Arrowheads are offered only on open shapes.
                if (Closed())
                    return base.Allows | Shape.AllowedActions.Tidy;
                else
                    return base.Allows | Shape.AllowedActions.Arrowheads | Shape.AllowedActions.Tidy;
            }
        }

        // Draw
        protected override void InternalDraw(Canvas gr, Shape.DrawResources resources)
        {
            InternalDrawFromPath(gr, resources);
            DrawCentre(gr, resources);
            if ((Allows & Shape.AllowedActions.Arrowheads) > 0)
                DrawArrowheads(resources);
        }

        protected override void CreatePath()
        {
            m_Path = Lined.GetLinearPath(Vertices, Closed());
        }

        public override List<Target> GenerateTargets(UserSocket floating)
        {
            return GenerateTargetsDefault(floating, Closed());
        }

        public override float[] GetRelevantAngles()
        {   // All the angles this shape uses
            // Shapes with more than 8 vertices return null instead of an array.
            if (Vertices.Count > 8)     // Limit these
                return null;

            // Gives one angle per segment, so 4 vertices make 3 angles when open, and 4 when
            // closed with the last wrapping back to vertex 0.
            float[] result = new float[Vertices.Count - (Closed() ? 1 : 2) + 1];
            for (int i = 0; i <= result.Length - 1; i++)
                result[i] = Geometry.VectorAngle(Vertices[i], Vertices[(i + 1) % Vertices.Count]);

            return result;
        }

        public override void DoGrabAngleSnap(Shape.GrabMovement move)
        {
            if (move.GrabType == Shape.GrabTypes.SingleVertex)
            {   // We need to look at the lines either side of this vertex
                // An end of an open shape has only one neighbouring segment, so it snaps against
                // that neighbour alone.
                if (!Closed() && move.ShapeIndex <= 0)
                {   // First vertex is on baseline of MultiLine.
                    move.Current.Snapped = Geometry.AngleSnapPoint(move.Current.Exact, Vertices[1]);
                }
                else if (!Closed() && move.ShapeIndex >= Vertices.Count - 1)
                {   // Other end of linear shape
                    move.Current.Snapped = Geometry.AngleSnapPoint(move.Current.Exact, Vertices[Vertices.Count - 2]);
                }
                else
                {   // General case
                    // Index 0 wraps to the last vertex and the last wraps to 0, which only happens
                    // for closed shapes at this point.
                    int index0 = (move.ShapeIndex > 0 ? move.ShapeIndex - 1 : Vertices.Count - 1);
                    int index2 = (move.ShapeIndex + 1) % Vertices.Count;
                    move.Current.Snapped = Geometry.AngleSnapFromTwoPoints(
                        move.Current.Exact, Vertices[index0], Vertices[index2], false);
                }
            }
            else
                base.DoGrabAngleSnap(move);
        }

        // Base class overrides
        protected override void SetLength(int length)
        {
            // The list is resized first and the path discarded after, so it never describes a
            // stale vertex count.
            base.SetLength(length);
            DiscardPath();
        }

        protected override bool TidyVertices(Shape.SnapModes modes, Page page, int last)
        {
            DiscardPath();
            return base.TidyVertices(modes, page, last);
        }

        public override void SetStyleParameter(Parameters parameter, int newValue, Shape.StyleBase.Reason reason)
        {
            // The bounds are cleared only for line width changes, and this happens before the base
            // class applies the new value.
            if (parameter == Parameters.LineWidth)
                m_Bounds = Rectangle.Empty;
            base.SetStyleParameter(parameter, newValue, reason);
        }

        public override List<Shape.Socket> GetSockets()
        {
            return DefaultGetSockets(Closed(), withArcs: false);
        }

        // Other Methods

        protected bool VerticesFormLine(int firstIndex)
        {   // Simplification for subclasses that consider angles with sets of points
            // Needs firstIndex + 2 to be a valid vertex index.
            return Geometry.PointApproxOnLine(Vertices[firstIndex], Vertices[firstIndex + 1], Vertices[firstIndex + 2]);
        }

        protected int TurnDirection()
        {   // Again for subclasses that consider angles
            // Uses only the first three vertices, so at least three must exist.
            return Geometry.TurnDirection(Vertices[0], Vertices[1], Vertices[2]);
        }

        public override void CopyFrom(Datum other, Datum.CopyDepth depth, Mapping mapID)
        {
            base.CopyFrom(other, depth, mapID);
            // The copy can replace Vertices, so the cached path is dropped afterwards.
            DiscardPath();
        }
    }
}
