using System;
using System.Globalization;

namespace eDoctor.Entities
{
    /// <summary>
    /// Reads the dates of the service's replies, which come as "yyyy-MM-dd HH:mm:ss" (possibly
    /// followed by milliseconds and an offset), "yyyy-MM-dd", or in HL7 form ("yyyyMMddHHmmss",
    /// "yyyyMMdd"). Anything else, an empty text or null, gives null.
    /// </summary>
    internal static class ServiceDate
    {
        public static DateTime? Parse(string value)
        {
            DateTime date;
            if (value != null && value.Length >= 19 && DateTime.TryParseExact(value.Substring(0, 19), new[] { "yyyy-MM-dd HH:mm:ss", "yyyy-MM-ddTHH:mm:ss" }, CultureInfo.InvariantCulture, DateTimeStyles.None, out date))
                return date;
            if (value != null && value.Length >= 10 && DateTime.TryParseExact(value.Substring(0, 10), "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out date))
                return date;
            return Postman.Utils.Util.ParseHL7Date(value);
        }
    }
}
