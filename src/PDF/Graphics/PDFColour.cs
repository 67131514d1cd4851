using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace Splash.PDF.Graphics
{
    /// <summary>
    /// Describes a colour - this can be an external ICC value (even a plain RGB) or based on a colour space provided by the PDf file
    /// </summary>
    public class PDFColour
    {
        public readonly ColourSpace ColourSpace;
        public readonly Color OutputColour;
        public readonly float[] OriginalValues;

        protected PDFColour(ColourSpace space)
        {
            this.ColourSpace = space;
        }

        public PDFColour(ColourSpace space, float[] values, Color output)
        {
            this.ColourSpace = space;
            this.OutputColour = output;
            this.OriginalValues = values;
        }

        public virtual Brush CreateBrush(float alpha, float preScale = 1)
        {
            return new SolidBrush(Color.FromArgb((int)(alpha * 255f), OutputColour));
        }

        public virtual Pen CreatePen(float width, float alpha = 1f)
        {
            return new Pen(Color.FromArgb((int)(alpha * 255f), OutputColour), width);
        }

        public virtual Matrix ExtraMatrix => null;
        public virtual Matrix InverseExtraMatrix => null;

        public override string ToString()
        {
            return OutputColour.ToString();
        }

        public virtual IEnumerable<Color> GetRelevantColours()
        {
            yield return OutputColour;
        }
    }
}
