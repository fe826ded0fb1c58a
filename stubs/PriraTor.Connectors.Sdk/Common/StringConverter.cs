// Stand-in for the PriraTor host SDK: conversions of field text to typed values.

using System;
using System.Globalization;
using System.Linq;

namespace PriraTor.Connectors.Sdk.Common
{
    public static class StringConverter
    {
        private static readonly string[] IsoDateFormats = { "yyyy-MM-dd", "yyyy-MM-ddTHH:mm:ss", "yyyy-MM-ddTHH:mm:ss.FFFFFFF", "yyyy-MM-dd HH:mm:ss" };

        /// <summary>
        /// Yes/No, True/False, Y/N or 1/0 (any case); blank text is false.
        /// </summary>
        public static bool ConvertToBoolean(this string text)
        {
            if (string.IsNullOrWhiteSpace(text))
            {
                return false;
            }

            switch (text.Trim().ToUpperInvariant())
            {
                case "YES":
                case "TRUE":
                case "Y":
                case "1":
                    return true;
                case "NO":
                case "FALSE":
                case "N":
                case "0":
                    return false;
                default:
                    throw NotValid(text, "boolean");
            }
        }

        /// <summary>
        /// A number in the invariant culture ("1234.5", "-1,234.50").
        /// </summary>
        public static decimal ConvertToDecimal(this string text)
        {
            decimal value;
            if (text == null || !decimal.TryParse(text.Trim(), NumberStyles.Number, CultureInfo.InvariantCulture, out value))
            {
                throw NotValid(text, "decimal");
            }

            return value;
        }

        /// <summary>
        /// An amount, ignoring a currency symbol, spaces and thousands separators ("$1,234.50", "€ 12").
        /// </summary>
        public static decimal ConvertToCurrency(this string text)
        {
            decimal value;
            var digits = text == null ? null : new string(text.Where(i => !char.IsWhiteSpace(i) && i != ',' && char.GetUnicodeCategory(i) != UnicodeCategory.CurrencySymbol).ToArray());
            if (digits == null || !decimal.TryParse(digits, NumberStyles.Number, CultureInfo.InvariantCulture, out value))
            {
                throw NotValid(text, "currency");
            }

            return value;
        }

        /// <summary>
        /// An ISO date (yyyy-MM-dd), else a date in the invariant culture, else in the current culture.
        /// </summary>
        public static DateTime ConvertToDate(this string text)
        {
            DateTime value;
            var trimmed = text == null ? null : text.Trim();
            if (trimmed == null ||
                (!DateTime.TryParseExact(trimmed, IsoDateFormats, CultureInfo.InvariantCulture, DateTimeStyles.None, out value) &&
                 !DateTime.TryParse(trimmed, CultureInfo.InvariantCulture, DateTimeStyles.None, out value) &&
                 !DateTime.TryParse(trimmed, CultureInfo.CurrentCulture, DateTimeStyles.None, out value)))
            {
                throw NotValid(text, "date");
            }

            return value;
        }

        /// <summary>
        /// A GUID with or without braces.
        /// </summary>
        public static Guid ConvertToGuid(this string text)
        {
            Guid value;
            if (text == null || !Guid.TryParse(text.Trim(), out value))
            {
                throw NotValid(text, "GUID");
            }

            return value;
        }

        /// <summary>
        /// The integer in the text, or the default value when it holds none.
        /// </summary>
        public static int ForceConvertToInteger(this string text, int default_value)
        {
            int value;
            if (text == null || !int.TryParse(text.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out value))
            {
                return default_value;
            }

            return value;
        }

        private static FormatException NotValid(string text, string type_name)
        {
            return new FormatException("'" + text + "' is not a valid " + type_name + " value");
        }
    }
}
