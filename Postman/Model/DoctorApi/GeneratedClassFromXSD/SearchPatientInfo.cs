/*
 * Maps a single patient record with no paging wrapper. The root holds personal and contact fields,
 * nested sex and country objects, and two lists. Part exceptions and active insurances each sit in
 * their own wrapper element with item children. Each insurance nests its member type and a social
 * insurance carrying prescribing flags. Most scalars are strings, but the serializer checks the
 * bool flags of the social insurance when it reads them.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Model.DoctorApi.GeneratedClassFromXSD.SearchPatientInfo
{
    /// <summary>
    /// A patient as the service knows them, with their active insurances.
    /// </summary>
    public class SearchPatientInfo
    {
        /// <summary>
        /// amka is held as text, so any leading zeros in it are kept.
        /// </summary>
        public string amka { get; set; }
        public string firstName { get; set; }
        public string lastName { get; set; }
        public string birthDate { get; set; }
        public SearchPatientInfoSex sex { get; set; }
        public string telephone { get; set; }
        public string email { get; set; }
        public string address { get; set; }
        public string city { get; set; }
        public string postalCode { get; set; }
        public string county { get; set; }
        public SearchPatientInfoCountry country { get; set; }
        /// <summary>
        /// greekCitizen and showInfo are flags kept as strings and are not parsed.
        /// </summary>
        public string greekCitizen { get; set; }
        public string showInfo { get; set; }
        public string info { get; set; }
        public string message { get; set; }
        public string euPpa { get; set; }
        public string euInsurance { get; set; }
        public string euRegistryNo { get; set; }
        public string euCardStartDate { get; set; }
        public string euCardExpiration { get; set; }
        public string ekasLoss { get; set; }
        public string ekaaInfoMessageEN { get; set; }
        public string ekaaInfoMessageGR { get; set; }
        public string lastPrescriptionDate { get; set; }
        public string myLastVisitDate { get; set; }
        [XmlArrayItem("item")]
        public List<PatientPatientPartExceptions> patientPartExceptions { get; set; }
        [XmlArrayItem("item")]
        public List<PatientActiveInsurance> activeInsurances { get; set; }
    }

    public class SearchPatientInfoSex
    {
        public string id { get; set; }
        public string name { get; set; }
    }

    public class SearchPatientInfoCountry
    {
        /// <summary>
        /// Id is capitalised, so the serializer maps it to an Id element, not to the lowercase id
        /// that the other nested types use.
        /// </summary>
        public string Id { get; set; }
        public string code { get; set; }
        public string name { get; set; }
        public string nameInEnglish { get; set; }
    }

    /// <summary>
    /// presc and expre are kept as text exactly as sent, beside the validity window from
    /// effectiveFrom to effectiveTo.
    /// </summary>
    public class PatientPatientPartExceptions
    {
        public string id { get; set; }
        public string presc { get; set; }
        public string expre { get; set; }
        public string exceptionReason { get; set; }
        public string effectiveFrom { get; set; }
        public string effectiveTo { get; set; }
    }

    /// <summary>
    /// Holds one active insurance: ama, expiryDate and isRetired as text, plus nested member type
    /// and social insurance objects.
    /// </summary>
    public class PatientActiveInsurance
    {
        public string ama { get; set; }
        public string expiryDate { get; set; }
        public string isRetired { get; set; }
        public PatientActiveInsuranceMemberType memberType { get; set; }
        public PatientActiveInsuranceSocialInsurance socialInsurance { get; set; }
    }

    public class PatientActiveInsuranceMemberType
    {
        public string id { get; set; }
        public string name { get; set; }
    }

    public class PatientActiveInsuranceSocialInsurance
    {
        public string id { get; set; }
        public string name { get; set; }
        public string shortName { get; set; }
        /// <summary>
        /// Eopyy is capitalised and maps to an Eopyy element; it and the other bool flags accept
        /// only true, false, 1 or 0 as text.
        /// </summary>
        public bool Eopyy { get; set; }
        public bool noInn { get; set; }
        public bool noInnLimitIncluded { get; set; }
        public bool noInnMandatory { get; set; }
        public string parentSocialInsuranceId { get; set; }
        public bool canPrescribeExam { get; set; }
        public bool canPrescribeConsumable { get; set; }
        public bool spcFilterCheckQuantity { get; set; }
        public string patientInfoMsg { get; set; }
        public bool retailPriceDispense { get; set; }
        public bool ekasEnabled { get; set; }
        public bool isN4368 { get; set; }
        /// <summary>
        /// participationPercentLov, like twoMonthEnabled, stays a string among the bools, so it is
        /// not validated when read.
        /// </summary>
        public string participationPercentLov { get; set; }
        public bool treatmentProtocolCompliance { get; set; }
        public bool retiredEnabled { get; set; }
        public bool isMilitary { get; set; }
        public string twoMonthEnabled { get; set; }
    }
}
