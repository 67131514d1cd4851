/*
 * Holds a fixed array of elements and converts it into numbers, booleans, a rectangle or a matrix.
 * Each conversion goes through the element's own ReadNumber or Actualise, so an ObjectReference
 * inside the array is resolved as it is read. The contents are copied into an array once, at
 * construction, and the array is never resized.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;

namespace Splash.PDF
{
    /// <summary>
    /// An array of elements, [ ... ] in PDF or { ... } for a PostScript procedure
    /// </summary>
    public class PDFArray : Element, IEnumerable<Element>
    {
        /// <summary>
        /// Public and writable slot by slot: the array cannot be resized, but its entries can be
        /// replaced.
        /// </summary>
        public readonly Element[] Contents;

        public PDFArray(IEnumerable<Element> contents)
        {
            Contents = contents.ToArray();
        }

        /// <summary>
        /// An array of the given length holding nulls
        /// </summary>
        public PDFArray(int capacity)
        {
            Contents = new Element[capacity];
            // Each slot gets a PDFNull object rather than a C# null, so every entry can be read
            // like any other element.
            for (int i = 0; i < capacity; i++)
                Contents[i] = new PDFNull();
        }

        public int Length => Contents.Length;

        public Element this[int index] => Contents[index];

        public float[] ToFloatArray()
        {
            return Contents.Select(e => e.ReadNumber()).ToArray();
        }

        public int[] ToIntArray()
        {
            // Truncates towards zero, so 2.7 gives 2 and -2.7 gives -2.
            return Contents.Select(e => (int)e.ReadNumber()).ToArray();
        }

        public bool[] ToBoolArray()
        {
            // An entry that does not actualise to a PDFBoolean throws an InvalidCastException.
            return Contents.Select(e => ((PDFBoolean)e.Actualise()).Content).ToArray();
        }

        /// <summary>
        /// The rectangle [x1 y1 x2 y2], taking any two opposite corners
        /// </summary>
        public RectangleF ToRectangle()
        {
            float[] values = ToFloatArray();
            if (values.Length != 4)
                throw new InvalidOperationException("PDF rectangle must have 4 numbers");
            // Corners are normalised, so [10 50 0 20] gives left 0, top 20, right 10, bottom 50,
            // and the width and height are never negative.
            return RectangleF.FromLTRB(Math.Min(values[0], values[2]), Math.Min(values[1], values[3]), Math.Max(values[0], values[2]), Math.Max(values[1], values[3]));
        }

        /// <summary>
        /// The matrix [a b c d e f]
        /// </summary>
        public Matrix ToMatrix()
        {
            float[] values = ToFloatArray();
            if (values.Length != 6)
                throw new InvalidOperationException("PDF matrix must have 6 numbers");
            return new Matrix(values[0], values[1], values[2], values[3], values[4], values[5]);
        }

        public IEnumerator<Element> GetEnumerator()
        {
            return ((IEnumerable<Element>)Contents).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return Contents.GetEnumerator();
        }

        public override string ToString()
        {
            return "[" + string.Join(" ", Contents.Select(e => e.ToString())) + "]";
        }
    }
}
