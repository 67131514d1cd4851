/*
 * Splits a one-input domain into intervals at Bounds. It remaps the input into the chosen
 * interval's Encode range and passes it to that interval's subfunction.
 */
using System;
using System.Linq;

namespace Splash.PDF
{
    /// <summary>
    /// A Type 3 function
    /// </summary>
    public sealed class StitchingFunction : PDFFunction
    {
        readonly float[] Bounds;
        readonly float[] Encode;

        PDFFunction[] Functions;

        public StitchingFunction(PDFDictionary dictionary, Reader source) : base(dictionary, null, source)
        {
            Bounds = this.GetArray("Bounds").Select((v) => v.ReadNumber()).ToArray();
            Encode = this.GetArray("Encode").Select((v) => v.ReadNumber()).ToArray();

            if (this.Domain.Length != 1)
                throw new Exception("PDF: Stitching function must have 2-element Domain");
            if (Encode.Length < (Bounds.Length + 1) * 2)
                throw new Exception("PDF: Stitching function Encode is wrong length");
        }

        protected override float[] DoCalculate(float[] inputs)
        {
            if (Functions == null)
            {
                // Subfunctions are resolved with Actualise on the first call and cached, so a list
                // that is too short throws only then.
                var functions = this.GetArray("Functions").Select((f)=> (PDFFunction)f.Actualise()).ToArray();
                if (functions.Length < Bounds.Length + 1)
                    throw new Exception("PDF: Stitching function has too few Functions");
                Functions = functions;
            }

            float x = inputs[0];

            int i = 0;
            // Stops at the first bound not below x, so a value equal to a bound goes to the lower
            // interval. For example, Bounds [0.3, 0.7] and x 0.5 give i 1, the interval 0.3 to
            // 0.7, and Encode[2] and Encode[3].
            for (; i < Bounds.Length && x > Bounds[i]; ++i)
                ;

            float start = (i == 0) ? Domain[0].Start : Bounds[i - 1];
            float end = (i >= Bounds.Length) ? Domain[0].End : Bounds[i];

            float y = PDFFunction.Interpolate(x, start, end, Encode[i * 2], Encode[i * 2 + 1]);

            return Functions[i].Calculate(new float[] { y });
        }
    }
}
