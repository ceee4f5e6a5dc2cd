/*
 * Callback contract that receives a referral with examination limits, or a prescription, each
 * retrieved so it can be copied.
 */
using Model.DoctorApi.GeneratedClassFromXSD.SearchInsurancePersonExamsLimit;
using Model.DoctorApi.GeneratedClassFromXSD.SearchPatientInfo;
using Postman.JsonGeneratedClasses.Prescriptions;
using Postman.JsonGeneratedClasses.Referrals;
using Postman.JsonGeneratedClasses.Visits;

namespace eDoctor.Common
{
    public interface IPatientCard
    {
        void ReferralRetrievedForCopy(JSReferral jsReferral, SearchInsurancePersonExamsLimit limits);

        void PrescriptionRetrievedForCopy(JSPrescription jsPrescription);
    }
}
