/*
 * Draws an isometric grid as lines or dots, in one of two orientations set by the paper type:
 * vertical columns or horizontal rows, spaced X·sin60° apart. CheckProperties makes Y equal X, so
 * drawing and snapping share one spacing. Alternate rows or columns are shifted by half X, so
 * snapped points land on drawn dots and line crossings. The orientation flag is saved after the
 * base fields and checked in IdenticalTo.
 */
using System;
using System.Linq;
using System.Drawing;

namespace Splash
{
  public class IsometricPaper : Paper
  {
    /// <summary>
    /// Row or column spacing as a fraction of X: sin 60° ≈ 0.866, so X = 10 gives 8.66.
    /// </summary>
    static readonly float XRatio = (float) Math.Sin(Math.PI / 3.0);
    /// <summary>
    /// tan 30° ≈ 0.577 is the rise of a diagonal grid line per unit across.
    /// </summary>
    static readonly float Slope = (float)Math.Tan(Math.PI / 6.0);
    bool m_Horizontal;

    public IsometricPaper(Papers type) : base(type)
    {
      // Only IsometricH gives the horizontal layout; Load may overwrite this for files from
      // version 92 on.
      m_Horizontal = (type == Papers.IsometricH);
    }
    protected override void CheckProperties()
    { // Called from constructor. DO NOT override any other properties here, as they will not
      // have been initialised by then, and may crash.
      if (X < 1.0f)
        X = DefaultSpacing;
      // The vertical branch of SnapPoint2 snaps with Y, so it relies on Y matching X here.
      Y = X;

      if (GridColour.IsEmpty)
        GridColour = DEFAULTGRIDCOLOUR;
      // Make sure dots are opaque
      if (m_Dotted && GridColour.A < 255)
        GridColour = Color.FromArgb(255, GridColour);
    }
    public override PointF SnapPoint2(PointF pt)
    {
      if (m_Horizontal)
      {
        float alignedY = X * XRatio;
        // find horizontal line closest to y
        int line = Convert.ToInt32(pt.Y / alignedY);
        float pos1 = line * alignedY;

        float xoff = 0.0f;
        // The C# remainder keeps the dividend's sign, so this holds only for negative odd rows,
        // and rows are drawn downward at negative y. Example: X = 10, pt = (12, -9): line = -1, y
        // = -8.66, xoff = 5, x = round(0.7)·10 + 5 = 15.
        if (-line % 2 == 1)
          xoff = 0.5f * X;
        // Pos1 is our exact y
        // Now do x
        float x = pt.X - xoff;

        // Convert.ToInt32 rounds a halfway value to the even integer.
        x = Convert.ToInt32(x / X) * X;
        x = x + xoff;
        return new PointF(x, pos1);
      }
      else
      {

        // Get Y height of 1 grid cell
        float alignedX = X * XRatio;
        // find VERTICAL grid line closest to pt.X
        int line = Convert.ToInt32(pt.X / alignedX);
        float pos1 = line * alignedX;

        // Two cases
        float yoff = 0.0f;
        // Columns lie at positive x, and odd columns carry their dots shifted by half X in y, as
        // DrawInternal draws them.
        if (line % 2 == 1)
          yoff = 0.5f * X;
        // Pos1 is our exact x
        // Now do y
        float y = pt.Y - yoff;

        y = Convert.ToInt32(y / Y) * Y;
        y = y + yoff;;

        return new PointF(pos1, y);
      }
    }

    #region Draw

    protected override void DrawInternal(Canvas gr, Page page, float zoom)
    {
      if (m_Horizontal)
      {
        DrawHorizontal(gr, page, zoom);
        return;
      }

      // Draw vertical lines first
      float x = 0.0f, y = 0.0f, width2 = m_PenMajor.Width;
      while (x < page.Size.Width)
      {
        if (m_Dotted)
        {
          float dotY = -y;
          while (dotY < page.Size.Height + y)
          {
            // Each dot is a stroke one pen width long.
            gr.DrawLine(x, -dotY, x, -dotY - width2, m_PenMajor);
            dotY += X;
          }
          // y alternates between 0 and X/2, so every other column's dots start half a cell lower.
          y = X / 2 - y;
        }
        else
          gr.DrawLine(x, y, x, -page.Size.Height - y, m_PenMajor);
        x += X * XRatio;

      }
      // The dots already mark every node, so no diagonals are drawn.
      if (m_Dotted)
        return;

      // Now diagonal lines
      float slope = page.Size.Width * Slope;
      // Starting a whole number of cells above the top keeps every line on the nodes while still
      // covering the page. Example: width 200, X = 10: slope ≈ 115.5, so the start is -120.
      x = -(float)Math.Ceiling(slope / X) * X; // establish a starting point outside (and including) top left
      while (x < page.Size.Height + slope)
      {
        // A descending line that starts below the bottom edge never enters the page.
        if (x < page.Size.Height)
          gr.DrawLine(0, -x, page.Size.Width, -x - slope, m_PenMajor);
        gr.DrawLine(0, -x, page.Size.Width, -x + slope, m_PenMajor);
        x += X;
      }
    }
    private void DrawHorizontal(Canvas gr, Page page, float zoom)
    {
      // Draw horizontal lines first
      float y = 0.0f, x = 0.0f, width2 = m_PenMajor.Width;
      while (y > -page.Size.Height)
      {
        if (m_Dotted)
        {
          float dotX = x;
          while (dotX < page.Size.Width + x)
          {
            gr.DrawLine(dotX, y, dotX - width2, y, m_PenMajor);
            dotX += X;
          }
          // x alternates between 0 and X/2, which shifts every other row's dots by half a cell.
          x = X / 2 - x;
        }
        else
          gr.DrawLine(x, y, page.Size.Width + x, y, m_PenMajor);
        y -= X * XRatio;

      }
      if (m_Dotted)
        return;

      // Now diagonal lines
      float slope = page.Size.Height * Slope;
      y = -(float)Math.Ceiling(slope / X) * X; // establish a starting point outside (and including) top left
      while (y < page.Size.Width + slope)
      {
        if (y < page.Size.Width)
          gr.DrawLine(y, 0, y + slope, -page.Size.Height, m_PenMajor);
        gr.DrawLine(y, 0, y - slope, -page.Size.Height, m_PenMajor);
        y += X;
      }
    }

    #endregion Draw

    public override Byte TypeByte => 232;
    public override float[] GetRelevantAngles(bool first90)
    { // Returns the first two grid angles if first90, otherwise all six
      if (first90)
      {
        if (!m_Horizontal)
          return new float[] { (float)(Math.PI / 6.0), (float)(Math.PI / 2.0) };
        else
          return new float[] { 0, (float)(Math.PI / 3.0) };
      }
      else
      {
        float[] res = new float[6];
        for (int i = 0; i <= 5; i++)
          res[i] = i * (float)Math.PI / 3.0f + (m_Horizontal ? 0 : (float)(Math.PI / 6.0));
        return res;
      }
    }
    public override void Load(DataReader reader)
    {
      base.Load(reader);
      // Older files lack the flag, so the value the constructor took from the type stands.
      if (reader.Version >= 92)
        m_Horizontal = reader.ReadBoolean();
    }
    public override void Save(DataWriter writer)
    {
      base.Save(writer);
      // Written after the base fields, in the order Load reads them.
      if (writer.Version >= 92)
        ((System.IO.BinaryWriter)writer).Write(m_Horizontal);
    }
    public override bool IdenticalTo(Datum other, bool checkStyles = true)
    {
      // other must be an IsometricPaper, or this cast throws.
      IsometricPaper ip = (IsometricPaper)other;
      if (m_Horizontal != ip.m_Horizontal) return false;
      return base.IdenticalTo(other, checkStyles);
    }
  }
}
