/*
 * Maps the catalogue of allergy reactions read from XML, each with an id, its allergy type and a
 * description, inside a contents wrapper of item elements.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Model.DoctorApi.GeneratedClassFromXSD.SearchAllergiesReactions
{
    /// <summary>
    /// The reactions an allergy can cause.
    /// </summary>
    public class SearchAllergiesReactions
    {
        [XmlArrayItem("item")]
        public List<PageItem> contents { get; set; }
    }

    public class PageItem
    {
        public string id { get; set; }
        public string allergyType { get; set; }
        public string description { get; set; }
    }
}
