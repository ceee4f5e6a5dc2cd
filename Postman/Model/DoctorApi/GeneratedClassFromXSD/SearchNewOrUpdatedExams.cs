/*
 * Maps examinations changed since a date: each PageItem under contents carries its flags as text,
 * three group references that hold only an id, and a nested list of per-insurance settings.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Model.DoctorApi.GeneratedClassFromXSD.SearchNewOrUpdatedExams
{
    /// <summary>
    /// Examinations added or changed since a date.
    /// </summary>
    public class SearchNewOrUpdatedExams
    {
        public string totalEntries { get; set; }
        [XmlArrayItem("item")]
        public List<PageItem> contents { get; set; }
    }

    public class PageItem
    {
        public string id { get; set; }
        public string codeEdapi { get; set; }
        public string description { get; set; }
        public string keyWords { get; set; }
        public string infoExternalLink { get; set; }
        /// <summary>
        /// active, isHighCost, isTreatment and screening are strings rather than bool, so any text
        /// the service sends is accepted unparsed.
        /// </summary>
        public string active { get; set; }
        public string isHighCost { get; set; }
        public string isTreatment { get; set; }
        public string screening { get; set; }
        public string doctorSortOrder { get; set; }
        /// <summary>
        /// All three groups share the PageItemGroup type, since each carries only an id.
        /// </summary>
        public PageItemGroup examinationGroup { get; set; }
        public PageItemGroup examinationSubgroup { get; set; }
        public PageItemGroup examinationWideGroup { get; set; }
        /// <summary>
        /// The insurance list has its own examinationSocialInsurances wrapper with item children,
        /// nested inside each examination item.
        /// </summary>
        [XmlArrayItem("item")]
        public List<PageItemExaminationSocialInsurance> examinationSocialInsurances { get; set; }
        public string insertDate { get; set; }
        public string updateDate { get; set; }
    }

    public class PageItemGroup
    {
        public string id { get; set; }
    }

    public class PageItemExaminationSocialInsurance
    {
        public string socialInsuranceId { get; set; }
        public string description { get; set; }
        public string isCompensatable { get; set; }
        public string isActive { get; set; }
        public string infoMessage { get; set; }
    }
}
