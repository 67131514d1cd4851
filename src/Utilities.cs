/*
 * Small general helpers: reading a whole number from the start of some text, file size and write time, swapping two
 * values or two list entries, and the letter numbering (A..Z, AA..ZZ, ...) used for page labels.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace Splash
{
    public static class Utilities
    {
        /// <summary>Whole number at the start of the text (after any spaces and sign); 0 if there is none</summary>
        public static int IntVal(string text)
        {
            if (text == null)
                return 0;
            text = text.Trim();
            int length = 0;
            if (length < text.Length && (text[0] == '-' || text[0] == '+'))
                length++;
            while (length < text.Length && text[length] >= '0' && text[length] <= '9')
                length++;
            int.TryParse(text.Substring(0, length), out int result);
            return result;
        }

        /// <summary>Size of the file in bytes</summary>
        public static long FileSize(string file)
        {
            return new FileInfo(file).Length;
        }

        /// <summary>Local time at which the file was last written</summary>
        public static DateTime FileWriteTime(string file)
        {
            return File.GetLastWriteTime(file);
        }

        public static void Swap<T>(ref T a, ref T b)
        {
            T temp = a;
            a = b;
            b = temp;
        }

        /// <summary>Swaps two entries within the list</summary>
        public static void SwapList<T>(IList<T> list, int index1, int index2)
        {
            T temp = list[index1];
            list[index1] = list[index2];
            list[index2] = temp;
        }

        /// <summary>Letter numbering: 1-26 are A-Z, 27-52 AA-ZZ, 53-78 AAA-ZZZ and so on; empty for numbers below 1</summary>
        public static string GetAANumber(int number)
        {
            if (number < 1)
                return "";
            return new string((char)('A' + (number - 1) % 26), (number - 1) / 26 + 1);
        }

    }
}
