/*
 * Maps the XML of examination categories: the root holds a total count as text and a contents
 * wrapper whose item children each become a PageItem.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Model.DoctorApi.GeneratedClassFromXSD.SearchExaminationCategories
{
    /// <summary>
    /// Categories of examinations.
    /// </summary>
    public class SearchExaminationCategories
    {
        public string totalEntries { get; set; }
        [XmlArrayItem("item")]
        public List<PageItem> contents { get; set; }
    }

    public class PageItem
    {
        public string id { get; set; }
        public string name { get; set; }
        public bool active { get; set; }
        public bool showWideGroup { get; set; }
    }
}
