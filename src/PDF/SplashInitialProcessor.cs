/*
 * Walks a PDF page's graphics operations once to sort them into nested groups and measure where
 * each would paint, without drawing anything. InitialProcessPDF sets up the page matrix and runs
 * every operation through ExecuteOperation. There, q/Q and BT/ET open and close sections on a
 * stack, and other operations wait in a loose buffer. That buffer is flushed into the pending
 * group, sometimes as its own subgroup. The paint overrides only grow bounds on the current
 * operation and pending group. Top groups that draw become PDFFragments, which Splashify later
 * decomposes, converts, shifts onto the page and merges. Font use goes into a list shared by every
 * nested form processor.
 */
namespace Splash.PDF
{
  using System;
  using System.Collections.Generic;
  using System.Drawing;
  using System.Drawing.Drawing2D;
  using System.Linq;
  using Splash.PDF.Graphics;
  using GraphicsState = Splash.PDF.Graphics.GraphicsState;
  using System.Drawing.Text;
  using Splash.PDF.Fonts;

  using GfxOp = Splash.PDF.Graphics.GfxOperation;
  using GfxCode = Splash.PDF.Graphics.GfxOperator.Codes;
  
  /// <summary>
  /// An initial processor to extract high-quality PDF fragments and junk, to be passed to a companion
  /// generative processor..
  /// </summary>
  public class SplashInitialProcessor : Processor
  {
    /// <summary>
    /// Multiplied into the page matrix in InitialProcessPDF with a negated y factor, so PDF units
    /// are scaled by this amount and the y axis is flipped.
    /// </summary>
    public const float PDFCOORDTOSPLASHSCALE = 0.35277778f;

    public const bool DecomposeToSplashify = true, IGNORENULL = true, LOGFRAGMENTS = false, LOGPAGE = true;
    /// <summary>
    /// Set on a sub-processor by the outer processor's DoTransparencyGroup, and read by
    /// DoFormOperation when it builds the FormGroupOperation.
    /// </summary>
    private bool WasTransparencyGroup;

    private Page m_PDFPage;
    private PageWithPDF m_SplashPage;
    /// <summary>
    /// Operations not yet placed in any group; exists only while ExecuteAll runs and is emptied by
    /// every flush.
    /// </summary>
    private List<GfxOp> m_LooseOps;

    /// <summary>
    /// Group currently receiving operations: the TopGroupOperation at page level, or a fresh
    /// GroupOperation inside each q or BT section.
    /// </summary>
    private GroupOperation m_Pending;
    /// <summary>
    /// Enclosing groups saved by StartSection and restored by EndSection, so pushes and pops pair
    /// up like q/Q and BT/ET.
    /// </summary>
    private Stack<GroupOperation> m_PartialOuterSections;

    /// <summary>
    /// Operation being executed, which IncludeBounds grows; it is null outside ExecuteOperation.
    /// </summary>
    private GfxOp m_Current;
    /// <summary>
    /// Set when non-blank text is recorded and cleared by every flush; a later text-positioning
    /// operator then splits the run into a subgroup.
    /// </summary>
    private bool m_PaintedText;
    /// <summary>
    /// Taken from the outer processor when there is one, so form sub-processors load font families
    /// into the same collection.
    /// </summary>
    private PrivateFontCollection m_fonts;
    private readonly UnknownFontList m_FontsUsed;

    /// <summary>
    /// Filled by InitialProcessPDF with one fragment per drawing top group, then replaced in
    /// Splashify by the decomposed list.
    /// </summary>
    internal List<PDFFragment> TopFragments { get; private set; } = new List<PDFFragment>();

    private SplashInitialProcessor(Matrix outputMatrix, RectangleF bbox, UnknownFontList unknownFonts, SplashInitialProcessor outer = null)
      : base(outputMatrix, bbox, outer)
    {
      FontIdentificationPDF.EnsureLoaded();
      m_Pending = new TopGroupOperation();
      m_PartialOuterSections = new Stack<GroupOperation>();
      m_fonts = outer != null ? outer.m_fonts : new PrivateFontCollection();
      m_FontsUsed = unknownFonts;
    }

    /// <summary>
    /// Runs a full measuring pass over the page, then turns the resulting top groups into fragments
    /// using a structure processor.
    /// </summary>
    public static SplashInitialProcessor InitialProcessPDF(PageWithPDF splashPage, UnknownFontList unknownFonts)
    {
      var page = splashPage.FromPDFPage;
      var pageMatrix = page.GetRotationMatrix(false);
      pageMatrix.Scale(PDFCOORDTOSPLASHSCALE, -PDFCOORDTOSPLASHSCALE);

      var p = new SplashInitialProcessor(pageMatrix, page.BoundingBox, unknownFonts) { m_PDFPage = page, m_SplashPage = splashPage };
      p.InitialiseFromPDF(page);
      // Resets the graphics state so the CTM starts as exactly the output matrix built above.
      p.StateStack.Clear();
      p.CurrentState = new GraphicsState();
      p.CurrentState.SetCTM(p.GraphicsOutputMatrix);
      p.ExecuteAll();
      
      p.Operations = null;
      p.m_Pending.CalculateUsedArea();
      // This cast holds because TopGroupOperation wraps loose operations in an open subgroup, so
      // its direct children are all groups.
      var topOps = p.m_Pending.Cast<GroupOperation>().ToList();

      var q = new SplashStructureProcessor(page);
      q.InitialiseForPage();
      // Non-drawing groups still run on q, so the structure processor sees every top group in page
      // order.
      foreach (var op in topOps)
        if (op.Draws)
        {
          var frag = PDFFragment.CreateFromGroup(op, q);
          p.TopFragments.Add(frag);
          frag.Parent = splashPage;
        }
        else
          op.ExecuteOn(q);
      return p;
    }

    /// <summary>
    /// Transform list of PDF Fragments into their Splash counterparts.
    /// </summary>
    /// <param name="splashDocument">Document receiving the Splashified page.</param>
    /// <param name="transaction">Transaction recording the new shapes.</param>
    public void Splashify(Document splashDocument, Transaction transaction)
    {
      var newFragments = new List<PDFFragment>();
      // The three processors are disposed only after every fragment has been converted.
      using (var pathsProcessor = new SplashificationPathProcessor(m_SplashPage))
      using (var textProcessor = new SplashificationTextProcessor(m_SplashPage))
      using (var objectsProcessor = new SplashificationObjectProcessor(m_SplashPage, splashDocument))
        foreach (var frag in TopFragments)
          foreach (var item in AutoDecompose(frag, m_PDFPage))
          {
            newFragments.Add(item);
            item.Splashify(pathsProcessor, textProcessor, objectsProcessor);
          }

      TopFragments = newFragments;

      /* We've used main page coordinates in the outer fragments. Now we establish a global shift
       * to an enlarged page and apply it to both the output in m_SplashPage and to the output in the
       * fragment frags for diagnostic purposes.
       * Calculate shift if needed. */
      var global = Geometry.BottomLeft(RenderOutputBox);
      TransformMove shift = null;
      if (!Geometry.ApproxEqual(global, PointF.Empty))
        shift = new TransformMove(-global.X, -global.Y);

      // Attach to the page any fragments we are keeping.
      foreach (var frag in TopFragments)
      {
        if (shift != null)
          frag.ApplyTransformation(shift);
        // Fragments of Null quality stay in TopFragments but are not attached to the page.
        if (frag.Quality != PDFFragment.ConversionQualities.Null)
        {
          transaction.Create(frag);
          m_SplashPage.AddNew(frag, transaction);
        }
      }

      // Set the final output size.
      m_SplashPage.SetSize(RenderOutputBox.Size, 0);

      var shapeList = new List<Shape>();
      foreach (var f in TopFragments)
        f.AddToFlatList(shapeList, Shape.FlatListPurpose.DiagnosticAll);
      var fragList = shapeList.OfType<PDFFragment>().Where(f => f.Quality >= PDFFragment.ConversionQualities.Imperfect).ToList();

      // Each fragment tries to merge with at most the next 100, and the gap is passed along: with
      // 250 fragments, index 0 tries 1 to 100 and index 200 tries 201 to 249.
      for (int i0 = 0; i0 < fragList.Count - 1; i0++)
        for (int iNext = Math.Min(fragList.Count - 1, i0 + 100), i = i0 + 1; i <= iNext; i++)
          fragList[i0].TryMergeSplash(fragList[i], i - i0);

      DoRectangleMerging(fragList);

      m_SplashPage.DiscardThumbnail();
    }


    /// <summary>
    /// Repeats merge passes until no fragment reports ambiguity. After a pass with no replacement
    /// and some ambiguity, the next pass forces decisions, and any replacement clears forcing
    /// again. A forced pass that still makes no progress throws.
    /// </summary>
    private void DoRectangleMerging(List<PDFFragment> fragList)
    {
      var carry = new List<PDFFragment>();
      foreach (var fr in fragList)
        if (fr.TryFormRectangles())
          carry.Add(fr);

      if (!carry.Any())
        return;

      bool ambiguous = true, forceDecision = false;
      while (ambiguous)
      {
        bool anyReplaced = false;
        ambiguous = false;
        foreach (var fr in carry)
          switch (fr.DoRectangleMerge(forceDecision))
          {
            case PDFFragment.RectangleStates.Replaced:
              anyReplaced = true;
              forceDecision = false;
              break;
            case PDFFragment.RectangleStates.StillAmbiguous:
              ambiguous = true;
              break;
            case PDFFragment.RectangleStates.AlreadyFinished:
              break;
          }
        // No progress while still ambiguous: force a decision, once.
        if (!anyReplaced && ambiguous)
        {
          if (forceDecision)
            throw new InvalidOperationException();
          forceDecision = true;
        }
      }
    }
    #region AutoDecompose

    /// <summary>
    /// Recursively splits a decomposable fragment that is too complex, holds operations
    /// Splashification cannot handle, or is sparse. For example, a used area of 10 in bounds of
    /// area 100 gives 0.1, below 0.16, so it is split. Each child is tested again.
    /// </summary>
    private static IEnumerable<PDFFragment> AutoDecompose(PDFFragment fragment, Page pdfPage)
    {
      if (!fragment.Decomposable)
        yield return fragment;
      else if (fragment.SizeComplexity > 15000f ||
          fragment.SplashificationIncompatibleOps ||
         fragment.UsedArea/Geometry.Area(fragment.Bounds) < 0.16f)
      {
        var children = fragment.Decompose(null, pdfPage);
        foreach (var ch in children)
          foreach (var ss in AutoDecompose(ch, pdfPage))
            yield return ss;
      }
      else
        yield return fragment;
    }
    #endregion

    public void UpdateSplashPage(Splash.Page page)
    {
      // Needs m_Pending to have bounds, since reading Value on an empty nullable throws.
      page.SetSize(m_Pending.Bounds.Value.Size, 0f);
    }

    protected override void ExecuteAll()
    {
      m_LooseOps = new List<GfxOp>();
      base.ExecuteAll();
      // Final flush so operations after the last section or paint still reach m_Pending.
      StoreLooseOps();
      m_LooseOps = null;
    }


    /// <summary>
    /// q and BT open their section before the base executes, so they become the first operation of
    /// the new group. Q and ET are first buffered as loose and then flushed into the inner group by
    /// EndSection, so each section holds both of its brackets.
    /// </summary>
    public override void ExecuteOperation(GfxOp op)
    {
      m_Current = op;
      switch (op.Operator.Code)
      {
        case GfxCode.q_PushState:
        case GfxCode.BT_BeginText:
          StartSection();
          m_Pending.Add(op);
          break;
        default:
          if (op.Operator.Code == GfxCode.Do_Object)
            m_LooseOps.Add(op);
          else
            m_LooseOps.Add(op);
          break;
      }

      base.ExecuteOperation(op);

      switch (op.Operator.Code)
      {
        case GfxCode.Q_PullState:
        case GfxCode.ET_EndText:
          EndSection();
          break;

        default:
          if (op.Operator.Code == GfxCode.EMC_EndMarked)
          {
            // A marked-content run becomes its own subgroup only if the loose buffer began with
            // its BMC or BDC and holds at least that opener plus the EMC.
            if (m_LooseOps.Count >= 2
              && (m_LooseOps[0].Operator.Code == GfxCode.BMC_BeginMarked || m_LooseOps[0].Operator.Code == GfxCode.BDC_BeginMarkedWithProps))
              StoreLooseAsSubGroup();
          }
          else if (op.Operator.Group == GfxOperator.Groups.PathPaint)
          {
            // State-only operators are left out of the mask. A run whose drawing operators are
            // path ones only, with no text or object, is split off at the paint.
            var groupMask = GetOpGroupsInLoose();
            if ((groupMask & (GfxOperator.Groups.Path | GfxOperator.Groups.Text | GfxOperator.Groups.Object)) == GfxOperator.Groups.Path)
              StoreLooseAsSubGroup();
          }
          break;
      }
      m_Current = null;
    }


    #region Grouping

    /// <summary>
    /// Top-level group which collects loose operations into an open subgroup, so that its direct children are all groups.
    /// </summary>
    private class TopGroupOperation : GroupOperation
    {
      /// <summary>
      /// Open subgroup that gathers loose operations between section subgroups.
      /// </summary>
      private GroupOperation Open; // null after a subgroup is added.

      public override void RemoveLast()
      {
        if (Open == null)
          throw new InvalidOperationException();
      }


      /// <summary>
      /// A loose operation with no open subgroup starts a new one, so loose runs separated by a
      /// section land in separate subgroups.
      /// </summary>
      public override void Add(GfxOp op)
      {
        if (Open == null)
        {
          Open = new GroupOperation();
          List.Add(Open);
        }
        Open.Add(op);
      }


      public override void Add(GroupOperation sub)
      {
        Open = null;
        base.Add(sub);
      }


      /// <summary>
      /// Bounds go only to the open subgroup; with none open, the top level records nothing.
      /// </summary>
      public override void IncludeBounds(RectangleF rect) { Open?.IncludeBounds(rect); }
    }
    #endregion


    #region Bounds calculation
    /// <summary>
    /// Grows both the pending group and the operation being executed, so each operation carries the
    /// area it paints.
    /// </summary>
    private void IncludeBounds(RectangleF bounds)
    {
      m_Pending.IncludeBounds(bounds);

      if (m_Current.Bounds.HasValue && !m_Current.Bounds.Value.IsEmpty)
        m_Current.Bounds = RectangleF.Union(m_Current.Bounds.Value, bounds);
      else
        m_Current.Bounds = bounds;
    }

    /// <summary>
    /// Transforms the path in place into output space, then pads by 0.6 of the line width scaled by
    /// the CTM. For example, width 2 at scale 0.5 pads each side by 0.6.
    /// </summary>
    protected override void PaintPath(GraphicsPath path, bool fill, bool stroke)
    {
      var pr = CurrentState.PreScale;
      if (pr != 1f) path.Transform(new Matrix(pr, 0, 0, pr, 0, 0));
      path.Transform(CurrentState.CTM);
      RectangleF bounds = path.GetBounds();
      var stroking = CurrentState.LineWidth * 0.6f * Geometry.ApproxSingleScale(CurrentState.CTM);
      bounds.Inflate(stroking, stroking);
      IncludeBounds(bounds);
    }

    protected override void RenderTransparencyGroupResult(RectangleF graphicsOutputBounds, object result)
    {
      IncludeBounds(graphicsOutputBounds);
    }

    /// <summary>
    /// Estimates the text box rather than drawing it. Each character adds its width plus character
    /// spacing, and each space adds word spacing times PreScale. The sum is then scaled by size
    /// times horizontal scaling over 100; for example, a total of 3 at size 10 and scaling 100
    /// gives 30.
    /// </summary>
    protected override void ShowString(string text)
    {
      if (CurrentState.TextRenderingMode == GraphicsState.TextRenderingModes.Invisible)
        return;   
      var s = CurrentState.PreScale;
      var f = CurrentState.TextFont;
      if (text == "")
        return;
      var h = CurrentState.TextFontSize * s;
      var x = new Matrix(CurrentState.HorizontalScaling / 100, 0, 0, 1, 0, CurrentState.TextRise * s);
      if (!(f is Type3Font))
        f.EnsureFontFamily(m_fonts);
      var originalString = f.RecodeStringForRender(text);

      var xSpaceWidth = 0.0F;
      for (int i = 0; i < originalString.Length; i++)
      {
        char c = originalString[i];
        string character = c.ToString();
        xSpaceWidth += f.GetStringWidth(character) + CurrentState.CharacterSpacing;
        if (c == ' ')
          xSpaceWidth += CurrentState.WordSpacing * s;
      }
      xSpaceWidth = (h * CurrentState.HorizontalScaling / 100) * xSpaceWidth;
      var size = h *(f.GetCellAscent() + f.GetCellDescent()) / f.GetEmHeight();
      var rect = new RectangleF(0, -f.GetCellAscent() * h / f.GetEmHeight() * Math.Sign(h), xSpaceWidth, size);
      rect = Geometry.TransformRectangle(x, rect);
      // Flips the box for positive sizes, because the rectangle was built with the ascent above
      // the baseline in y-down terms.
      if (h > 0)
        rect = Geometry.TransformRectangle(new Matrix(1, 0, 0, -1, 0, 0), rect);

      rect = Geometry.TransformRectangle(TextMatrix, rect);
      rect = Geometry.TransformRectangle(CurrentState.CTM, rect);
      // Advances the text matrix by the measured width so the next string is placed after this
      // one.
      TextMatrix.Translate(xSpaceWidth, 0);

      IncludeBounds(rect);
    }

    protected override void RenderImage(ImageObject image, Bitmap img)
    {
      // An image fills the unit square scaled by PreScale; the CTM maps it to its place on the
      // page.
      var posn = new RectangleF(0, 0, CurrentState.PreScale, CurrentState.PreScale);
      posn = Geometry.TransformRectangle(CurrentState.CTM, posn);
      IncludeBounds(posn);
    }

    protected override void RenderStencilImage(ImageObject stream, Bitmap img, Color outputColour)
    {
      var posn = new RectangleF(0, 0, CurrentState.PreScale, CurrentState.PreScale);
      posn = Geometry.TransformRectangle(CurrentState.CTM, posn);
      IncludeBounds(posn);
    }
    #endregion

    protected override Processor CreateSubProcessor(Processor outerPage, Matrix requestedMatrix, IGraphicsStreamContainer form)
    {
      var o = (SplashInitialProcessor)outerPage;
      // Passes the outer processor so the font collection and font list are shared.
      return new SplashInitialProcessor(requestedMatrix, form.BoundingBox, o.m_FontsUsed, o);
    }

    internal override Processor DoFormOperation(FormObject form, string name)
    {
      // Remove the Do operator, which is represented by the form group instead.
      m_LooseOps.RemoveAt(m_LooseOps.Count - 1);
      // Flushes earlier loose operations first, so they stay ahead of the form group.
      StoreLooseOps();

      var sub = (SplashInitialProcessor)base.DoFormOperation(form, name);
      // When the base gives no sub-processor, the Do has already been removed and no group is
      // added.
      if (sub == null)
        return null;
      var groupOp = new FormGroupOperation(form, sub.WasTransparencyGroup, name);
      foreach (var op in sub.m_Pending)
        groupOp.Add(op);
      m_Pending.Add(groupOp);
      return sub;
    }

    /// <summary>
    /// Neutralises blend mode, fill alpha and soft mask while the group's content is measured, then
    /// restores them, and marks the sub-processor as a transparency group.
    /// </summary>
    protected override Processor DoTransparencyGroup(TransparencyGroup form, string name)
    {
      var blendMode = CurrentState.BlendMode;
      var fillConstant = CurrentState.FillAlphaConstant;
      var smask = CurrentState.SoftMask;
      CurrentState.BlendMode = Blending.Modes.Normal;
      CurrentState.FillAlphaConstant = 1;
      CurrentState.SoftMask = null;
      var sub = (SplashInitialProcessor)base.DoFormOperation(form, name);
      CurrentState.BlendMode = blendMode;
      CurrentState.FillAlphaConstant = fillConstant;
      CurrentState.SoftMask = smask;
      if (sub != null)
        sub.WasTransparencyGroup = true;
      return sub;
    }

    protected override Processor CreateIndependentProcessor(Processor outerPage, Matrix requestedMatrix, IGraphicsStreamContainer form, Color background)
    {
      throw new InvalidOperationException();
    }

    protected override object FinaliseOutput() => throw new InvalidOperationException();

    protected override void RenderTransparencyGroupInitialBackground(TransparencyGroup form, Processor sub)
    {
    }

    protected override void EnsureSoftMaskPrepared()
    {
    }

    protected override void PostProcessSoftMask(object image, SMask mask) { }

    /// <summary>
    /// Blank strings are ignored. Text drawn with a substitute font still sets m_PaintedText but is
    /// not recorded. A font is added once, and each distinct sample string is kept once.
    /// </summary>
    private void RecordFontUse(PDFFont font, string s)
    {
      if (string.IsNullOrWhiteSpace(s))
        return;
      m_PaintedText = true;
      if (font.UsingWindowsSubstitute)
        return;

      var knownStuff = FontIdentificationPDF.SavedMatches.TryGetValueEx(font.FontName) ??
                new FontIdentificationPDF(font);

      if (!m_FontsUsed.ContainsKey(font))
        m_FontsUsed.Add(font, knownStuff);

      if (m_FontsUsed[font].Samples == null)
        m_FontsUsed[font].Samples = new List<string>();
      if (!m_FontsUsed[font].Samples.Contains(s))
        m_FontsUsed[font].Samples.Add(s);
    }

    #region Section Handling
    /// <summary>
    /// Flushes loose operations first, so operations before q or BT stay in the outer group.
    /// </summary>
    private void StartSection()
    {
      StoreLooseOps();
      m_PartialOuterSections.Push(m_Pending);
      m_Pending = new GroupOperation();
    }

    private void EndSection()
    {
      StoreLooseOps();
      var groupOp = m_Pending;
      m_Pending = m_PartialOuterSections.Pop();
      m_Pending.Add(groupOp);
    }
    #endregion


    #region GenericGroupHandling
    /// <summary>
    /// Adds operations one at a time; at page level, TopGroupOperation gathers them into its open
    /// subgroup.
    /// </summary>
    private void StoreLooseOps()
    {
      foreach (var op in m_LooseOps)
        m_Pending.Add(op);
      m_LooseOps.Clear();
      m_PaintedText = false;
    }

    private void StoreLooseAsSubGroup()
    {
      var subGr = new GroupOperation();
      foreach (var op in m_LooseOps)
        subGr.Add(op);
      m_Pending.Add(subGr);
      m_LooseOps.Clear();
      m_PaintedText = false;
    }

    private GfxOperator.Groups GetOpGroupsInLoose()
    {
      GfxOperator.Groups mask = 0;
      foreach (var op in m_LooseOps)
        if (!op.Operator.StateOnly)
          mask |= op.Operator.Group;
      return mask;
    }
    #endregion

    #region Text/XObject handling
    protected override void ExecuteTextOperation(GfxOp op)
    {
      switch (op.Operator.Code)
      {
        case GfxCode.Tm_TextMatrix:
        case GfxCode.Tstar_TextLineDefault:
        case GfxCode.Td_TextLine:
          // Runs before the base so the positioning operator starts the next subgroup instead of
          // closing the previous one.
          if (m_PaintedText)
            StoreLooseAsSubGroup();
          break;
      }

      base.ExecuteTextOperation(op);

      switch (op.Operator.Code)
      {
        case GfxCode.Tj_ShowString:
        case GfxCode.SingleQuote_LineAndShowString:
          RecordFontUse(CurrentState.TextFont, ((PDFString)op.Parameters[0]).Content);
          break;

        case GfxCode.DoubleQuote_ShowStringWithBellsAndWhistles:
          RecordFontUse(CurrentState.TextFont, ((PDFString)op.Parameters[2]).Content);
          break;

        case GfxCode.TJ_ShowStringWithPositioning: // (array kern1 glyph2 kern2 glyph3 ...)
          // Joins only the string elements and drops the kerning numbers: [(Ab) -20 (c)] records
          // "Abc".
          var strings = (PDFArray)op.Parameters[0].Actualise();
          var allText = string.Join("", strings.Where(c => c is PDFString).Select(c => (c as PDFString).Content).ToArray());
          RecordFontUse(CurrentState.TextFont, allText);
          break;
      }
    }
    #endregion
  }
}
