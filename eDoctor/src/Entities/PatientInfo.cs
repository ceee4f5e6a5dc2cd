using eDoctor.Model;
using System;
using System.Collections.Generic;
using DoctorApi = Model.DoctorApi.GeneratedClassFromXSD;

namespace eDoctor.Entities
{
    /// <summary>
    /// A patient as the service describes them, with their active insurances and the one chosen
    /// for the current visit.
    /// </summary>
    public class PatientInfo
    {
        public string AMKA { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public DateTime? BirthDate { get; set; }
        public DoctorApi.SearchGenders.ListItem Sex { get; set; }
        public string Telephone { get; set; }
        public string Email { get; set; }
        public string Address { get; set; }
        public string City { get; set; }
        public string PostalCode { get; set; }
        public string County { get; set; }
        public DoctorApi.SearchCountries.PageItem Country { get; set; }
        public string GreekCitizen { get; set; }
        public bool ShowInfo { get; set; }
        public string Info { get; set; }
        public string message { get; set; }
        public bool euPpa { get; set; }
        public string euInsurance { get; set; }
        /// <summary>
        /// The id of the EU patient's insurance fund.
        /// </summary>
        public string euSocialInsurance { get; set; }
        public string euRegistryNo { get; set; }
        public DateTime? euCardStartDate { get; set; }
        public DateTime? euCardExpiration { get; set; }
        public bool? ekasLoss { get; set; }
        public string ekaaInfoMessageEN { get; set; }
        public string ekaaInfoMessageGR { get; set; }
        public DateTime? LastPrescriptionDate { get; set; }
        public DateTime? MyLastVisitDate { get; set; }
        public string IsRetired { get; set; }
        /// <summary>
        /// The patient's consent to prescriptions (Pre) and referrals (Ref) without paper; null
        /// while not known.
        /// </summary>
        public bool? ConsentForNoPaperPre { get; set; }
        public bool? ConsentForNoPaperRef { get; set; }
        public List<PatientPartExceptions> PatientPartException { get; set; }
        public List<SocialInsurance> SocialInsurances { get; set; }
        public SocialInsurance CurrentSocialInsurance { get; set; }

        public PatientInfo()
        {
            PatientPartException = new List<PatientPartExceptions>();
            SocialInsurances = new List<SocialInsurance>();
        }

        public void setBirthDate(string birthDate) { BirthDate = ServiceDate.Parse(birthDate); }
        public void seteuCardStartDate(string startDate) { euCardStartDate = ServiceDate.Parse(startDate); }
        public void seteuCardExpiration(string expiration) { euCardExpiration = ServiceDate.Parse(expiration); }
        public void setLastPrescriptionDate(string date) { LastPrescriptionDate = ServiceDate.Parse(date); }
        public void setMyLastVisitDate(string date) { MyLastVisitDate = ServiceDate.Parse(date); }

        /// <summary>
        /// Whether the patient is one the medicine's SPC filter admits: of the filter's sex, when
        /// it names one, and of an age within its bounds, when it sets them. An age bound cannot
        /// be met without a birth date.
        /// </summary>
        public bool ValidateAgainstSPCFilter(MDMedicineSPCFilter filter)
        {
            if (filter.MDSexID != null && (Sex == null || Sex.id != filter.MDSexID.ToString()))
                return false;
            if (filter.AgeFrom == null && filter.AgeTo == null)
                return true;
            if (BirthDate == null)
                return false;
            DateTime today = DateTime.Today;
            int age = today.Year - BirthDate.Value.Year;
            if (BirthDate.Value.Date > today.AddYears(-age))
                age--;
            return (filter.AgeFrom == null || age >= filter.AgeFrom) && (filter.AgeTo == null || age <= filter.AgeTo);
        }
    }

    /// <summary>
    /// A period in which the patient is exempt from paying a part of prescriptions (presc) or of
    /// referrals (expre).
    /// </summary>
    public class PatientPartExceptions
    {
        public string id { get; set; }
        public string presc { get; set; }
        public string expre { get; set; }
        public string exceptionReason { get; set; }
        public string effectiveFrom { get; set; }
        public string effectiveTo { get; set; }
    }
}
