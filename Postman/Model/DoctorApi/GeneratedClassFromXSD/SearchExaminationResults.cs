/*
 * Maps the results of a referral's examinations, one PageItem per item child of the contents
 * wrapper, with every value kept as text.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Model.DoctorApi.GeneratedClassFromXSD.SearchExaminationResults
{
    /// <summary>
    /// Results of the examinations of a referral.
    /// </summary>
    public class SearchExaminationResults
    {
        [XmlArrayItem("item")]
        public List<PageItem> contents { get; set; }
    }

    public class PageItem
    {
        public string id { get; set; }
        public string examinationPrescribedId { get; set; }
        public string examIndicatorRelationId { get; set; }
        public string unitOfMeasure { get; set; }
        public string valueFrom { get; set; }
        public string valueTo { get; set; }
        /// <summary>
        /// The measured range valueFrom to valueTo and the normal range normalValueFrom to
        /// normalValueTo are separate text pairs, and nothing here compares them.
        /// </summary>
        public string normalValueFrom { get; set; }
        public string normalValueTo { get; set; }
        public string comments { get; set; }
        public string resultDate { get; set; }
    }
}
