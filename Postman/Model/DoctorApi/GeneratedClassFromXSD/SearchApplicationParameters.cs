/*
 * Maps id-value parameters the service sets, read from XML inside a contents wrapper of item
 * elements.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Model.DoctorApi.GeneratedClassFromXSD.SearchApplicationParameters
{
    /// <summary>
    /// Parameters the service sets for the program.
    /// </summary>
    public class SearchApplicationParameters
    {
        [XmlArrayItem("item")]
        public List<PageItem> contents { get; set; }
    }

    public class PageItem
    {
        public string id { get; set; }
        public string value { get; set; }
        /// <summary>
        /// Must read as true, false, 1 or 0; a missing element gives false.
        /// </summary>
        public bool isPublic { get; set; }
    }
}
