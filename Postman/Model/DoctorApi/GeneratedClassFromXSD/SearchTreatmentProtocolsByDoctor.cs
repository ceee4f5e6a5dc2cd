using System.Collections.Generic;
using System.Xml.Serialization;

namespace Model.DoctorApi.GeneratedClassFromXSD.SearchTreatmentProtocolsByDoctor
{
    /// <summary>
    /// The treatment protocols of the doctor's specialty.
    /// </summary>
    public class SearchTreatmentProtocolsByDoctor
    {
        [XmlArrayItem("item")]
        public List<PageItem> contents { get; set; }
    }

    public class PageItem
    {
        public string id { get; set; }
        public string description { get; set; }
        /// <summary>
        /// The ICD10 codes of the diagnoses the protocol treats.
        /// </summary>
        [XmlArrayItem("code")]
        public List<string> icd10s { get; set; }
    }
}
