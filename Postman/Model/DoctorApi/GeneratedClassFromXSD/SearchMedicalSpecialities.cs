/*
 * Maps medical specialities as id and name pairs, one PageItem per item element inside the
 * contents wrapper.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Model.DoctorApi.GeneratedClassFromXSD.SearchMedicalSpecialities
{
    /// <summary>
    /// Medical specialities.
    /// </summary>
    public class SearchMedicalSpecialities
    {
        [XmlArrayItem("item")]
        public List<PageItem> contents { get; set; }
    }

    public class PageItem
    {
        public string id { get; set; }
        public string name { get; set; }
    }
}
