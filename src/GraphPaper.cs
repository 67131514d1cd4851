/*
 * Square graph paper: fills in spacing, multiple and colour defaults, builds minor and major pens
 * for dotted or ruled drawing, and copies GraphMultiple along with the base settings.
 */
using System;
using System.Linq;
using System.Drawing;

namespace Splash
{
  public class GraphPaper : Paper
  {
    public GraphPaper() : base(Papers.Graph)
    {
    }
    protected override void CheckProperties()
    { // Called from constructor. DO NOT override any other properties here, as they will not
      // have been initialised by then, and may crash.
      if (Y < 1.0f)
        Y = DefaultSpacing;
      // An unset X takes Y, which gives square cells.
      if (X < 1.0f)
        X = Y;
      if (GraphMultiple <= 1)
        GraphMultiple = 5;
      if (GridColour.IsEmpty)
        GridColour = DEFAULTGRIDCOLOUR;
    }

    protected override void PreparePens(Canvas gr, float zoom)
    {
      // Treats DotSize as pixels at the canvas DpiX, converts it to millimetres and divides by the
      // square root of zoom. Example: 2·25.4/96/√4 ≈ 0.26.
      float width = DotSize * 25.4f / gr.DpiX / (float)Math.Sqrt(zoom);
      if (m_Dotted)
      {
        m_PenMinor = gr.CreateStroke(GridColour, width);
        m_PenMajor = gr.CreateStroke(GridColour, 0.2f);
      }

      else
      {
        // Ruled minor lines use the grid colour at alpha 100 and half the major width.
        m_PenMinor = gr.CreateStroke(Color.FromArgb(100, GridColour), 0.2f);
        m_PenMajor = gr.CreateStroke(GridColour, 0.4f);
      }
    }
    public override Byte TypeByte => 233;
    public override void CopyFrom(Datum other, CopyDepth depth, Mapping mapID)
    {
      base.CopyFrom(other, depth, mapID);
      Paper p = (Paper)other;
      GraphMultiple = p.GraphMultiple;
    }
  }
}
