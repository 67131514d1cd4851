/*
 * Evaluates an exponential interpolation function. The constructor reads the two endpoint arrays
 * and the exponent, fills in defaults and fixes the output count. DoCalculate raises the first
 * input to the exponent and blends between the endpoints for each output.
 */
using System;
using System.Linq;

namespace Splash.PDF
{
    /// <summary>
    /// A Type 2 function
    /// </summary>
    public sealed class ExponentialInterpolationFunction : PDFFunction
    {
        readonly float[] LowResult;
        readonly float[] HighResult;
        readonly float N;

        public ExponentialInterpolationFunction(PDFDictionary dictionary, Reader source) : base(dictionary, null, source)
        {
            // Without C0, the low endpoint becomes an array of zeros whose length is the input
            // count.
            if (this.ContainsKey("C0"))
                this.LowResult = this.GetArray("C0").Select((v)=> v.ReadNumber()).ToArray();
            else
                this.LowResult = new float[this.InputDimensions];

            // An unset output count is taken from the C0 length, which the C1 default and the
            // length check below rely on.
            if (OutputDimensions == 0)
                OutputDimensions = LowResult.Length;

            if (this.ContainsKey("C1"))
                this.HighResult = this.GetArray("C1").Select((v) => v.ReadNumber()).ToArray();
            else
                this.HighResult = Enumerable.Repeat<float>(1.0f, OutputDimensions).ToArray();

            N = this.GetFloat("N");
            if (LowResult.Length != OutputDimensions || HighResult.Length != OutputDimensions)
                throw new Exception("PDF interpolation function: C0 or C1 is wrong length");
        }

        protected override float[] DoCalculate(float[] inputs)
        {
            float x = inputs[0];
            if (N != 1)
                x = (float) Math.Pow(x, N);

            var outputs = new float[OutputDimensions];
            for (int i = 0; i < OutputDimensions; ++i)
            {
                // Only inputs[0] is read. For example, C0 0, C1 10, N 2 and input 0.5 give x 0.25
                // and output 2.5.
                outputs[i] = LowResult[i] + x * (HighResult[i] - LowResult[i]);
            }
            return outputs;
        }
    }
}
