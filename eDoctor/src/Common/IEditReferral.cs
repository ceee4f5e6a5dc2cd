/*
 * Callback contract for referral editing. The implementer receives the saved referral, exam
 * limits, override requests, missing-reason errors with XML details, and operation results.
 */
using eDoctor.Entities;
using Model.DoctorApi.GeneratedClassFromXSD.SearchInsurancePersonExamsLimit;
using Model.DoctorApi.GeneratedClassFromXSD.SearchOverrideTypes;
using Postman.JsonGeneratedClasses.Referrals;
using Postman.Services;
using System.Collections.Generic;

namespace eDoctor.Common
{
    public interface IEditReferral
    {
        void ReferralSaved(JSReferral jsReferral);
        void SetExamLimits(SearchInsurancePersonExamsLimit limits);
        void OverrideReasonsNeeded(List<ViolationDetail> violationDetails, List<PageItem> overrideTypes);
        void DisplayErrorMessageForLackOfExaminationReason(string strMessage, string strXMLInfo);
        void InvalidParticipationException(string strMessage);
        void AskMobileForValidation();
        /// <summary>
        /// Takes the abstract response type, unlike the prescription contract's concrete
        /// WsResponseToUI.
        /// </summary>
        void EReferralOperationHandler(WsResponseToUI_Abstract syncMsg);
    }
}
