// Stand-in for RomanNumerals.Convert (the RomanNumerals library): whole numbers written as Roman numerals.
using System;
using System.Text;

namespace RomanNumerals {
	public static class Convert {
		private static readonly int[] VALUES = { 1000, 900, 500, 400, 100, 90, 50, 40, 10, 9, 5, 4, 1 };
		private static readonly string[] NUMERALS = { "M", "CM", "D", "CD", "C", "XC", "L", "XL", "X", "IX", "V", "IV", "I" };

		/// <summary>
		/// Writes the number in upper case Roman numerals, e.g. 1994 as MCMXCIV; thousands past 3999 are further Ms.
		/// </summary>
		public static string ToRomanNumerals(int number) {
			if (number < 1) {
				throw new ArgumentOutOfRangeException(nameof(number), "Roman numerals have no zero or negative numbers");
			}
			var result = new StringBuilder();
			for (int index = 0; index < VALUES.Length; index++) {
				while (number >= VALUES[index]) {
					result.Append(NUMERALS[index]);
					number -= VALUES[index];
				}
			}
			return result.ToString();
		}
	}
}
