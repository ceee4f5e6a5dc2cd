/*
 * Maps the list of social insurances, one PageItem per item under contents, with most flags held
 * as bool and checked by the serializer when read.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Model.DoctorApi.GeneratedClassFromXSD.SearchSocialInsurances
{
    /// <summary>
    /// The social insurances.
    /// </summary>
    public class SearchSocialInsurances
    {
        [XmlArrayItem("item")]
        public List<PageItem> contents { get; set; }
    }

    public class PageItem
    {
        /// <summary>
        /// id is a long, so an id element that is empty or not numeric makes deserialization throw,
        /// unlike the string ids used elsewhere.
        /// </summary>
        public long id { get; set; }
        public string name { get; set; }
        public string shortName { get; set; }
        public bool active { get; set; }
        public bool Eopyy { get; set; }
        public string parentSocialInsuranceId { get; set; }
        /// <summary>
        /// isN4368 and twoMonthEnabled are strings here, although isN4368 is a bool in the
        /// patient's insurance record.
        /// </summary>
        public string isN4368 { get; set; }
        public string maxPrescriptionNo { get; set; }
        public bool canPrescribeConsumable { get; set; }
        public bool treatmentProtocolCompliance { get; set; }
        public bool retiredEnabled { get; set; }
        public bool isMilitary { get; set; }
        public string twoMonthEnabled { get; set; }
    }
}
