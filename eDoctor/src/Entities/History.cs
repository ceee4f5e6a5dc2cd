using System;

namespace eDoctor.Entities
{
    /// <summary>
    /// One medicine of a past prescription of the patient.
    /// </summary>
    public class HistoryMedicine
    {
        public string PrescriptionNum { get; set; }
        public string Status { get; set; }
        public DateTime PublicationDate { get; set; }
        public string Description { get; set; }
        public string Quantity { get; set; }
        public string QuantityLeft { get; set; }
        public string Doctor { get; set; }
        public string DoctorAMKA { get; set; }
    }

    /// <summary>
    /// One past referral of the patient. ExecutionDate stays null while it is not executed.
    /// </summary>
    public class HistoryReferral
    {
        public string ReferralNum { get; set; }
        public DateTime PublicationDate { get; set; }
        public DateTime? ExecutionDate { get; set; }
        public string ExamsCategory { get; set; }
        public string Notes { get; set; }
        public string SocialInsuranceName { get; set; }
        public string Status { get; set; }
        public string Doctor { get; set; }
        public string DoctorAMKA { get; set; }
        public string PatientAMKA { get; set; }
        public string PatientName { get; set; }
        public string PatientSurname { get; set; }
    }
}
