/*
 * Maps visit search results: a total count and contents items, each with an id, start and end
 * dates, a patient summary and a wrapped status.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Model.DoctorApi.GeneratedClassFromXSD.SearchVisits
{
    /// <summary>
    /// Visits found by a search.
    /// </summary>
    public class SearchVisits
    {
        public string totalEntries { get; set; }
        [XmlArrayItem("item")]
        public List<PageItem> contents { get; set; }
    }

    public class PageItem
    {
        public string id { get; set; }
        public string startDate { get; set; }
        public string endDate { get; set; }
        /// <summary>
        /// inQuota is a bool, so its element must hold true, false, 1 or 0, or deserialization
        /// throws.
        /// </summary>
        public bool inQuota { get; set; }
        public PageItemPatientInfo patientInfo { get; set; }
        public PageItemStatus status { get; set; }
    }

    public class PageItemPatientInfo
    {
        public string amka { get; set; }
        public string firstName { get; set; }
        public string lastName { get; set; }
        public string socialInsuranceShortName { get; set; }
    }

    public class PageItemStatus
    {
        public string status { get; set; }
    }
}
