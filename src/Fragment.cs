namespace Splash {
  using System;
  using System.Drawing;
  using System.Linq;

  public class Fragment {
    public String Text;
    public RectangleF Bounds;
    public Int32 Index;
    /// <summary>
    /// The start is relevant if we have truncated the fragment and we need to hit test within the fragment.
    /// </summary>
    public Int32 StartOffset;
    public Boolean HardBreak;
    public Boolean Truncated;

    public virtual float CharacterOffsetWithin(Int32 characterOffset, Shape shape) {
      if (characterOffset < 0) {
        characterOffset = 0;
      }

      if (characterOffset > Text.Length) {
        characterOffset = Text.Length;
      }

      var result = Canvas.MeasurementInstance.MeasureTextExact(Text, shape.Text.FragmentFont(this, -1f),
        Shape.TextEngine.BIGRECTANGLE, GraphicsUtilities.StringFormatFindCharacter, characterOffset, false);
      return result.Right;
    }

    /// <summary>Reference line is a path from one point to another that denotes the horizontal line analogous to the bottom
    /// of an English block character. The path has two points.</summary>
    public virtual (PointF, PointF) ReferenceLine { get { return (Bounds.Location, Geometry.TopRight(Bounds)); } }

    /// <summary>Caret line height is the height of the cursor when the cursor is at the fragment</summary>
    public virtual float CaretLineHeight { get { return Bounds.Height; } }

    public virtual int GetMinVersionToWrite() {
      return 0;
    }
  }
}
