using System;

namespace eDoctor.Entities
{
    /// <summary>
    /// One row of the visit search results.
    /// </summary>
    public class VisitSummary
    {
        public string visitNum { get; set; }
        public string Surname { get; set; }
        public string Name { get; set; }
        public string AMKA { get; set; }
        public DateTime? StartDate { get; set; }
        public DateTime? EndDate { get; set; }
        public string SocialInsuranceName { get; set; }
        /// <summary>
        /// Whether the visit counts in the doctor's quota of visits without charge.
        /// </summary>
        public bool inQuota { get; set; }
        public string Status { get; set; }
    }

    /// <summary>
    /// One row of the prescription search results, or of another doctor's prescription history
    /// (which gives only the number and the date).
    /// </summary>
    public class PrescriptionSummary
    {
        public string prescriptionNum { get; set; }
        public string Surname { get; set; }
        public string Name { get; set; }
        public string AMKA { get; set; }
        public DateTime? PublicationDate { get; set; }
        public string SocialInsuranceName { get; set; }
        public string Status { get; set; }
        public bool CanBeEdited { get; set; }
    }

    /// <summary>
    /// One row of the referral search results, or of another doctor's referral history (which
    /// gives only the number and the date).
    /// </summary>
    public class ReferralSummary
    {
        public string referralNum { get; set; }
        public string examsCategory { get; set; }
        public string Surname { get; set; }
        public string Name { get; set; }
        public string AMKA { get; set; }
        public DateTime? PublicationDate { get; set; }
        public string SocialInsuranceName { get; set; }
        public string Status { get; set; }
    }
}
