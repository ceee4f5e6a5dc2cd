/*
 * Callback contract for a visit view that covers the visit lifecycle (opened, updated, submitted,
 * closed, cancelled). It also covers loads of the visit quota and of patient info with the last
 * prescription date, and cancellations of linked prescriptions or referrals. OverrideReasonsNeeded
 * hands over rule violations together with the available override types, from which reasons can be
 * chosen. UpdateDBPatient and ErrorAMKAGiven take no arguments and only signal an event.
 */
using Model.DoctorApi.GeneratedClassFromXSD.GetVisitLimitWithoutCharge;
using Model.DoctorApi.GeneratedClassFromXSD.SearchOverrideTypes;
using Model.DoctorApi.GeneratedClassFromXSD.SearchPatientInfo;
using Postman.JsonGeneratedClasses.Prescriptions;
using Postman.JsonGeneratedClasses.Referrals;
using Postman.JsonGeneratedClasses.Visits;
using Postman.Services;
using System.Collections.Generic;

namespace eDoctor.Common
{
    public interface IViewVisit
    {
        void VisitUpdated(JSVisit jsVisit);

        void VisitClosed(JSVisit jsVisit);
        void OverrideReasonsNeeded(List<ViolationDetail> violationDetails, List<PageItem> overrideTypes);

        void VisitCancelled(JSVisit jsVisit);
        void VisitOpened(JSVisit jsVisit);

        void setVisitQuota(GetVisitLimitWithoutCharge getVisitLimitWithoutCharge);

        void setPatientInfo(SearchPatientInfo searchPatientInfo, string strLastPrescriptionDate);

        void PrescriptionCancelled(JSPrescription jsPrescription);

        void ReferralCancelled(JSReferral jsReferral);

        void VisitSubmitted(JSVisit jsvisit);

        void UpdateDBPatient();

        void ErrorAMKAGiven();
    }
}
