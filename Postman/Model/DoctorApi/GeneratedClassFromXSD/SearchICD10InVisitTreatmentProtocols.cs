using System.Collections.Generic;
using System.Xml.Serialization;

namespace Model.DoctorApi.GeneratedClassFromXSD.SearchICD10InVisitTreatmentProtocols
{
    /// <summary>
    /// The ICD-10 diagnoses of the treatment protocols of a visit.
    /// </summary>
    public class SearchICD10InVisitTreatmentProtocols
    {
        [XmlArrayItem("item")]
        public List<PageItem> contents { get; set; }
    }

    public class PageItem
    {
        public string id { get; set; }
        public string code { get; set; }
        public string title { get; set; }
    }
}
