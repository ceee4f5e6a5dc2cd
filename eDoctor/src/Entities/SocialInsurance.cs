using System;

namespace eDoctor.Entities
{
    /// <summary>
    /// One active insurance of a patient: the fund, the kind of membership and what the fund
    /// allows the doctor to prescribe.
    /// </summary>
    public class SocialInsurance
    {
        public string ID { get; set; }
        public string Name { get; set; }
        public string ShortName { get; set; }
        /// <summary>
        /// Key of the parent fund; "" when the fund has no parent.
        /// </summary>
        public string ParentSocialInsuranceID { get; set; }
        public string DirectTypeID { get; set; }
        public string DirectType { get; set; }
        /// <summary>
        /// The patient's registration number with the fund.
        /// </summary>
        public string AM { get; set; }
        public DateTime? ExpiryDate { get; set; }
        public bool Eopyyy { get; set; }
        public bool NoInn { get; set; }
        public bool NoInnLimitedIncluded { get; set; }
        public bool NoInnMandatory { get; set; }
        public bool CanPrescribeExams { get; set; }
        public bool CanPrescribeConsumable { get; set; }
        public bool spcFilterCheckQuantity { get; set; }
        public string PatientInfoMsg { get; set; }
        public bool RetailPriceDispense { get; set; }
        public bool EkasEnabled { get; set; }
        public bool IsN4368 { get; set; }
        public string ParticipationPercentLov { get; set; }
        public bool TreatmentProtocolCompliance { get; set; }
        public bool RetiredEnabled { get; set; }
        public bool IsMilitary { get; set; }
        public bool TwoMonthEnabled { get; set; }

        /// <summary>
        /// Sets ExpiryDate from the service's text; a text that is not a date leaves it null.
        /// </summary>
        public void setExpiryDate(string expiryDate)
        {
            ExpiryDate = ServiceDate.Parse(expiryDate);
        }
    }
}
