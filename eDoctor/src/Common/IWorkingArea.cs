/*
 * Callback contract for the main working area, through which retrieved visits, prescriptions and
 * referrals arrive for preview, edit or copy. Visits come with the references of another doctor
 * and of the same doctor. Plain prescription and referral retrieval may carry no-paper consent
 * data, and referrals may also carry exam results; both are optional and null by default. Referral
 * edit and copy take examination limits, while prescription edit and copy take only the
 * prescription.
 */
using Model.DoctorApi.GeneratedClassFromXSD.GetPatientConsentForNoPaperExpres;
using Model.DoctorApi.GeneratedClassFromXSD.GetPatientConsentForNoPaperPrescription;
using Model.DoctorApi.GeneratedClassFromXSD.SearchExaminationResults;
using Model.DoctorApi.GeneratedClassFromXSD.SearchInsurancePersonExamsLimit;
using Model.DoctorApi.GeneratedClassFromXSD.SearchReferenceOfAnotherDoctor;
using Model.DoctorApi.GeneratedClassFromXSD.SearchReferenceOfSameDoctor;
using Postman.JsonGeneratedClasses.Prescriptions;
using Postman.JsonGeneratedClasses.Referrals;
using Postman.JsonGeneratedClasses.Visits;
using System.Collections.Generic;

namespace eDoctor.Common
{
    public interface IWorkingArea
    {
        void VisitRetrievedForPreview(JSVisit jsVisit, List<SearchReferenceOfAnotherDoctor> ReferencesOfAnotherDoctor,
                                           List<SearchReferenceOfSameDoctor> ReferencesOfSameDoctor);

        void PrescriptionRetrieved(JSPrescription jsPrescription, GetPatientConsentForNoPaperPrescription getPatientConsentForNoPaperPrescription = null);

        void PrescriptionRetrievedForEdit(JSPrescription jsPrescription);

        void PrescriptionRetrievedForCopy(JSPrescription jsPrescription);


        void ReferralRetrieved(JSReferral jsReferral, GetPatientConsentForNoPaperExpres getPatientConsentForNoPaperExpres = null, List<SearchExaminationResults> examResults = null);

        void ReferralRetrievedForEdit(JSReferral jsReferral, SearchInsurancePersonExamsLimit limits);

        void ReferralRetrievedForCopy(JSReferral jsReferral, SearchInsurancePersonExamsLimit limits);

    }
}
