/*
 * Holds one diagnosis code with its title and the time it was recorded, and orders these records
 * when they are sorted.
 */
using System;

namespace eDoctor.Common.MobileExport
{
    public class PatientICD10Export : IComparable
    {
        public String Title { get; set; }
        public String Code { get; set; }
        public DateTime dtPrescribed { get; set; }

        public PatientICD10Export(String strTitle, String strCode, DateTime dtPrescribed)
        {
            Title = strTitle;
            Code = strCode;
            this.dtPrescribed = dtPrescribed;
        }

        /// <summary>
        /// Sorts newest first, since a later dtPrescribed compares as smaller. Equal times fall
        /// back to comparing titles, and a null argument compares as smaller.
        /// </summary>
        public int CompareTo(object obj)
        {
            if (obj == null) { return 1; }

            PatientICD10Export otherPatient = obj as PatientICD10Export;
            if (otherPatient != null)
            {
                if (dtPrescribed.Ticks == otherPatient.dtPrescribed.Ticks) return String.Compare(Title, otherPatient.Title);
                return (dtPrescribed.Ticks <= otherPatient.dtPrescribed.Ticks) ? 1 : -1;
            }
            else
                throw new ArgumentException("Object is not a PatientICD10Export");
        }
    }
}
