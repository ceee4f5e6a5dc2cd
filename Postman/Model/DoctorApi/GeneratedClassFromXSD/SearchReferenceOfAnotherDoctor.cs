using System.Collections.Generic;
using System.Xml.Serialization;

namespace Model.DoctorApi.GeneratedClassFromXSD.SearchReferenceOfAnotherDoctor
{
    /// <summary>
    /// References of the patient to this doctor from other doctors.
    /// </summary>
    public class SearchReferenceOfAnotherDoctor
    {
        public string totalEntries { get; set; }
        [XmlArrayItem("item")]
        public List<PageItem> contents { get; set; }
    }

    public class PageItem
    {
    }
}
