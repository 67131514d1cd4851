using System;
using System.Drawing;

namespace Splash
{
    /// <summary>
    /// A position within the text of a shape: a character offset within one fragment.  Used (as a value) for the caret, and for
    /// the ends of the selection; the Purpose says which.  Location (data coordinates) and LineHeight give where the caret is drawn
    /// </summary>
    public struct TextLocation
    {
        /// <summary>What a location is used for (it is stored in the matching static of Shape)</summary>
        public enum Purposes
        {
            Other,
            Caret,
            /// <summary>The end of the selection away from the caret</summary>
            Selection,
            /// <summary>The start of the selected range</summary>
            SelectionRange0,
            /// <summary>The end of the selected range</summary>
            SelectionRange1
        }

        public Fragment Fragment;
        public int FragmentIndex;
        public int CharacterOffset;
        public Purposes Purpose;
        /// <summary>The top of the caret at this location (data coordinates)</summary>
        public PointF Location;
        public float LineHeight;
        public Shape Shape;

        public TextLocation(Fragment fragment, int characterOffset, Shape shape)
        {
            Purpose = Purposes.Other;
            Location = PointF.Empty;
            LineHeight = 0;
            Fragment = fragment;
            FragmentIndex = fragment?.Index ?? 0;
            CharacterOffset = characterOffset;
            Shape = shape;
            CalculateCoordinates();
        }

        /// <summary>The offset is limited to the length of the fragment's text (so that a large number means the end)</summary>
        public TextLocation(int fragmentIndex, int characterOffset, Shape shape)
            : this(shape.Text[fragmentIndex], Math.Min(characterOffset, shape.Text[fragmentIndex].Text?.Length ?? 0), shape)
        { }

        /// <summary>The text engine of the shape</summary>
        public Shape.TextEngine Text => Shape?.Text;

        public bool IsValid => Shape != null && Fragment != null;

        /// <summary>The offset within all of the text of the shape</summary>
        public int CharacterTotal => (Fragment?.StartOffset ?? 0) + CharacterOffset;

        /// <summary>A copy of this location with the given purpose</summary>
        public TextLocation SetPurpose(Purposes purpose)
        {
            TextLocation copy = this;
            copy.Purpose = purpose;
            return copy;
        }

        /// <summary>Sets Location and LineHeight from the position of the fragment (which must have been formatted)</summary>
        public void CalculateCoordinates()
        {
            if (!IsValid || Text == null)
                return;
            float x = Fragment.Bounds.X + Text.CharacterX(Fragment, CharacterOffset);
            LineHeight = Fragment.CaretLineHeight;
            Location = Shape.TextToPage(new PointF(x, Fragment.Bounds.Y));
        }

        public override bool Equals(object obj)
        {
            return obj is TextLocation other && other.Shape == Shape && other.Fragment == Fragment && other.CharacterOffset == CharacterOffset;
        }

        public override int GetHashCode() => (Fragment?.GetHashCode() ?? 0) ^ CharacterOffset;

        public override string ToString() => Purpose + ": fragment " + FragmentIndex + " offset " + CharacterOffset;
    }
}
