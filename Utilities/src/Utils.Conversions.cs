using System;
using System.ComponentModel;
using System.Globalization;
using System.Linq;

namespace Utilities
{
    /// <summary>
    /// Conversions of the texts that the web services and the sync files carry. A text that does
    /// not convert gives the type's default (0, false) or, for the nullable forms, null.
    /// </summary>
    public static partial class Utils
    {
        public static int ConvertStringToInt(string value)
        {
            int result;
            return int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out result) ? result : 0;
        }

        public static int? ConvertStringToNullableInt(string value)
        {
            int result;
            return int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out result) ? result : (int?)null;
        }

        public static long? ConvertStringToNullableLong(string value)
        {
            long result;
            return long.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out result) ? result : (long?)null;
        }

        /// <summary>
        /// "true" in any casing, or "1", is true.
        /// </summary>
        public static bool ConvertStringToBoolean(string value)
        {
            return ConvertStringToNullableBoolean(value) ?? false;
        }

        /// <summary>
        /// "true"/"false" in any casing, or "1"/"0"; anything else is null.
        /// </summary>
        public static bool? ConvertStringToNullableBoolean(string value)
        {
            bool result;
            if (value == null)
                return null;
            if (bool.TryParse(value.Trim(), out result))
                return result;
            if (value.Trim() == "1")
                return true;
            if (value.Trim() == "0")
                return false;
            return null;
        }

        /// <summary>
        /// The number read in the culture's format, e.g. "12,50" in el-GR.
        /// </summary>
        public static decimal convertStringToDecimal(string value, CultureInfo culture)
        {
            return ConvertStringToNullableDecimal(value, culture) ?? 0;
        }

        public static decimal? ConvertStringToNullableDecimal(string value, CultureInfo culture)
        {
            decimal result;
            return decimal.TryParse(value, NumberStyles.Number, culture, out result) ? result : (decimal?)null;
        }

        /// <summary>
        /// The date in exactly this format, or null.
        /// </summary>
        public static DateTime? ConvertStringToDate(string value, string format)
        {
            DateTime result;
            return DateTime.TryParseExact(value, format, CultureInfo.InvariantCulture, DateTimeStyles.None, out result) ? result : (DateTime?)null;
        }

        /// <summary>
        /// A whole number, with an optional sign and surrounding blanks: "12" is, "1.5", "" and
        /// null are not.
        /// </summary>
        public static bool IsNumeric(string value)
        {
            decimal result;
            return decimal.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out result);
        }

        /// <summary>
        /// At least one character, each of them 0-9.
        /// </summary>
        public static bool IsDigitsOnly(string value)
        {
            return !string.IsNullOrEmpty(value) && value.All(c => c >= '0' && c <= '9');
        }

        /// <summary>
        /// The text before the last occurrence of find, e.g. "123/7" with "/" gives "123"; the
        /// whole text when find does not occur.
        /// </summary>
        public static string RemoveFromLastOccurrence(this string source, string find)
        {
            int place = source.LastIndexOf(find, StringComparison.Ordinal);
            return place < 0 ? source : source.Substring(0, place);
        }

        /// <summary>
        /// Replaces only the last occurrence of find; the text comes back unchanged when find does
        /// not occur.
        /// </summary>
        public static string ReplaceLastOccurrence(string source, string find, string replace)
        {
            int place = source.LastIndexOf(find, StringComparison.Ordinal);
            return place < 0 ? source : source.Remove(place, find.Length).Insert(place, replace);
        }

        /// <summary>
        /// The Description attribute of the enum member, or "" when it has none.
        /// </summary>
        public static string GetEnumDescription(Enum value)
        {
            DescriptionAttribute attr = value.GetType().GetField(value.ToString())?
                .GetCustomAttributes(typeof(DescriptionAttribute), false)
                .OfType<DescriptionAttribute>().FirstOrDefault();
            return attr == null ? "" : attr.Description;
        }

        /// <summary>
        /// The interval to sync with the e-prescription service before statistics of the months
        /// from..to are printed: the statistics count the executions in those months, and the
        /// longest repeat prescription (six months) is issued up to six months before its last
        /// execution, so the sync starts six months before the first day of from's month. It ends
        /// with to, but not after today.
        /// </summary>
        public static void GetSyncIntervalForStatistics(DateTime from, DateTime to, out DateTime syncFrom, out DateTime syncTo)
        {
            syncFrom = new DateTime(from.Year, from.Month, 1).AddMonths(-6);
            syncTo = to.Date > DateTime.Today ? DateTime.Today : to.Date;
        }
    }
}
