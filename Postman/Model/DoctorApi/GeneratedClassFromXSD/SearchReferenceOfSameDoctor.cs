using System.Collections.Generic;
using System.Xml.Serialization;

namespace Model.DoctorApi.GeneratedClassFromXSD.SearchReferenceOfSameDoctor
{
    /// <summary>
    /// References of the patient that this doctor made.
    /// </summary>
    public class SearchReferenceOfSameDoctor
    {
        public string totalEntries { get; set; }
        [XmlArrayItem("item")]
        public List<PageItem> contents { get; set; }
    }

    public class PageItem
    {
    }
}
