/*
 * Maps medicine rules changed since a date: each PageItem ties a medicine id to limits on
 * specialty, sex, age, weight and ICD-10 codes, plus quantity bounds, with all values kept as
 * text.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Model.DoctorApi.GeneratedClassFromXSD.SearchNewOrUpdatedMedicinesSPCFilters
{
    /// <summary>
    /// Medicine rules (who may prescribe them, how much) added or changed since a date.
    /// </summary>
    public class SearchNewOrUpdatedMedicinesSPCFilters
    {
        public string totalEntries { get; set; }
        [XmlArrayItem("item")]
        public List<PageItem> contents { get; set; }
    }

    public class PageItem
    {
        public string id { get; set; }
        public string medicineId { get; set; }
        /// <summary>
        /// Specialty and sex arrive as nested elements that hold only an id, unlike the flat
        /// medicineId.
        /// </summary>
        public PageItemReference specialty { get; set; }
        public PageItemReference sex { get; set; }
        public string ageFrom { get; set; }
        public string ageTo { get; set; }
        public string weightFrom { get; set; }
        public string weightTo { get; set; }
        /// <summary>
        /// icd10Ids is one string rather than a list, so any separated codes in it stay unsplit.
        /// </summary>
        public string icd10Ids { get; set; }
        public string quantity { get; set; }
        public string totalQuantity { get; set; }
        public string threshold { get; set; }
        public string medicalLimitDays { get; set; }
        public string insertDate { get; set; }
        public string updateDate { get; set; }
    }

    public class PageItemReference
    {
        public string id { get; set; }
    }
}
