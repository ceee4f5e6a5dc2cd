using System;
using System.Collections.Generic;
using System.Linq;
using IndicatorRelations = Model.DoctorApi.GeneratedClassFromXSD.SearchExamIndicatorRelations;
using ExaminationResults = Model.DoctorApi.GeneratedClassFromXSD.SearchExaminationResults;

namespace eDoctor.Entities
{
    /// <summary>
    /// The results of one examination of a referral, one entry for each indicator it measures.
    /// </summary>
    public class ReferralExaminationResult
    {
        public string PrescribedExaminationID { get; set; }
        public List<ExamIndicatorResult> ExamIndicatorsList { get; set; }

        public ReferralExaminationResult()
        {
            ExamIndicatorsList = new List<ExamIndicatorResult>();
        }

        /// <summary>
        /// Whether the service already holds results of the examination, that is, whether one of
        /// its indicators has a result with the service's id.
        /// </summary>
        public bool HasResults
        {
            get { return ExamIndicatorsList.Any(i => i.WSResultItem != null && !string.IsNullOrEmpty(i.WSResultItem.id)); }
        }
    }

    /// <summary>
    /// An indicator of an examination (WSItem, with its unit and normal range) and the result
    /// entered for it (WSResultItem), measured on resultDate.
    /// </summary>
    public class ExamIndicatorResult
    {
        public IndicatorRelations.PageItem WSItem { get; set; }
        public ExaminationResults.PageItem WSResultItem { get; set; }
        public DateTime? resultDate { get; set; }
    }
}
