/*
 * Maps referral search results in the same shape as the prescription results, with a nested
 * patient summary and a wrapped status, plus the examination group name of each referral.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Model.DoctorApi.GeneratedClassFromXSD.SearchReferrals
{
    /// <summary>
    /// Referrals found by a search.
    /// </summary>
    public class SearchReferrals
    {
        public string totalEntries { get; set; }
        [XmlArrayItem("item")]
        public List<PageItem> contents { get; set; }
    }

    public class PageItem
    {
        public string barcode { get; set; }
        public string issueDate { get; set; }
        public PageItemPatientInfo patientInfo { get; set; }
        public PageItemStatus status { get; set; }
        /// <summary>
        /// Only the group's name is read, so this item gives no id for its examination group.
        /// </summary>
        public PageItemExaminationGroup examinationGroup { get; set; }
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

    public class PageItemExaminationGroup
    {
        public string name { get; set; }
    }
}
