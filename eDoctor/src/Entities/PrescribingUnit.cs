using System;
using System.Globalization;

namespace eDoctor.Entities
{
    /// <summary>
    /// A unit (practice, health centre, hospital) in which the doctor prescribes, as the
    /// e-prescription service lists it; the service's values are kept as text. Units sort by name.
    /// </summary>
    public class PrescribingUnit : IComparable<PrescribingUnit>
    {
        public string id { get; set; }
        public string healthCareUnitId { get; set; }
        public string name { get; set; }
        public string publicHealthProvider { get; set; }
        public string description { get; set; }
        public string startDate { get; set; }
        public string expiryDate { get; set; }
        public string canPrescribeUninsured { get; set; }
        public string validateException { get; set; }
        public string IsMilitary { get; set; }
        public string IsEmergency { get; set; }

        /// <summary>
        /// Active today: started on or before today and not expired before today; a missing date
        /// leaves that side open.
        /// </summary>
        public bool IsActive()
        {
            DateTime today = DateTime.Today;
            DateTime date;
            if (TryParseDate(startDate, out date) && date.Date > today)
                return false;
            if (TryParseDate(expiryDate, out date) && date.Date < today)
                return false;
            return true;
        }

        /// <summary>
        /// The unit as the e-prescription site names it in its list of units: the health-care
        /// unit's name and the unit's description; empty when the unit has no name.
        /// </summary>
        public string getHtmlSiteEquivalentText()
        {
            if (string.IsNullOrEmpty(name))
                return "";
            return string.IsNullOrEmpty(description) ? name : name + " - " + description;
        }

        public int CompareTo(PrescribingUnit other)
        {
            if (other == null)
                return 1;
            int byName = string.Compare(name, other.name, StringComparison.CurrentCulture);
            return byName != 0 ? byName : string.Compare(id, other.id, StringComparison.Ordinal);
        }

        private static bool TryParseDate(string text, out DateTime date)
        {
            return DateTime.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.None, out date);
        }
    }
}
