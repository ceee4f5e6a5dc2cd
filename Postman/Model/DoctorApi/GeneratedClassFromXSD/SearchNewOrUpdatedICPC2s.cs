/*
 * Maps ICPC-2 diagnoses changed since a date: the root holds a total count and a contents wrapper
 * whose item children carry an id, a code, a title and change dates.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Model.DoctorApi.GeneratedClassFromXSD.SearchNewOrUpdatedICPC2s
{
    /// <summary>
    /// ICPC-2 diagnoses added or changed since a date.
    /// </summary>
    public class SearchNewOrUpdatedICPC2s
    {
        public string totalEntries { get; set; }
        [XmlArrayItem("item")]
        public List<PageItem> contents { get; set; }
    }

    public class PageItem
    {
        public string id { get; set; }
        public string code { get; set; }
        public string title { get; set; }
        public string insertDate { get; set; }
        public string updateDate { get; set; }
    }
}
