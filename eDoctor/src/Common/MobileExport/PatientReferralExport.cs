/*
 * Holds one exported referral: barcode, the date read from that barcode, status and exam category.
 * Its dtLastUpdated starts at MinValue until PatientDataExport stamps it.
 */
using System;

namespace eDoctor.Common.MobileExport
{
    public class PatientReferralExport : IComparable
    {
        public DateTime dtLastUpdated { get; set; }
        public String Barcode { get; set; }
        public DateTime dtPrescribed { get; set; }
        public String Status { get; set; }
        public String ExamCategory { get; set; }

        public PatientReferralExport(String Barcode, DateTime dtPrescribed, String status, string examCategory)
        {
            this.dtPrescribed = dtPrescribed;
            this.Barcode = Barcode;
            Status = status;
            ExamCategory = examCategory;
            dtLastUpdated = DateTime.MinValue;
        }

        /// <summary>
        /// Orders referrals newest first by dtPrescribed, the order getReferralsOfLastDates picks
        /// dates in; a null argument compares as smaller.
        /// </summary>
        public int CompareTo(object obj)
        {
            if (obj == null) { return 1; }

            PatientReferralExport otherPatient = obj as PatientReferralExport;
            if (otherPatient != null)
            {
                return (dtPrescribed.Ticks <= otherPatient.dtPrescribed.Ticks) ? 1 : -1;
            }
            else
                throw new ArgumentException("Object is not a PatientReferralExport");
        }
    }
}
