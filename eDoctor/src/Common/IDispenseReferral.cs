/*
 * Callback contract that notifies the implementer with the JSReferral at each stage: retrieved,
 * fully dispensed or partially dispensed. It also delivers examination results as a list.
 */
using Model.DoctorApi.GeneratedClassFromXSD.SearchExaminationResults;
using Postman.JsonGeneratedClasses.Referrals;
using System.Collections.Generic;

namespace eDoctor.Common
{
    public interface IDispenseReferral
    {
        void ReferralRetrievedForDispense(JSReferral jsReferral);
        void ReferralDispensed(JSReferral jsReferral);
        void ReferralDispensedPartially(JSReferral jsReferral);
        void ExaminationResultsRetrieved(List<SearchExaminationResults> examinationResults);
    }
}
