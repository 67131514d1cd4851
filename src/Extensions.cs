/*
 * Extension methods on framework types used throughout the program (the geometry ones are in GeometryExtensions).
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace Splash
{
    public static class Extensions
    {
        public static bool IsEmpty(this Guid guid) => guid == Guid.Empty;

        /// <summary>The whole area of the image, in pixels</summary>
        public static Rectangle Bounds(this Image image) => new Rectangle(0, 0, image.Width, image.Height);

        /// <summary>Ratio of the larger to the smaller magnitude of the two values; always at least 1 (1 when they are equal)</summary>
        public static float PositiveRatio(this float a, float b)
        {
            a = Math.Abs(a);
            b = Math.Abs(b);
            if (a == b)
                return 1;
            return a > b ? a / b : b / a;
        }

        /// <summary>The text with each occurrence of any of the characters replaced by replacement</summary>
        public static string ReplaceCharacters(this string text, char[] characters, char replacement)
        {
            char[] result = text.ToCharArray();
            for (int index = 0; index < result.Length; index++)
            {
                if (Array.IndexOf(characters, result[index]) >= 0)
                    result[index] = replacement;
            }
            return new string(result);
        }

        /// <summary>The value stored for the key, or the default (null) if there is none</summary>
        public static TValue TryGetValueEx<TKey, TValue>(this Dictionary<TKey, TValue> dictionary, TKey key)
        {
            dictionary.TryGetValue(key, out TValue value);
            return value;
        }

        /// <summary>A new list holding the same items</summary>
        public static List<T> Clone<T>(this List<T> list) => new List<T>(list);

        public static void SetBounds(this Control control, Rectangle bounds)
        {
            control.SetBounds(bounds.X, bounds.Y, bounds.Width, bounds.Height);
        }

    }
}
