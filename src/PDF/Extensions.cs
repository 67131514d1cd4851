/*
 * Static helpers that classify characters by PDF and PostScript lexical rules, turn hex digits
 * into values, copy lists and clamp values into a range. They share no state; PositiveRatio
 * forwards to the program-wide Splash.Extensions.
 */
using System;
using System.Collections.Generic;

namespace Splash.PDF
{
    /// <summary>
    /// Character classes of PDF and PostScript syntax, and limiting of values
    /// </summary>
    public static class Extensions
    {
        /// <summary>
        /// White space in PDF: NUL, tab, line feed, form feed, carriage return and space
        /// </summary>
        public static bool IsWhiteSpace(this char c)
        {
            // Only these six characters count as white space; other Unicode spaces do not.
            return c == ' ' || c == '\n' || c == '\r' || c == '\t' || c == '\f' || c == '\0';
        }

        public static bool IsEOL(this char c)
        {
            return c == '\n' || c == '\r';
        }

        public static bool IsDelimiter(this char c)
        {
            switch (c)
            {
                case '(':
                case ')':
                case '<':
                case '>':
                case '[':
                case ']':
                case '{':
                case '}':
                // '/' starts a name and '%' a comment, so both end a preceding token.
                case '/':
                case '%':
                    return true;
                default:
                    return false;
            }
        }

        public static bool IsDigit(this char c)
        {
            // Only ASCII digits qualify, unlike char.IsDigit.
            return c >= '0' && c <= '9';
        }

        public static bool IsHexDigit(this char c)
        {
            return c.IsDigit() || (c >= 'a' && c <= 'f') || (c >= 'A' && c <= 'F');
        }

        public static int HexValue(this char c)
        {
            // For example 'b' gives 11 and 'F' gives 15.
            if (c.IsDigit())
                return c - '0';
            if (c >= 'a' && c <= 'f')
                return c - 'a' + 10;
            if (c >= 'A' && c <= 'F')
                return c - 'A' + 10;
            // Any other character throws, so callers test IsHexDigit first.
            throw new FormatException("Not a hexadecimal digit: " + c);
        }

        public static List<T> Clone<T>(this List<T> list)
        {
            // Shallow copy: reference-type items are shared with the original list.
            return new List<T>(list);
        }

        public static float PositiveRatio(this float a, float b) => Splash.Extensions.PositiveRatio(a, b);

        /// <summary>
        /// The value, brought within [minimum, maximum]
        /// </summary>
        public static T LimitTo<T>(this T value, T minimum, T maximum) where T : IComparable<T>
        {
            // The minimum is tested first, so if minimum exceeds maximum a low value returns
            // minimum; 12.LimitTo(0, 10) gives 10.
            if (value.CompareTo(minimum) < 0)
                return minimum;
            if (value.CompareTo(maximum) > 0)
                return maximum;
            return value;
        }
    }
}
