/*
 * Routes a web-service reply to the screen that sent the request. The replies cover visits,
 * prescriptions, referrals and exam results. Each handler reads the caller object stored under
 * "WSCaller" in the command's data and tests it with is-checks against UI interfaces or window
 * types. On a match, it takes the needed entries from the reply dictionary in syncMsg and calls
 * that caller's callback. Entries stored as JSON strings are deserialized with Json.NET, and the
 * rest are cast directly to generated model types. Both fields must be set before any handler
 * runs, and a caller that matches no check gets no callback.
 */
using System.Collections.Generic;
using System.Windows;
using Newtonsoft.Json;
using Postman;
using eDoctor.Forms;

namespace eDoctor.Common
{
    static partial class Utils
    {
        private sealed partial class WsReplyHandlers
        {
            /// <summary>
            /// The command that made the request (ws_Cmd) and its reply.
            /// </summary>
            public WsCommandCallbacks commandCallbacks;
            /// <summary>
            /// Holds the reply. Every handler that reads data casts wsResponses to
            /// Dictionary&lt;string, object&gt;, so a reply of any other type throws
            /// InvalidCastException at the first lookup.
            /// </summary>
            public Postman.Services.WsResponseToUI_Abstract syncMsg;

            /// <summary>
            /// Sends a full active visit to an IGetActiveVisit caller: the visit, its protocol
            /// steps and patient, any consents, the doctor limits and both reference lists. The
            /// treatment protocols are added only for one operation.
            /// </summary>
            internal void NotifyActiveVisitWithStepsRetrieved()
            {
                // The callbacks below are all made on this one caller. A caller of any other type
                // gets none of them, and no reply key is read.
                if (commandCallbacks.ws_Cmd.data["WSCaller"] is IGetActiveVisit)
                {
                    // The visit arrives as a JSON string and is deserialized here. "patient" and
                    // "TreatmentProtocolSteps" below are already typed objects and are only cast.
                    Postman.JsonGeneratedClasses.Visits.JSVisit jSVisit = JsonConvert.DeserializeObject<Postman.JsonGeneratedClasses.Visits.JSVisit>((string)((Dictionary<string, object>)syncMsg.wsResponses)["visit"]);
                    // "patient", "TreatmentProtocolSteps", "Limits" and both reference lists are
                    // read with the indexer and no ContainsKey guard, so each must be in the reply
                    // or KeyNotFoundException is thrown.
                    global::Model.DoctorApi.GeneratedClassFromXSD.SearchPatientInfo.SearchPatientInfo patient = (global::Model.DoctorApi.GeneratedClassFromXSD.SearchPatientInfo.SearchPatientInfo)((Dictionary<string, object>)syncMsg.wsResponses)["patient"];
                    global::Model.DoctorApi.GeneratedClassFromXSD.GetVisitStepsTreatmentProtocol.GetVisitStepsTreatmentProtocol steps = (global::Model.DoctorApi.GeneratedClassFromXSD.GetVisitStepsTreatmentProtocol.GetVisitStepsTreatmentProtocol)((Dictionary<string, object>)syncMsg.wsResponses)["TreatmentProtocolSteps"];
                    global::Model.DoctorApi.GeneratedClassFromXSD.GetPatientConsentForNoPaperPrescription.GetPatientConsentForNoPaperPrescription doctorConsentInfo = null;
                    // The prescription consent is optional. When the key is absent, null is passed
                    // on to ActiveVisitWithStepsRetrieved.
                    if (((Dictionary<string, object>)syncMsg.wsResponses).ContainsKey("patientConsentForNoPaperPre"))
                    {
                        doctorConsentInfo = (global::Model.DoctorApi.GeneratedClassFromXSD.GetPatientConsentForNoPaperPrescription.GetPatientConsentForNoPaperPrescription)((Dictionary<string, object>)syncMsg.wsResponses)["patientConsentForNoPaperPre"];
                    }
                    // The referral consent uses the key "patientConsentForNoPaperRef" here, while
                    // NotifyReferralFetched reads its referral consent from "patientConsentForNoPaper".
                    global::Model.DoctorApi.GeneratedClassFromXSD.GetPatientConsentForNoPaperExpres.GetPatientConsentForNoPaperExpres doctorConsentRef = null;
                    // Like the prescription consent, the referral consent stays null when its key
                    // is missing.
                    if (((Dictionary<string, object>)syncMsg.wsResponses).ContainsKey("patientConsentForNoPaperRef"))
                    {
                        doctorConsentRef = (global::Model.DoctorApi.GeneratedClassFromXSD.GetPatientConsentForNoPaperExpres.GetPatientConsentForNoPaperExpres)((Dictionary<string, object>)syncMsg.wsResponses)["patientConsentForNoPaperRef"];
                    }
                    ((IGetActiveVisit)commandCallbacks.ws_Cmd.data["WSCaller"]).ActiveVisitWithStepsRetrieved(jSVisit, steps, patient, doctorConsentInfo, doctorConsentRef);
                    ((IGetActiveVisit)commandCallbacks.ws_Cmd.data["WSCaller"]).DoctorLimitsRetrieved((global::Model.DoctorApi.GeneratedClassFromXSD.SearchUserUnitLimits.SearchUserUnitLimits)((Dictionary<string, object>)syncMsg.wsResponses)["Limits"]);
                    //setReferences
                    ((IGetActiveVisit)commandCallbacks.ws_Cmd.data["WSCaller"]).setReferences((List<global::Model.DoctorApi.GeneratedClassFromXSD.SearchReferenceOfAnotherDoctor.SearchReferenceOfAnotherDoctor>)((Dictionary<string, object>)syncMsg.wsResponses)["ReferencesOfAnotherDoctor"], (List<global::Model.DoctorApi.GeneratedClassFromXSD.SearchReferenceOfSameDoctor.SearchReferenceOfSameDoctor>)((Dictionary<string, object>)syncMsg.wsResponses)["ReferencesOfSameDoctor"]);
                    // Treatment protocols of the specialty are read and pushed only when the
                    // command's operation is SearchTreatmentProtocolsByDoctor. For any other
                    // operation the "TreatmentProtocolsByDoctor" key is never touched and need not
                    // exist.
                    if (commandCallbacks.ws_Cmd.wsOperation == AlvarelWS_OPERATION.SearchTreatmentProtocolsByDoctor)
                    {
                        ((IGetActiveVisit)commandCallbacks.ws_Cmd.data["WSCaller"]).SetTreatmentProtocolsOfSpecialty((List<global::Model.DoctorApi.GeneratedClassFromXSD.SearchTreatmentProtocolsByDoctor.PageItem>)((Dictionary<string, object>)syncMsg.wsResponses)["TreatmentProtocolsByDoctor"]);
                    }
                }
            }

            /// <summary>
            /// Handles the prescribing-unit reply for two kinds of caller.
            /// </summary>
            internal void NotifyPrescribingUnitAndLimits()
            {
                // The two checks are separate ifs, not else-if. A caller that is both ILogin and
                // IGetActiveVisit gets both calls, with UpdatePrescribingUnitInfo first. The login
                // path reads nothing from the reply.
                if (commandCallbacks.ws_Cmd.data["WSCaller"] is ILogin)
                {
                    ((ILogin)commandCallbacks.ws_Cmd.data["WSCaller"]).UpdatePrescribingUnitInfo();
                }
                // Only this branch reads "Limits", so a reply for an ILogin-only caller does not
                // need that key.
                if (commandCallbacks.ws_Cmd.data["WSCaller"] is IGetActiveVisit)
                {
                    ((IGetActiveVisit)commandCallbacks.ws_Cmd.data["WSCaller"]).DoctorLimitsRetrieved((global::Model.DoctorApi.GeneratedClassFromXSD.SearchUserUnitLimits.SearchUserUnitLimits)((Dictionary<string, object>)syncMsg.wsResponses)["Limits"]);
                }
            }

            /// <summary>
            /// Handles a patient and visit update for an IViewVisit caller.
            /// </summary>
            internal void NotifyPatientAndVisitUpdated()
            {
                // The pattern variable binds the cast caller once, unlike the other handlers,
                // which cast again at each call.
                if (commandCallbacks.ws_Cmd.data["WSCaller"] is IViewVisit iViewVisit)
                {
                    // The patient refresh is called on every IViewVisit reply, even when the reply
                    // carries no visit. It runs before VisitUpdated.
                    iViewVisit.UpdateDBPatient();
                    if (((Dictionary<string, object>)syncMsg.wsResponses).ContainsKey("jsvisit"))
                    {
                        // Unlike the visit in NotifyActiveVisitWithStepsRetrieved, "jsvisit" is cast directly, so the reply must
                        // hold a deserialized JSVisit object here, not a JSON string.
                        iViewVisit.VisitUpdated((Postman.JsonGeneratedClasses.Visits.JSVisit)((Dictionary<string, object>)syncMsg.wsResponses)["jsvisit"]);
                    }
                }
            }

            /// <summary>
            /// Parses the cancelled prescription, then gives it to the first matching caller type.
            /// </summary>
            internal void NotifyPrescriptionCancelled()
            {
                // The prescription is deserialized before any caller check. A missing
                // "prescription" key throws even when the caller matches no branch.
                Postman.JsonGeneratedClasses.Prescriptions.JSPrescription jSPrescription = JsonConvert.DeserializeObject<Postman.JsonGeneratedClasses.Prescriptions.JSPrescription>((string)((Dictionary<string, object>)syncMsg.wsResponses)["prescription"]);
                // The order of the checks decides the target. A caller that is both IViewVisit and
                // IViewPrescription is treated only as IViewVisit, and an HL7ViewerWindow is
                // tested before IViewPrescription.
                if (commandCallbacks.ws_Cmd.data["WSCaller"] is IViewVisit)
                {
                    ((IViewVisit)commandCallbacks.ws_Cmd.data["WSCaller"]).PrescriptionCancelled(jSPrescription);
                    // The return makes the branches exclusive, the same way the else-if chain
                    // does.
                    return;
                }
                else if (commandCallbacks.ws_Cmd.data["WSCaller"] is HL7ViewerWindow)
                {
                    ((HL7ViewerWindow)commandCallbacks.ws_Cmd.data["WSCaller"]).PrescriptionCancelled(jSPrescription);
                    return;
                }
                else if (commandCallbacks.ws_Cmd.data["WSCaller"] is IViewPrescription)
                {
                    ((IViewPrescription)commandCallbacks.ws_Cmd.data["WSCaller"]).PrescriptionCancelled(jSPrescription);
                }
            }

            /// <summary>
            /// Handles a saved prescription. It can show warnings and can pass the saved
            /// prescription back to the editor.
            /// </summary>
            internal void NotifyPrescriptionSaved()
            {
                // Warnings are shown only for an IManageConsumables caller, and only when the
                // optional "warnings" key exists. Its value must be a string.
                if (commandCallbacks.ws_Cmd.data["WSCaller"] is IManageConsumables && ((Dictionary<string, object>)syncMsg.wsResponses).ContainsKey("warnings"))
                {
                    // The box has a fixed title, an OK button and an exclamation icon, and null is
                    // passed as the last argument.
                    ShowMessageBoxFromThread((string)((Dictionary<string, object>)syncMsg.wsResponses)["warnings"], "Προειδοποίηση", MessageBoxButton.OK, MessageBoxImage.Exclamation, null);
                }
                // This check is independent of the warning check. A caller that implements both
                // interfaces first gets the warning box and then PrescriptionSaved.
                if (commandCallbacks.ws_Cmd.data["WSCaller"] is IEditPrescription)
                {
                    // Unlike the cancel handler, "prescription" is read only after the caller
                    // check passes. Other callers therefore need no such key.
                    Postman.JsonGeneratedClasses.Prescriptions.JSPrescription prescription = JsonConvert.DeserializeObject<Postman.JsonGeneratedClasses.Prescriptions.JSPrescription>((string)((Dictionary<string, object>)syncMsg.wsResponses)["prescription"]);
                    ((IEditPrescription)commandCallbacks.ws_Cmd.data["WSCaller"]).PrescriptionSaved(prescription);
                }
            }
            /// <summary>
            /// Same routing as NotifyPrescriptionCancelled but for referrals. The referral is parsed before any caller
            /// check, so a missing "referral" key throws even when no screen matches.
            /// </summary>
            internal void NotifyReferralCancelled()
            {
                // Deserialized from the "referral" JSON string, not from
                // "jsonData_GetReferralData" as in the fetch handlers.
                Postman.JsonGeneratedClasses.Referrals.JSReferral referral = JsonConvert.DeserializeObject<Postman.JsonGeneratedClasses.Referrals.JSReferral>((string)((Dictionary<string, object>)syncMsg.wsResponses)["referral"]);
                // The checks come in the order IViewVisit, HL7ViewerWindow, IViewReferral, and the
                // first match wins.
                if (commandCallbacks.ws_Cmd.data["WSCaller"] is IViewVisit)
                {
                    ((IViewVisit)commandCallbacks.ws_Cmd.data["WSCaller"]).ReferralCancelled(referral);
                    // Returns after the first match, so a caller that implements several of these
                    // types is notified once.
                    return;
                }
                else if (commandCallbacks.ws_Cmd.data["WSCaller"] is HL7ViewerWindow)
                {
                    ((HL7ViewerWindow)commandCallbacks.ws_Cmd.data["WSCaller"]).ReferralCancelled(referral);
                    // The window receives a parsed referral here, while in the fetch handlers it
                    // receives the raw reply dictionary.
                    return;
                }
                else if (commandCallbacks.ws_Cmd.data["WSCaller"] is IViewReferral)
                {
                    ((IViewReferral)commandCallbacks.ws_Cmd.data["WSCaller"]).ReferralCancelled(referral);
                }
            }

            /// <summary>
            /// Passes the saved referral back to an IEditReferral caller. The "referral" key is
            /// read only for that caller.
            /// </summary>
            internal void NotifyReferralSaved()
            {
                if (commandCallbacks.ws_Cmd.data["WSCaller"] is IEditReferral)
                {
                    Postman.JsonGeneratedClasses.Referrals.JSReferral referral = JsonConvert.DeserializeObject<Postman.JsonGeneratedClasses.Referrals.JSReferral>((string)((Dictionary<string, object>)syncMsg.wsResponses)["referral"]);
                    ((IEditReferral)commandCallbacks.ws_Cmd.data["WSCaller"]).ReferralSaved(referral);
                }
            }

            /// <summary>
            /// Routes a fetched prescription according to the caller type and, for a working area,
            /// according to flags in the command data.
            /// </summary>
            internal void NotifyPrescriptionFetched()
            {
                // An HL7ViewerWindow gets the whole reply dictionary through InitializeDisplay and
                // chooses for itself what to read. No prescription is deserialized on this path.
                if (commandCallbacks.ws_Cmd.data["WSCaller"] is HL7ViewerWindow)
                {
                    ((HL7ViewerWindow)commandCallbacks.ws_Cmd.data["WSCaller"]).InitializeDisplay((Dictionary<string, object>)syncMsg.wsResponses);
                    return;
                }
                else if (commandCallbacks.ws_Cmd.data["WSCaller"] is IWorkingArea)
                {
                    // Every IWorkingArea branch uses the same prescription, parsed from the
                    // "jsonData_GetPrescriptionData" JSON string.
                    Postman.JsonGeneratedClasses.Prescriptions.JSPrescription prescription = JsonConvert.DeserializeObject<Postman.JsonGeneratedClasses.Prescriptions.JSPrescription>((string)((Dictionary<string, object>)syncMsg.wsResponses)["jsonData_GetPrescriptionData"]);
                    // Only the presence of the "IsForEdit" and "IsForCopy" keys in the command
                    // data matters, not their values. If both are present, the edit flag is
                    // checked first and wins.
                    if (commandCallbacks.ws_Cmd.data.ContainsKey("IsForEdit"))
                    {
                        ((IWorkingArea)commandCallbacks.ws_Cmd.data["WSCaller"]).PrescriptionRetrievedForEdit(prescription);
                        return;
                    }
                    else if (commandCallbacks.ws_Cmd.data.ContainsKey("IsForCopy"))
                    {
                        ((IWorkingArea)commandCallbacks.ws_Cmd.data["WSCaller"]).PrescriptionRetrievedForCopy(prescription);
                        return;
                    }
                    else
                    {
                        // The plain retrieve path is the only one that passes a consent. It is
                        // null when the reply lacks "patientConsentForNoPaper".
                        global::Model.DoctorApi.GeneratedClassFromXSD.GetPatientConsentForNoPaperPrescription.GetPatientConsentForNoPaperPrescription doctorConsentInfo = null;
                        // The key is read as the prescription consent type here, while
                        // NotifyReferralFetched reads the same key as the referral type.
                        if (((Dictionary<string, object>)syncMsg.wsResponses).ContainsKey("patientConsentForNoPaper"))
                        {
                            doctorConsentInfo = (global::Model.DoctorApi.GeneratedClassFromXSD.GetPatientConsentForNoPaperPrescription.GetPatientConsentForNoPaperPrescription)((Dictionary<string, object>)syncMsg.wsResponses)["patientConsentForNoPaper"];
                        }
                        ((IWorkingArea)commandCallbacks.ws_Cmd.data["WSCaller"]).PrescriptionRetrieved(prescription, doctorConsentInfo);
                        return;
                    }
                }
                else if (commandCallbacks.ws_Cmd.data["WSCaller"] is IViewPrescription)
                {
                    // A viewing screen receives the fetched prescription as an update, not as a
                    // first load.
                    Postman.JsonGeneratedClasses.Prescriptions.JSPrescription prescription = JsonConvert.DeserializeObject<Postman.JsonGeneratedClasses.Prescriptions.JSPrescription>((string)((Dictionary<string, object>)syncMsg.wsResponses)["jsonData_GetPrescriptionData"]);
                    ((IViewPrescription)commandCallbacks.ws_Cmd.data["WSCaller"]).PrescriptionUpdated(prescription);
                    return;
                }
            }
            /// <summary>
            /// Handles the copy case for a patient-card caller. The prescription is read from the
            /// same key as the fetch handler.
            /// </summary>
            internal void NotifyPrescriptionRetrievedForCopy()
            {
                // Callers other than IPatientCard get nothing, and the reply key is not read.
                if (commandCallbacks.ws_Cmd.data["WSCaller"] is IPatientCard)
                {
                    Postman.JsonGeneratedClasses.Prescriptions.JSPrescription prescription = JsonConvert.DeserializeObject<Postman.JsonGeneratedClasses.Prescriptions.JSPrescription>((string)((Dictionary<string, object>)syncMsg.wsResponses)["jsonData_GetPrescriptionData"]);
                    ((IPatientCard)commandCallbacks.ws_Cmd.data["WSCaller"]).PrescriptionRetrievedForCopy(prescription);
                }
            }

            /// <summary>
            /// Routes a referral fetch. An IPatientCard caller that is not an HL7ViewerWindow is
            /// skipped on purpose, and NotifyReferralRetrievedForCopy handles copying from the card.
            /// </summary>
            internal void NotifyReferralFetched()
            {
                // This branch is tested before the IPatientCard exclusion, so a window that is
                // also a patient card still gets InitializeDisplay.
                if (commandCallbacks.ws_Cmd.data["WSCaller"] is HL7ViewerWindow)
                {
                    ((HL7ViewerWindow)commandCallbacks.ws_Cmd.data["WSCaller"]).InitializeDisplay((Dictionary<string, object>)syncMsg.wsResponses);
                    return;
                }
                else if (!(commandCallbacks.ws_Cmd.data["WSCaller"] is IPatientCard))
                {
                    // The checks come in the order IWorkingArea, IUpdateExamResults,
                    // IViewReferral. The first match handles the reply, and a caller matching none
                    // gets nothing.
                    if (commandCallbacks.ws_Cmd.data["WSCaller"] is IWorkingArea)
                    {
                        // The referral is parsed from the "jsonData_GetReferralData" JSON string,
                        // the key shared by all the referral fetch branches.
                        Postman.JsonGeneratedClasses.Referrals.JSReferral referral = JsonConvert.DeserializeObject<Postman.JsonGeneratedClasses.Referrals.JSReferral>((string)((Dictionary<string, object>)syncMsg.wsResponses)["jsonData_GetReferralData"]);
                        // Exam results are optional. They are passed on as null when "examResults"
                        // is absent, and otherwise must be a List of SearchExaminationResults.
                        List<global::Model.DoctorApi.GeneratedClassFromXSD.SearchExaminationResults.SearchExaminationResults> examResults = null;
                        if (((Dictionary<string, object>)syncMsg.wsResponses).ContainsKey("examResults"))
                        {
                            examResults = (List<global::Model.DoctorApi.GeneratedClassFromXSD.SearchExaminationResults.SearchExaminationResults>)((Dictionary<string, object>)syncMsg.wsResponses)["examResults"];
                        }
                        // Stays null when the reply has no "patientConsentForNoPaper" entry.
                        global::Model.DoctorApi.GeneratedClassFromXSD.GetPatientConsentForNoPaperExpres.GetPatientConsentForNoPaperExpres doctorConsentRef = null;
                        // The referral consent shares the key "patientConsentForNoPaper" with the
                        // prescription consent in NotifyPrescriptionFetched, but it is cast to the Expres type. The
                        // reply for this operation must therefore carry the referral kind under
                        // that key, or the cast throws InvalidCastException.
                        if (((Dictionary<string, object>)syncMsg.wsResponses).ContainsKey("patientConsentForNoPaper"))
                        {
                            doctorConsentRef = (global::Model.DoctorApi.GeneratedClassFromXSD.GetPatientConsentForNoPaperExpres.GetPatientConsentForNoPaperExpres)((Dictionary<string, object>)syncMsg.wsResponses)["patientConsentForNoPaper"];
                        }
                        ((IWorkingArea)commandCallbacks.ws_Cmd.data["WSCaller"]).ReferralRetrieved(referral, doctorConsentRef, examResults);
                        return;
                    }
                    else if (commandCallbacks.ws_Cmd.data["WSCaller"] is IUpdateExamResults)
                    {
                        // The exam-results screen gets the referral and exam results but no
                        // consent.
                        Postman.JsonGeneratedClasses.Referrals.JSReferral referral = JsonConvert.DeserializeObject<Postman.JsonGeneratedClasses.Referrals.JSReferral>((string)((Dictionary<string, object>)syncMsg.wsResponses)["jsonData_GetReferralData"]);
                        // Same optional handling of "examResults" as in the working-area branch.
                        List<global::Model.DoctorApi.GeneratedClassFromXSD.SearchExaminationResults.SearchExaminationResults> examResults = null;
                        if (((Dictionary<string, object>)syncMsg.wsResponses).ContainsKey("examResults"))
                        {
                            examResults = (List<global::Model.DoctorApi.GeneratedClassFromXSD.SearchExaminationResults.SearchExaminationResults>)((Dictionary<string, object>)syncMsg.wsResponses)["examResults"];
                        }
                        ((IUpdateExamResults)commandCallbacks.ws_Cmd.data["WSCaller"]).ReferralRetrieved(referral, examResults);
                    }
                    else if (commandCallbacks.ws_Cmd.data["WSCaller"] is IViewReferral)
                    {
                        // A viewing screen gets the fetched referral as an update, without exam
                        // results or consent.
                        Postman.JsonGeneratedClasses.Referrals.JSReferral referral = JsonConvert.DeserializeObject<Postman.JsonGeneratedClasses.Referrals.JSReferral>((string)((Dictionary<string, object>)syncMsg.wsResponses)["jsonData_GetReferralData"]);
                        ((IViewReferral)commandCallbacks.ws_Cmd.data["WSCaller"]).ReferralUpdated(referral);
                    }
                    return;
                }
            }
            /// <summary>
            /// Loads a referral into an IWorkingArea caller for editing, together with the insured
            /// person's exam limits.
            /// </summary>
            internal void NotifyReferralRetrievedForEdit()
            {
                if (commandCallbacks.ws_Cmd.data["WSCaller"] is IWorkingArea)
                {
                    // Both "jsonData_GetReferralData" and "examLimits" are required here.
                    // "examLimits" is read with the indexer and has no ContainsKey guard.
                    Postman.JsonGeneratedClasses.Referrals.JSReferral referral = JsonConvert.DeserializeObject<Postman.JsonGeneratedClasses.Referrals.JSReferral>((string)((Dictionary<string, object>)syncMsg.wsResponses)["jsonData_GetReferralData"]);
                    ((IWorkingArea)commandCallbacks.ws_Cmd.data["WSCaller"]).ReferralRetrievedForEdit(referral, (global::Model.DoctorApi.GeneratedClassFromXSD.SearchInsurancePersonExamsLimit.SearchInsurancePersonExamsLimit)((Dictionary<string, object>)syncMsg.wsResponses)["examLimits"]);
                }
            }
            /// <summary>
            /// Passes a referral to be copied to a patient card or viewing screen. IPatientCard is
            /// checked first.
            /// </summary>
            internal void NotifyReferralRetrievedForCopy()
            {
                if (commandCallbacks.ws_Cmd.data["WSCaller"] is IPatientCard)
                {
                    // A new default-constructed SearchInsurancePersonExamsLimit is passed here
                    // instead of limits from the reply, so this reply needs no "examLimits" key.
                    Postman.JsonGeneratedClasses.Referrals.JSReferral referral = JsonConvert.DeserializeObject<Postman.JsonGeneratedClasses.Referrals.JSReferral>((string)((Dictionary<string, object>)syncMsg.wsResponses)["jsonData_GetReferralData"]);
                    ((IPatientCard)commandCallbacks.ws_Cmd.data["WSCaller"]).ReferralRetrievedForCopy(referral, new global::Model.DoctorApi.GeneratedClassFromXSD.SearchInsurancePersonExamsLimit.SearchInsurancePersonExamsLimit());
                    return;
                }
                else if (commandCallbacks.ws_Cmd.data["WSCaller"] is IViewReferral)
                {
                    // The viewing-screen branch builds its exam-limits argument the same way, from
                    // a new default instance.
                    Postman.JsonGeneratedClasses.Referrals.JSReferral referral = JsonConvert.DeserializeObject<Postman.JsonGeneratedClasses.Referrals.JSReferral>((string)((Dictionary<string, object>)syncMsg.wsResponses)["jsonData_GetReferralData"]);
                    ((IViewReferral)commandCallbacks.ws_Cmd.data["WSCaller"]).ReferralRetrievedForCopy(referral, new global::Model.DoctorApi.GeneratedClassFromXSD.SearchInsurancePersonExamsLimit.SearchInsurancePersonExamsLimit());
                }
            }

            /// <summary>
            /// Loads a referral for dispensing from "jsonData_GetReferralData". NotifyReferralDispensed, by contrast,
            /// reads the dispensed result from "referral", so the two replies use different keys.
            /// </summary>
            internal void NotifyReferralRetrievedForDispense()
            {
                // Only an IDispenseReferral caller is served, and the key is read only after this
                // check passes.
                if (commandCallbacks.ws_Cmd.data["WSCaller"] is IDispenseReferral)
                {
                    Postman.JsonGeneratedClasses.Referrals.JSReferral referral = JsonConvert.DeserializeObject<Postman.JsonGeneratedClasses.Referrals.JSReferral>((string)((Dictionary<string, object>)syncMsg.wsResponses)["jsonData_GetReferralData"]);
                    ((IDispenseReferral)commandCallbacks.ws_Cmd.data["WSCaller"]).ReferralRetrievedForDispense(referral);
                }
            }
            /// <summary>
            /// Passes the dispensed referral back to the IDispenseReferral caller that asked for
            /// it.
            /// </summary>
            internal void NotifyReferralDispensed()
            {
                if (commandCallbacks.ws_Cmd.data["WSCaller"] is IDispenseReferral)
                {
                    // Reads "referral", the same key the save and cancel handlers use.
                    Postman.JsonGeneratedClasses.Referrals.JSReferral referral = JsonConvert.DeserializeObject<Postman.JsonGeneratedClasses.Referrals.JSReferral>((string)((Dictionary<string, object>)syncMsg.wsResponses)["referral"]);
                    ((IDispenseReferral)commandCallbacks.ws_Cmd.data["WSCaller"]).ReferralDispensed(referral);
                }
            }
            /// <summary>
            /// Passes exam results to an IDispenseReferral caller.
            /// </summary>
            internal void NotifyExaminationResultsRetrieved()
            {
                // "ExaminationResults" must be present and must be a List of
                // SearchExaminationResults. It is cast directly, with no JSON step.
                if (commandCallbacks.ws_Cmd.data["WSCaller"] is IDispenseReferral)
                {
                    ((IDispenseReferral)commandCallbacks.ws_Cmd.data["WSCaller"]).ExaminationResultsRetrieved((List<global::Model.DoctorApi.GeneratedClassFromXSD.SearchExaminationResults.SearchExaminationResults>)((Dictionary<string, object>)syncMsg.wsResponses)["ExaminationResults"]);
                }
            }
            /// <summary>
            /// Gives an IUpdateExaminationResults caller the indicator relations together with the
            /// current results.
            /// </summary>
            internal void NotifyExamIndicatorRelationsRetrieved()
            {
                // This interface is IUpdateExaminationResults, not the IUpdateExamResults used in
                // NotifyReferralFetched. Both "ExaminationIndicators" and "ExaminationResults"
                // must be in the reply.
                if (commandCallbacks.ws_Cmd.data["WSCaller"] is IUpdateExaminationResults)
                {
                    ((IUpdateExaminationResults)commandCallbacks.ws_Cmd.data["WSCaller"]).ExamIndicatorRelationsRetrieved((List<global::Model.DoctorApi.GeneratedClassFromXSD.SearchExamIndicatorRelations.SearchExamIndicatorRelations>)((Dictionary<string, object>)syncMsg.wsResponses)["ExaminationIndicators"], (List<global::Model.DoctorApi.GeneratedClassFromXSD.SearchExaminationResults.SearchExaminationResults>)((Dictionary<string, object>)syncMsg.wsResponses)["ExaminationResults"]);
                }
            }
            /// <summary>
            /// Passes to an IGetActiveVisit caller a reference written by another doctor, fetched
            /// on its own.
            /// </summary>
            internal void NotifyReferralOfAnotherDoctorRetrieved()
            {
                if (commandCallbacks.ws_Cmd.data["WSCaller"] is IGetActiveVisit)
                {
                    // The reference is parsed as a JSReference from the
                    // "jsonData_GetReferenceData" JSON string. That key differs from the referral
                    // and prescription data keys.
                    Postman.JsonGeneratedClasses.References.JSReference reference = JsonConvert.DeserializeObject<Postman.JsonGeneratedClasses.References.JSReference>((string)((Dictionary<string, object>)syncMsg.wsResponses)["jsonData_GetReferenceData"]);
                    ((IGetActiveVisit)commandCallbacks.ws_Cmd.data["WSCaller"]).ReferralOfAnotherDoctorRetrieved(reference);
                }
            }
        }
    }
}
