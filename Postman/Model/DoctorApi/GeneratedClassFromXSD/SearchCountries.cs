/*
 * Maps countries read from XML inside a contents wrapper of item elements, each with Id, code,
 * name and English name.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Model.DoctorApi.GeneratedClassFromXSD.SearchCountries
{
    /// <summary>
    /// Countries.
    /// </summary>
    public class SearchCountries
    {
        [XmlArrayItem("item")]
        public List<PageItem> contents { get; set; }
    }

    public class PageItem
    {
        /// <summary>
        /// Capitalised, so the element must be named Id; XmlSerializer names are case-sensitive.
        /// </summary>
        public string Id { get; set; }
        public string code { get; set; }
        public string name { get; set; }
        public string nameInEnglish { get; set; }
    }
}
