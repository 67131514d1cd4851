/*
 * Wraps a run of PDF graphics operations as a page shape that can either be replayed from the PDF
 * or replaced by a converted native shape, its SplashEquivalent. CreateFromGroup splits a source
 * group into sub items while stepping a structure processor through the same operations. Decompose
 * later turns each drawing sub group into a child fragment, so fragments form a tree whose leaves
 * hold operations. Splashify runs over that tree, picking a path, text or object converter by the
 * exact set of operator groups a leaf uses and recording a ConversionQualities value.
 * TryMergeSplash, TryFormRectangles and DoRectangleMerge then combine neighbouring leaves, while
 * Draw, hit testing and bounds switch between PDF rendering and the equivalent according to
 * Destination.
 */
using System;
using System.IO;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Linq;
using Splash.PDF.Fonts;
using Splash.Functions;
using Splash.PDF;
using static Splash.Functions.FinalisePDF;
using Splash.PDF.Graphics;
using static Splash.PDF.Processor;
using static Splash.PDF.Graphics.GfxOperator;

namespace Splash.PDF
{
    /// <summary>
    /// A shape whose content is the ordered list of PDF operation containers in SubItems; as an
    /// IGroup it exposes children only after Decompose has replaced every sub item with a
    /// PDFFragment.
    /// </summary>
    internal class PDFFragment : Shape, IFragment, IGroup, IShapeParent
    {
        public PDFFragment() { }

        /// <summary>
        /// Ordered children: GroupOperation runs, nested groups or, after Decompose, child
        /// fragments. The order is the PDF painting order, and ExecuteOn replays them in it.
        /// </summary>
        private List<IFragment> SubItems;

        /// <summary>
        /// Graphics state in force when the fragment starts; its CTM is adjusted by
        /// ApplyTransformation and by unwrapped form matrices, and CleanSpuriousClip uses it to map
        /// the clip rectangle into page space.
        /// </summary>
        public Splash.PDF.Graphics.GraphicsState InitialState;
        internal Matrix TextLineMatrix;
        internal Matrix TextMatrix;

        public ResourceDictionary Resources;
        /// <summary>
        /// The form this fragment was built from, kept so a transparency group can be rendered as a
        /// whole in ExecuteOn.
        /// </summary>
        private FormGroupOperation FromForm;
        private String FromFormName;
        public CommandStates InitialCommandState;
        /// <summary>
        /// Union of the operator groups of the non state-only operations, computed once in
        /// CreateFromGroup and compared by exact value to pick a converter.
        /// </summary>
        private GfxOperator.Groups m_OpGroupsUsed;
        /// <summary>
        /// Copied from the source form; when set, Decomposable stays false and a render processor
        /// draws the whole form at once.
        /// </summary>
        private Boolean TransparencyGroup;

        /// <summary>
        /// When true, Draw takes the equivalent path for every fragment whatever its Destination.
        /// </summary>
        internal static Boolean AlwaysRenderSplashified;
        private Destinations m_Destination;

        public override Shape.ProtectOptions Protect
        {
            get => base.Protect;
            // A fragment still in the Background destination is moved to WithSnapping as soon as
            // the new protection lacks either CreateWithin or Text, and the import view is told to
            // refresh; fragments in other destinations keep theirs.
            set
            {
                base.Protect = value;
                if (((value & ProtectOptions.CreateWithin) == 0 || (value & ProtectOptions.Text) == 0) && m_Destination == Destinations.Background)
                {
                    Destination = PDFFragment.Destinations.WithSnapping;
                    Globals.Notify(Globals.Notifications.RefreshPDFImport);
                }
            }
        }

        /// <summary>
        /// Bounds of the PDF content in page space, kept apart from m_Bounds so CalculateBounds can
        /// fall back to it when the equivalent is not in use; empty means the fragment draws
        /// nothing.
        /// </summary>
        private RectangleF m_PDFBounds;
        /// <summary>
        /// Transformations applied since the nested group bounds were last updated;
        /// ApplyTransformToGroupBounds applies it and resets it to identity.
        /// </summary>
        private Matrix UnappliedPDFMatrix = new Matrix();
        /// <summary>
        /// This fragment's own colour map; GetResultingColourMap merges it with the maps of its
        /// ancestors and of the page.
        /// </summary>
        public ColourMap ColourMapping = new ColourMap();
        public override Shape.Shapes ShapeCode => Shape.Shapes.PDFFragment;
        public Boolean Draws => !m_PDFBounds.IsEmpty;

        public override Shape.AllowedActions Allows
        {
            get
            {
                // Recolouring is always withdrawn; a permitted area is added only when text
                // operators are used and conversion reached at least InvisibleOnlyWithIssues.
                var r = base.Allows & ~AllowedActions.Recolour;
                if (((m_OpGroupsUsed & Groups.Text) > 0) && Quality >= ConversionQualities.InvisibleOnlyWithIssues)
                {
                    r |= AllowedActions.PermittedArea;
                }
                return r;
            }
        }

        public Boolean SplashificationIncompatibleOps
        {
            get
            {
                // Matches the exact flag combination, not a subset: Path alone returns false,
                // while Path | Text falls to the default and returns true.
                switch (m_OpGroupsUsed)
                {
                    case Groups.Path:
                    case Groups.PathPaint:
                    case Groups.Path | Groups.PathPaint:
                    case Groups.Path | Groups.PathClip:
                    case Groups.Text:
                    case Groups.Object:
                        return false;
                    default:
                        return true;
                }
            }
        }

        /// <summary>
        /// Drops a leading sub group that only sets a rectangular clip when every later drawing sub
        /// item already lies inside that rectangle, so the clip would change nothing. It indexes
        /// SubItems[0], so it needs at least one sub item.
        /// </summary>
        private void CleanSpuriousClip()
        {
            var rect = (SubItems[0] as GroupOperation)?.CheckIsClipRect() ?? RectangleF.Empty;
            if (rect.IsEmpty) { return; }
            // The clip rectangle is in the fragment's own coordinates; mapping it through the
            // initial CTM puts it in the same space as the sub item bounds it is compared with.
            rect = Geometry.TransformRectangle(InitialState.CTM, rect);
            // Sub items that do not draw are ignored; the others may overhang by the 0.05
            // tolerance passed to ContainsApprox.
            if (SubItems.Skip(1).All(sub => !sub.Draws || Geometry.ContainsApprox(rect, sub.Bounds, 0.05f)))
            {
                SubItems.RemoveAt(0);
            }
        }

        /// <summary>
        /// Requires Parent to be a PDFFragment; the parent's map is folded into this fragment's
        /// own.
        /// </summary>
        internal void MergeParentColourMap()
        {
            ColourMapping = ColourMap.MergeParentMap(ColourMapping, (Parent as PDFFragment).ColourMapping);
        }

        /// <summary>
        /// None of the interactive creation verbs apply to a fragment; each throws
        /// InvalidOperationException.
        /// </summary>
        public override Shape.VerbResult Choose(ClickPosition position) { throw new InvalidOperationException(); }
        public override Shape.VerbResult Start(ClickPosition position) { throw new InvalidOperationException(); }
        public override Shape.VerbResult Complete(ClickPosition position) { throw new InvalidOperationException(); }
        public override Shape.VerbResult CompleteRetrospective() { throw new InvalidOperationException(); }
        public override Shape.VerbResult Cancel(ClickPosition position) { throw new InvalidOperationException(); }
        public override Shape.VerbResult Float(ClickPosition position) { throw new InvalidOperationException(); }

        /// <summary>
        /// An eliminated fragment in the Splash destination is never hit. Without an equivalent, or
        /// when the PDF content is shown and the stored bounds cover under 200 square units, any
        /// point reaching this test counts as a hit; otherwise the equivalent's own detailed test
        /// decides.
        /// </summary>
        public override Boolean HitTestDetailed(PointF clickPoint, float scale, bool treatAsFilled)
        {
            if (Destination == Destinations.Splash && Quality == ConversionQualities.Eliminated) { return false; }
            if (SplashEquivalent == null) { return true; }
            if (!UseSplash && Geometry.Area(m_Bounds) < 200) { return true; }
            return SplashEquivalent.HitTestDetailed(clickPoint, scale, treatAsFilled);
        }

        public override void Draw(Canvas gr, float scale, float coordScale, StaticView view, InvalidationBuffer buffer, int fillAlpha = 255, int edgeAlpha = 255)
        {
            // The equivalent path runs when AlwaysRenderSplashified is set or the destination is
            // Splash; the excluded-area buffer still goes to the base drawing.
            if (AlwaysRenderSplashified || (m_Destination == Destinations.Splash))
            {
                if (buffer == InvalidationBuffer.ExcludedArea) { base.Draw(gr, scale, coordScale, view, buffer, fillAlpha, edgeAlpha); return; }
                if (SplashEquivalent == null) { return; }

                // Combined colour map of this fragment, its ancestors and the page; a non-empty
                // map wraps the canvas so colours are translated as the equivalent draws.
                var map = GetResultingColourMap();
                if (map?.IsEmpty == false) { gr = new NetCanvasWithColourMap(gr as NetCanvas, map); }

                // Equivalents below Imperfect are not drawn, though child fragments still are.
                if (Quality >= ConversionQualities.Imperfect)
                { SplashEquivalent?.Draw(gr, scale, coordScale, view, buffer, fillAlpha, edgeAlpha); }

                // Reached only when this fragment has an equivalent; children then draw with the
                // same canvas, possibly wrapped by the map above, and the same alpha values.
                foreach (var subFragment in SubItems.OfType<PDFFragment>())
                {
                    subFragment.Draw(gr, scale, coordScale, view, buffer, fillAlpha, edgeAlpha);
                }
            }
            else
            {
                base.Draw(gr, scale, coordScale, view, buffer, fillAlpha, edgeAlpha);
            }
        }

        protected override void InternalDraw(Canvas gr, DrawResources resources)
        {
            // Needs a NetCanvas and a page that is a PageWithPDF. The GDI+ state is saved before
            // anti-aliasing is switched on and restored afterwards, so these settings do not leak
            // into later drawing on the same Graphics.
            System.Drawing.Graphics nativeCanvas = (gr as NetCanvas).Underlying;
            System.Drawing.Drawing2D.GraphicsState saved = nativeCanvas.Save();
            nativeCanvas.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
            nativeCanvas.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias;

            DoInternalDraw(gr, resources, (FindPage() as PageWithPDF).PDFRenderer);
            nativeCanvas.Restore(saved);
        }

        private void DoInternalDraw(Canvas gr, DrawResources resources, SplashRenderProcessor processor)
        {
            // Carries the draw call's highlight flag and alpha into the shared page renderer
            // before replay; alpha 0 to 255 is scaled to 0 to 1, so FillAlpha 128 gives about
            // 0.502.
            processor.RenderHighlight = resources.Highlight;
            processor.StrokeAlphaModifier = Convert.ToSingle(resources.EdgeAlpha / 255f);
            processor.FillAlphaModifier = Convert.ToSingle(resources.FillAlpha / 255f);
            ExecuteOn(processor);
        }

        internal override void AddToFlatList(List<Shape> list, FlatListPurpose purpose)
        {
            // ExposedShapes lists only the fragment itself; DiagnosticAll also lists the
            // equivalent; every purpose other than ExposedShapes descends into child fragments.
            base.AddToFlatList(list, purpose);

            if (purpose == FlatListPurpose.ExposedShapes) { return; }

            if (purpose == FlatListPurpose.DiagnosticAll && SplashEquivalent != null)
            {
                SplashEquivalent.AddToFlatList(list, purpose);
            }

            foreach (var subFragment in SubItems.OfType<PDFFragment>())
            { subFragment.AddToFlatList(list, purpose); }
        }

        /// <summary>
        /// Change notices from nested shapes are passed straight to this fragment's parent.
        /// </summary>
        public void NotifyIndirectChange(Shape shape, ChangeAffects affected)
        { Parent.NotifyIndirectChange(shape, affected); }
        public void NotifyIndirectChange(Shape shape, ChangeAffects affected, RectangleF area)
        { Parent.NotifyIndirectChange(shape, affected, area); }

        protected override RectangleF CalculateBounds()
        {
            // Uses the equivalent's bounds only when UseSplash holds, that is in the Splash
            // destination with an equivalent present; otherwise the PDF bounds.
            return (UseSplash ? SplashEquivalent.Bounds : m_PDFBounds);
        }

        public override List<GrabSpot> GetGrabSpots(float scale)
        {
            var r = new List<GrabSpot>();
            AddBoundingGrabSpots(r, scale, false);
            return r;
        }


        /// <summary>
        /// Moves the PDF content, the child fragments and the equivalent together.
        /// </summary>
        public override void ApplyTransformation(Transformation transformation)
        {
            base.ApplyTransformation(transformation);
            var matrix = transformation.GetMatrix();

            // Re-expresses the page-space matrix relative to the current CTM, so adjusting the CTM
            // by it moves the replayed operations by the same amount as the shape.
            var postMultiply = Geometry.ChangeSpace(matrix, InitialState.CTM);

            InitialState.AdjustCTM(postMultiply);
            // The PDF bounds are transformed directly, while m_Bounds is cleared so it no longer
            // holds the old position.
            m_PDFBounds = Geometry.TransformRectangle(matrix, m_PDFBounds);
            m_Bounds = RectangleF.Empty;
            // Nested group bounds are not touched here; the matrix is accumulated and applied in
            // one step by ApplyTransformToGroupBounds, which Decompose calls before reading those
            // bounds.
            UnappliedPDFMatrix.Multiply(matrix);

            foreach (var subFragment in from pdfFragment in SubItems.OfType<PDFFragment>()
                                        select pdfFragment) subFragment.ApplyTransformation(transformation);

            if (SplashEquivalent != null) { SplashEquivalent.ApplyTransformation(transformation); }
        }

        /// <summary>
        /// Applies the accumulated matrix to the cached bounds of every nested group, skipping
        /// groups without bounds, then resets it to identity so a later call does not apply the
        /// same transformation twice.
        /// </summary>
        private void ApplyTransformToGroupBounds()
        {
            if (UnappliedPDFMatrix.IsIdentity) { return; }

            foreach (var subItem in SubItems.OfType<GroupOperation>())
            {
                subItem.IterateOnGroups((subGroup) =>
                {
                    if (subGroup.Bounds != null) { subGroup.Bounds = Geometry.TransformRectangle(UnappliedPDFMatrix, subGroup.Bounds.Value); }
                });
            }

            UnappliedPDFMatrix = new Matrix();
        }

        public override List<Target> GenerateTargets(UserSocket floating)
        {
            // Snapping targets come from the equivalent when there is one.
            if (SplashEquivalent != null) { return SplashEquivalent.GenerateTargets(floating); }
            return base.GenerateTargets(floating);
        }

        /// <summary>
        /// The interface setter ignores the value; bounds come only from CalculateBounds.
        /// </summary>
        RectangleF IFragment.Bounds { get => Bounds; set { } }
        #region Interface

        /// <summary>
        /// Builds a fragment from a source group while stepping the processor through the same
        /// operations, so the processor's graphics state matches the position reached. Drawing
        /// operations between nested groups are collected into fresh GroupOperations, and nested
        /// groups become sub items as they stand. source.Bounds must have a value.
        /// </summary>
        public static PDFFragment CreateFromGroup(GroupOperation source, SplashStructureProcessor processor)
        {
            var fragment = new PDFFragment
            {
                m_Bounds = source.Bounds.Value,
                m_PDFBounds = source.Bounds.Value,
                SubItems = new List<IFragment>(),
                Resources = processor.Resources
            };

            ResourceDictionary resourcesToRestore = null;
            Splash.PDF.Graphics.GraphicsState stateToRestore = null;
            // For a form, its resources and state are pushed onto the processor for the duration,
            // and the previous state and resources are returned so they can be restored at the
            // end.
            if (source is FormGroupOperation formOp)
            {
                fragment.SetFormInfoOnCreation(formOp);
                (stateToRestore, resourcesToRestore) = formOp.PrepareExecuteOn(processor);
            }
            fragment.Resources = processor.Resources;

            // False until the first drawing operation or nested group; until then state-only
            // operations run directly on the processor without being recorded, so they take effect
            // before StartExecuteFragment is called.
            var procedingWithFragment = false;
            var nextSubFragment = new GroupOperation();

            foreach (var operation in source)
            {
                switch (operation)
                {
                    case GroupOperation groupOperation:
                        {
                            if (!procedingWithFragment)
                            {
                                (processor as ISplashProcessor).StartExecuteFragment(fragment);
                                procedingWithFragment = true;
                            }
                            // Pending loose operations are flushed as their own sub item before
                            // the nested group so painting order is kept; each item added is also
                            // executed so later operations see the state it leaves.
                            if (nextSubFragment.Count > 0)
                            {
                                fragment.SubItems.Add(nextSubFragment);
                                nextSubFragment.ExecuteOn(processor);
                                nextSubFragment = new GroupOperation();
                            }
                            fragment.SubItems.Add(groupOperation);
                            groupOperation.ExecuteOn(processor);
                            break;
                        }

                    // A restore-state operator closes the source group: pending operations are
                    // flushed, then it runs on the processor without being recorded. Anywhere but
                    // last it throws InvalidOperationException.
                    case var other when other.Operator.Code == GfxOperator.Codes.Q_PullState:
                        {
                            if (nextSubFragment.Count > 0)
                            {
                                fragment.SubItems.Add(nextSubFragment);
                                nextSubFragment.ExecuteOn(processor);
                                nextSubFragment = new GroupOperation();
                            }
                            if (other != source.Last()) { throw new InvalidOperationException(); }
                            processor.ExecuteOperation(operation);
                            break;
                        }

                    default:
                        if (!procedingWithFragment && operation.Operator.StateOnly) { processor.ExecuteOperation(operation); }
                        else
                        {
                            if (!procedingWithFragment)
                            {
                                (processor as ISplashProcessor).StartExecuteFragment(fragment);
                                procedingWithFragment = true;
                            }
                            nextSubFragment.Add(operation);
                        }
                        break;
                }
            }
            // The trailing run is kept only if it draws, but it is executed either way so its
            // state changes reach the processor.
            if (nextSubFragment.Count > 0)
            {
                if (nextSubFragment.Draws) { fragment.SubItems.Add(nextSubFragment); }
                nextSubFragment.ExecuteOn(processor);
            }

            fragment.CleanSpuriousClip();

            // Only operators that are not state-only add their group, so operators that merely
            // change graphics state do not affect the converter choice.
            fragment.m_OpGroupsUsed = 0;
            fragment.IterateOn((op) =>
           {
               if (!op.Operator.StateOnly) { fragment.m_OpGroupsUsed |= op.Operator.Group; }
           });

            // If the whole thing is a Form, unpick this.
            while (fragment.SubItems.Count == 1 && fragment.SubItems[0] is FormGroupOperation form)
            {
                // Unwrapping stops at the first form holding anything other than fragments. Each
                // unwrap takes over the form's resources and transparency flag and multiplies its
                // Matrix entry into the initial CTM, using identity when the entry is missing, so
                // the inner operations keep their place on the page.
                if (form.All(sub => sub is IFragment))
                {
                    if (form is FormGroupOperation innerFormOp)
                    {
                        fragment.SetFormInfoOnCreation(innerFormOp);
                        if (((innerFormOp.Form["Matrix"] as PDFArray)?.ToMatrix() ?? new Matrix()) is Matrix mtx)
                        { fragment.InitialState.AdjustCTM(mtx); }
                    }

                    fragment.SubItems = form.OfType<IFragment>().ToList();
                }
                else { break; }
            }


            // Decomposable needs at least two drawing containers across the whole tree; a
            // transparency group never decomposes, since ExecuteOn renders it as one form.
            fragment.Decomposable = fragment.GetOperationContainers().Count(x => x.Draws) >= 2 && !fragment.TransparencyGroup;

            // Puts back the processor state and resources saved before the form was prepared, so
            // the caller continues from where it was.
            if (stateToRestore != null)
            {
                processor.CurrentState = stateToRestore;
                processor.Resources = resourcesToRestore;
            }

            return fragment;
        }

        /// <summary>
        /// Records form details on the fragment; it is called for the source form and again for
        /// each form unwrapped, so the innermost form's values win.
        /// </summary>
        private void SetFormInfoOnCreation(FormGroupOperation form)
        {
            Resources = form.Form.Resources;
            FromForm = form;
            FromFormName = form.FormName;
            TransparencyGroup = form.TransparencyGroup;
        }

        List<Shape> IGroup.Contents
        {
            get
            {
                // Throws unless every direct sub item is a PDFFragment, which holds after
                // Decompose.
                if (SubItems.Any(i => !(i is PDFFragment))) { throw new InvalidOperationException("PDFFragment can only be used as an IGroup if all direct contents are also PDFFragments (ie Decompose has been called)"); }

                return SubItems.Cast<Shape>().ToList();
            }
        }

        /// <summary>
        /// Replaces each drawing sub group with a child fragment built by CreateFromGroup and
        /// returns the children. A fresh structure processor is initialised from this fragment and
        /// stepped through every sub item in order, so each child starts from the graphics state
        /// that precedes it. Sub items that do not draw only advance the processor and are then
        /// removed.
        /// </summary>
        public List<PDFFragment> Decompose(Transaction transaction, Page pdfPage = null)
        {
            // Nested group bounds become the children's bounds in CreateFromGroup, so pending
            // transformations must be applied first.
            ApplyTransformToGroupBounds();
            var processor = new SplashStructureProcessor(pdfPage ?? (FindPage() as PageWithPDF).FromPDFPage);
            if (transaction != null) { transaction.ExpectObjectCreatedAndDestroyed = true; }


            transaction?.Edit(this);
            processor.InitialiseForFragment(this);


            for (var i = 0; i < SubItems.Count; i++)
            {
                if (SubItems[i] is GroupOperation subFragment && subFragment.Draws)
                {
                    var fragments = CreateFromGroup(subFragment, processor);
                    // A child with no sub items stops an attached debugger; without one it is kept
                    // as it is.
                    if (fragments.Count == 0 && System.Diagnostics.Debugger.IsAttached) { System.Diagnostics.Debugger.Break(); }
                    transaction?.Create(fragments);
                    SubItems[i] = fragments;
                    fragments.Parent = this;
                }
                else
                {
                    SubItems[i].ExecuteOn(processor);
                }
            }

            // Leaves only child fragments, dropping non-drawing groups and operations already
            // executed above.
            SubItems.RemoveAll(sub => !(sub is PDFFragment));


            return SubItems.Cast<PDFFragment>().ToList();
        }

        #endregion

        #region IGroup
        public Boolean Decomposable { get; private set; }


        /// <summary>
        /// Yields the leaf containers of the whole tree by delegating to each sub item.
        /// </summary>
        public IEnumerable<IFragment> GetOperationContainers()
        {
            foreach (var fragment in SubItems)
                foreach (var subFragment in fragment.GetOperationContainers())
                    yield return subFragment;
        }
        #endregion

        #region IFragment

        public Int32 Count => SubItems.Count;

        /// <summary>
        /// Replays the fragment on any processor with this fragment's resources in place, restoring
        /// the caller's resources afterwards.
        /// </summary>
        public void ExecuteOn(Processor processor)
        {
            var resourcesToRestore = processor.Resources;
            processor.Resources = Resources;

            (processor as ISplashProcessor).StartExecuteFragment(this);

            // A render processor draws a transparency group by running the source form as one form
            // operation named after the form, instead of replaying the sub items one by one.
            if (processor is SplashRenderProcessor && TransparencyGroup)
            {
                (processor as SplashRenderProcessor).DoFormOperation(FromForm.Form, "PDFFragTG:" + FromFormName);
            }
            else
            {
                foreach (var subFragment in SubItems)
                    subFragment.ExecuteOn(processor);
            }

            processor.Resources = resourcesToRestore;
        }

        /// <summary>
        /// Visits every operation of every sub item, in order.
        /// </summary>
        public void IterateOn(Action<GfxOperation> function)
        {
            foreach (var fragment in SubItems)
                fragment.IterateOn(function);
        }

        public void Diagnostic(StringBuilder output, Int32 indent)
        {
        }

        /// <summary>
        /// Complexity sums the sub items; SizeComplexity weights it by the square root of the
        /// bounds area, so bounds of 10 by 40, area 400, with complexity 5 give 20 times 5, which
        /// is 100.
        /// </summary>
        public Int32 Complexity => SubItems.Select(i => i.Complexity).Sum();

        public float UsedArea => SubItems.Select(s => s.UsedArea).Sum();
        public float SizeComplexity => (Single)(Math.Sqrt(Geometry.Area(Bounds)) * Complexity);
        #endregion


        #region Save/Load
        /// <summary>
        /// Resources, command state and source form are shared with the source; graphics state,
        /// matrices and colour map are cloned so later transformations of one copy do not move the
        /// other.
        /// </summary>
        public override void CopyFrom(Datum other, Datum.CopyDepth depth, Mapping mapID)
        {
            base.CopyFrom(other, depth, mapID);
            var other2 = (PDFFragment)other;

            Resources = other2.Resources;
            InitialState = other2.InitialState.Clone();
            InitialCommandState = other2.InitialCommandState;
            TextMatrix = other2.TextMatrix?.Clone();
            TextLineMatrix = other2.TextLineMatrix?.Clone();
            FromForm = other2.FromForm;
            FromFormName = other2.FromFormName;
            Decomposable = other2.Decomposable;
            Quality = other2.Quality;
            ColourMapping = other2.ColourMapping.Clone();
            UnappliedPDFMatrix = other2.UnappliedPDFMatrix.Clone();

            // Starts empty with the source's capacity.
            SubItems = new List<IFragment>(other2.SubItems.Count);

            if (depth == CopyDepth.Undo && SubItems.Count == other2.SubItems.Count)
            {
                for (int i = 0; i < SubItems.Count; i++)
                {
                    var subItem = SubItems[i];
                    if (subItem is PDFFragment fragment) { fragment.CopyFrom((Datum)other2.SubItems[i], depth, mapID); }
                }
                SplashEquivalent?.CopyFrom(other2.SplashEquivalent, depth, mapID);
            }
            else
            {
                // Child fragments are copied recursively into new objects, while operation groups
                // are shared by reference with the source.
                foreach (var item in other2.SubItems)
                {
                    if (item is PDFFragment fragment)
                    {
                        var newItem = new PDFFragment();
                        newItem.CopyFrom(fragment, depth, mapID);
                        SubItems.Add(newItem);
                    }
                    else { SubItems.Add(item); }
                }
                if (other2.SplashEquivalent != null)
                {
                    // A new equivalent of the same shape kind is created and filled from the
                    // source's equivalent.
                    SplashEquivalent = CreateShape(other2.SplashEquivalent.ShapeCode);
                    SplashEquivalent.CopyFrom(other2.SplashEquivalent, CopyDepth.Undo, null);
                }
            }

            // Bounds are taken from the source's Bounds property, not its field.
            m_Bounds = other2.Bounds;
            m_PDFBounds = other2.m_PDFBounds;
            m_OpGroupsUsed = other2.m_OpGroupsUsed;
            TransparencyGroup = other2.TransparencyGroup;
        }

        public override void Save(DataWriter writer)
        {
            // Fragments cannot be written; saving one raises a user-facing error.
            throw new UserException("[PDF_Fragment_NoSave]");
        }
        #endregion

        public Destinations Destination
        {
            get => m_Destination;
            set
            {
                // When the change switches UseSplash on or off, the stored bounds are cleared
                // because CalculateBounds takes them from a different source.
                var oldSplashable = UseSplash;
                m_Destination = value;

                if (UseSplash != oldSplashable) { m_Bounds = RectangleF.Empty; }
            }
        }

        /// <summary>
        /// Lines of other fragments whose ends meet this fragment's line, with how they meet;
        /// filled by TryMergeSplash and cleared by DoRectangleMerge.
        /// </summary>
        private Dictionary<PDFFragment, LineConnectionTypes> m_LineLinkages;
        /// <summary>
        /// Rectangles this fragment could join, each shared by reference with the other three
        /// fragments involved.
        /// </summary>
        private List<PotentialRectangle> m_PotentialRectangles;
        /// <summary>
        /// Fragments merged with this one; ExpandSelectionWhenSingleSelected selects them together.
        /// </summary>
        private HashSet<PDFFragment> m_MergedWith;

        public Boolean UseSplash { get => m_Destination == Destinations.Splash && SplashEquivalent != null; }

        public ConversionQualities Quality { get; private set; }

        public Boolean? QualityPermitsSplashification
        {
            // Three-valued: false when conversion was not tried, failed or gave only invisible
            // results; null when the fragment was eliminated or converted to nothing; true for
            // Imperfect and OK.
            get
            {
                switch (Quality)
                {
                    case ConversionQualities.NotTried:
                    case ConversionQualities.Failed:
                    case ConversionQualities.InvisibleOnlyWithIssues:
                    case ConversionQualities.InvisibleOnly:
                        return false;

                    case ConversionQualities.Eliminated:
                    case ConversionQualities.Null:
                        return null;

                    default:
                        return true;
                }
            }
        }

        /// <summary>
        /// Relies on the numeric order of ConversionQualities: InvisibleOnlyWithIssues,
        /// InvisibleOnly, Imperfect and OK qualify.
        /// </summary>
        public Boolean QualityPermitsShapeSnap => Quality >= ConversionQualities.InvisibleOnlyWithIssues;

        public Shape SplashEquivalent { get; private set; }

        /// <summary>
        /// A fragment with child fragments converts them all and takes the lowest of their
        /// qualities, so OK and Imperfect give Imperfect; only leaves convert themselves.
        /// </summary>
        internal void Splashify(SplashificationPathProcessor pathProcessor, SplashificationTextProcessor textProcessor, SplashificationObjectProcessor objectProcessor)
        {
            if (SubItems.OfType<PDFFragment>().Any())
            {
                foreach (var sub in SubItems.OfType<PDFFragment>()) { sub.Splashify(pathProcessor, textProcessor, objectProcessor); }
                Quality = SubItems.OfType<PDFFragment>().Select(sub => sub.Quality).Min();
                return;
            }

            // Leaves convert once; any recorded quality, even Failed, stops another attempt.
            if (Quality != ConversionQualities.NotTried) { return; }

            SplashificationProcessor spProcessor;
            // The converter is chosen by exact operator mix: path work goes to the path converter,
            // text alone or text with a clipping path to the text converter, objects alone to the
            // object converter; every other mix is marked Failed without trying.
            switch (m_OpGroupsUsed)
            {
                case Groups.Path:
                case Groups.PathPaint:
                case Groups.Path | Groups.PathPaint:
                case Groups.Path | Groups.PathPaint | Groups.PathClip: spProcessor = pathProcessor; break;
                case Groups.Text | Groups.Path | Groups.PathClip:
                case Groups.Text: spProcessor = textProcessor; break;
                case Groups.Object: spProcessor = objectProcessor; break;
                default:
                    Quality = ConversionQualities.Failed;
                    return;
            }

            (Quality, SplashEquivalent) = spProcessor.Splashify(this);
        }

        internal void Splashify(PageWithPDF splashPage, Document splashDocument)
        {
            // The three converters live only for one pass over the tree and are disposed when it
            // finishes.
            using (var pathProcessor = new SplashificationPathProcessor(splashPage))
            using (var textProcessor = new SplashificationTextProcessor(splashPage))
            using (var objectProcessor = new SplashificationObjectProcessor(splashPage, splashDocument))
            {
                Splashify(pathProcessor, textProcessor, objectProcessor);
            }
        }

        /// <summary>
        /// Moves the converted shapes onto the page leaf by leaf, then clears each leaf's
        /// equivalent, so the fragment no longer holds or draws it.
        /// </summary>
        public void PlaceEquivalentOnPage(Splash.Page splashPage, Visibilities visible)
        {
            IEnumerable<PDFFragment> fragments = SubItems.OfType<PDFFragment>();
            if (fragments.Any())
            {
                foreach (var sub in fragments) { sub.PlaceEquivalentOnPage(splashPage, visible); }
            }
            else
            {
                if (SplashEquivalent == null) { return; }
                // Group shapes are not added to the page, but their protection is set like the
                // rest.
                SplashEquivalent.Iterate((datum) =>
                {
                    var shape = (Shape)datum;
                    if (shape.ShapeCode != Shapes.Group)
                    {
                        splashPage.AddNew(shape, null);
                    }
                    switch (visible)
                    {
                        // ForTyping keeps the default protection except Text and CreateWithin,
                        // leaving those actions open; Invisible keeps the shape but makes its
                        // line, fill and text colours transparent and adds VisibilityWithInferred.
                        case Visibilities.ForTyping:
                            shape.Protect = ProtectOptions.DefaultOn & ~(ProtectOptions.Text | ProtectOptions.CreateWithin);
                            break;

                        case Visibilities.Invisible:
                            shape.SetStyleParameter(Parameters.FillColour, Color.Transparent.ToArgb(), StyleBase.Reason.Other);
                            shape.SetStyleParameter(Parameters.LineColour, Color.Transparent.ToArgb(), StyleBase.Reason.Other);
                            shape.SetStyleParameter(Parameters.TextColour, Color.Transparent.ToArgb(), StyleBase.Reason.Other);
                            shape.Protect |= ProtectOptions.VisibilityWithInferred;
                            break;

                        default:
                            shape.Protect = ProtectOptions.DefaultOn;
                            break;
                    }
                });
                SplashEquivalent = null;
            }
        }

        /// <summary>
        /// Children are processed first; a leaf rewrites its equivalent only in the Splash
        /// destination. Each line, fill and text colour that has a style object is replaced by its
        /// mapped colour, so a fill the map sends from red to blue becomes blue.
        /// </summary>
        public void ApplyColourMapToEquivalent()
        {
            foreach (var sub in SubItems.OfType<PDFFragment>()) { sub.ApplyColourMapToEquivalent(); }
            if (SplashEquivalent == null || m_Destination != Destinations.Splash) { return; }

            var map = GetResultingColourMap();
            SplashEquivalent.Iterate((s) =>
            {
                foreach (var param in new[] { Parameters.LineColour, Parameters.FillColour, Parameters.TextColour })
                {
                    var pstyle = ((Shape)s).StyleObjectForParameter(param);
                    if (pstyle != null)
                    {
                        var c = Color.FromArgb(pstyle.ParameterValue(param));
                        pstyle.SetParameterValue(map[c].ToArgb(), param, Shape.StyleBase.Reason.Other);
                    }
                }
            });
        }

        /// <summary>
        /// Starts from this fragment's map and merges each ancestor fragment's map in turn,
        /// innermost first, then the page's map when the topmost fragment sits directly on a
        /// PageWithPDF.
        /// </summary>
        public ColourMap GetResultingColourMap()
        {
            ColourMap map = null;
            var frag = this;
            while (true)
            {
                map = ColourMap.MergeParentMap(map, frag.ColourMapping);
                if (frag.Parent is PDFFragment parent)
                {
                    frag = parent;
                }
                else
                {
                    break;
                }
            }
            if (frag.Parent is PageWithPDF page)
            {
                map = ColourMap.MergeParentMap(map, page.ColourMapping);
            }
            return map;
        }

        /// <summary>
        /// Lazy iterator: nothing is looked up until it is enumerated. Fonts already identified are
        /// applied at once and the text reformatted; only fonts still without a Windows name are
        /// yielded. Without an equivalent it yields nothing.
        /// </summary>
        public IEnumerable<FontIdentificationPDF> FindFontsNeedingIdentification(UnknownFontList unknownFonts)
        {
            if (SplashEquivalent == null) { yield break; }

            var shapes = new List<Shape> { SplashEquivalent };
            shapes = FlattenList(shapes, FlatListPurpose.Style);

            foreach (var shape in shapes)
            {
                var styles = shape.Text?.GetAllUsedTextStyles()?.OfType<TextStyleWithPDF>().ToList();
                if (styles != null)
                {
                    foreach (var style in styles)
                    {
                        if (style.NeedsIdentification)
                        {
                            var identified = unknownFonts[style.PDFFont];
                            if (identified.WindowsName != null)
                            {
                                style.UseIdentifiedFont(identified);
                                shape.Text.FormatText();
                            }
                            else { yield return identified; }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Text style that remembers the PDF font behind it and draws with Arial Regular until
        /// UseIdentifiedFont supplies the real face.
        /// </summary>
        internal class TextStyleWithPDF : Shape.TextStyleC
        {
            internal Splash.PDF.Fonts.PDFFont PDFFont;

            public TextStyleWithPDF(Splash.PDF.Fonts.PDFFont pdfFont)
            {
                PDFFont = pdfFont;
                Face = "Arial";
                Style = FontStyle.Regular;
            }

            /// <summary>
            /// True only when a PDF font is held and it does not use a Windows substitute; a null
            /// font gives false.
            /// </summary>
            public Boolean NeedsIdentification => PDFFont?.UsingWindowsSubstitute == false;

            public void UseIdentifiedFont(FontIdentificationPDF fi)
            {
                Face = fi.WindowsName;
                Style = fi.WindowsStyle;
                // Clearing the PDF font makes NeedsIdentification false, which Write requires.
                PDFFont = null;
            }

            public override void Write(DataWriter writer)
            {
                if (NeedsIdentification) { throw new InvalidOperationException("Writing reference to non-identified defered PDF font"); }
                base.Write(writer);
            }

            public override void CopyFrom(Shape.StyleBase other)
            {
                base.CopyFrom(other);
                // Copying from a plain text style leaves no PDF font.
                PDFFont = (other as TextStyleWithPDF)?.PDFFont;
            }

            public override Shape.TextStyleC Clone()
            {
                var r = new TextStyleWithPDF(PDFFont);
                r.CopyFrom(this);
                return r;
            }
        }

        /// <summary>
        /// Gives the fragment an equivalent covering its bounds whose fill and line colours are
        /// Color.Empty, which has alpha 0.
        /// </summary>
        public void CreateRectangleEquivalent()
        {
            var r = new RectangleShape(Bounds);
            r.FillStyle.Colour = Color.Empty;
            r.LineStyle.SetDefaults();
            r.LineStyle.Colour = Color.Empty;
            SplashEquivalent = r;
        }

        /// <summary>
        /// Both fragments must have converted at Imperfect or better. Text lines merge when the
        /// text engine accepts it, and the other fragment is then eliminated; lines only record how
        /// they connect, leaving rectangle forming to TryFormRectangles; identical filled shapes
        /// close in painting order may combine stroke and fill.
        /// </summary>
        public void TryMergeSplash(PDFFragment other, Int32 Zdifference)
        {
            if (Quality < ConversionQualities.Imperfect || other.Quality < ConversionQualities.Imperfect) { return; }


            if (SplashEquivalent is TextLine)
            {
                if (other.SplashEquivalent is TextLine)
                {
                    var ourText = (RichTextEngine)SplashEquivalent.Text;
                    var otherText = (RichTextEngine)other.SplashEquivalent.Text;
                    if (ourText.TryMerge(otherText)) { other.EliminateInFavourOf(this, true); }
                }
            }
            else if (SplashEquivalent is Line ourLine)
            {
                // When 2 fragments are to be merged, consider if they can make an orthogonal connecting line
                if (Geometry.DirtyDistance(ourLine.StartPoint, ourLine.EndPoint) > 0.05f)
                {
                    // Only a line long enough to pass the check above is linked to another line.
                    if (other.SplashEquivalent is Line otherLine)
                    {
                        var conn = CheckIfLinesConnected(ourLine, otherLine);
                        // Dictionary.Add throws on a repeat, so each pair may be offered once; the
                        // reverse entry stores the value XORed with Inverter, which flips all four
                        // bits, turning StartStart (17) into EndEnd (34) and EndStart (33) into
                        // StartEnd (18).
                        if (conn != LineConnectionTypes.None)
                        {
                            (m_LineLinkages ?? (m_LineLinkages = new Dictionary<PDFFragment, LineConnectionTypes>())).Add(other, conn);
                            (other.m_LineLinkages ?? (other.m_LineLinkages = new Dictionary<PDFFragment, LineConnectionTypes>())).Add(this, (LineConnectionTypes)((Int32)conn ^ (Int32)LineConnectionTypes.Inverter));
                        }
                    }
                }
            }
            // Zdifference below 3 keeps merging to shapes close in painting order, and IdenticalTo
            // must accept the other equivalent before stroke and fill are combined.
            if (Zdifference < 3 && SplashEquivalent is Filled && SplashEquivalent.ShapeCode == other.SplashEquivalent?.ShapeCode && SplashEquivalent.IdenticalTo(other.SplashEquivalent))
            {
                if (TryMergeForStrokeAndFill(SplashEquivalent as Filled, other.SplashEquivalent as Filled)) { other.EliminateInFavourOf(this, true); }
            }
        }

        /// <summary>
        /// Combines two otherwise identical shapes when one supplies the fill and the other the
        /// stroke; a visible fill on both, or a visible stroke on both, refuses. With first fill
        /// alpha 255 and stroke alpha 0, and second fill alpha 0 and stroke alpha 255, first takes
        /// second's line style. Style objects are assigned, not copied.
        /// </summary>
        private static Boolean TryMergeForStrokeAndFill(Filled first, Filled second)
        {
            if (first.FillStyle.Colour.A > 0 && second.FillStyle.Colour.A > 0) { return false; }
            if (first.LineStyle.Colour.A > 0 && second.LineStyle.Colour.A > 0) { return false; }
            if (first.FillStyle.Colour.A == 0) { first.FillStyle = second.FillStyle; }
            if (first.LineStyle.Colour.A == 0) { first.LineStyle = second.LineStyle; }
            return true;
        }

        /// <summary>
        /// Ordered from worst to best; several checks compare with &gt;=, so the numeric order
        /// carries meaning.
        /// </summary>
        public enum ConversionQualities : Int32
        {
            NotTried = 0,
            Failed = 1,
            Eliminated = 2,
            Null = 3,
            InvisibleOnlyWithIssues = 4,
            InvisibleOnly = 5,
            Imperfect = 6,
            OK = 7,
        }

        /// <summary>
        /// Only Splash makes Draw and bounds use the equivalent, and the Protect setter moves
        /// Background fragments to WithSnapping.
        /// </summary>
        public enum Destinations : Int32
        {
            Background = 0,
            UserHidden = 1,
            WithSnapping = 2,
            AnswerBox = 3,
            Splash = 4,
        }

        /// <summary>
        /// Bit 16 or 32 marks the first line's start or end, bit 1 or 2 the second line's start or
        /// end; Inverter sets all four bits.
        /// </summary>
        [Flags]
        private enum LineConnectionTypes : Int32
        {
            None = 0,
            StartStart = 1 | 16,
            StartEnd = 2 | 16,
            EndStart = 1 | 32,
            EndEnd = 2 | 32,
            Inverter = StartStart | StartEnd | EndStart | EndEnd,
        }

        /// <summary>
        /// Result of DoRectangleMerge: nothing pending, equivalent replaced by a rectangle, or
        /// several candidates still open.
        /// </summary>
        internal enum RectangleStates { AlreadyFinished, Replaced, StillAmbiguous }

        /// <summary>
        /// Looks for four linked orthogonal lines closing a rectangle with this line as one side
        /// and registers the first valid candidate on all four fragments. Returns true whenever
        /// this fragment holds candidates, including ones registered by other fragments' calls.
        /// </summary>
        internal Boolean TryFormRectangles()
        {
            if (m_LineLinkages == null) { return false; }

            var ourLine = (Line)SplashEquivalent;

            if (!ourLine.IsOrthogonal) { return false; }

            foreach (var first in m_LineLinkages)
            {
                if (first.Value == LineConnectionTypes.None || first.Key.m_LineLinkages == null) { continue; }

                // Ends count as touching within half the wider line's width plus 0.005, so widths
                // 1 and 2 allow 1.005.
                var AcceptableConnectionDifference = (Single)(Math.Max(EquivalentLine.LineStyle.Width, first.Key.EquivalentLine.LineStyle.Width) / 2 + 0.005);
                // A is the shared corner on this line, B this line's far end and endOfBoth the far
                // end of the linked line.
                var (A, B, endOfBoth) = GetConnectionPoints(ourLine, first.Key.EquivalentLine, first.Value);

                PointF C;
                // C is the corner opposite A. With this line vertical from A (0,0) to B (0,10) and
                // the linked line ending at (20,0), C is (20,10); a linked line whose far end is
                // not level with A is skipped, as it is not perpendicular.
                if (ourLine.IsVertical)
                {
                    C = new PointF(endOfBoth.X, B.Y);
                    if (Math.Abs(endOfBoth.Y - A.Y) > AcceptableConnectionDifference) { continue; }
                }
                else
                {
                    C = new PointF(B.X, endOfBoth.Y);
                    if (Math.Abs(endOfBoth.X - A.X) > AcceptableConnectionDifference) { continue; }
                }



                // The rectangle closes only if the linked line has its own link running from
                // endOfBoth to C, and that one a link from C back to B.
                var secondm = first.Key.FindLinkedAt(endOfBoth, C);
                if (secondm != null)
                {
                    var thirdm = secondm.FindLinkedAt(C, B);
                    if (thirdm != null)
                    {
                        // Sides are sorted by comparing each line with the centre of the diagonal
                        // from B to endOfBoth, (10,5) in the example above.
                        var mid = new PointF((B.X + endOfBoth.X) / 2, (B.Y + endOfBoth.Y) / 2);
                        Line Left = null, Top = null, Right = null, Bottom = null;

                        foreach (var fragment in new[] { this, first.Key, secondm, thirdm })
                        {
                            var line = fragment.EquivalentLine;
                            if (line.IsVertical)
                            {
                                if (line.StartPoint.X < mid.X) { Left = line; } else { Right = line; }
                            }
                            else
                            {
                                if (line.StartPoint.Y < mid.Y) { Top = line; } else { Bottom = line; }
                            }
                        }
                        // Two lines landing on one edge leave another edge null, which is reported
                        // without stopping the program and ends the search.
                        if (Left == null || Top == null || Right == null || Bottom == null)
                        {
                            Globals.NonFatalOperationalError("Rectangle merge did not find all 4 edges");
                            return false;
                        }

                        // Outset 1/2 a line width to create the outer bounds
                        var left = Left.StartPoint.X - Left.LineStyle.Width / 2;
                        var top = Top.StartPoint.Y - Top.LineStyle.Width / 2;
                        // With vertical lines at x 0 and 20 of width 1, left is -0.5 and the width
                        // 21.
                        var rect = new RectangleF(left, top,
                                                  Right.StartPoint.X + Right.LineStyle.Width / 2 - left,
                                                  Bottom.StartPoint.Y + Bottom.LineStyle.Width / 2 - top);
                        // A candidate needs at least two sides sharing the thinnest style; only
                        // the first valid one is registered, then the search stops.
                        var pot = new PotentialRectangle(new[] { this, first.Key, secondm, thirdm }, rect);
                        if (pot.Valid)
                        {
                            // Add this potential rectangle to the fragments involved
                            foreach (var f in pot.Fragments)
                            {
                                (f.m_PotentialRectangles ?? (f.m_PotentialRectangles = new List<PotentialRectangle>())).Add(pot);
                            }
                            break;
                        }
                    }
                }
            }
            return m_PotentialRectangles != null;
        }

        /// <summary>
        /// Links are dropped first, as they are only needed to find candidates. With one unused
        /// candidate, or several when forceChanges is set, the first becomes this fragment's
        /// equivalent, and each other side whose style matched and still holds a line is eliminated
        /// in favour of this fragment; sides with another style keep their own lines.
        /// </summary>
        internal RectangleStates DoRectangleMerge(Boolean forceChanges)
        {
            m_LineLinkages = null;

            if (m_PotentialRectangles == null) { return RectangleStates.AlreadyFinished; }

            var default_array = m_PotentialRectangles.Where(r => r.Used == false).ToArray();
            if (default_array.Length == 0)
            {
                m_PotentialRectangles = null;
                return RectangleStates.AlreadyFinished;
            }

            if (default_array.Length == 1 || forceChanges)
            {
                var potential = default_array[0];

                SplashEquivalent = potential.Replacement;
                for (var i = 0; i < 4; i++)
                {
                    var frag = potential.Fragments[i];
                    if (potential.Sufficient[i] && frag != this && frag.SplashEquivalent is Line) { frag.EliminateInFavourOf(this, false); }
                    // Marks the shared candidate used so the other fragments holding it skip it in
                    // their own calls.
                    potential.Used = true;
                }
                m_PotentialRectangles = null;
                return RectangleStates.Replaced;
            }
            return RectangleStates.StillAmbiguous;
        }
        /// <summary>
        /// Candidate rectangle built from four side fragments and shared by all four.
        /// </summary>
        private class PotentialRectangle
        {
            public readonly PDFFragment[] Fragments;
            public readonly RectangleShape Replacement;
            public readonly Boolean[] Sufficient;
            public readonly Boolean Valid;
            public Boolean Used;

            public PotentialRectangle(PDFFragment[] fragments, RectangleF outerBounds)
            {
                Fragments = fragments;
                // The first thinnest side's style becomes the rectangle's line style; a side is
                // Sufficient when its style equals it, meaning the rectangle can stand in for that
                // line.
                var minWidth = fragments.Min(f => f.EquivalentLine.LineStyle.Width);
                var commonStyle = fragments.Where(f => f.EquivalentLine.LineStyle.Width == minWidth).Select(f => f.EquivalentLine.LineStyle).First();

                Sufficient = new Boolean[4];
                var numberSufficient = 0;
                for (var i = 0; i < 4; i++)
                {
                    Sufficient[i] = fragments[i].EquivalentLine.LineStyle.Equals(commonStyle);
                    if (Sufficient[i]) { numberSufficient++; }
                }

                // Insetting by half the thinnest width puts the rectangle's edge on the centre of
                // the thinnest lines: outer x -0.5 and width 21 with line width 1 give x 0 and
                // width 20.
                var r = new RectangleF(outerBounds.X + minWidth / 2, outerBounds.Y + minWidth / 2, outerBounds.Width - minWidth, outerBounds.Height - minWidth);
                Replacement = new RectangleShape(r);

                Valid = numberSufficient >= 2;
                Replacement.LineStyle.CopyFrom(commonStyle);
                // The replacement has no fill.
                Replacement.FillStyle.Pattern = FillStyleC.Patterns.Empty;
            }

            public override string ToString()
            {
                return $"{Replacement.Bounds}, Sufficient=[{string.Join(",", Sufficient.Select(b => b ? "Y" : "N"))}{(Valid ? "" : "INVALID")}]";
            }
        }

        /// <summary>
        /// Returns the first linked fragment whose line joins A and B in either direction, within
        /// half the wider width plus 0.005; null when there are no links or none match.
        /// </summary>
        private PDFFragment FindLinkedAt(PointF A, PointF B)
        {
            if (m_LineLinkages == null) { return null; }

            foreach (var fragment in m_LineLinkages.Keys)
            {
                if (fragment.SplashEquivalent is Line line)
                {
                    var AcceptableConnectionDifference = (Single)(Math.Max(EquivalentLine.LineStyle.Width, line.LineStyle.Width) / 2 + 0.005);
                    if ((Geometry.ApproxEqual(line.StartPoint, A, AcceptableConnectionDifference) && Geometry.ApproxEqual(line.EndPoint, B, AcceptableConnectionDifference))
                        || (Geometry.ApproxEqual(line.StartPoint, B, AcceptableConnectionDifference) && Geometry.ApproxEqual(line.EndPoint, A, AcceptableConnectionDifference))) { return fragment; }
                }
            }
            return null;
        }

        /// <summary>
        /// Tests the four end pairings in the order StartStart, EndStart, StartEnd, EndEnd and
        /// returns the first within tolerance, so lines meeting at both ends report only one
        /// pairing.
        /// </summary>
        private static LineConnectionTypes CheckIfLinesConnected(Line line1, Line line2)
        {
            var AcceptableConnectionDifference = (Single)(Math.Max(line1.LineStyle.Width, line2.LineStyle.Width) / 2 + 0.005);
            if (Geometry.ApproxEqual(line1.StartPoint, line2.StartPoint, AcceptableConnectionDifference)) { return LineConnectionTypes.StartStart; }
            if (Geometry.ApproxEqual(line1.EndPoint, line2.StartPoint, AcceptableConnectionDifference)) { return LineConnectionTypes.EndStart; }
            if (Geometry.ApproxEqual(line1.StartPoint, line2.EndPoint, AcceptableConnectionDifference)) { return LineConnectionTypes.StartEnd; }
            if (Geometry.ApproxEqual(line1.EndPoint, line2.EndPoint, AcceptableConnectionDifference)) { return LineConnectionTypes.EndEnd; }
            return LineConnectionTypes.None;
        }

        /// <summary>
        /// Returns the shared point on line1, line1's far end and line2's far end for the given
        /// pairing; None or any other value throws.
        /// </summary>
        private static (PointF, PointF, PointF) GetConnectionPoints(Line line1, Line line2, LineConnectionTypes connection)
        {
            switch (connection)
            {
                case LineConnectionTypes.StartStart: return (line1.StartPoint, line1.EndPoint, line2.EndPoint);
                case LineConnectionTypes.StartEnd: return (line1.StartPoint, line1.EndPoint, line2.StartPoint);
                case LineConnectionTypes.EndStart: return (line1.EndPoint, line1.StartPoint, line2.EndPoint);
                case LineConnectionTypes.EndEnd: return (line1.EndPoint, line1.StartPoint, line2.StartPoint);
                default: throw new ArgumentException("connection");
            }
        }

        /// <summary>
        /// Throws InvalidCastException when the equivalent is not a Line, and gives null when there
        /// is none.
        /// </summary>
        internal Line EquivalentLine => (Line)SplashEquivalent;

        /// <summary>
        /// Marks this fragment eliminated, drops its equivalent and candidates, and records the
        /// merge on both fragments.
        /// </summary>
        private void EliminateInFavourOf(PDFFragment other, Boolean propagateMergedWith)
        {
            Quality = ConversionQualities.Eliminated;
            SplashEquivalent = null;
            m_PotentialRectangles = null;

            AddMergedFragment(other, propagateMergedWith);
            other.AddMergedFragment(this, propagateMergedWith);
        }

        /// <summary>
        /// Adds other to this merge set; when propagate is set and other is new, every fragment
        /// already in the set also adds other, one level deep, so fragments merged into the same
        /// survivor can find each other.
        /// </summary>
        private void AddMergedFragment(PDFFragment other, Boolean propagate)
        {
            if (m_MergedWith == null) { m_MergedWith = new HashSet<PDFFragment>(); }
            if (m_MergedWith.Add(other))
            {
                if (propagate) { foreach (var first in m_MergedWith) { if (first != other) { first.AddMergedFragment(other, false); } } }
            }
        }

        /// <summary>
        /// Null when the fragment was never merged; otherwise the merge set plus the fragment
        /// itself.
        /// </summary>
        public override List<Shape> ExpandSelectionWhenSingleSelected(Splash.Page page, Shapes selectorToolInUse)
            => m_MergedWith?.Union(new[] { this }).Cast<Shape>().ToList();
    }
}
