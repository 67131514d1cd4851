/*
 * A drawing tool that records a straight cut line between two clicks and, on the second click,
 * splits every unprotected shape on the page for which IsCut holds. Start fixes both ends at the
 * snapped first click, Float moves the end as the pointer moves, and Choose (also reached through
 * Complete) either rejects a very short line or calls CutShapes and returns Destroyed so the tool
 * itself is discarded. Crosses asks a shape to intersect its outline with the cut line, and each
 * intersection reported comes back through AddIntersection into a list the two methods share.
 * CutShapes gathers all replacements into one transaction and shows at most one message about
 * shapes that could not be cut.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;

namespace Splash
{
    /// <summary>
    /// The scissors tool: the user draws a cut line (the first click starts it and the second ends it), and every shape which
    /// the line crosses is replaced by the pieces into which it is cut.  The scissors themselves are never kept on the page
    /// </summary>
    public class Scissors : AbstractShape
    {
        public PointF CutStart { get; private set; }
        public PointF CutEnd { get; private set; }

        /// <summary>The crossings found by Crosses</summary>
        private readonly List<Intersection> m_Crossings = new List<Intersection>();

        public override Shapes ShapeCode => Shapes.Scissors;

        public override AllowedActions Allows => AllowedActions.None;

        public override GeneralFlags Flags => base.Flags | GeneralFlags.NoSelectAfterCreate | GeneralFlags.NoIntersections;

        public override bool Degenerate => true;

        public override List<Prompt> GetPrompts()
        {
            return new List<Prompt>
            {
                new Prompt(ShapeVerbs.Choose, "Scissors_Choose", "Scissors_Choose"),
                new Prompt(ShapeVerbs.Cancel, "CancelAll", "CancelAll")
            };
        }

        /// <summary>True if the cut line crosses the outline of the shape</summary>
        public bool Crosses(Shape shape)
        {
            // The list outlives each call, so it is cleared first; otherwise crossings left from
            // an earlier shape would make this return true.
            m_Crossings.Clear();
            shape.CheckIntersectionsWithLine(this, 0, 0, CutStart, CutEnd, false);
            return m_Crossings.Count > 0;
        }

        internal override void AddIntersection(Intersection intersection)
        {
            // the crossing belongs to the cut only, not to the shape cut
            m_Crossings.Add(intersection);
            // Detaching it from the other shape means testing a cut leaves that shape's own
            // intersections as they were.
            intersection.OtherShape(this)?.RemoveIntersection(intersection);
        }

        #region Verbs
        public override VerbResult Start(ClickPosition position)
        {
            CutStart = position.Snapped;
            CutEnd = position.Snapped;
            return VerbResult.Continuing;
        }

        public override VerbResult Float(ClickPosition position)
        {
            if (CutEnd.Equals(position.Snapped))
                return VerbResult.Unchanged;
            CutEnd = position.Snapped;
            // Clearing the cached bounds makes CalculateBounds recompute them from the new end.
            m_Bounds = RectangleF.Empty;
            return VerbResult.Continuing;
        }

        public override VerbResult Choose(ClickPosition position)
        {
            // Float first, so the end is this click's point even if no move was reported before
            // it.
            Float(position);
            // Ends under 0.05 apart by DirtyDistance give Rejected instead of a cut.
            if (Geometry.DirtyDistance(CutStart, CutEnd) < 0.05f)
                return VerbResult.Rejected;
            CutShapes(position.Page);
            return VerbResult.Destroyed;
        }

        public override VerbResult Complete(ClickPosition position)
        {
            return Choose(position);
        }

        public override VerbResult CompleteRetrospective()
        {
            return VerbResult.Destroyed;
        }

        public override VerbResult Cancel(ClickPosition position)
        {
            return VerbResult.Destroyed;
        }

        /// <summary>Replaces each shape crossed by the cut line with its pieces, as one change which can be undone</summary>
        public void CutShapes(Page page)
        {
            Transaction transaction = new Transaction();
            bool complex = false;
            // A snapshot, because ContentSubstitute changes page.Shapes while the loop runs.
            foreach (Shape shape in page.Shapes.ToList())
            {
                if (shape.IsProtected(ProtectOptions.Protect) || !shape.IsCut(this))
                    continue;
                List<Shape> pieces = shape.Cut(this, transaction);
                // Null means this shape could not be cut; the message is wanted unless the shape
                // carries NoCutComplexMessage.
                if (pieces == null)
                {
                    complex |= (shape.Flags & GeneralFlags.NoCutComplexMessage) == 0;
                    continue;
                }
                // The page edit and the deletion are recorded in the transaction before the page
                // content is replaced, so the change can be undone as one step.
                transaction.Edit(page);
                transaction.Delete(shape);
                shape.DeleteIntersections();
                page.ContentSubstitute(shape, pieces);
                shape.Status = StatusValues.Deleted;
                foreach (Shape piece in pieces)
                {
                    piece.Status = StatusValues.Complete;
                    // The original's intersections were deleted, so each piece has its own worked
                    // out against the page.
                    page.UpdateIntersectionsWith(piece, true);
                    page.NotifyIndirectChange(piece, ChangeAffects.RepaintNeeded);
                }
                page.NotifyIndirectChange(shape, ChangeAffects.RepaintNeeded | ChangeAffects.Delete);
            }
            // A cut that replaced nothing adds no empty undo step.
            if (!transaction.Empty)
                Globals.Root.StoreNewTransaction(transaction, true);
            if (complex)
                PlatformUtilities.Message(Strings.Item("Scissors_CutComplex"));
        }
        #endregion

        #region Drawing
        protected override RectangleF CalculateBounds()
        {
            // The bounds are the rectangle spanned by the two ends.
            return Geometry.RectangleFromPoints(CutStart, CutEnd);
        }

        /// <summary>
        /// Never hit, so clicks never select it.
        /// </summary>
        public override bool HitTestDetailed(PointF click, float scale, bool treatAsFilled) => false;

        protected override void PrepareDraw(DrawResources resources)
        {
            resources.MainPen = resources.Graphics.CreateStroke(Color.Gray, 0.3f);
            resources.MainPen.DashStyle = DashStyle.Dash;
        }

        protected override void InternalDraw(Canvas gr, DrawResources resources)
        {
            gr.DrawLine(CutStart, CutEnd, resources.MainPen);
        }
        #endregion

        public override void Load(DataReader reader)
        {
            // Scissors exist only while cutting, so loading or saving one throws.
            throw new InvalidOperationException("Scissors cannot be stored");
        }

        public override void Save(DataWriter writer)
        {
            throw new InvalidOperationException("Scissors cannot be stored");
        }
    }
}
