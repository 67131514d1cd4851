namespace Splash.PDF
{
  using System;
  using System.Collections.Generic;
  using System.Drawing;
  using System.Drawing.Drawing2D;
  using System.Drawing.Imaging;
  using System.Linq;
  using Splash.PDF.Graphics;
  
  /// <summary>
  /// Common ancestor for all processors implementing the <see cref="ISplashProcessor"/> interface.
  /// </summary>
  internal abstract class SplashificationProcessor : Processor, ISplashProcessor
  {
    protected PDFFragment m_SourceFragment;

    protected List<Shape> ResultingShapes = new List<Shape>();

    protected PDFFragment.ConversionQualities ResultingQuality;

    /// <summary>
    /// To be called at the end of a call to Splashify().
    /// </summary>
    protected abstract void EndExecuteFragment();

    /// <summary>
    /// Constructor.
    /// </summary>
    /// <param name="splashPage">Page where operations will be executed.</param>
    protected SplashificationProcessor(PageWithPDF splashPage) : base(MatrixForConstructorMMOutput(splashPage.FromPDFPage, splashPage), splashPage.Bounds)
    {
    }

    /// <summary>
    /// Execute one fragment of a page.
    /// </summary>
    /// <param name="fragment">A PDF Fragment.</param>
    /// <returns>A Splash Shape representing all the ResultingShapes drawn, or null if the <see cref="PDFFragment.ConversionQualities.Failed"/> quality has arisen.</returns>
    /// <seealso cref="ISplashProcessor.Splashify(PDFFragment)"/>
    public (PDFFragment.ConversionQualities Quality, Shape Shape) Splashify(PDFFragment fragment)
    {
      ResultingShapes.Clear();
      ResultingQuality = PDFFragment.ConversionQualities.OK;

      try
      {
        StartExecuteFragment(fragment);
        fragment.ExecuteOn(this);
        EndExecuteFragment();
        if (ResultingShapes.Count == 0)
          LimitQuality(PDFFragment.ConversionQualities.Null);
        if (ResultingQuality == PDFFragment.ConversionQualities.Failed)
          return (PDFFragment.ConversionQualities.Failed, null);
        else if (ResultingShapes.Count > 1)
        {
          var grp = new Group(ResultingShapes);
          return (ResultingQuality, grp);
        }
        else
          return (ResultingQuality, ResultingShapes.FirstOrDefault());
      }
      catch (NotSupportedException)
      {
        return (PDFFragment.ConversionQualities.Failed, null);
      }
      catch (Exception x) when (!Globals.Root.IsDebug)
      {
        PlatformUtilities.LogSubError(x);
        return (PDFFragment.ConversionQualities.Failed, null);
      }
    }

    /// <summary>
    /// Initialise the processor for extracting and Splashifying a fragment of a PDF page. Your overrides should
    /// initialise the processor State and Resources, called before the fragment is executed.
    /// </summary>
    /// <param name="fragment">The fragment whose extraction will begin.</param>
    public virtual void StartExecuteFragment(PDFFragment fragment)
    {
      m_SourceFragment = fragment;
      StateStack.Clear();
      CurrentState = fragment.InitialState.Clone();
      CommandState = fragment.InitialCommandState;
      TextMatrix = fragment.TextMatrix?.Clone();
      TextLineMatrix = fragment.TextLineMatrix?.Clone();
      Resources = fragment.Resources;
      ResetPath();
    }

    /// <summary>
    /// Imposes the requested maximum on the quality of the resulting conversion.
    /// </summary>
    /// <param name="maxQuality">A maximum quality to impose.</param>
    public void LimitQuality(PDFFragment.ConversionQualities maxQuality)
    {
      if (maxQuality < ResultingQuality)
        ResultingQuality = maxQuality;
    }

    /// <summary>
    /// Determines whether a scaling of the <see cref="GraphicsState.CTM"/> local transformation substantially
    /// distorts as distinct from scales equally in x and y. This analysis is provided for the sake of scaling images, 
    /// stencil patterns and smooth shadings. Calls <see cref="LimitQuality(PDFFragment.ConversionQualities)"/>
    /// to acknowldge a loss of quality if distortion is sufficient.
    /// </summary>
    /// <returns>The average of the two scaling factors if they are close enough to equal.
    /// Otherwise their geometric mean.</returns>
    protected float GetScaleFactor()
    {
      float SX = Math.Abs(CurrentState.CTM.Elements[0]), SY = Math.Abs(CurrentState.CTM.Elements[3]);
      float ratio = SX > SY ? SX / SY : SY / SX;
      if (ratio < 1.1f)
        return (SX + SY) / 2;
      else if (ratio > 2)
        LimitQuality(PDFFragment.ConversionQualities.InvisibleOnly);
      else
        LimitQuality(PDFFragment.ConversionQualities.Imperfect);
      return (float)Math.Sqrt(SX * SY);
    }


    #region Throw-outs

    protected override Processor CreateSubProcessor(Processor outerPage, Matrix requestedMatrix, IGraphicsStreamContainer form) => throw new InvalidOperationException();

    protected override Processor CreateIndependentProcessor(Processor outerPage, Matrix requestedMatrix, IGraphicsStreamContainer form, Color background)
      => throw new InvalidOperationException();

    protected override void RenderTransparencyGroupResult(RectangleF graphicsOutputBounds, object result) 
      => throw new InvalidOperationException();

    protected override void RenderTransparencyGroupInitialBackground(TransparencyGroup form, Processor sub) 
      => throw new InvalidOperationException();

    protected override void PostProcessSoftMask(object image, SMask mask) => throw new InvalidOperationException();

    protected override void RenderImage(ImageObject image, Bitmap img) => throw new InvalidOperationException();

    protected override void RenderStencilImage(ImageObject stream, Bitmap img, Color outputColour) => throw new InvalidOperationException();

    protected override object FinaliseOutput() => throw new InvalidOperationException();

    protected override void PaintPath(GraphicsPath path, bool fill, bool stroke) { }

    protected override void ShowString(string text) => throw new InvalidOperationException();

    protected override void EnsureSoftMaskPrepared() => LimitQuality(PDFFragment.ConversionQualities.Failed);

    #endregion
  }
}
