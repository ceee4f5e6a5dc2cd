/*
 * Callback contract for loading an active visit. The implementer receives the visit alone or with
 * related data, plus doctor limits, specialty treatment protocols, hospitalization override
 * reasons and references.
 */
using Model.DoctorApi.GeneratedClassFromXSD.GetVisitStepsTreatmentProtocol;
using Model.DoctorApi.GeneratedClassFromXSD.SearchPatientInfo;
using Model.DoctorApi.GeneratedClassFromXSD.SearchTreatmentProtocolsByDoctor;
using Model.DoctorApi.GeneratedClassFromXSD.SearchUserUnitLimits;
using Postman.JsonGeneratedClasses.Visits;
using System.Collections.Generic;
using Model.DoctorApi.GeneratedClassFromXSD.SearchReferenceOfAnotherDoctor;
using Model.DoctorApi.GeneratedClassFromXSD.SearchReferenceOfSameDoctor;
using Model.DoctorApi.GeneratedClassFromXSD.SearchHospitalizationOverrideReasons;
using Model.DoctorApi.GeneratedClassFromXSD.GetPatientConsentForNoPaperPrescription;
using Postman.JsonGeneratedClasses.References;
using Model.DoctorApi.GeneratedClassFromXSD.GetPatientConsentForNoPaperExpres;

namespace eDoctor.Common
{
    public interface IGetActiveVisit
    {
        void ActiveVisitRetrieved(JSVisit jsvisitActive);
        void setProtocolSteps(GetVisitStepsTreatmentProtocol steps);
        /// <summary>
        /// Carries the visit together with its protocol steps, patient info and both no-paper
        /// consent results in a single call.
        /// </summary>
        void ActiveVisitWithStepsRetrieved(JSVisit jsvisitActive, GetVisitStepsTreatmentProtocol steps, SearchPatientInfo patientInfo, GetPatientConsentForNoPaperPrescription noPaperPre, GetPatientConsentForNoPaperExpres noPaperRef);
        void DoctorLimitsRetrieved(SearchUserUnitLimits unitLimits);
        void SetTreatmentProtocolsOfSpecialty(List<global::Model.DoctorApi.GeneratedClassFromXSD.SearchTreatmentProtocolsByDoctor.PageItem> treatmentProtocolsOfDoctor);
        void RequestHospitalizationOverrideReasons(SearchHospitalizationOverrideReasons searchHospitalizationOverrideReasons);
        /// <summary>
        /// Receives two reference lists together: those of another doctor and those of the same
        /// doctor, each with its own type.
        /// </summary>
        void setReferences(List<SearchReferenceOfAnotherDoctor> searchReferenceOfAnotherDoctor, List<SearchReferenceOfSameDoctor> searchReferenceOfSameDoctor);
        void ReferralOfAnotherDoctorRetrieved(JSReference jsReference);
    }
}
