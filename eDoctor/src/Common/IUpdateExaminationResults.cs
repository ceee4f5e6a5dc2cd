/*
 * Callback contract for editing examination results. One method delivers exam-indicator relations
 * together with the current results, and the other delivers results after an update.
 */
using Model.DoctorApi.GeneratedClassFromXSD.SearchExamIndicatorRelations;
using Model.DoctorApi.GeneratedClassFromXSD.SearchExaminationResults;
using System.Collections.Generic;

namespace eDoctor.Common
{
    public interface IUpdateExaminationResults
    {
        void ExamIndicatorRelationsRetrieved(List<SearchExamIndicatorRelations> searchExamIndicatorRelationsList,
                                             List<SearchExaminationResults> searchExaminationResultsList);

        void ExaminationResultsUpdated(List<SearchExaminationResults> examinationResults);
    }
}
