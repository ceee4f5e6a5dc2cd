// Stand-in for the national e-prescription service and the tax authority's invoice service
// (myDATA): reading the dates the documents and queries carry.
using System;
using System.Globalization;

namespace EPrescriptionService
{
    public static class Util
    {
        private static readonly string[] Formats = { "yyyyMMddHHmmss", "yyyyMMdd", "yyyy-MM-dd HH:mm:ss", "yyyy-MM-ddTHH:mm:ss", "yyyy-MM-dd" };

        /// <summary>A date in one of the forms the program uses; null for anything else.</summary>
        public static DateTime? ParseDate(string value)
        {
            DateTime date;
            if (value != null && DateTime.TryParseExact(value.Trim(), Formats, CultureInfo.InvariantCulture, DateTimeStyles.None, out date))
                return date;
            return null;
        }
    }
}
