/*
 * Callback that receives a referral, optionally with a list of examination results; examResults is
 * null when omitted.
 */
using Model.DoctorApi.GeneratedClassFromXSD.SearchExaminationResults;
using Postman.JsonGeneratedClasses.Referrals;
using System.Collections.Generic;

namespace eDoctor.Common
{
    public interface IUpdateExamResults
    {
        void ReferralRetrieved(JSReferral jsReferral, List<SearchExaminationResults> examResults = null);
    }
}
