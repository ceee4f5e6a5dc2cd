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
    }
}
