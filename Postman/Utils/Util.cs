using System;
using System.Globalization;

namespace Postman.Utils
{
    /// <summary>
    /// Rules on the documents of the service that more than one screen applies.
    /// </summary>
    public static class Util
    {
        /// <summary>
        /// Days after its start within which a prescription or a referral may still be edited.
        /// </summary>
        public const int EditableDays = 15;

        /// <summary>
        /// Reads an HL7 date ("yyyyMMdd", or "yyyyMMddHHmmss" with the time); null when the text is
        /// not a date (empty, or one of the marker values).
        /// </summary>
        public static DateTime? ParseHL7Date(string value)
        {
            DateTime date;
            if (value != null && value.Length >= 14 && DateTime.TryParseExact(value.Substring(0, 14), "yyyyMMddHHmmss", CultureInfo.InvariantCulture, DateTimeStyles.None, out date))
                return date;
            if (value != null && value.Length >= 8 && DateTime.TryParseExact(value.Substring(0, 8), "yyyyMMdd", CultureInfo.InvariantCulture, DateTimeStyles.None, out date))
                return date;
            return null;
        }

        /// <summary>
        /// Whether the doctor may still edit a prescription: it is prescribed (or provisionally
        /// prescribed), it is not one of a series of repeated prescriptions, and it started, or its
        /// visit started when the start is not known, no more than EditableDays days ago.
        /// </summary>
        public static bool PrescHasEpexergasiaButton(string strStartDate, string strStatusLabel, string strRepetitionId, string strVisitStartDateTime)
        {
            if (strStatusLabel != "ΣΥΝΤΑΓΟΓΡΑΦΗΜΕΝΗ" && strStatusLabel != "ΠΡΟΣΩΡΙΝΑ ΣΥΝΤΑΓΟΓΡΑΦΗΜΕΝΗ")
                return false;
            int repetitionId;
            if (int.TryParse(strRepetitionId, out repetitionId) && repetitionId > 1)
                return false;
            DateTime? startDate = ParseHL7Date(strStartDate) ?? ParseHL7Date(strVisitStartDateTime);
            return startDate.HasValue && startDate.Value.Date.AddDays(EditableDays) >= DateTime.Today;
        }

        /// <summary>
        /// Whether the doctor may still edit a referral: it is prescribed (or provisionally
        /// prescribed) and it started no more than EditableDays days ago.
        /// </summary>
        public static bool RefHasEpexergasiaButton(string strStartDateTime, string strStatusLabel)
        {
            if (strStatusLabel != "ΣΥΝΤΑΓΟΓΡΑΦΗΜΕΝΟ" && strStatusLabel != "ΠΡΟΣΩΡΙΝΑ ΣΥΝΤΑΓΟΓΡΑΦΗΜΕΝΟ")
                return false;
            DateTime? startDate = ParseHL7Date(strStartDateTime);
            return startDate.HasValue && startDate.Value.Date.AddDays(EditableDays) >= DateTime.Today;
        }
    }
}
