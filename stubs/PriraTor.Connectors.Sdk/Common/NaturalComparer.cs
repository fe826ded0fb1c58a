// Stand-in for the PriraTor host SDK: orders names with numbers naturally ("Line Item 2" before "Line Item 10").

using System;
using System.Collections.Generic;

namespace PriraTor.Connectors.Sdk.Common
{
    /// <summary>
    /// Splits both strings into alternating digit and non-digit runs. Digit runs compare by value
    /// after leading zeros are dropped, so "Item 2" comes before "Item 10", and null sorts first.
    /// </summary>
    public class NaturalComparer : IComparer<string>
    {
        /// <summary>
        /// Compares runs of digits as numbers and the text between them ignoring case.
        /// </summary>
        public int Compare(string x, string y)
        {
            if (x == null || y == null)
            {
                return x == null ? (y == null ? 0 : -1) : 1;
            }

            var x_index = 0;
            var y_index = 0;
            while (x_index < x.Length && y_index < y.Length)
            {
                var x_run = ReadRun(x, ref x_index);
                var y_run = ReadRun(y, ref y_index);
                var result = (char.IsDigit(x_run[0]) && char.IsDigit(y_run[0])) ? CompareNumbers(x_run, y_run) : string.Compare(x_run, y_run, StringComparison.OrdinalIgnoreCase);
                if (result != 0)
                {
                    return result;
                }
            }

            var length_result = (x.Length - x_index).CompareTo(y.Length - y_index);
            return length_result != 0 ? length_result : string.CompareOrdinal(x, y);
        }

        private static string ReadRun(string text, ref int index)
        {
            var start = index;
            var is_digit = char.IsDigit(text[index]);
            while (index < text.Length && char.IsDigit(text[index]) == is_digit)
            {
                index++;
            }

            return text.Substring(start, index - start);
        }

        private static int CompareNumbers(string x, string y)
        {
            var x_digits = x.TrimStart('0');
            var y_digits = y.TrimStart('0');
            var result = x_digits.Length.CompareTo(y_digits.Length);
            return result != 0 ? result : string.CompareOrdinal(x_digits, y_digits);
        }
    }
}
