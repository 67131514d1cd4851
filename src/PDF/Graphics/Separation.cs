using System.Drawing;

namespace Splash.PDF.Graphics
{
    public abstract partial class ColourSpace
    {
        private sealed class Separation : ColourSpace
        {
            private string Name;
            private bool None;
            private ColourSpace Alternate;
            private PDFFunction Tint;
            public Separation(Element[] data)
            {
                // check to see if the number is correct
                Components = 1;
                if (data.Length != 3)
                    throw new System.Exception("Separation ColorSpace requires 3 parameters");

                // read these three items
                Name = data[0].ToString();
                None = Name == "None";
                Alternate = GetColourSpace(data[1]);
                Tint = (PDFFunction)data[2].Actualise();
            }

            protected override Color CalculateOutputColour(float[] values)
            {
                // return transparent if no markings
                if (None)
                    return Color.Transparent;

                // apply the Tint transformation
                float[] result = Tint.Calculate(values);

                // return the calculated brush colour in the alternate space
                return Alternate.CalculateOutputColour(result);
            }

            public override void CalculateImageColour(byte[] values, byte[] bgraOut)
            {
                if (None)
                {
                    bgraOut[0] = bgraOut[1] = bgraOut[2] = bgraOut[3] = 0;
                    return;
                }

                float[] actual = new float[values.Length];
                for (int i = 0; i < values.Length; i++)
                {
                    actual[i] = values[i] / 255F;
                }

                // apply the Tint transformation
                float[] result = Tint.Calculate(actual);

                // return the calculated brush colour in the alternate space
                Color actualResult = Alternate.CalculateOutputColour(result);
                bgraOut[0] = actualResult.B;
                bgraOut[1] = actualResult.G;
                bgraOut[2] = actualResult.R;
                bgraOut[3] = actualResult.A;
            }

            public override ColourSpace EffectiveColourSpace => Alternate;
        }
    }
}
