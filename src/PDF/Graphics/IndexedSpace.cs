/*
 * Maps a single index component through a colour lookup table to colours in a base space. The
 * constructor resolves the base space, limits the highest index and reads the table from a string,
 * a stream or neither, sizing it to at least (Max + 1) entries of base-component bytes. Both
 * conversions pick the entry's bytes and hand them to the base space, each reusing its own
 * per-instance buffer.
 */
using System;
using System.Drawing;

namespace Splash.PDF.Graphics
{
    public abstract partial class ColourSpace
    {
        internal class IndexedSpace : ColourSpace
        {
            private readonly ColourSpace Base;

            private readonly byte[] Data;

            private readonly int Base_Components;

            private readonly float[] Converted;

            private readonly byte[] IntLookup;
            private readonly byte Max;

            /// <summary>
            /// data holds the base space, the highest index and the table. The highest index is
            /// limited to 0–255, so Max fits a byte and at most 256 entries are used.
            /// </summary>
            public IndexedSpace(Element[] data)
            {
                // check to see if the number is correct
                Components = 1;
                Base = GetColourSpace(data[0]);
                Base_Components = Base.Components;

                // define the maximum index value
                Max = (byte)((PDFInteger)data[1].Actualise()).Content.LimitTo(0, 255);

                // read the Colour Lookup table and create an object to represent it
                Converted = new float[Base_Components];
                // Converted and IntLookup are reused on every call, so the arrays passed to the
                // base space are overwritten by the next lookup.
                IntLookup = new byte[Base_Components];
                if (data[2] is PDFString)
                {
                    // read the byte values of the string
                    Data = new byte[(Max + 1) * Base_Components];
                    var content = ((PDFString)data[2]).Content;
                    int available = Math.Min(Data.Length, content.Length);
                    // Each string character is cast to a byte. A string shorter than the table
                    // leaves the remaining entries zero, and extra characters are ignored.
                    for (int i = 0; i < available; i++)
                        Data[i] = (byte)content[i];
                }
                else if (data[2] is PDFStream)
                {
                    // read the bytes directly off the stream, padding a short table to cover every index
                    byte[] contents = ((PDFStream)data[2]).GetByteContents();
                    int required = (Max + 1) * Base_Components;
                    // Array.Resize pads a short stream with zero bytes; a longer stream is kept
                    // whole.
                    if (contents.Length < required)
                        Array.Resize(ref contents, required);
                    Data = contents;
                }
                else
                {
                    Data = new byte[(Max + 1) * Base_Components];
                    for (int i = 0; i < Data.Length; i++)
                    {
                        // Any other table form fills every byte with 128; the warning is
                        // suppressed during tests.
                        Data[i] = 128;
                    }

                    if (!Globals.Root.Tests)
                    {
                        Globals.NonFatalOperationalError("Indexed colour space has invalid 'output' field", true);
                    }
                }
            }

            /// <summary>
            /// The index is limited to 0..Max, truncated to int and multiplied by the entry width;
            /// for example, with an RGB base, index 2 reads bytes 6, 7 and 8.
            /// </summary>
            protected override Color CalculateOutputColour(float[] values)
            {
                // find the values
                int index = (int)values[0].LimitTo(0f, Max) * Base_Components;
                for (int i = 0; i < Base_Components; i++)
                {
                    // Table bytes are divided by 255 to give the base space components in 0–1.
                    Converted[i] = Data[index + i] / 255F;
                }

                // calculate the result
                return Base.CalculateOutputColour(Converted);
            }

            /// <summary>
            /// Image samples are already byte indices, so the table bytes go straight to the base
            /// space's image conversion without scaling.
            /// </summary>
            public override void CalculateImageColour(byte[] values, byte[] bgraOut)
            {
                // find the values
                int index = values[0].LimitTo((byte)0, Max) * Base_Components;
                for (int i = 0; i < Base_Components; i++)
                {
                    IntLookup[i] = Data[index + i];
                }

                // calculate the result
                Base.CalculateImageColour(IntLookup, bgraOut);
            }
        }
    }
}
