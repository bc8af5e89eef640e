using System;
using System.Collections.Generic;
using System.Linq;

namespace PelbeTro.Utilities.Helpers
{
	public static class StringHelper
	{
		#region IndexNotOf

		/// <summary>
		/// Returns the index of the first char not found in charset, or s.Length when every char is
		/// in it, so an empty s gives 0.
		/// </summary>
		public static int IndexNotOf(string s, string charset)
		{
			for (int i = 0; i < s.Length; i++)
				if (charset.IndexOf(s[i]) == -1)
					return i;
			return s.Length;
		}

		#endregion
		#region ParseDouble

		/// <summary>
		/// Parses a string into a double
		/// </summary>
		/// <param name="s">The string with the double to parse</param>
		/// <param name="stopIndex">Index where the parsing stopped</param>
		/// <returns>The parsed double, this can also be double.NaN</returns>
		/// <remarks>This method differs from double.Parse(..) in that
		/// it doubles can be parsed from a string containing anything
		/// and will allow localized digitseparators(',' or '.')</remarks>
		public static double ParseDouble(string s, out int stopIndex)
		{
			string dblStr = "";
			stopIndex = 0;

			// Skip leading spaces
			while (stopIndex < s.Length &&
				s[stopIndex] == ' ')
				stopIndex++;

			if (stopIndex == s.Length)
			{
				if (dblStr.Length != 0)
					return double.Parse(dblStr);
				else
					return 0;
			}

			if ((s[stopIndex] == '-' || s[stopIndex] == '+') &&
				(IsDigitAt(s, stopIndex + 1) ||
				(stopIndex + 1 < s.Length &&
				(s[stopIndex + 1] == '.' || s[stopIndex + 1] == ',') &&
				IsDigitAt(s, stopIndex + 2))))
				dblStr += s[stopIndex++];

			if (stopIndex == s.Length)
			{
				if (dblStr.Length != 0)
					return double.Parse(dblStr);
				else
					return 0;
			}

			while (stopIndex < s.Length &&
				(s[stopIndex] >= '0' &&
				s[stopIndex] <= '9'))
			{
				dblStr += s[stopIndex++];
			}

			// Reached with stopIndex 0 only when s starts with no space, sign or digit. It returns
			// 0 and leaves stopIndex at 0.
			if (stopIndex == 0)
				// No digit string found.
				return 0;

			// if there is more, then there might be decimals, or a exponential part,
			// else we are done.
			if (stopIndex == s.Length)
			{
				if (dblStr.Length != 0)
					return double.Parse(dblStr);
				else
					return 0;
			}

			if (s[stopIndex] == '.' || s[stopIndex] == ',')
			{
				stopIndex++;
				// A '.' or ',' is swapped for the current culture's decimal separator, because
				// double.Parse reads the current culture. For example, "3,5" and "3.5" both give
				// 3.5.
				dblStr += System.Globalization.NumberFormatInfo.CurrentInfo.NumberDecimalSeparator;
				while (stopIndex < s.Length &&
					(s[stopIndex] >= '0' &&
					s[stopIndex] <= '9'))
				{
					dblStr += s[stopIndex++];
				}
			}

			if (stopIndex == s.Length)
			{
				if (dblStr.Length != 0)
					return double.Parse(dblStr);
				else
					return 0;
			}

			if ((s[stopIndex] == 'e' || s[stopIndex] == 'E') &&
				(IsDigitAt(s, stopIndex + 1) ||
				(stopIndex + 1 < s.Length &&
				(s[stopIndex + 1] == '-' || s[stopIndex + 1] == '+') &&
				IsDigitAt(s, stopIndex + 2))))
			{
				dblStr += s[stopIndex++];
				if (s[stopIndex] == '-' || s[stopIndex] == '+')
					dblStr += s[stopIndex++];

				if (stopIndex == s.Length)
				{
					if (dblStr.Length != 0)
						return double.Parse(dblStr);
					else
						return 0;
				}

				while (stopIndex < s.Length &&
					s[stopIndex] >= '0' &&
					s[stopIndex] <= '9')
				{
					dblStr += s[stopIndex++];
				}
			}

			// Trailing spaces are consumed so stopIndex lands on the next token. For example, "1.5
			// 2" leaves stopIndex at 4, pointing at '2'.
			while (stopIndex < s.Length && s[stopIndex] == ' ')
				stopIndex++;

			if (dblStr.Length != 0)
				return double.Parse(dblStr);
			else
				return 0;
		}

		private static bool IsDigitAt(string s, int index)
		{
			return index < s.Length && s[index] >= '0' && s[index] <= '9';
		}

		/// <summary>
		/// Same parse, with the stop position thrown away.
		/// </summary>
		public static double ParseDouble(string s)
		{
			int stopIndex;
			return ParseDouble(s, out stopIndex);
		}

		#endregion
		#region Split

		/// <summary>
		/// Empty pieces are dropped, so "a,,b" split on "," gives ["a","b"], and an empty s gives
		/// an empty array.
		/// </summary>
		public static string[] Split(string s, string separator)
		{
			List<string> dest = new List<string>();
			int pos = s.IndexOf(separator);
			while (pos >= 0)
			{
				if (pos > 0)
					dest.Add(s.Substring(0, pos));
				if (pos + separator.Length < s.Length)
					s = s.Substring(pos + separator.Length, s.Length - (pos + separator.Length));
				else
					s = "";
				pos = s.IndexOf(separator);
			}
			if (s.Length > 0)
				dest.Add(s);
			return dest.ToArray();
		}

		#endregion

		#region ReverseString

		public static string ReverseString(string inStr)
		{
			string outStr = string.Empty;
			for (int i = inStr.Length - 1; i >= 0; i--)
				outStr = outStr + inStr[i];
			return outStr;
		}

		#endregion
	}
}
