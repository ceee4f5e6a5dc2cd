/*
 * Runs one web-service command and routes its reply by outcome and by operation. callWsLayer can
 * raise the global busy indicator, then calls AlvarelWS.runOperation, which hands back the reply
 * as its return value. The method then branches on whether the reply carries an error and on the
 * command's wsOperation. An error goes either to a dedicated notification or to an information box
 * with the service message. A success goes to a WsReplyHandlers, WsResponseCallbacks or
 * WsCommandCallbacks method, or to an inline delegate that calls the object stored under the
 * "WSCaller" key of the command data. Exceptions are logged through the "UIPolicy" policy and
 * shown as a generic error, and the busy indicator is lowered in finally whenever it was raised.
 */
using eDoctor.Entities;
using eDoctor.ViewModel;
using Microsoft.Practices.EnterpriseLibrary.ExceptionHandling;
using Model.DoctorApi.GeneratedClassFromXSD.SearchDoctorsPrescribingUnits;
using Postman;
using Postman.Services;
using System;
using System.Collections.Generic;
using System.Windows;

namespace eDoctor.Common
{
    internal static partial class Utils
    {
        /// <summary>
        /// Executes ws_Cmd and dispatches on its reply. showMsgOnSuccess adds the service's user
        /// message as an information box before the success handler runs. bShowBlockUI controls
        /// both raising and lowering the busy indicator, so a caller that passes false gets no
        /// indicator at all. Most handlers are not called here directly but passed to
        /// runFun_WithDispatcher. browserData is not read anywhere in this method.
        /// </summary>
        private static void callWsLayer(AlvarelWS_CMD ws_Cmd, Dictionary<string, object> browserData, bool showMsgOnSuccess, bool bShowBlockUI = true)
        {
            // Everything, including the early returns in the error branch, runs inside this try,
            // so the finally block lowers the indicator on every path out.
            try
            {
                // The block-UI text is picked from the operation, so it matches the command being
                // run.
                if (bShowBlockUI)
                {
                    setGlobalBusyIndicator(true);

                    setBlockUIMessageByOperation(ws_Cmd.wsOperation);
                }

                // The reply is taken from the call's return value rather than from a callback.
                // Every branch below reads this one object, so no handler runs before the service
                // has answered.
                WsResponseToUI_Abstract syncMsg = AlvarelWS.runOperation(ws_Cmd, null);

                // WsCommandCallbacks, WsResponseCallbacks and WsReplyHandlers read the command and its reply from these.
                WsCommandCallbacks commandCallbacks = new WsCommandCallbacks { ws_Cmd = ws_Cmd };
                // responseCallbacks holds the reply cast to WsResponseToUI, which gives access to
                // IdentifierForErroneousEntity and wsResponses. replyHandlers keeps the abstract
                // type. Both share the same commandCallbacks, so all three see the same command.
                WsResponseCallbacks responseCallbacks = new WsResponseCallbacks { commandCallbacks = commandCallbacks, syncMsg = (WsResponseToUI)syncMsg };
                WsReplyHandlers replyHandlers = new WsReplyHandlers { commandCallbacks = commandCallbacks, syncMsg = syncMsg };

                // An error reply never reaches the success switch, and a success reply never
                // reaches the error fallback message.
                if (syncMsg.hasError())
                {
                    // The exact runtime type is compared, not an 'is' test, so a subclass of
                    // ParsingResponseErrorObj would not match here. A parse failure shows the user
                    // message and returns before any per-operation error handling.
                    if (syncMsg.getError().GetType() == typeof(ParsingResponseErrorObj))
                    {
                        ShowMessageBoxFromThread(syncMsg.getUserMsg(), "Ενημέρωση", MessageBoxButton.OK, MessageBoxImage.Information, null);
                        return;
                    }
                    // Any error that is neither exactly ParsingResponseErrorObj nor exactly
                    // IncorrectWSResponseErrorObj throws here. That lands in the catch block
                    // below, where it is logged and shown as the generic error box.
                    if (syncMsg.getError().GetType() != typeof(IncorrectWSResponseErrorObj))
                    {
                        throw new Exception("Should never be reached. All the response errors must be IncorrectWSResponseErrorObj.");
                    }
                    // Cases that return have their own error notification. Cases that break, and
                    // operations without a case, continue to the generic service-message box after
                    // the switch.
                    switch (ws_Cmd.wsOperation)
                    {
                        // Failure to load prescribing units gets an error-icon box whose caption
                        // names the failed retrieval, instead of the generic information box.
                        case AlvarelWS_OPERATION.GET_ALL_DOCTOR_PRESCRIBING_UNITS:
                            ShowMessageBoxFromThread(syncMsg.getUserMsg(), "Σφάλμα κατά την ανάκτηση των μονάδων συνταγογράφησης.", MessageBoxButton.OK, MessageBoxImage.Hand, null);
                            return;
                        case AlvarelWS_OPERATION.GET_COPY_DOCTOR_INFO:
                            runFun_WithDispatcher(responseCallbacks.NotifyCopyDoctorNotFound);
                            return;
                        // Both allergy-update operations share one error notification, matching
                        // their shared handler on success.
                        case AlvarelWS_OPERATION.PATIENT_ALLERGIES_UPD:
                        case AlvarelWS_OPERATION.ALVAREL_PATIENT_ALLERGIES_UPDATE:
                            runFun_WithDispatcher(responseCallbacks.NotifyAllergiesUpdateError);
                            return;
                        case AlvarelWS_OPERATION.YPOSTIRIKTIKA_ASTHENI_SINTAGOLOGISIS_OU_DRWNTOS:
                            runFun_WithDispatcher(responseCallbacks.NotifyStepMissingParameters);
                            return;
                        case AlvarelWS_OPERATION.WI_updatePatient:
                            runFun_WithDispatcher(responseCallbacks.NotifyUpdatePatientError);
                            return;
                        case AlvarelWS_OPERATION.WI_getTreatmentProtocols:
                            runFun_WithDispatcher(responseCallbacks.NotifyTreatmentProtocolsRetrieveError);
                            return;
                        case AlvarelWS_OPERATION.WI_setBiometrics:
                            runFun_WithDispatcher(responseCallbacks.NotifyBiometricsUpdateError);
                            return;
                        case AlvarelWS_OPERATION.WI_createPatient:
                            runFun_WithDispatcher(responseCallbacks.NotifyEKAAPatientSaveError);
                            return;
                        case AlvarelWS_OPERATION.ENARXI_VIMATOS_ANTIMETOPISIS_ASTHENI:
                            runFun_WithDispatcher(responseCallbacks.NotifyWizardMissingParameters);
                            return;
                        // Checks run in a fixed order: violation details first, then a named
                        // entity, then the generic message. For example, a refusal with two
                        // violation details goes to the override prompt even if an entity
                        // identifier is also set.
                        case AlvarelWS_OPERATION.WI_setPrescription:
                        case AlvarelWS_OPERATION.WI_setPrescription_Temporarily:
                            // Broken rules are offered for override; a medicine the service names
                            // is pointed at; any other refusal is shown as it is.
                            if (((IncorrectWSResponseErrorObj)syncMsg.getError()).getViolationDetails().Count > 0)
                            {
                                runFun_WithDispatcher(responseCallbacks.NotifyPrescriptionOverrideReasonsNeeded);
                                return;
                            }
                            // IdentifierForErroneousEntity is read from the WsResponseToUI cast
                            // held by responseCallbacks; an empty or null value is treated as
                            // absent.
                            if (!string.IsNullOrEmpty(responseCallbacks.syncMsg.IdentifierForErroneousEntity))
                            {
                                runFun_WithDispatcher(responseCallbacks.NotifyMedWithBarcodeError);
                                return;
                            }
                            // Reaching break means no violations and no named entity, so the plain
                            // service message below is what the user sees.
                            break;
                        // Visits only have the violation check; a visit refusal without violation
                        // details goes straight to the generic message.
                        case AlvarelWS_OPERATION.WI_createVisit:
                        case AlvarelWS_OPERATION.WI_closeVisit:
                            // Rules a visit breaks are offered for override.
                            if (((IncorrectWSResponseErrorObj)syncMsg.getError()).getViolationDetails().Count > 0)
                            {
                                runFun_WithDispatcher(responseCallbacks.NotifyVisitOverrideReasonsNeeded);
                                return;
                            }
                            break;
                        case AlvarelWS_OPERATION.WI_setReferral:
                        case AlvarelWS_OPERATION.WI_setReferral_Temporarily:
                            // The same for referrals, where the entity named is the examination
                            // that lacks a reason.
                            if (((IncorrectWSResponseErrorObj)syncMsg.getError()).getViolationDetails().Count > 0)
                            {
                                runFun_WithDispatcher(responseCallbacks.NotifyReferralOverrideReasonsNeeded);
                                return;
                            }
                            if (!string.IsNullOrEmpty(responseCallbacks.syncMsg.IdentifierForErroneousEntity))
                            {
                                runFun_WithDispatcher(responseCallbacks.NotifyMissingExaminationReason);
                                return;
                            }
                            break;
                    }
                    // Any refusal not handled above: the service message is shown, owned by the
                    // caller window when there is one.
                    if (ws_Cmd.data.ContainsKey("WSCaller") && ws_Cmd.data["WSCaller"] is Window)
                    {
                        ShowMessageBoxFromThread(syncMsg.getUserMsg(), "Ενημέρωση", MessageBoxButton.OK, MessageBoxImage.Information, (Window)ws_Cmd.data["WSCaller"]);
                    }
                    else
                    {
                        ShowMessageBoxFromThread(syncMsg.getUserMsg(), "Ενημέρωση", MessageBoxButton.OK, MessageBoxImage.Information, null);
                    }
                }
                else
                {
                    // The success message is shown before the operation's handler is dispatched,
                    // whatever the operation is.
                    if (showMsgOnSuccess)
                    {
                        ShowMessageBoxFromThread(syncMsg.getUserMsg(), "Ενημέρωση", MessageBoxButton.OK, MessageBoxImage.Information, null);
                    }
                    // Each case passes its handler to runFun_WithDispatcher. An operation with no
                    // case here gets only the optional success message above.
                    switch (ws_Cmd.wsOperation)
                    {
                        case AlvarelWS_OPERATION.GET_ALL_DOCTOR_PRESCRIBING_UNITS:
                            {
                                // The reply dictionary must hold a SearchDoctorsPrescribingUnits
                                // under "DoctorsPrescribingUnits". A missing key or another type
                                // throws, which is caught below as a generic error.
                                List<PrescribingUnit> doctorPrescribingUnits = ConvertersFromModelToUIClass.convertToDoctorsPrescribingUnits((SearchDoctorsPrescribingUnits)((Dictionary<string, object>)syncMsg.wsResponses)["DoctorsPrescribingUnits"]);
                                // Only a non-null empty list counts as "no active unit". A null
                                // list fails this test and falls through to the next condition.
                                if (doctorPrescribingUnits != null && doctorPrescribingUnits.Count < 1)
                                {
                                    ShowMessageBoxFromThread("Δεν βρέθηκε ενεργή μονάδα συνταγογράφησης!", "Σφάλμα", MessageBoxButton.OK, MessageBoxImage.Exclamation, null);
                                    // With no usable unit the main window's content is taken as a
                                    // Page and navigated to MainWindow.xaml. This cast requires
                                    // the main window to be hosting a Page at that moment.
                                    runFun_WithDispatcher(delegate
                                    {
                                        ((System.Windows.Controls.Page)System.Windows.Application.Current.MainWindow.Content).NavigationService.Navigate(new Uri("MainWindow.xaml", UriKind.Relative));
                                    });
                                }
                                else if (ws_Cmd.data.ContainsKey("ChangeUnitRequest") || MainViewModel.doctorSessionInfo.doctor == null || MainViewModel.doctorSessionInfo.doctor.currentPrescribingUnit == null || MainViewModel.doctorSessionInfo.doctor.currentPrescribingUnit.getHtmlSiteEquivalentText() == "")
                                {
                                    runFun_WithDispatcher(delegate
                                    {
                                        // The delegate captures doctorPrescribingUnits, so the
                                        // callback receives the list converted above rather than
                                        // reading the reply again.
                                        responseCallbacks.NotifyDoctorPrescribingUnitsRetrieved(doctorPrescribingUnits);
                                    });
                                }
                                break;
                            }
                        case AlvarelWS_OPERATION.GET_LIMITS_AND_UNIT:
                            runFun_WithDispatcher(replyHandlers.NotifyPrescribingUnitAndLimits);
                            break;
                        case AlvarelWS_OPERATION.GET_TREATMENT_PROTOCOLS_AND_LIMITS_AND_UNIT:
                            // Two handlers are dispatched in this order: first the prescribing
                            // unit and limits, then the specialty's treatment protocols.
                            runFun_WithDispatcher(replyHandlers.NotifyPrescribingUnitAndLimits);
                            runFun_WithDispatcher(responseCallbacks.NotifyTreatmentProtocolsOfSpecialty);
                            break;
                        case AlvarelWS_OPERATION.GET_ACTIVE_VISIT:
                            runFun_WithDispatcher(replyHandlers.NotifyActiveVisitWithStepsRetrieved);
                            break;
                        case AlvarelWS_OPERATION.GET_VISIT_BY_BARCODE:
                            runFun_WithDispatcher(replyHandlers.NotifyVisitRetrieved);
                            break;
                        case AlvarelWS_OPERATION.CANCEL_VISIT:
                            runFun_WithDispatcher(responseCallbacks.NotifyVisitCancelled);
                            break;
                        case AlvarelWS_OPERATION.DELETE_VISIT_STEP:
                            runFun_WithDispatcher(responseCallbacks.NotifyProtocolStepDeleted);
                            break;
                        case AlvarelWS_OPERATION.GET_PRESCRIPTION_BY_BARCODE:
                        case AlvarelWS_OPERATION.GET_PRESCRIPTION_FROM_HISTORY:
                            runFun_WithDispatcher(replyHandlers.NotifyPrescriptionFetched);
                            break;
                        case AlvarelWS_OPERATION.WI_setPrescription:
                        case AlvarelWS_OPERATION.WI_setPrescription_Temporarily:
                            runFun_WithDispatcher(replyHandlers.NotifyPrescriptionSaved);
                            break;
                        case AlvarelWS_OPERATION.CANCEL_PRESCRIPTION:
                        case AlvarelWS_OPERATION.CANCEL_PRESCRIPTION_HL7:
                            runFun_WithDispatcher(replyHandlers.NotifyPrescriptionCancelled);
                            break;
                        case AlvarelWS_OPERATION.NO_PAPER_PRESCRIPTION:
                            // No reply data is read here; the only effect is a fixed success box
                            // with the asterisk icon.
                            runFun_WithDispatcher(delegate
                            {
                                ShowMessageBoxFromThread("Η ηλεκτρονική αποστολή της συνταγής ήταν επιτυχής!", "Ενημέρωση", MessageBoxButton.OK, MessageBoxImage.Asterisk, null);
                            });
                            break;
                        case AlvarelWS_OPERATION.FETCH_PRESCRIPTIONS_INFO:
                            runFun_WithDispatcher(replyHandlers.NotifyPrescriptionSearchResults);
                            break;
                        case AlvarelWS_OPERATION.GET_REFERRAL_BY_BARCODE:
                        case AlvarelWS_OPERATION.GET_REFERRAL_FROM_HISTORY:
                            runFun_WithDispatcher(replyHandlers.NotifyReferralFetched);
                            break;
                        case AlvarelWS_OPERATION.GET_REFERRAL_BY_BARCODE_FOR_EDIT:
                            runFun_WithDispatcher(replyHandlers.NotifyReferralRetrievedForEdit);
                            break;
                        case AlvarelWS_OPERATION.WI_setReferral:
                        case AlvarelWS_OPERATION.WI_setReferral_Temporarily:
                            runFun_WithDispatcher(replyHandlers.NotifyReferralSaved);
                            break;
                        case AlvarelWS_OPERATION.CANCEL_REFERRAL:
                            runFun_WithDispatcher(replyHandlers.NotifyReferralCancelled);
                            break;
                        case AlvarelWS_OPERATION.NO_PAPER_EXPRES:
                            runFun_WithDispatcher(delegate
                            {
                                ShowMessageBoxFromThread("Η ηλεκτρονική αποστολή του παραπεμπτικού ήταν επιτυχής!", "Ενημέρωση", MessageBoxButton.OK, MessageBoxImage.Asterisk, null);
                            });
                            break;
                        case AlvarelWS_OPERATION.FETCH_REFERRALS_INFO:
                            runFun_WithDispatcher(replyHandlers.NotifyReferralSearchResults);
                            break;
                        case AlvarelWS_OPERATION.PRINT:
                        case AlvarelWS_OPERATION.PREP_FOR_PRINT:
                        case AlvarelWS_OPERATION.PRINT_PDF:
                            // All three print operations end in the same PDF display, so they must
                            // all return the PDF in the same reply shape.
                            runFun_WithDispatcher(responseCallbacks.DisplayPdf);
                            break;
                        case AlvarelWS_OPERATION.GET_COPY_DOCTOR_INFO:
                            runFun_WithDispatcher(replyHandlers.NotifyCopyDoctorRetrieved);
                            break;
                        case AlvarelWS_OPERATION._GetDoctorOpinion:
                            runFun_WithDispatcher(responseCallbacks.NotifyDoctorOpinionRetrieved);
                            break;
                        case AlvarelWS_OPERATION.GET_PATIENT_ALLERGIES:
                        case AlvarelWS_OPERATION.PATIENT_ALLERGIES_GET:
                            runFun_WithDispatcher(replyHandlers.NotifyPatientAllergiesRetrieved);
                            break;
                        case AlvarelWS_OPERATION.PATIENT_ALLERGIES_UPD:
                        case AlvarelWS_OPERATION.ALVAREL_PATIENT_ALLERGIES_UPDATE:
                            runFun_WithDispatcher(replyHandlers.NotifyPatientAllergiesUpdated);
                            break;
                        case AlvarelWS_OPERATION.YPOSTIRIKTIKA_ASTHENI_SINTAGOLOGISIS_OU_DRWNTOS:
                            runFun_WithDispatcher(responseCallbacks.NotifyStepActiveSubstancesRetrieved);
                            break;
                        case AlvarelWS_OPERATION.ENARXI_VIMATOS_ANTIMETOPISIS_ASTHENI:
                            runFun_WithDispatcher(responseCallbacks.NotifyRepeatStepReady);
                            break;
                        case AlvarelWS_OPERATION.DEACTIVATE_TREATMENT_PROTOCOLS:
                            // These handlers live on commandCallbacks because they need only the
                            // command, not the reply.
                            runFun_WithDispatcher(commandCallbacks.NotifyTreatmentProtocolsDeactivated);
                            break;
                        case AlvarelWS_OPERATION.WI_confirmDHPCMessages:
                            runFun_WithDispatcher(commandCallbacks.NotifyDHPCsUpdate);
                            break;
                        case AlvarelWS_OPERATION.SET_REFERENCE_ANSWER:
                            runFun_WithDispatcher(replyHandlers.NotifyReferencesUpdated);
                            break;
                        case AlvarelWS_OPERATION.GetSocInsur:
                            runFun_WithDispatcher(replyHandlers.NotifySocialInsurancesRetrieved);
                            break;
                        case AlvarelWS_OPERATION.FETCH_MD_SPEC_DATA:
                            runFun_WithDispatcher(responseCallbacks.NotifyPrescriptionDataNeeded);
                            break;
                        case AlvarelWS_OPERATION.WI_getPatient:
                            runFun_WithDispatcher(replyHandlers.NotifyPatientRetrieved);
                            break;
                        case AlvarelWS_OPERATION.WI_createVisit:
                            runFun_WithDispatcher(responseCallbacks.NotifyVisitSubmitted);
                            break;
                        case AlvarelWS_OPERATION.WI_updateVisit:
                            runFun_WithDispatcher(responseCallbacks.NotifyVisitUpdated);
                            break;
                        case AlvarelWS_OPERATION.WI_closeVisit:
                            runFun_WithDispatcher(responseCallbacks.NotifyVisitClosed);
                            break;
                        case AlvarelWS_OPERATION.WI_openVisit:
                            runFun_WithDispatcher(responseCallbacks.NotifyVisitOpened);
                            break;
                        case AlvarelWS_OPERATION.WI_getFreeVisitsLimit:
                            runFun_WithDispatcher(replyHandlers.NotifyVisitQuotaRetrieved);
                            break;
                        case AlvarelWS_OPERATION.WI_getRelocationData_Barcode:
                            runFun_WithDispatcher(delegate
                            {
                                // The "WSCaller" entry is read with the indexer, without a
                                // ContainsKey test. The "reference" reply value must be a JSON
                                // string; it is deserialized into a JSReference and passed on only
                                // when the caller implements IGetActiveVisit.
                                if (ws_Cmd.data["WSCaller"] is IGetActiveVisit)
                                    ((IGetActiveVisit)ws_Cmd.data["WSCaller"]).ReferralOfAnotherDoctorRetrieved(Newtonsoft.Json.JsonConvert.DeserializeObject<Postman.JsonGeneratedClasses.References.JSReference>((string)responseCallbacks.syncMsg.wsResponses["reference"]));
                            });
                            break;
                        case AlvarelWS_OPERATION.WI_getReferralDataInitial_Barcode:
                        case AlvarelWS_OPERATION.WI_completeReferral:
                            runFun_WithDispatcher(delegate
                            {
                                // One delegate serves two operations, and in both the "referral"
                                // value is deserialized from a JSON string. Completing a referral
                                // calls only ReferralDispensed. The initial barcode lookup calls
                                // ReferralRetrievedForDispense and then
                                // ExaminationResultsRetrieved, so only that lookup needs an
                                // "examResults" entry.
                                if (!(ws_Cmd.data["WSCaller"] is IDispenseReferral))
                                    return;
                                IDispenseReferral dispenseReferral = (IDispenseReferral)ws_Cmd.data["WSCaller"];
                                Postman.JsonGeneratedClasses.Referrals.JSReferral referral = Newtonsoft.Json.JsonConvert.DeserializeObject<Postman.JsonGeneratedClasses.Referrals.JSReferral>((string)responseCallbacks.syncMsg.wsResponses["referral"]);
                                if (ws_Cmd.wsOperation == AlvarelWS_OPERATION.WI_completeReferral)
                                {
                                    dispenseReferral.ReferralDispensed(referral);
                                    return;
                                }
                                dispenseReferral.ReferralRetrievedForDispense(referral);
                                // The cast requires "examResults" to hold a List of
                                // SearchExaminationResults; another type throws at this point.
                                dispenseReferral.ExaminationResultsRetrieved((List<global::Model.DoctorApi.GeneratedClassFromXSD.SearchExaminationResults.SearchExaminationResults>)responseCallbacks.syncMsg.wsResponses["examResults"]);
                            });
                            break;
                        case AlvarelWS_OPERATION.WI_completeReferralPartly:
                            runFun_WithDispatcher(replyHandlers.NotifyReferralDispensedPartially);
                            break;
                        case AlvarelWS_OPERATION.WI_getCompletedReferrals:
                            runFun_WithDispatcher(replyHandlers.NotifyReferralsRetrieved);
                            break;
                        case AlvarelWS_OPERATION.WI_getReferralResultsKeysData:
                            runFun_WithDispatcher(delegate
                            {
                                // Both lists are passed in a single call, so the reply must
                                // contain both "ExamIndicatorRelations" and "ExaminationResults"
                                // entries of the listed types.
                                if (ws_Cmd.data["WSCaller"] is IUpdateExaminationResults)
                                    ((IUpdateExaminationResults)ws_Cmd.data["WSCaller"]).ExamIndicatorRelationsRetrieved(
                                        (List<global::Model.DoctorApi.GeneratedClassFromXSD.SearchExamIndicatorRelations.SearchExamIndicatorRelations>)responseCallbacks.syncMsg.wsResponses["ExamIndicatorRelations"],
                                        (List<global::Model.DoctorApi.GeneratedClassFromXSD.SearchExaminationResults.SearchExaminationResults>)responseCallbacks.syncMsg.wsResponses["ExaminationResults"]);
                            });
                            break;
                        case AlvarelWS_OPERATION.WI_setReferralResultsData:
                            runFun_WithDispatcher(replyHandlers.NotifyExaminationResultsUpdated);
                            break;
                        case AlvarelWS_OPERATION.WI_getHistory:
                            runFun_WithDispatcher(replyHandlers.NotifyPatientHistoryRetrieved);
                            break;
                        case AlvarelWS_OPERATION.WI_getTreatmentProtocols:
                            runFun_WithDispatcher(replyHandlers.NotifyTreatmentProtocolsRetrieved);
                            break;
                        case AlvarelWS_OPERATION.WI_getBiometrics:
                            // Two handlers run for one biometrics reply, in this order.
                            runFun_WithDispatcher(replyHandlers.NotifyBiometricDataRetrieved);
                            runFun_WithDispatcher(replyHandlers.NotifyBiometricsRetrieved);
                            break;
                        case AlvarelWS_OPERATION.WI_setBiometrics:
                            runFun_WithDispatcher(replyHandlers.NotifyBiometricsSaved);
                            break;
                        case AlvarelWS_OPERATION.WI_getPatientData:
                            runFun_WithDispatcher(replyHandlers.NotifyPatientDataRetrieved);
                            break;
                        case AlvarelWS_OPERATION.WI_updatePatient:
                            runFun_WithDispatcher(replyHandlers.NotifyPatientUpdated);
                            break;
                        case AlvarelWS_OPERATION.WI_createPatient:
                            runFun_WithDispatcher(delegate
                            {
                                // Only a CreateEKAAPatientWindow caller is notified; any other
                                // caller type gets nothing beyond the optional success message.
                                if (ws_Cmd.data["WSCaller"] is eDoctor.Forms.CreateEKAAPatientWindow)
                                    ((eDoctor.Forms.CreateEKAAPatientWindow)ws_Cmd.data["WSCaller"]).EKAAPatientCreated();
                            });
                            break;
                        case AlvarelWS_OPERATION.WI_getRelocationData:
                            runFun_WithDispatcher(replyHandlers.NotifyReferenceDoctorsDataRetrieved);
                            break;
                        case AlvarelWS_OPERATION.WI_relocate:
                            runFun_WithDispatcher(delegate
                            {
                                // The "reference" value is passed to ReferenceSaved as a string,
                                // without deserializing it, and only when the caller is a
                                // NewReferenceWindow.
                                if (ws_Cmd.data["WSCaller"] is eDoctor.Forms.NewReferenceWindow)
                                    ((eDoctor.Forms.NewReferenceWindow)ws_Cmd.data["WSCaller"]).ReferenceSaved((string)responseCallbacks.syncMsg.wsResponses["reference"]);
                            });
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                // The exception is wrapped in an ApplicationException and handed to the Enterprise
                // Library "UIPolicy" exception policy. The user then sees a generic error box that
                // does not include the exception text.
                ExceptionPolicy.HandleException(new ApplicationException("Ooooops we did it again. !!! =>", ex), "UIPolicy");
                ShowMessageBoxFromThread("Συνέβη κάποιο λάθος.", "Σφάλμα", MessageBoxButton.OK, MessageBoxImage.Hand, null);
            }
            finally
            {
                // The indicator is lowered only when this call raised it. Handlers given to
                // runFun_WithDispatcher may not have finished by this point.
                if (bShowBlockUI)
                {
                    setGlobalBusyIndicator(false);
                }
            }
        }
    }
}
