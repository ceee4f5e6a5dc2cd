/*
 * Shapes an XML-serialized result of medicines' disease-specific participations: a page with a
 * count and entries, each tying a medicine id to a disease and a participation percent.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Model.DoctorApi.GeneratedClassFromXSD.SearchNewOrUpdatedMedicinesDiseases
{
    /// <summary>
    /// Diseases for which a medicine has its own participation, added or changed since a date.
    /// </summary>
    public class SearchNewOrUpdatedMedicinesDiseases
    {
        public string totalEntries { get; set; }
        /// <summary>
        /// Each entry is read from an element named item inside contents.
        /// </summary>
        [XmlArrayItem("item")]
        public List<PageItem> contents { get; set; }
    }

    public class PageItem
    {
        public string id { get; set; }
        public string medicineId { get; set; }
        public PageItemDisease disease { get; set; }
        /// <summary>
        /// Holds only the participation percent's id, not the percent itself.
        /// </summary>
        public PageItemParticipationPercent participationPercent { get; set; }
    }

    public class PageItemDisease
    {
        public string id { get; set; }
        public string name { get; set; }
    }

    public class PageItemParticipationPercent
    {
        public string id { get; set; }
    }
}
