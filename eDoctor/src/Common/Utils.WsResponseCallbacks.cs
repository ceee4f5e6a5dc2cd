/*
 * Routes web-service results back to the UI object that made the request. Most handlers read the
 * requester from the command data under "WSCaller" and test it against one window, control or
 * interface type. On a match they call that type's callback with values from the response: the
 * user message, error details, typed values cast from wsResponses, or JSON strings turned into
 * objects with Newtonsoft.Json. If the requester has another type, no UI call is made; DisplayPdf
 * is the only handler that never looks at the requester. Values come from two places: the
 * request's own data (ws_Cmd.data), which holds the caller and flags such as "openPrinter" or
 * "ChangeUnitRequest", and the response held in syncMsg.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using eDoctor.Common.Controls;
using eDoctor.Common;
using eDoctor.Forms;
using Utilities;
using Common.Logging;
using eDoctor.Model;
using eDoctor.Entities;
using eDoctor.ViewModel;

namespace eDoctor.Common
{
    static internal partial class Utils
    {
        private sealed partial class WsCommandCallbacks
        {
            /// <summary>
            /// The request this response belongs to. Its data entries hold the requesting UI object
            /// under "WSCaller" plus request-side values that some response handlers read back.
            /// Every method here and in WsResponseCallbacks reads it, so it must be assigned before
            /// any of them runs.
            /// </summary>
            public Postman.AlvarelWS_CMD ws_Cmd;

            /// <summary>
            /// Only a TreatmentProtocolsToBeDeactivatedWindow is told of success, and it gets no
            /// response data, since this class holds just the command.
            /// </summary>
            internal void NotifyTreatmentProtocolsDeactivated()
            {
                if (ws_Cmd.data["WSCaller"] is TreatmentProtocolsToBeDeactivatedWindow)
                {
                    ((TreatmentProtocolsToBeDeactivatedWindow)ws_Cmd.data["WSCaller"]).TreatmentProtocolsDeactivatedSuccessfully();
                }
            }
            internal void HandlePermanentPrescriptionSaved()
            {
                PrescriptionControl prescriptionControl = ws_Cmd.data["WSCaller"] as PrescriptionControl;
            }
            /// <summary>
            /// Calls InvokeUpdateDHPCs on a PrescMedicineUC requester; for any other requester type
            /// nothing happens.
            /// </summary>
            internal void NotifyDHPCsUpdate()
            {
                if (ws_Cmd.data["WSCaller"] is PrescMedicineUC)
                {
                    ((PrescMedicineUC)ws_Cmd.data["WSCaller"]).InvokeUpdateDHPCs();
                }
            }
        }

        private sealed partial class WsResponseCallbacks
        {
            /// <summary>
            /// The finished response. getUserMsg gives the user message, getError the error object,
            /// and wsResponses the named result values that each handler casts to the type its
            /// caller expects. The casts are direct, so an entry holding another type throws.
            /// </summary>
            public Postman.Services.WsResponseToUI<System.Collections.Generic.Dictionary<string, object>> syncMsg;
            /// <summary>
            /// Gives access to the request's command. The empty constructor leaves this field and
            /// syncMsg unset, so whoever creates the object must assign both before calling a
            /// handler.
            /// </summary>
            public Utils.WsCommandCallbacks commandCallbacks;
            public WsResponseCallbacks()
            {
            }

            /// <summary>
            /// The patient edit window gets the response's user message; other requesters get
            /// nothing.
            /// </summary>
            internal void NotifyUpdatePatientError()
            {
                if (commandCallbacks.ws_Cmd.data["WSCaller"] is eDoctor.Forms.EditPatientDataWindow)
                {
                    ((eDoctor.Forms.EditPatientDataWindow)commandCallbacks.ws_Cmd.data["WSCaller"]).UpdatePatientError(syncMsg.getUserMsg());
                }
            }
            /// <summary>
            /// The error object is cast directly to IncorrectWSResponseErrorObj, so a different
            /// error type throws rather than being skipped. Its violation details go to the visit
            /// view together with the override types listed under "Overrides". The quota,
            /// view-visit, prescription and referral handlers below follow the same steps.
            /// </summary>
            internal void NotifyVisitOverrideReasonsNeeded()
            {
                if (commandCallbacks.ws_Cmd.data["WSCaller"] is IViewVisit)
                {
                    Postman.Services.IncorrectWSResponseErrorObj incorrectObj = (Postman.Services.IncorrectWSResponseErrorObj)syncMsg.getError();
                    ((IViewVisit)commandCallbacks.ws_Cmd.data["WSCaller"]).OverrideReasonsNeeded(incorrectObj.getViolationDetails(),
                        (List<global::Model.DoctorApi.GeneratedClassFromXSD.SearchOverrideTypes.PageItem>)syncMsg.wsResponses["Overrides"]);
                }
            }
            /// <summary>
            /// Calls on the same requester run in a fixed order: limits first, then
            /// ActiveVisitWithStepsRetrieved with all five arguments null. Only for an EDIT_VISIT
            /// command are the specialty's treatment protocols then passed from
            /// "TreatmentProtocolsByDoctor"; for other operations that entry is not read here.
            /// </summary>
            internal void NotifyDoctorLimitsRetrieved()
            {
                if (commandCallbacks.ws_Cmd.data["WSCaller"] is IGetActiveVisit)
                {
                    ((IGetActiveVisit)commandCallbacks.ws_Cmd.data["WSCaller"]).DoctorLimitsRetrieved((global::Model.DoctorApi.GeneratedClassFromXSD.SearchUserUnitLimits.SearchUserUnitLimits)syncMsg.wsResponses["Limits"]);
                    ((IGetActiveVisit)commandCallbacks.ws_Cmd.data["WSCaller"]).ActiveVisitWithStepsRetrieved(null, null, null, null, null);

                    if (commandCallbacks.ws_Cmd.wsOperation == Postman.AlvarelWS_OPERATION.EDIT_VISIT)
                    {
                        ((IGetActiveVisit)commandCallbacks.ws_Cmd.data["WSCaller"]).SetTreatmentProtocolsOfSpecialty((List<global::Model.DoctorApi.GeneratedClassFromXSD.SearchTreatmentProtocolsByDoctor.PageItem>)syncMsg.wsResponses["TreatmentProtocolsByDoctor"]);
                    }
                }
            }
            /// <summary>
            /// The biometrics window receives the user message; no other requester type is handled.
            /// </summary>
            internal void NotifyBiometricsUpdateError()
            {
                if (commandCallbacks.ws_Cmd.data["WSCaller"] is eDoctor.Forms.PatientBiometricsWindow)
                {
                    ((eDoctor.Forms.PatientBiometricsWindow)commandCallbacks.ws_Cmd.data["WSCaller"]).PatientBiometricsUpdateError(syncMsg.getUserMsg());
                }
            }
            /// <summary>
            /// Two windows can receive the allergies error. The type tests run in order, so at most
            /// one of them gets the user message.
            /// </summary>
            internal void NotifyAllergiesUpdateError()
            {
                if (commandCallbacks.ws_Cmd.data["WSCaller"] is eDoctor.Forms.EditPatientIntolerancesReactions)
                {
                    ((eDoctor.Forms.EditPatientIntolerancesReactions)commandCallbacks.ws_Cmd.data["WSCaller"]).PatientAllergiesUpdateError(syncMsg.getUserMsg());
                }
                else if (commandCallbacks.ws_Cmd.data["WSCaller"] is eDoctor.Forms.AddPatientIntoleranceWindow)
                {
                    ((eDoctor.Forms.AddPatientIntoleranceWindow)commandCallbacks.ws_Cmd.data["WSCaller"]).PatientAllergiesUpdateError(syncMsg.getUserMsg());
                }
            }
            /// <summary>
            /// Same steps as NotifyVisitOverrideReasonsNeeded, aimed at an IEditVisitInQuota
            /// requester.
            /// </summary>
            internal void NotifyQuotaOverrideReasonsNeeded()
            {
                if (commandCallbacks.ws_Cmd.data["WSCaller"] is IEditVisitInQuota)
                {
                    Postman.Services.IncorrectWSResponseErrorObj incorrectObj = (Postman.Services.IncorrectWSResponseErrorObj)syncMsg.getError();
                    ((IEditVisitInQuota)commandCallbacks.ws_Cmd.data["WSCaller"]).OverrideReasonsNeeded(incorrectObj.getViolationDetails(),
                        (List<global::Model.DoctorApi.GeneratedClassFromXSD.SearchOverrideTypes.PageItem>)syncMsg.wsResponses["Overrides"]);
                }
            }
            /// <summary>
            /// The EKAA patient creation window receives the user message.
            /// </summary>
            internal void NotifyEKAAPatientSaveError()
            {
                if (commandCallbacks.ws_Cmd.data["WSCaller"] is eDoctor.Forms.CreateEKAAPatientWindow)
                {
                    ((eDoctor.Forms.CreateEKAAPatientWindow)commandCallbacks.ws_Cmd.data["WSCaller"]).SaveEKAAPatientError(syncMsg.getUserMsg());
                }
            }
            /// <summary>
            /// An IGetCopyDoctor requester receives the user message through CopyDoctorNotFound.
            /// </summary>
            internal void NotifyCopyDoctorNotFound()
            {
                if (commandCallbacks.ws_Cmd.data["WSCaller"] is IGetCopyDoctor)
                {
                    ((IGetCopyDoctor)commandCallbacks.ws_Cmd.data["WSCaller"]).CopyDoctorNotFound(syncMsg.getUserMsg());
                }
            }
            /// <summary>
            /// An IManageTreatmentProtocol requester receives the user message.
            /// </summary>
            internal void NotifyTreatmentProtocolsRetrieveError()
            {
                if (commandCallbacks.ws_Cmd.data["WSCaller"] is IManageTreatmentProtocol)
                {
                    ((IManageTreatmentProtocol)commandCallbacks.ws_Cmd.data["WSCaller"]).PatientTreatmentProtocolsRetrieveError(syncMsg.getUserMsg());
                }
            }
            /// <summary>
            /// Here the reasons arrive as one SearchHospitalizationOverrideReasons object under
            /// "HospitalizationOverrideReasons". This differs from the error-detail plus
            /// "Overrides" pair used by the other override handlers.
            /// </summary>
            internal void NotifyHospitalizationOverrideReasons()
            {
                if (commandCallbacks.ws_Cmd.data["WSCaller"] is IGetActiveVisit)
                {
                    ((IGetActiveVisit)commandCallbacks.ws_Cmd.data["WSCaller"]).RequestHospitalizationOverrideReasons(
                        (global::Model.DoctorApi.GeneratedClassFromXSD.SearchHospitalizationOverrideReasons.SearchHospitalizationOverrideReasons)syncMsg.wsResponses["HospitalizationOverrideReasons"]);
                }
            }
            /// <summary>
            /// Same requester type, error cast and response keys as
            /// NotifyVisitOverrideReasonsNeeded.
            /// </summary>
            internal void NotifyViewVisitOverrideReasonsNeeded()
            {
                if (commandCallbacks.ws_Cmd.data["WSCaller"] is IViewVisit)
                {
                    Postman.Services.IncorrectWSResponseErrorObj incorrectObj = (Postman.Services.IncorrectWSResponseErrorObj)syncMsg.getError();
                    ((IViewVisit)commandCallbacks.ws_Cmd.data["WSCaller"]).OverrideReasonsNeeded(incorrectObj.getViolationDetails(),
                        (List<global::Model.DoctorApi.GeneratedClassFromXSD.SearchOverrideTypes.PageItem>)syncMsg.wsResponses["Overrides"]);
                }
            }
            /// <summary>
            /// Along with the user message, the editor gets the response's
            /// IdentifierForErroneousEntity.
            /// </summary>
            internal void NotifyMedWithBarcodeError()
            {
                if (commandCallbacks.ws_Cmd.data["WSCaller"] is IEditPrescription)
                {
                    ((IEditPrescription)commandCallbacks.ws_Cmd.data["WSCaller"]).DisplayErrorMessageForMedWithBarcode(syncMsg.getUserMsg(), syncMsg.IdentifierForErroneousEntity);
                }
            }
            /// <summary>
            /// Same steps as NotifyVisitOverrideReasonsNeeded, aimed at an IEditPrescription
            /// requester.
            /// </summary>
            internal void NotifyPrescriptionOverrideReasonsNeeded()
            {
                if (commandCallbacks.ws_Cmd.data["WSCaller"] is IEditPrescription)
                {
                    Postman.Services.IncorrectWSResponseErrorObj incorrectObj = (Postman.Services.IncorrectWSResponseErrorObj)syncMsg.getError();
                    ((IEditPrescription)commandCallbacks.ws_Cmd.data["WSCaller"]).OverrideReasonsNeeded(incorrectObj.getViolationDetails(),
                        (List<global::Model.DoctorApi.GeneratedClassFromXSD.SearchOverrideTypes.PageItem>)syncMsg.wsResponses["Overrides"]);
                }
            }
            /// <summary>
            /// The prescription editor receives the user message through WarnUserForSPCFilters.
            /// </summary>
            internal void NotifySPCFiltersWarning()
            {
                if (commandCallbacks.ws_Cmd.data["WSCaller"] is IEditPrescription)
                {
                    ((IEditPrescription)commandCallbacks.ws_Cmd.data["WSCaller"]).WarnUserForSPCFilters(syncMsg.getUserMsg());
                }
            }
            /// <summary>
            /// The prescription editor receives the user message through
            /// InvalidParticipationException.
            /// </summary>
            internal void NotifyPrescriptionInvalidParticipation()
            {
                if (commandCallbacks.ws_Cmd.data["WSCaller"] is IEditPrescription)
                {
                    ((IEditPrescription)commandCallbacks.ws_Cmd.data["WSCaller"]).InvalidParticipationException(syncMsg.getUserMsg());
                }
            }
            /// <summary>
            /// Same steps as NotifyVisitOverrideReasonsNeeded, aimed at an IEditReferral requester.
            /// </summary>
            internal void NotifyReferralOverrideReasonsNeeded()
            {
                if (commandCallbacks.ws_Cmd.data["WSCaller"] is IEditReferral)
                {
                    Postman.Services.IncorrectWSResponseErrorObj incorrectObj = (Postman.Services.IncorrectWSResponseErrorObj)syncMsg.getError();
                    ((IEditReferral)commandCallbacks.ws_Cmd.data["WSCaller"]).OverrideReasonsNeeded(incorrectObj.getViolationDetails(),
                        (List<global::Model.DoctorApi.GeneratedClassFromXSD.SearchOverrideTypes.PageItem>)syncMsg.wsResponses["Overrides"]);
                }
            }
            /// <summary>
            /// The referral editor gets the user message together with
            /// IdentifierForErroneousEntity, as in NotifyMedWithBarcodeError.
            /// </summary>
            internal void NotifyMissingExaminationReason()
            {
                if (commandCallbacks.ws_Cmd.data["WSCaller"] is IEditReferral)
                {
                    ((IEditReferral)commandCallbacks.ws_Cmd.data["WSCaller"]).DisplayErrorMessageForLackOfExaminationReason(syncMsg.getUserMsg(), syncMsg.IdentifierForErroneousEntity);
                }
            }
            /// <summary>
            /// The referral editor receives the user message through InvalidParticipationException.
            /// </summary>
            internal void NotifyReferralInvalidParticipation()
            {
                if (commandCallbacks.ws_Cmd.data["WSCaller"] is IEditReferral)
                {
                    ((IEditReferral)commandCallbacks.ws_Cmd.data["WSCaller"]).InvalidParticipationException(syncMsg.getUserMsg());
                }
            }
            /// <summary>
            /// Three of the four arguments come from the command's data, not the response: the
            /// warning text and the two lookup tables stored under "warningMessage",
            /// "treatmentProtocolStepsForFix" and "barcodesOfMedsAndProtocolsForFix". Only the
            /// prescription comes from the response, under "Prescription". Each is cast directly to
            /// the type ProtocolNeedsFix takes.
            /// </summary>
            internal void NotifyProtocolNeedsFix()
            {
                if (commandCallbacks.ws_Cmd.data["WSCaller"] is IEditPrescription)
                {
                    ((IEditPrescription)commandCallbacks.ws_Cmd.data["WSCaller"]).ProtocolNeedsFix(
                        (string)commandCallbacks.ws_Cmd.data["warningMessage"],
                        (Dictionary<global::Model.DoctorApi.GeneratedClassFromXSD.GetUsedTreatmentProtocolsAndDiagnosisByDoctor.CollectionItem, global::Model.DoctorApi.GeneratedClassFromXSD.GetUsedStepsOfTreatmentProtocolsByPatient.CollectionItem>)commandCallbacks.ws_Cmd.data["treatmentProtocolStepsForFix"],
                        (Dictionary<string, global::Model.DoctorApi.GeneratedClassFromXSD.GetUsedTreatmentProtocolsAndDiagnosisByDoctor.CollectionItem>)commandCallbacks.ws_Cmd.data["barcodesOfMedsAndProtocolsForFix"],
                        (Postman.JsonGeneratedClasses.Prescriptions.JSPrescription)syncMsg.wsResponses["Prescription"]);
                }
            }
            /// <summary>
            /// Handles a protocol step that is missing parameters, for a
            /// UCSelectTreatmentProtocolStep requester only.
            /// </summary>
            internal void NotifyStepMissingParameters()
            {
                if (commandCallbacks.ws_Cmd.data["WSCaller"] is eDoctor.Common.Controls.UCSelectTreatmentProtocolStep)
                {
                    // The error's own description is preferred. Because this sits inside the type
                    // test, the error object is only cast when the requester matches.
                    string sMessage = ((Postman.Services.IncorrectWSResponseErrorObj)syncMsg.getError()).GetErrorDescription();
                    // Null and empty both count as no description. For example, a description of
                    // "" means the response's user message is passed on instead.
                    if (sMessage == null || sMessage.Length == 0)
                    {
                        sMessage = syncMsg.getUserMsg();
                    }
                    ((eDoctor.Common.Controls.UCSelectTreatmentProtocolStep)commandCallbacks.ws_Cmd.data["WSCaller"]).MissingParametersAction(sMessage);
                }
            }
            /// <summary>
            /// Same message choice as NotifyStepMissingParameters, but for the treatment protocol
            /// wizard window.
            /// </summary>
            internal void NotifyWizardMissingParameters()
            {
                // Unlike the step handler, the message is built before the requester test. The
                // error is therefore cast, and throws on another error type, even when the
                // requester is not a TreatmentProtocolWizardWindow.
                string sMessage = ((Postman.Services.IncorrectWSResponseErrorObj)syncMsg.getError()).GetErrorDescription();
                if (sMessage == null || sMessage.Length == 0)
                {
                    sMessage = syncMsg.getUserMsg();
                }
                if (commandCallbacks.ws_Cmd.data["WSCaller"] is eDoctor.Forms.TreatmentProtocolWizardWindow)
                {
                    ((eDoctor.Forms.TreatmentProtocolWizardWindow)commandCallbacks.ws_Cmd.data["WSCaller"]).MissingParametersAction(sMessage);
                }
            }
            /// <summary>
            /// The PDF named under "filename" in the response is printed and/or shown no matter who
            /// asked for it.
            /// </summary>
            internal void DisplayPdf()
            {
                string filename = (string)syncMsg.wsResponses["filename"];
                //print
                if (commandCallbacks.ws_Cmd.data.ContainsKey("openPrinter"))
                {
                    // Printing depends only on whether the "openPrinter" key is present, not on
                    // its value. It happens before the branch below, so it also runs under the FTP
                    // automation.
                    Utilities.Utils.ConvertToPrintDialogFile(filename);
                }
                // Under RENVIREX FTP automation no window is shown. The file goes to RENVIREXManager
                // instead, so unattended runs are not blocked by UI.
                if (!RENVIREXManager.InsideRENVIREX_FTP_AUTOMATION)
                {
                    // Passes the file name together with the main window's current content.
                    Utils.ShowPDF(filename, System.Windows.Application.Current.MainWindow.Content);
                }
                else
                {
                    RENVIREXManager.HandlePDFforRENVIREX(filename);
                }
            }
            /// <summary>
            /// Only an IWorkingArea requester is served; otherwise the JSON is never parsed.
            /// </summary>
            internal void NotifyPrescriptionRetrieved()
            {
                if (commandCallbacks.ws_Cmd.data["WSCaller"] is IWorkingArea)
                {
                    // The prescription arrives as a JSON string and is turned into a
                    // JSPrescription with Newtonsoft.Json. The second argument to
                    // PrescriptionRetrieved is null on this path.
                    Postman.JsonGeneratedClasses.Prescriptions.JSPrescription jsPrescription = Newtonsoft.Json.JsonConvert.DeserializeObject<Postman.JsonGeneratedClasses.Prescriptions.JSPrescription>((string)syncMsg.wsResponses["jsonData_GetPrescriptionData"]);
                    ((IWorkingArea)commandCallbacks.ws_Cmd.data["WSCaller"]).PrescriptionRetrieved(jsPrescription, null);
                }
            }
            internal void NotifyReferralRetrieved()
            {
                if (commandCallbacks.ws_Cmd.data["WSCaller"] is IWorkingArea)
                {
                    // The referral is parsed the same way from the JSON string under
                    // "jsonData_GetReferralData".
                    Postman.JsonGeneratedClasses.Referrals.JSReferral jsReferral = Newtonsoft.Json.JsonConvert.DeserializeObject<Postman.JsonGeneratedClasses.Referrals.JSReferral>((string)syncMsg.wsResponses["jsonData_GetReferralData"]);
                    // Exam results are optional. They stay null unless the response has an
                    // "examResults" entry, and in that case the working area receives null.
                    List<global::Model.DoctorApi.GeneratedClassFromXSD.SearchExaminationResults.SearchExaminationResults> examResults = null;
                    if (syncMsg.wsResponses.ContainsKey("examResults"))
                    {
                        examResults = (List<global::Model.DoctorApi.GeneratedClassFromXSD.SearchExaminationResults.SearchExaminationResults>)syncMsg.wsResponses["examResults"];
                    }
                    ((IWorkingArea)commandCallbacks.ws_Cmd.data["WSCaller"]).ReferralRetrieved(jsReferral, null, examResults);
                }
            }
            /// <summary>
            /// This and the visit handlers below read the visit as a JSON string under "visit" and
            /// hand the deserialized JSVisit to the matching callback.
            /// </summary>
            internal void NotifyVisitSubmitted()
            {
                if (commandCallbacks.ws_Cmd.data["WSCaller"] is IViewVisit)
                {
                    // Parsed only after the type test, so a non-matching requester causes no
                    // parsing.
                    Postman.JsonGeneratedClasses.Visits.JSVisit jSVisit = Newtonsoft.Json.JsonConvert.DeserializeObject<Postman.JsonGeneratedClasses.Visits.JSVisit>((string)syncMsg.wsResponses["visit"]);
                    ((IViewVisit)commandCallbacks.ws_Cmd.data["WSCaller"]).VisitSubmitted(jSVisit);
                }
            }
            internal void NotifyVisitCancelled()
            {
                // An IViewVisit requester takes precedence; the HL7ViewerWindow branch is tried
                // only when this test fails.
                if (commandCallbacks.ws_Cmd.data["WSCaller"] is IViewVisit)
                {
                    Postman.JsonGeneratedClasses.Visits.JSVisit jSVisit = Newtonsoft.Json.JsonConvert.DeserializeObject<Postman.JsonGeneratedClasses.Visits.JSVisit>((string)syncMsg.wsResponses["visit"]);
                    ((IViewVisit)commandCallbacks.ws_Cmd.data["WSCaller"]).VisitCancelled(jSVisit);
                }
                else if (commandCallbacks.ws_Cmd.data["WSCaller"] is HL7ViewerWindow)
                {
                    ((HL7ViewerWindow)commandCallbacks.ws_Cmd.data["WSCaller"]).VisitCancelled(Newtonsoft.Json.JsonConvert.DeserializeObject<Postman.JsonGeneratedClasses.Visits.JSVisit>((string)syncMsg.wsResponses["visit"]));
                }
            }
            internal void NotifyVisitUpdated()
            {
                // Parsed before the type test, so the "visit" entry is read and deserialized even
                // when the requester is not an IViewVisit.
                Postman.JsonGeneratedClasses.Visits.JSVisit jSVisit = Newtonsoft.Json.JsonConvert.DeserializeObject<Postman.JsonGeneratedClasses.Visits.JSVisit>((string)syncMsg.wsResponses["visit"]);

                if (commandCallbacks.ws_Cmd.data["WSCaller"] is IViewVisit)
                {
                    ((IViewVisit)commandCallbacks.ws_Cmd.data["WSCaller"]).VisitUpdated(jSVisit);
                }
            }

            /// <summary>
            /// An IViewVisit requester receives the opened visit.
            /// </summary>
            internal void NotifyVisitOpened()
            {
                if (commandCallbacks.ws_Cmd.data["WSCaller"] is IViewVisit)
                {
                    Postman.JsonGeneratedClasses.Visits.JSVisit jSVisit = Newtonsoft.Json.JsonConvert.DeserializeObject<Postman.JsonGeneratedClasses.Visits.JSVisit>((string)syncMsg.wsResponses["visit"]);
                    ((IViewVisit)commandCallbacks.ws_Cmd.data["WSCaller"]).VisitOpened(jSVisit);
                }
            }
            /// <summary>
            /// An IViewVisit requester receives the closed visit.
            /// </summary>
            internal void NotifyVisitClosed()
            {
                if (commandCallbacks.ws_Cmd.data["WSCaller"] is IViewVisit)
                {
                    Postman.JsonGeneratedClasses.Visits.JSVisit jSVisit = Newtonsoft.Json.JsonConvert.DeserializeObject<Postman.JsonGeneratedClasses.Visits.JSVisit>((string)syncMsg.wsResponses["visit"]);
                    ((IViewVisit)commandCallbacks.ws_Cmd.data["WSCaller"]).VisitClosed(jSVisit);
                }
            }
            /// <summary>
            /// Here the requester is tested as IGetActiveVisit rather than IViewVisit.
            /// </summary>
            internal void NotifyActiveVisitRetrieved()
            {
                if (commandCallbacks.ws_Cmd.data["WSCaller"] is IGetActiveVisit)
                {
                    Postman.JsonGeneratedClasses.Visits.JSVisit jSVisit = Newtonsoft.Json.JsonConvert.DeserializeObject<Postman.JsonGeneratedClasses.Visits.JSVisit>((string)syncMsg.wsResponses["visit"]);
                    ((IGetActiveVisit)commandCallbacks.ws_Cmd.data["WSCaller"]).ActiveVisitRetrieved(jSVisit);
                }
            }
            /// <summary>
            /// The doctor's active prescribing units have arrived (sorted). The caller gets the
            /// list; the session's doctor, fetched from the service when not known yet, gets a
            /// unit: on a change request the next one in the list (there is no chooser, so the
            /// request steps through the doctor's units), otherwise the current one while it is
            /// still active, else the first. The caller then hears whether this was the first unit
            /// of the session.
            /// </summary>
            internal void NotifyDoctorPrescribingUnitsRetrieved(List<PrescribingUnit> prescribingUnits)
            {
                if (commandCallbacks.ws_Cmd.data["WSCaller"] is ILogin)
                {
                    ILogin login = (ILogin)commandCallbacks.ws_Cmd.data["WSCaller"];
                    // The login gets the full list before any unit is picked, so the list is
                    // already in place when DoctorPrescribingUnitHasBeenSelected runs at the end.
                    login.SetDoctorPrescribingUnits(prescribingUnits);
                    if (MainViewModel.doctorSessionInfo.doctor == null)
                    {
                        // Fetched only when the session has no doctor yet; an existing doctor
                        // object is kept and updated in place.
                        MainViewModel.doctorSessionInfo.doctor = ConvertersFromModelToUIClass.getDoctor();
                    }
                    DoctorInfo doctor = MainViewModel.doctorSessionInfo.doctor;
                    // Taken before any change, so on the first run the login is told true even
                    // when a change was requested.
                    bool bFirstTimeSet = doctor.currentPrescribingUnit == null;
                    // FindIndex matches on id, not on the object. For example, units with ids 7,
                    // 9, 12 and a current id of 9 give 1. The result is -1 when there is no
                    // current unit or it is no longer listed.
                    int current = bFirstTimeSet ? -1 : prescribingUnits.FindIndex(unit => unit.id == doctor.currentPrescribingUnit.id);
                    if (commandCallbacks.ws_Cmd.data.ContainsKey("ChangeUnitRequest"))
                    {
                        // Steps one forward and wraps: with 3 units and current 2, this picks
                        // (2+1) % 3 = 0, the first. With current -1 it picks index 0. At least one
                        // unit must be listed, because a count of 0 makes the modulo divide by
                        // zero.
                        doctor.currentPrescribingUnit = prescribingUnits[(current + 1) % prescribingUnits.Count];
                    }
                    else if (current < 0)
                    {
                        // Reached only with no change request and no listed current unit. When the
                        // current unit is found and no change is asked for, it is left as it was.
                        doctor.currentPrescribingUnit = prescribingUnits[0];
                    }
                    // Reports whether the doctor had no unit before this response, as worked out
                    // before any assignment above.
                    login.DoctorPrescribingUnitHasBeenSelected(bFirstTimeSet);
                }
            }
            /// <summary>
            /// Same list and key as the EDIT_VISIT step in NotifyDoctorLimitsRetrieved, without the
            /// limits or the visit callback.
            /// </summary>
            internal void NotifyTreatmentProtocolsOfSpecialty()
            {
                if (commandCallbacks.ws_Cmd.data["WSCaller"] is IGetActiveVisit)
                {
                    ((IGetActiveVisit)commandCallbacks.ws_Cmd.data["WSCaller"]).SetTreatmentProtocolsOfSpecialty((List<global::Model.DoctorApi.GeneratedClassFromXSD.SearchTreatmentProtocolsByDoctor.PageItem>)syncMsg.wsResponses["TreatmentProtocolsByDoctor"]);
                }
            }
            /// <summary>
            /// An IDeleteTreatmentProtocolStep requester is told the step is gone; no response data
            /// is passed.
            /// </summary>
            internal void NotifyProtocolStepDeleted()
            {
                if (commandCallbacks.ws_Cmd.data["WSCaller"] is IDeleteTreatmentProtocolStep)
                {
                    ((IDeleteTreatmentProtocolStep)commandCallbacks.ws_Cmd.data["WSCaller"]).ProtocolStepDeleted();
                }
            }
            internal void NotifyDoctorOpinionRetrieved()
            {
                // The opinion is looked up by the prescription editor, which fills the copied
                // doctor's details from it.
                if (commandCallbacks.ws_Cmd.data["WSCaller"] is PrescriptionControl)
                {
                    ((PrescriptionControl)commandCallbacks.ws_Cmd.data["WSCaller"]).RetreiveDigitalGnomateusiDoctor((global::Model.DoctorApi.GeneratedClassFromXSD.GetDoctorOpinion.GetDoctorOpinion)syncMsg.wsResponses["DoctorOpinion"]);
                }
            }
            /// <summary>
            /// Passes the grouped result under "groupOfActiveSubstances" to the step selector.
            /// NotifyRepeatStepReady reads the same key but sends it to the wizard's final submit.
            /// </summary>
            internal void NotifyStepActiveSubstancesRetrieved()
            {
                if (commandCallbacks.ws_Cmd.data["WSCaller"] is eDoctor.Common.Controls.UCSelectTreatmentProtocolStep)
                {
                    ((eDoctor.Common.Controls.UCSelectTreatmentProtocolStep)commandCallbacks.ws_Cmd.data["WSCaller"]).setGroupOfActiveSubstancesInTreatmentProtocolStep((global::Model.DoctorApi.GeneratedClassFromXSD.GetGroupOfActiveSubOfTreatmentProtocolByStepOfPatient.GetGroupOfActiveSubOfTreatmentProtocolByStepOfPatient)syncMsg.wsResponses["groupOfActiveSubstances"]);
                }
            }
            internal void NotifyRepeatStepReady()
            {
                // A repeated step goes straight to the wizard's final submit with the groups of
                // active substances the service returned for it.
                if (commandCallbacks.ws_Cmd.data["WSCaller"] is ISetTreatmentProtocolWizardData)
                {
                    ((ISetTreatmentProtocolWizardData)commandCallbacks.ws_Cmd.data["WSCaller"]).goForFinalRepeatStepSubmit((global::Model.DoctorApi.GeneratedClassFromXSD.GetGroupOfActiveSubOfTreatmentProtocolByStepOfPatient.GetGroupOfActiveSubOfTreatmentProtocolByStepOfPatient)syncMsg.wsResponses["groupOfActiveSubstances"]);
                }
            }
            /// <summary>
            /// Both values come from the response: the barcodes under "preBarcodes" and a flag
            /// under "MDMedicinesUpToDate". The flag is unboxed to bool, so a value of another type
            /// throws instead of defaulting.
            /// </summary>
            internal void NotifyPrescriptionDataNeeded()
            {
                if (commandCallbacks.ws_Cmd.data["WSCaller"] is MedicinesStatisticsViewModel)
                {
                    ((MedicinesStatisticsViewModel)commandCallbacks.ws_Cmd.data["WSCaller"]).retrievePrescriptionDataNeeded((List<string>)syncMsg.wsResponses["preBarcodes"], (bool)syncMsg.wsResponses["MDMedicinesUpToDate"]);
                }
            }
        }
    }
}
