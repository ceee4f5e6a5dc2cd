/*
 * Maps a gender list whose item elements sit directly under the root with no contents wrapper,
 * because the list uses XmlElement rather than XmlArrayItem.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Model.DoctorApi.GeneratedClassFromXSD.SearchGenders
{
    /// <summary>
    /// Genders.
    /// </summary>
    public class SearchGenders
    {
        [XmlElement("item")]
        public List<ListItem> item { get; set; }
    }

    public class ListItem
    {
        public string id { get; set; }
        public string name { get; set; }
    }
}
