/*
 * Callback contract for prescription editing. An implementer receives the saved or copied
 * JSPrescription and the doctor's unit limits. It also gets requests to resolve problems such as
 * protocols needing fixes, override reasons for violations, barcode-specific errors, SPC filter
 * warnings and mobile validation.
 */
using eDoctor.Entities;
using Model.DoctorApi.GeneratedClassFromXSD.GetUsedTreatmentProtocolsAndDiagnosisByDoctor;
using Model.DoctorApi.GeneratedClassFromXSD.SearchOverrideTypes;
using Model.DoctorApi.GeneratedClassFromXSD.SearchUserUnitLimits;
using Postman.JsonGeneratedClasses.Prescriptions;
using Postman.Services;
using System.Collections.Generic;

namespace eDoctor.Common
{
    public interface IEditPrescription
    {
        void InvalidTwoMonthPrescription();
        void PrescriptionSaved(JSPrescription jsPrescription);
        void SetDoctorLimits(SearchUserUnitLimits limits);
        void VisitReadyForPreCopy(JSPrescription jsPrescription);
        /// <summary>
        /// The first map keys a protocol CollectionItem to the patient's used-steps CollectionItem.
        /// The second map keys protocol items by a barcode string.
        /// </summary>
        void ProtocolNeedsFix(string strWarningMessage, Dictionary<CollectionItem, global::Model.DoctorApi.GeneratedClassFromXSD.GetUsedStepsOfTreatmentProtocolsByPatient.CollectionItem> protocolsNeedingFix,
                              Dictionary<string, CollectionItem> barcodesOfMedsWithProtocolsForFix, JSPrescription jsPrescription);
        void DisplayErrorMessageForMedWithBarcode(string strMessage, string strBarcode);
        void AskMobileForValidation();
        void WarnUserForSPCFilters(string strMessage);
        void InvalidParticipationException(string strMessage);
        void OverrideReasonsNeeded(List<ViolationDetail> violationDetails, List<PageItem> overrideTypes);
        void UnsupportedRepeatTypePrescription();
        /// <summary>
        /// The result of an insurance (EKAA) prescription operation.
        /// </summary>
        void EPrescriptionOperationHandler(WsResponseToUI syncMsg);
    }
}
