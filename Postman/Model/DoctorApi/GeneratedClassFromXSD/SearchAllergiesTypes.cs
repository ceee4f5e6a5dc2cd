/*
 * Maps the allergy types read from XML as bare item elements directly under the root, each holding
 * only its text value.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Model.DoctorApi.GeneratedClassFromXSD.SearchAllergiesTypes
{
    /// <summary>
    /// The kinds of allergy.
    /// </summary>
    public class SearchAllergiesTypes
    {
        [XmlElement("item")]
        public List<ListItem> item { get; set; }
    }

    public class ListItem
    {
        public string value { get; set; }
    }
}
