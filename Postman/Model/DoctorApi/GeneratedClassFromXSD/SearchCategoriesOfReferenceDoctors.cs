using System.Collections.Generic;
using System.Xml.Serialization;

namespace Model.DoctorApi.GeneratedClassFromXSD.SearchCategoriesOfReferenceDoctors
{
    /// <summary>
    /// The categories of doctors a patient can be referred to.
    /// </summary>
    public class SearchCategoriesOfReferenceDoctors
    {
        [XmlArrayItem("item")]
        public List<PageItem> contents { get; set; }
        public string totalEntries { get; set; }
    }

    public class PageItem
    {
        public string id { get; set; }
        public string description { get; set; }
    }
}
