/*
 * Callbacks for a referral view: cancellation, update, and retrieval for copying, the last with
 * examination limits attached.
 */
using Model.DoctorApi.GeneratedClassFromXSD.SearchInsurancePersonExamsLimit;
using Model.DoctorApi.GeneratedClassFromXSD.SearchPatientInfo;
using Postman.JsonGeneratedClasses.Referrals;

namespace eDoctor.Common
{
    public interface IViewReferral
    {
        void ReferralCancelled(JSReferral jsReferral);

        void ReferralUpdated(JSReferral jsReferral);

        void ReferralRetrievedForCopy(JSReferral jsReferral, SearchInsurancePersonExamsLimit limits);
    }
}
