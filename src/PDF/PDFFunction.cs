/*
 * Base class for PDF function streams. CreateFunction picks the subclass from FunctionType, and
 * the constructor reads Domain and the optional Range as start/end pairs. Calculate checks the
 * input count, clamps inputs to Domain, calls the subclass's DoCalculate, then clamps outputs to
 * Range when one was given.
 */
using System;

namespace Splash.PDF
{
    public abstract class PDFFunction : PDFStream
    {
        /// <summary>
        /// The type of this function
        /// </summary>
        public readonly Types FunctionType;

        /// <summary>
        /// An array of input domain ranges, one per input variable
        /// </summary>
        public readonly Range[] Domain;

        /// <summary>
        /// An array of output domain ranges
        /// Outputs of subclasses' DoCalculate() method are limited to these ranges
        /// </summary>
        protected readonly Range[] OutputDomain;

        /// <summary>
        /// The number of output values provided by this function
        /// </summary>
        public int OutputDimensions { get; protected set; }

        /// <summary>
        /// A missing FunctionType reads as int.MinValue and, like any value not listed in Types,
        /// throws. Stitching and interpolation functions are built without the data bytes.
        /// </summary>
        public static PDFFunction CreateFunction(PDFDictionary dictionary, byte[] data, Reader source)
        {
            Types t = (Types)dictionary.GetInteger("FunctionType", int.MinValue);
            switch(t)
            {
                case Types.Sampled:
                    return new SampledFunction(dictionary, data, source);
                case Types.Postscript:
                    return new PostscriptFunction(dictionary, data, source);
                case Types.Stitching:
                    return new StitchingFunction(dictionary, source);
                case Types.Interpolation:
                    return new ExponentialInterpolationFunction(dictionary, source);
                default:
                    throw new Exception(" PDF: unknown function type: " + t.ToString());
            }

        }

        protected PDFFunction(PDFDictionary dictionary, byte[] data, Reader source) : base(dictionary, data, source)
        {
            this.FunctionType = (Types)GetInteger("FunctionType", int.MinValue);

            PDFArray array = (PDFArray)Contents["Domain"];
            // Values are paired, so [0 1 0 1] gives two inputs, and an odd trailing value is
            // ignored.
            this.Domain = new Range[array.Length / 2];
            for (int i = 0; i < this.Domain.Length; i++)
                Domain[i] = new Range
                {
                    Start = array.Contents[2 * i].ReadNumber(),
                    End = array.Contents[2 * i + 1].ReadNumber()
                };

            // Without Range, OutputDomain stays null and OutputDimensions is left for the subclass
            // to set.
            if (ContainsKey("Range"))
            {
                array = (PDFArray)Contents["Range"];
                this.OutputDomain = new Range[array.Length / 2];
                for (int i = 0; i < this.OutputDomain.Length; i++)
                    OutputDomain[i] = new Range
                    {
                        Start = array.Contents[2 * i].ReadNumber(),
                        End = array.Contents[2 * i + 1].ReadNumber()
                    };
                this.OutputDimensions = this.OutputDomain.Length;
            }
        }

        public int InputDimensions => this.Domain.Length;

        protected abstract float[] DoCalculate(float[] inputs);

        /// <summary>
        /// Clamping writes back into the caller's inputs array.
        /// </summary>
        public float[] Calculate(float[] inputs)
        {
            float[] f;

            if (inputs.Length != InputDimensions)
                throw new Exception("Wrong number of values into PDF function of type " + FunctionType.ToString());

            for (int i = 0; i < inputs.Length; i++)
                inputs[i] = Domain[i].Limit(inputs[i]);

            f = DoCalculate(inputs);

            if (OutputDomain != null)
            {
                for (int i = 0; i < f.Length; i++)
                    f[i] = OutputDomain[i].Limit(f[i]);
            }
            return f;
        }

        /// <summary>
        /// Linear remap, for example 0.5 from [0,1] to [10,20] gives 15. Equal sourceMin and
        /// sourceMax divide by zero, giving infinity or NaN.
        /// </summary>
        internal static float Interpolate(float value, float sourceMin, float sourceMax, float outMin, float outMax)
            => outMin + ((value - sourceMin)*(outMax - outMin)) / (sourceMax - sourceMin);

        public struct Range
        {
            public float Start;
            public float End;

            public Range(float start, float end)
            {
                Start = start;
                End = end;
            }

            /// <summary>
            /// Min is applied before Max, so if Start exceeds End the result is Start: with Start
            /// 1, End 0 and value 0.5, it gives 1.
            /// </summary>
            public float Limit(float value) => Math.Max(Math.Min(value, End), Start);
        }

        public enum Types
        {
            Sampled = 0,
            Interpolation = 2,
            Stitching = 3,
            Postscript = 4
        }
    }
}
