/*
 * Maps ICD-10 diagnoses changed since a date, each PageItem under contents holding a code, a
 * title, a description, validity dates and insert and update dates as plain text.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Model.DoctorApi.GeneratedClassFromXSD.SearchNewOrUpdatedICD10
{
    /// <summary>
    /// ICD-10 diagnoses added or changed since a date.
    /// </summary>
    public class SearchNewOrUpdatedICD10
    {
        public string totalEntries { get; set; }
        [XmlArrayItem("item")]
        public List<PageItem> contents { get; set; }
    }

    public class PageItem
    {
        public string id { get; set; }
        public string code { get; set; }
        public string title { get; set; }
        public string description { get; set; }
        /// <summary>
        /// notUpdPharCost and onlyByProtocol are flags kept as strings, so they are not checked
        /// while the XML is read.
        /// </summary>
        public string notUpdPharCost { get; set; }
        public string onlyByProtocol { get; set; }
        public string startDate { get; set; }
        public string endDate { get; set; }
        public string insertDate { get; set; }
        public string updateDate { get; set; }
    }
}
