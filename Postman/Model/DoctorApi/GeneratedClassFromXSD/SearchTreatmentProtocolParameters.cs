/*
 * Maps the contents list of treatment protocol parameters; PageItem declares no properties, so
 * each item is read as an empty object and its children are ignored.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Model.DoctorApi.GeneratedClassFromXSD.SearchTreatmentProtocolParameters
{
    /// <summary>
    /// The parameters of treatment protocols.
    /// </summary>
    public class SearchTreatmentProtocolParameters
    {
        [XmlArrayItem("item")]
        public List<PageItem> contents { get; set; }
    }

    public class PageItem
    {
    }
}
