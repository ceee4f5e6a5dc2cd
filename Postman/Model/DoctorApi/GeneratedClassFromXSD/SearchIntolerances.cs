/*
 * Maps intolerances: each item under contents becomes a PageItem that nests the active substance
 * it concerns, with that substance's own id, code and description.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Model.DoctorApi.GeneratedClassFromXSD.SearchIntolerances
{
    /// <summary>
    /// Intolerances to active substances.
    /// </summary>
    public class SearchIntolerances
    {
        [XmlArrayItem("item")]
        public List<PageItem> contents { get; set; }
    }

    public class PageItem
    {
        public string id { get; set; }
        public string description { get; set; }
        /// <summary>
        /// ordinal is only text and does not order the list; items keep their document order.
        /// </summary>
        public string ordinal { get; set; }
        public PageItemActiveSubstance activeSubstance { get; set; }
    }

    public class PageItemActiveSubstance
    {
        public string id { get; set; }
        public string code { get; set; }
        public string description { get; set; }
    }
}
