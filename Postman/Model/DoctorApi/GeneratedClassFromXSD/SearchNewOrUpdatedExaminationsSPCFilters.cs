/*
 * Maps examination rules changed since a date: each PageItem ties an examination id to a social
 * insurance, a specialty, a sex, an age span and an ICD-10 id, all as flat id strings rather than
 * nested objects.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Model.DoctorApi.GeneratedClassFromXSD.SearchNewOrUpdatedExaminationsSPCFilters
{
    /// <summary>
    /// Examination rules (who may prescribe them, for whom) added or changed since a date.
    /// </summary>
    public class SearchNewOrUpdatedExaminationsSPCFilters
    {
        public string totalEntries { get; set; }
        [XmlArrayItem("item")]
        public List<PageItem> contents { get; set; }
    }

    public class PageItem
    {
        public string id { get; set; }
        public string examinationId { get; set; }
        public string socialInsuranceId { get; set; }
        public string specialtyId { get; set; }
        public string sexId { get; set; }
        /// <summary>
        /// Age bounds are text, and an absent bound leaves its property null.
        /// </summary>
        public string ageFrom { get; set; }
        public string ageTo { get; set; }
        public string icd10Id { get; set; }
        public string insertDate { get; set; }
        public string updateDate { get; set; }
    }
}
