using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;
using eDoctor.Model;

namespace eDoctor.Common.Controls
{
    /// <summary>
    /// What a search tab asks for: a date range, and optionally a patient's AMKA and an insurer.
    /// The tab sends the range and the AMKA to the service and keeps, of the results, those of the
    /// chosen insurer.
    /// </summary>
    public class SearchQuery
    {
        public DateTime? FromDate { get; set; }
        public DateTime? ToDate { get; set; }
        public string AMKA { get; set; }
        public MDSocialInsurance Insurer { get; set; }

        /// <summary>
        /// Why the search cannot run (one line per reason), or null when it can.
        /// </summary>
        public string Validate()
        {
            string errors = "";
            if (!FromDate.HasValue || !ToDate.HasValue)
                errors += "Παρακαλώ επιλέξτε Ημερ/νια από και Ημερ/νια έως.\n";
            else if (FromDate.Value.Date > ToDate.Value.Date)
                errors += "Πρέπει να δώσετε Ημερ/νια από <= Ημερ/νια έως.\n";
            if (!string.IsNullOrWhiteSpace(AMKA) && !Regex.IsMatch(AMKA.Trim(), "^[0-9]{11}$"))
                errors += "Ο ΑΜΚΑ πρέπει να έχει 11 ψηφία.\n";
            return errors == "" ? null : errors;
        }

        /// <summary>
        /// The range (yyyy-MM-dd, both days included) and the AMKA, when one is given, as the
        /// arguments of the service's search.
        /// </summary>
        public void AddTo(Dictionary<string, object> data)
        {
            data["fromDate"] = FromDate.Value.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
            data["toDate"] = ToDate.Value.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
            if (!string.IsNullOrWhiteSpace(AMKA))
                data["amka"] = AMKA.Trim();
        }

        /// <summary>
        /// Whether the day of a date lies in the range, both days included.
        /// </summary>
        public bool IsInRange(DateTime date)
        {
            return date.Date >= FromDate.Value.Date && date.Date <= ToDate.Value.Date;
        }

        /// <summary>
        /// Whether a result of this patient and insurer (by short name or name, as the result
        /// names it) is kept: the AMKA, when given, must be the patient's; the insurer, when one is
        /// chosen, the result's.
        /// </summary>
        public bool Admits(string amka, string insurer)
        {
            if (!string.IsNullOrWhiteSpace(AMKA) && amka != AMKA.Trim())
                return false;
            return Insurer == null || insurer == Insurer.ShortName || insurer == Insurer.Name;
        }
    }
}
