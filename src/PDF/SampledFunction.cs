/*
 * Evaluates a sampled lookup table. The constructor reads sizes, sample width, Encode and Decode
 * (with defaults when absent) and checks that the sample stream is long enough. DoCalculate maps
 * inputs to table coordinates, clamps them, interpolates between neighbouring samples and applies
 * Decode. One input uses linear interpolation. Several inputs use a weighted average over every
 * corner of the surrounding cell, built by IterateDimensions from samples unpacked by
 * LookupSample.
 */
using System;
using System.Linq;

namespace Splash.PDF
{
    /// <summary>
    /// Type 0 function
    /// </summary>
    public class SampledFunction : PDFFunction
    {
        int[] Size;
        int BitsPerSample;

        long MaxSampleValue;

        float[] Encode;

        float[] Decode;

        byte[] Samples;

        public SampledFunction(PDFDictionary dictionary, byte[] data, Reader source) : base(dictionary, data, source)
        {
            Size = GetArray("Size").Select((v)=> (v as PDFInteger).Content).ToArray();

            // A missing BitsPerSample gives Int32.MinValue. The shift below then uses a count of
            // zero and yields 0, and the range check throws.
            BitsPerSample = GetInteger("BitsPerSample", Int32.MinValue);
            // This is the largest raw sample, for example 255 for 8 bits, and it is the top of the
            // raw range when decoding.
            MaxSampleValue = (1L << BitsPerSample) - 1;

            if (Size.Length < InputDimensions || Size.Any((s) => s < 1))
                throw new Exception("PDF sampled function: Size is invalid");
            if (BitsPerSample < 1 || BitsPerSample > 32)
                throw new Exception("PDF sampled function: BitsPerSample is invalid");

            // Any Order other than 1 only logs a non-fatal error, and evaluation stays linear.
            if (this.Contents.ContainsKey("Order") && this.Contents["Order"].ToString() != "1")
                Globals.NonFatalOperationalError("Sampled function: linear used instead of cubic", true);

            if (Contents.ContainsKey("Encode"))
                this.Encode = this.GetArray("Encode").Select((v) => v.ReadNumber()).ToArray();
            else
            {
                // The default Encode pair for each input is 0 and Size-1.
                this.Encode = new float[InputDimensions * 2];
                for (int i = 0; i < InputDimensions; ++i)
                {
                    this.Encode[2 * i] = 0;
                    this.Encode[2 * i + 1] = Size[i] - 1;
                }
            }
            if (Contents.ContainsKey("Decode"))
                this.Decode = this.GetArray("Decode").Select((v) => v.ReadNumber()).ToArray();
            else
            {
                // The default Decode pair for each output is that output domain's bounds.
                this.Decode = new float[OutputDimensions * 2];
                for (int i = 0; i < OutputDimensions; ++i)
                {
                    this.Decode[2 * i] = OutputDomain[i].Start;
                    this.Decode[2 * i + 1] = OutputDomain[i].End;
                }
            }
            Samples = this.GetByteContents();

            if (Encode.Length < InputDimensions * 2 || Decode.Length < OutputDimensions * 2)
                throw new Exception("PDF sampled function: Encode or Decode is wrong length");

            // The required bits are BitsPerSample × outputs × every Size. The loop stops once the
            // total passes int.MaxValue, so the long cannot overflow. For example, 8 bits, 3
            // outputs and Size [2,2] need 96 bits, which is 12 bytes.
            long requiredBits = (long)BitsPerSample * OutputDimensions;
            for (int i = 0; i < InputDimensions && requiredBits <= int.MaxValue; ++i)
                requiredBits *= Size[i];
            if (requiredBits > int.MaxValue || Samples == null || requiredBits > (long)Samples.Length * 8)
                throw new Exception("PDF sampled function: sample data is too short");
        }

        protected override float[] DoCalculate(float[] inputs)
        {
            // Use http://www.adobe.com/content/dam/Adobe/en/devnet/acrobat/pdfs/pdfreference1.6.pdf§3.9.1 to "tranlate" inputs (P.155)

            // Initial step is to encode the inputs using the formula at the top of p.156

            for (int i = 0; i < inputs.Length; ++i)
            {
                // The caller's inputs array is overwritten in place.
                inputs[i] = PDFFunction.Interpolate(inputs[i], Domain[i].Start, Domain[i].End, Encode[i * 2], Encode[i * 2 + 1]);
            }

            // Then clip the inputs to the permitted range of values (p.156 right-hand column)

            for (int i = 0; i < inputs.Length; ++i)
            {
                inputs[i] = Math.Max(Math.Min(inputs[i], Size[i] - 1), 0);
            }

            // now calculate the preceeding table indices

            int[] sampleIndex = new int[InputDimensions];
            float[] distance = new float[InputDimensions];
            for (int i = 0; i < InputDimensions; ++i)
            {
                sampleIndex[i] = (int)Math.Floor(inputs[i]);
                // The lower index is capped at Size-2 so the upper neighbour stays inside the
                // table. With Size 1 it becomes 0, and LookupSample clamps the neighbour back to
                // 0. For example, Size 5 and input 4 give index 3 and distance 1, so the top
                // sample gets all the weight.
                sampleIndex[i] = Math.Max(Math.Min(Size[i] - 2, sampleIndex[i]), 0);
                distance[i] = inputs[i] - sampleIndex[i];
            }

            // OK, now to run the iteration along the contributory samples

            float[] multipliedSampleTotal = new float[OutputDimensions];
            float totalMultipler = 0;

            if (InputDimensions > 1)
            {
                this.IterateDimensions(0, sampleIndex, distance, ref multipliedSampleTotal, ref totalMultipler);
                // The weighted sum is divided by the total weight collected across all corners.
                for (int i = 0; i < multipliedSampleTotal.Length; ++i)
                    multipliedSampleTotal[i] /= totalMultipler;
            }
            else // no need to use expensive n-sphere calculations in a single dimension; just linearly interpolate 
            {
                long[] left = this.LookupSample(sampleIndex);
                ++sampleIndex[0];
                long[] right = this.LookupSample(sampleIndex);
                // For example, left 100, right 200 and distance 0.25 give 125.
                for (int i = 0; i < multipliedSampleTotal.Length; ++i)
                    multipliedSampleTotal[i] = left[i] * (1 - distance[0]) + right[i] * distance[0];
            }

            // Apply decode parameters

            for (int i = 0; i < multipliedSampleTotal.Length; ++i)
            {
                // Each output is interpolated from the raw range 0 to MaxSampleValue using its
                // Decode pair.
                multipliedSampleTotal[i] = PDFFunction.Interpolate(multipliedSampleTotal[i], 0, MaxSampleValue, Decode[i * 2], Decode[i * 2 + 1]);
            }

            return multipliedSampleTotal;
        }

        /// <summary>
        /// Visits all 2^n cell corners depth-first. For each dimension it recurses at the lower
        /// index with the stored distance, then at the upper index with one minus it. Afterwards it
        /// restores both arrays.
        /// </summary>
        private void IterateDimensions(int dimension, int[] sampleIndex, float[] distance, ref float[] multipliedSampleTotal, ref float totalMultipler)
        {
            if (dimension < InputDimensions)
            {
                int savedIndex = sampleIndex[dimension];
                float savedDistance = distance[dimension];
                this.IterateDimensions(dimension + 1, sampleIndex, distance, ref multipliedSampleTotal, ref totalMultipler);
                ++sampleIndex[dimension];
                distance[dimension] = 1 - distance[dimension];
                this.IterateDimensions(dimension + 1, sampleIndex, distance, ref multipliedSampleTotal, ref totalMultipler);
                sampleIndex[dimension] = savedIndex;
                distance[dimension] = savedDistance;
            }
            else
            {
                long[] sample = LookupSample(sampleIndex);

                float multiplier = 1;
                for (int i = 0; i < distance.Length; ++i)
                    multiplier *= distance[i];
                // The weight is one minus the geometric mean of the corner's distances, so smaller
                // distances give larger weights, and a corner with any zero distance gets weight
                // 1. For example, distances 0.25 and 0.5 give a weight of about 0.646.
                multiplier = (float)Math.Pow(multiplier, 1.0f / InputDimensions);
                multiplier = 1 - multiplier;

                for (int i = 0; i < sample.Length; ++i)
                {
                    multipliedSampleTotal[i] += multiplier * sample[i];
                }
                totalMultipler += multiplier;
            }
        }

        private long[] LookupSample(int[] indices)
        {
            int sampleIndex = 0;
            // All outputs of one point sit together, and the first input varies fastest, so the
            // bit stride grows by each Size in turn. Out-of-range indices are clamped here, which
            // also changes the caller's array.
            int dimensionInticrement = BitsPerSample * OutputDimensions;
            for (int i = 0; i < InputDimensions; ++i)
            {
                if (indices[i] < 0)
                    indices[i] = 0;
                if (indices[i] >= Size[i])
                    indices[i] = Size[i] - 1;

                sampleIndex += indices[i] * dimensionInticrement;
                dimensionInticrement *= Size[i];
            }
            long[] result = new long[OutputDimensions];
            int mask = 255;

            if (BitsPerSample < 8)
                mask = mask >> (8 - BitsPerSample);

            for (int i = 0; i < result.Length; ++i, sampleIndex += BitsPerSample)
            {
                int byteOffset = sampleIndex / 8;
                int bitOffset = sampleIndex % 8;
                switch (BitsPerSample)
                {
                    case 8:
                        result[i] = Samples[byteOffset];
                        continue;
                    case 16:
                        result[i] = (Samples[byteOffset] << 8) + Samples[byteOffset + 1];
                        continue;
                    case 32:
                        // The 8, 16 and 32-bit cases read big-endian. Offsets are always multiples
                        // of the width, so they fall on byte boundaries.
                        result[i] = ((long)Samples[byteOffset] << 3 * 8) + (Samples[byteOffset + 1] << 2 * 8) + (Samples[byteOffset + 2] << 8) + Samples[byteOffset + 3];
                        continue;
                    default: // bit manipulation
                        long value = 0;
                        for (int b = 0; b < BitsPerSample; ++b)
                        {
                            int bit = sampleIndex + b;
                            // Other widths are read one bit at a time, most significant bit first.
                            // For example, 4 bits at bit offset 12 are the low four bits of byte
                            // 1.
                            value = (value << 1) | (long)((Samples[bit >> 3] >> (7 - (bit & 7))) & 1);
                        }
                        result[i] = value;
                        break;
                }
            }

            return result;
        }
    }
}
