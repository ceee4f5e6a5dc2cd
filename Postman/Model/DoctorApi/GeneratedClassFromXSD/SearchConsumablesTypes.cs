/*
 * Maps the kinds of consumable read from XML, each a code and a description inside a contents
 * wrapper of item elements; entries carry a code rather than an id.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Model.DoctorApi.GeneratedClassFromXSD.SearchConsumablesTypes
{
    /// <summary>
    /// The kinds of consumable.
    /// </summary>
    public class SearchConsumablesTypes
    {
        [XmlArrayItem("item")]
        public List<PageItem> contents { get; set; }
    }

    public class PageItem
    {
        public string code { get; set; }
        public string description { get; set; }
    }
}
