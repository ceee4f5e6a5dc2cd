using eDoctor.Common.Controls;
using eDoctor.Enums;
using eDoctor.Enums.PatientEnums;
using eDoctor.Model.DoctorApi.FetchPrescriptions.SchemaVer2;
using eDoctor.Repositories.PersistentObjects;
using eDoctor.Repositories.PersistentObjects.ApiSchemasObjects;
using eDoctor.Reports;
using eDoctor.Reports.ViewModel.Helpers;
using eDoctor.Utility;
using eDoctor.View;
using eDoctor.View.AdminPharmacy;
using eDoctor.View.BaseUC;
using eDoctor.View.InputDataActiveDoseIssueAndPrintData;
using eDoctor.View.SecondaryPanel.ActiveDoseWindows;
using eDoctor.View.SecondaryPanel.BaseSecondaryPanel;
using eDoctor.View.SendPrescriptionToArchiveOnSite;
using eDoctor.View.SideWindow;
using eDoctor.View.ThirdPartyServices;
using eDoctor.ViewModel;
using eDoctor.WEB;
using eDoctor.WEB.CommunicationObj;
using GalaSoft.MvvmLight.Messaging;
using Microsoft.Practices.EnterpriseLibrary.ExceptionHandling;
using Microsoft.Win32;
using Model.DoctorApi.DoctorsPrescribingUnits;
using Model.DoctorApi.GeneratedClassFromXSD;
using Model.DoctorApi.GeneratedClassFromXSD.FetchPrescriptionDataResponseSchema;
using Model.DoctorApi.GeneratedClassFromXSD.FetchPrescriptionsInfo;
using Model.DoctorApi.GeneratedClassFromXSD.FetchPrescriptionsInfo.v2;
using Model.DoctorApi.GeneratedClassFromXSD.FetchPrescriptionWithStatus;
using Model.DoctorApi.GeneratedClassFromXSD.GetDisposableAntibiotic;
using Model.DoctorApi.GeneratedClassFromXSD.GetDisposableAntibiotic.v2;
using Model.DoctorApi.GeneratedClassFromXSD.GetDrugInteraction;
using Model.DoctorApi.GeneratedClassFromXSD.SearchDoctorsPrescribingUnits;
using Model.Services.Hospital;
using Newtonsoft.Json;
using Postman;
using Postman.Services;
using Repositories;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.ServiceModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Xml.Linq;
using Utilities;
using static eDoctor.Utility.PharmaInfoHelpers;

namespace eDoctor.Common
{
    internal static partial class Utils
    {
        /// <summary>
        /// Runs one web-service command and routes its result. Errors go to per-operation failure
        /// handlers or a message box, and successes go to per-operation completion handlers. When
        /// bShowBlockUI is true, the global busy indicator stays on from before the call until the
        /// finally block, whatever path is taken. browserData is not read here; everything comes
        /// from ws_Cmd.data.
        /// </summary>
        private static void callWsLayer(AlvarelWS_CMD ws_Cmd, Dictionary<string, object> browserData, bool showMsgOnSuccess, bool bShowBlockUI = true)
        {
            try
            {
                if (bShowBlockUI)
                {
                    setGlobalBusyIndicator(true);

                    setBlockUIMessageByOperation(ws_Cmd.wsOperation);
                }

                // The call is synchronous and blocks the calling thread until the service answers.
                // That is why each piece of UI work below goes through runFun_WithDispatcher, and
                // message boxes use ShowMessageBoxFromThread, instead of touching controls
                // directly.
                WsResponseToUI_Abstract syncMsg = AlvarelWS.runOperation(ws_Cmd, null);

                if (syncMsg.hasError())
                {
                    // This check has to come before the IncorrectWSResponseErrorObj check below. A
                    // response that could not be parsed is shown as information and ends the call,
                    // so the casts further down never see it.
                    if (syncMsg.getError().GetType() == typeof(ParsingResponseErrorObj))
                    {
                        ShowMessageBoxFromThread(syncMsg.getUserMsg(), "Ενημέρωση", MessageBoxButton.OK, MessageBoxImage.Information, null);
                        return;
                    }
                    // Every error branch below casts getError() to IncorrectWSResponseErrorObj
                    // without checking. Any other error type is turned into an exception here,
                    // which the outer catch logs and reports as a generic error.
                    if (syncMsg.getError().GetType() != typeof(IncorrectWSResponseErrorObj))
                    {
                        throw new Exception("Should never be reached. All the response errors must be IncorrectWSResponseErrorObj.");
                    }
                    switch (ws_Cmd.wsOperation)
                    {
                        case AlvarelWS_OPERATION.GET_DOCTOR_SETTINGS:
                            // The Dictionary indexer throws KeyNotFoundException when "WSCaller"
                            // is absent, and the outer catch handles it. Later branches use
                            // ContainsKey first because the caller may legitimately be missing
                            // there.
                            if (ws_Cmd.data["WSCaller"] is ISettings)
                            {
                                // The preferences side window is built on the UI thread. The
                                // caller's highlightInvalidSettings runs after InitSideWindow and
                                // before Show, so the invalid fields are already marked when the
                                // window appears.
                                runFun_WithDispatcher((Action)delegate
                                {
                                    SideWindow sideWindow = new SideWindow(new UC_UserPreferences());
                                    (sideWindow.ContentGrid.Children[0] as UC_UserPreferences).InitSideWindow(sideWindow, null);
                                    ((ISettings)ws_Cmd.data["WSCaller"]).highlightInvalidSettings(sideWindow.secondaryPanelUC as UC_UserPreferences);
                                    sideWindow.Show();
                                });
                            }
                            break;
                        case AlvarelWS_OPERATION.GET_DOCTORS_PRESCRIBING_UNITS:
                            // Returns right away, so the operation's listing in the trailing block
                            // never adds a second message.
                            ShowMessageBoxFromThread(syncMsg.getUserMsg(), "Σφάλμα κατά την ανάκτηση των μονάδων συνταγογράφησης.", MessageBoxButton.OK, MessageBoxImage.Hand, null);
                            return;
                        case AlvarelWS_OPERATION.GET_SCHEMA_VERSION:
                            // Only codes APPI_CASE106 and APPI_CASE0 are handled for
                            // GET_SCHEMA_VERSION. Any other code breaks out and gets the generic
                            // message at the end.
                            if (((IncorrectWSResponseErrorObj)(object)syncMsg.getError()).getApiErrorCode() == APPI_ERROR_CODES.APPI_CASE106 || ((IncorrectWSResponseErrorObj)(object)syncMsg.getError()).getApiErrorCode() == APPI_ERROR_CODES.APPI_CASE0)
                            {
                                // The caller type decides the reaction. Only the first matching
                                // type is handled, and a caller of none of these types gets
                                // nothing here apart from the trailing message.
                                if (ws_Cmd.data["WSCaller"] is IViewVisit)
                                {
                                    ((IViewVisit)ws_Cmd.data["WSCaller"]).ErrorAMKAGiven();
                                }
                                else if (ws_Cmd.data["WSCaller"] is EKPYConsumablesWindow)
                                {
                                    runFun_WithDispatcher((Action)delegate
                                    {
                                        // The care-provision panel is seeded with the patient's
                                        // birth date from the consumables window's visit. That
                                        // window is closed only after the side window is shown.
                                        SideWindow sideWindow = new SideWindow(new UC_CareProvisionRecipeContent());
                                        EKPYConsumablesWindow wCaller = (EKPYConsumablesWindow)ws_Cmd.data["WSCaller"];

                                        (sideWindow.secondaryPanelUC as UC_CareProvisionRecipeContent).init(sideWindow, null, updateParentWindow, wCaller.eKPYConsumablesUC.visit.patient.birthDate);

                                        sideWindow.Show();
                                        wCaller.Close();
                                    });
                                }
                                else if (ws_Cmd.data["WSCaller"] is eDoctor.Common.Controls.UCPatientQuestionnaire)
                                {
                                    // For the questionnaire caller the panel stays open, and
                                    // getPrescriptionsInfo runs after Show so the prescriptions
                                    // load into a visible panel.
                                    runFun_WithDispatcher((Action)delegate
                                    {
                                        SideWindow sideWindow = new SideWindow(new UC_CareProvisionRecipeContent());
                                        eDoctor.Common.Controls.UCPatientQuestionnaire caller = (eDoctor.Common.Controls.UCPatientQuestionnaire)ws_Cmd.data["WSCaller"];

                                        (sideWindow.secondaryPanelUC as UC_CareProvisionRecipeContent).init(sideWindow, null, updateParentWindow, caller.patient.birthDate);

                                        sideWindow.Show();
                                        (sideWindow.secondaryPanelUC as UC_CareProvisionRecipeContent).getPrescriptionsInfo();
                                    });
                                }
                            }
                            break;
                        case AlvarelWS_OPERATION.CONSUMABLES_REIMBURSEMENT_QUOTA:
                            // Every error of this operation goes to its failure handler, whatever
                            // the code, and returns so that no generic message follows.
                            runFun_WithDispatcher((Action)delegate
                            {
                                onConsumablesReimbursementQuotaFailed(ws_Cmd, syncMsg);
                            });
                            return;
                        case AlvarelWS_OPERATION.GET_HOSPITALS:
                            // Only code 169 has a dedicated handler. Any other code breaks out and
                            // reaches the generic message at the end.
                            if ((int)((IncorrectWSResponseErrorObj)(object)syncMsg.getError()).getApiErrorCode() == 169)
                            {
                                runFun_WithDispatcher((Action)delegate
                                {
                                    onGetHospitalsFailed(ws_Cmd, syncMsg);
                                });
                                return;
                            }
                            break;
                        case AlvarelWS_OPERATION.ACTIVE_AT_THE_MOMENT_SUBSTANCES:
                            // Only APPI_CASE8 is handled specially. Other codes break out, and
                            // this operation is not in the trailing list, so nothing more is shown
                            // for them here.
                            if (((IncorrectWSResponseErrorObj)(object)syncMsg.getError()).getApiErrorCode() == APPI_ERROR_CODES.APPI_CASE8)
                            {
                                runFun_WithDispatcher((Action)delegate
                                {
                                    onActiveAtTheMomentSubstancesFailed(ws_Cmd);
                                });
                                return;
                            }
                            break;
                        case AlvarelWS_OPERATION.GET_INJECTIVES_INFO:
                        case AlvarelWS_OPERATION.ASYNC_GET_ELLINIKA_SYSTATIKA_FOR_REGIMEN:
                            // The two operations share one failure handler, but only for
                            // APPI_CASE8.
                            if (((IncorrectWSResponseErrorObj)(object)syncMsg.getError()).getApiErrorCode() == APPI_ERROR_CODES.APPI_CASE8)
                            {
                                runFun_WithDispatcher((Action)delegate
                                {
                                    onGetInjectivesInfoFailed(ws_Cmd, syncMsg);
                                });
                                return;
                            }
                            break;
                        case AlvarelWS_OPERATION.DOWNLOAD_ALL_ICD_10_CODES:
                            runFun_WithDispatcher((Action)delegate
                            {
                                onDownloadAllIcd10CodesFailed(ws_Cmd, syncMsg);
                            });
                            return;
                        case AlvarelWS_OPERATION.DOWNLOAD_ALL_EXAMINATIONS:
                            runFun_WithDispatcher((Action)delegate
                            {
                                onDownloadAllExaminationsFailed(ws_Cmd, syncMsg);
                            });
                            return;
                        case AlvarelWS_OPERATION.GET_SPECIALIZED_EKAS_RULES_DATA_FOR_TOPIC:
                            if ((int)((IncorrectWSResponseErrorObj)(object)syncMsg.getError()).getApiErrorCode() == 169)
                            {
                                runFun_WithDispatcher((Action)delegate
                                {
                                    onGetSpecializedEkasRulesFailed(ws_Cmd, syncMsg);
                                });
                                return;
                            }
                            break;
                        case AlvarelWS_OPERATION.GET_EXISTING_PATIENT_VISITS_INFO:
                            runFun_WithDispatcher((Action)delegate
                            {
                                onGetExistingPatientVisitsInfoFailed(ws_Cmd, syncMsg);
                            });
                            return;
                        case AlvarelWS_OPERATION.GET_EKAS_TOPICS:
                            runFun_WithDispatcher((Action)delegate
                            {
                                onGetEkasTopicsFailed(ws_Cmd, syncMsg);
                            });
                            return;
                        case AlvarelWS_OPERATION.GET_EKAS_RULES:
                            runFun_WithDispatcher((Action)delegate
                            {
                                onGetEkasRulesFailed(ws_Cmd, syncMsg);
                            });
                            return;
                        case AlvarelWS_OPERATION.GET_SPECIALTIES:
                            // Code 188 is checked before 169, and each has its own handler. Any
                            // other code breaks out to the generic message.
                            if ((int)((IncorrectWSResponseErrorObj)(object)syncMsg.getError()).getApiErrorCode() == 188)
                            {
                                runFun_WithDispatcher((Action)delegate
                                {
                                    onGetSpecialtiesNotFound(ws_Cmd, syncMsg);
                                });
                                return;
                            }
                            if ((int)((IncorrectWSResponseErrorObj)(object)syncMsg.getError()).getApiErrorCode() == 169)
                            {
                                runFun_WithDispatcher((Action)delegate
                                {
                                    onGetSpecialtiesFailed(ws_Cmd, syncMsg);
                                });
                                return;
                            }
                            break;
                        case AlvarelWS_OPERATION.ASYNC_GET_AMKA_INFO:
                            // All of these codes lead to the same invalid-patient handler. This
                            // test runs before the APPI_CASE73, 169, 183/184, 410, 412 and 411
                            // checks. A code added here takes precedence over those checks.
                            if ((int)((IncorrectWSResponseErrorObj)(object)syncMsg.getError()).getApiErrorCode() == 167 || ((IncorrectWSResponseErrorObj)(object)syncMsg.getError()).getApiErrorCode() == APPI_ERROR_CODES.APPI_CASE92 || (int)((IncorrectWSResponseErrorObj)(object)syncMsg.getError()).getApiErrorCode() == 301 || (int)((IncorrectWSResponseErrorObj)(object)syncMsg.getError()).getApiErrorCode() == 293 || (int)((IncorrectWSResponseErrorObj)(object)syncMsg.getError()).getApiErrorCode() == 297 || (int)((IncorrectWSResponseErrorObj)(object)syncMsg.getError()).getApiErrorCode() == 298 || (int)((IncorrectWSResponseErrorObj)(object)syncMsg.getError()).getApiErrorCode() == 299 || (int)((IncorrectWSResponseErrorObj)(object)syncMsg.getError()).getApiErrorCode() == 300 || (int)((IncorrectWSResponseErrorObj)(object)syncMsg.getError()).getApiErrorCode() == 301 || (int)((IncorrectWSResponseErrorObj)(object)syncMsg.getError()).getApiErrorCode() == 314 || (int)((IncorrectWSResponseErrorObj)(object)syncMsg.getError()).getApiErrorCode() == 315 || ((IncorrectWSResponseErrorObj)(object)syncMsg.getError()).getApiErrorCode() == APPI_ERROR_CODES.APPI_CASE117 || (int)((IncorrectWSResponseErrorObj)(object)syncMsg.getError()).getApiErrorCode() == 136 || (int)((IncorrectWSResponseErrorObj)(object)syncMsg.getError()).getApiErrorCode() == 144 || (int)((IncorrectWSResponseErrorObj)(object)syncMsg.getError()).getApiErrorCode() == 166 || (int)((IncorrectWSResponseErrorObj)(object)syncMsg.getError()).getApiErrorCode() == 168)
                            {
                                runFun_WithDispatcher((Action)delegate
                                {
                                    onAmkaInfoInvalidPatient(ws_Cmd, syncMsg);
                                });
                                return;
                            }
                            if (((IncorrectWSResponseErrorObj)(object)syncMsg.getError()).getApiErrorCode() == APPI_ERROR_CODES.APPI_CASE73)
                            {
                                runFun_WithDispatcher((Action)delegate
                                {
                                    onAmkaInfoServiceOffline(ws_Cmd);
                                });
                                return;
                            }
                            if ((int)((IncorrectWSResponseErrorObj)(object)syncMsg.getError()).getApiErrorCode() == 169)
                            {
                                runFun_WithDispatcher((Action)delegate
                                {
                                    onAmkaInfoFailed(ws_Cmd, syncMsg);
                                });
                                return;
                            }
                            // Codes 183 and 184 share the card-error handler.
                            if ((int)((IncorrectWSResponseErrorObj)(object)syncMsg.getError()).getApiErrorCode() == 183 || (int)((IncorrectWSResponseErrorObj)(object)syncMsg.getError()).getApiErrorCode() == 184)
                            {
                                runFun_WithDispatcher((Action)delegate
                                {
                                    onAmkaInfoCardError(ws_Cmd, syncMsg);
                                });
                                return;
                            }
                            // Codes 410, 412 and 411 each have their own handler. Only 410 passes
                            // syncMsg, and the other two receive just the command.
                            if ((int)((IncorrectWSResponseErrorObj)(object)syncMsg.getError()).getApiErrorCode() == 410)
                            {
                                runFun_WithDispatcher((Action)delegate
                                {
                                    onAmkaInfoEventArchived(ws_Cmd, syncMsg);
                                });
                                return;
                            }
                            if ((int)((IncorrectWSResponseErrorObj)(object)syncMsg.getError()).getApiErrorCode() == 412)
                            {
                                runFun_WithDispatcher((Action)delegate
                                {
                                    onAmkaInfoSensitiveData(ws_Cmd);
                                });
                                return;
                            }
                            if ((int)((IncorrectWSResponseErrorObj)(object)syncMsg.getError()).getApiErrorCode() == 411)
                            {
                                runFun_WithDispatcher((Action)delegate
                                {
                                    onAmkaInfoMissingData(ws_Cmd);
                                });
                                return;
                            }
                            break;
                        case AlvarelWS_OPERATION.ASYNC_GET_PROXIMITY_CARD_DATA:
                            // Codes 169 and 172 and APPI_CASE74 each return after dispatching
                            // their own handler.
                            if ((int)((IncorrectWSResponseErrorObj)(object)syncMsg.getError()).getApiErrorCode() == 169)
                            {
                                runFun_WithDispatcher((Action)delegate
                                {
                                    onProximityCardDataFailed(ws_Cmd, syncMsg);
                                });
                                return;
                            }
                            if ((int)((IncorrectWSResponseErrorObj)(object)syncMsg.getError()).getApiErrorCode() == 172)
                            {
                                runFun_WithDispatcher((Action)delegate
                                {
                                    onProximityCardBirthDateError(ws_Cmd, syncMsg);
                                });
                                return;
                            }
                            if (((IncorrectWSResponseErrorObj)(object)syncMsg.getError()).getApiErrorCode() == APPI_ERROR_CODES.APPI_CASE74)
                            {
                                runFun_WithDispatcher((Action)delegate
                                {
                                    onProximityCardReaderOffline(ws_Cmd);
                                });
                                return;
                            }
                            if ((int)((IncorrectWSResponseErrorObj)(object)syncMsg.getError()).getApiErrorCode() == 410)
                            {
                                runFun_WithDispatcher((Action)delegate
                                {
                                    onProximityCardEventArchived(ws_Cmd, syncMsg);
                                });
                            }
                            break;
                        case AlvarelWS_OPERATION.VERIFY_ELECTRONIC_MEDICATION_CARD_REQUEST:
                            // Uses the async dispatcher variant, so this thread returns without
                            // waiting for the dialog. The finally block may clear the busy
                            // indicator before the dialog appears.
                            if (((IncorrectWSResponseErrorObj)(object)syncMsg.getError()).getApiErrorCode() == APPI_ERROR_CODES.APPI_CASE117)
                            {
                                runFun_WithDispatcherAsync((Action)delegate
                                {
                                    XElement xelement = null;
                                    // The raw XML from the verification request is kept in a
                                    // static field on General. It is cleared after use so that a
                                    // later call cannot show a stale response.
                                    if (General.HospitalVerificationRequestXMLResponse != null)
                                    {
                                        xelement = General.HospitalVerificationRequestXMLResponse.Root.Element("StatusCode");
                                        // A StatusCode element with no child elements gets only
                                        // the plain user message. One with children gets the
                                        // detailed XML view. If the element is missing, neither is
                                        // shown, and the cached response is still cleared.
                                        if (xelement != null && ((IEnumerable<XElement>)xelement.Elements()).Count() == 0)
                                        {
                                            ShowMessageBoxFromThread(syncMsg.getUserMsg(), "Προειδοποίηση", MessageBoxButton.OK, MessageBoxImage.Exclamation, null);
                                        }
                                        if (xelement != null && ((IEnumerable<XElement>)xelement.Elements()).Count() > 0)
                                        {
                                            ShowXmlResponseFromHospitalVerification();
                                        }
                                        General.HospitalVerificationRequestXMLResponse = null;
                                    }
                                    else
                                    {
                                        ShowMessageBoxFromThread(syncMsg.getUserMsg(), "Προειδοποίηση", MessageBoxButton.OK, MessageBoxImage.Exclamation, null);
                                    }
                                    General.HospitalVerificationRequestXMLResponse = null;
                                });
                                return;
                            }
                            // For code 201, any "warningMessage" supplied by the caller is
                            // appended to the service text on a new line and shown as a warning.
                            if ((int)((IncorrectWSResponseErrorObj)(object)syncMsg.getError()).getApiErrorCode() == 201)
                            {
                                string text = syncMsg.getUserMsg();
                                if (ws_Cmd.data.ContainsKey("warningMessage"))
                                {
                                    text = text + "\n" + (string)ws_Cmd.data["warningMessage"];
                                }
                                ShowMessageBoxFromThread(text, "Προειδοποίηση", MessageBoxButton.OK, MessageBoxImage.Hand, null);
                                return;
                            }
                            break;
                        case AlvarelWS_OPERATION.VERIFY_AMKA:
                            // The branch is picked by searching the service's Greek user message
                            // for this phrase. If the service's wording changes, the call falls
                            // through to the plain information box.
                            if (syncMsg.getUserMsg().Contains("Απαιτείται τιμή για"))
                            {
                                runFun_WithDispatcherAsync((Action)delegate
                                {
                                    XElement xelement2 = null;
                                    // Same pattern as the verification response above, but it
                                    // reads General.PatientInfoRequestXMLResponse. The field is
                                    // cleared whether or not anything was shown.
                                    if (General.PatientInfoRequestXMLResponse != null)
                                    {
                                        xelement2 = General.PatientInfoRequestXMLResponse.Root.Element("StatusCode");
                                        if (xelement2 != null && ((IEnumerable<XElement>)xelement2.Elements()).Count() == 0)
                                        {
                                            ShowMessageBoxFromThread(syncMsg.getUserMsg(), "Προειδοποίηση", MessageBoxButton.OK, MessageBoxImage.Exclamation, null);
                                        }
                                        if (xelement2 != null && ((IEnumerable<XElement>)xelement2.Elements()).Count() > 0)
                                        {
                                            ShowXmlResponseFromPatientInfo();
                                        }
                                        General.PatientInfoRequestXMLResponse = null;
                                    }
                                    else
                                    {
                                        ShowMessageBoxFromThread(syncMsg.getUserMsg(), "Προειδοποίηση", MessageBoxButton.OK, MessageBoxImage.Exclamation, null);
                                    }
                                    General.PatientInfoRequestXMLResponse = null;
                                });
                            }
                            else if (ws_Cmd.data.ContainsKey("WSCaller") && ws_Cmd.data["WSCaller"] is Window)
                            {
                                ShowMessageBoxFromThread(syncMsg.getUserMsg(), "Ενημέρωση", MessageBoxButton.OK, MessageBoxImage.Information, (Window)ws_Cmd.data["WSCaller"]);
                            }
                            else
                            {
                                ShowMessageBoxFromThread(syncMsg.getUserMsg(), "Ενημέρωση", MessageBoxButton.OK, MessageBoxImage.Information, null);
                            }
                            break;
                        case AlvarelWS_OPERATION.VERIFY_SINGLE_TICKET_ID:
                            // Shares General.PatientInfoRequestXMLResponse with VERIFY_AMKA but
                            // opens a different XML view.
                            if (syncMsg.getUserMsg().Contains("Απαιτείται τιμή για"))
                            {
                                runFun_WithDispatcherAsync((Action)delegate
                                {
                                    XElement xelement3 = null;
                                    if (General.PatientInfoRequestXMLResponse != null)
                                    {
                                        xelement3 = General.PatientInfoRequestXMLResponse.Root.Element("StatusCode");
                                        if (xelement3 != null && ((IEnumerable<XElement>)xelement3.Elements()).Count() == 0)
                                        {
                                            ShowMessageBoxFromThread(syncMsg.getUserMsg(), "Προειδοποίηση", MessageBoxButton.OK, MessageBoxImage.Exclamation, null);
                                        }
                                        if (xelement3 != null && ((IEnumerable<XElement>)xelement3.Elements()).Count() > 0)
                                        {
                                            ShowXmlResponseFromSynagermosInfo();
                                        }
                                        General.PatientInfoRequestXMLResponse = null;
                                    }
                                    else
                                    {
                                        ShowMessageBoxFromThread(syncMsg.getUserMsg(), "Προειδοποίηση", MessageBoxButton.OK, MessageBoxImage.Exclamation, null);
                                    }
                                    General.PatientInfoRequestXMLResponse = null;
                                });
                            }
                            else if (ws_Cmd.data.ContainsKey("WSCaller") && ws_Cmd.data["WSCaller"] is Window)
                            {
                                ShowMessageBoxFromThread(syncMsg.getUserMsg(), "Ενημέρωση", MessageBoxButton.OK, MessageBoxImage.Information, (Window)ws_Cmd.data["WSCaller"]);
                            }
                            else
                            {
                                ShowMessageBoxFromThread(syncMsg.getUserMsg(), "Ενημέρωση", MessageBoxButton.OK, MessageBoxImage.Information, null);
                            }
                            break;
                        default:
                            // This catches any operation without its own error case: the service
                            // message is shown, owned by the caller window when there is one.
                            if (ws_Cmd.data.ContainsKey("WSCaller") && ws_Cmd.data["WSCaller"] is Window)
                            {
                                ShowMessageBoxFromThread(syncMsg.getUserMsg(), "Ενημέρωση", MessageBoxButton.OK, MessageBoxImage.Information, (Window)ws_Cmd.data["WSCaller"]);
                            }
                            else
                            {
                                ShowMessageBoxFromThread(syncMsg.getUserMsg(), "Ενημέρωση", MessageBoxButton.OK, MessageBoxImage.Information, null);
                            }
                            break;
                    }
                    // Only operations that leave the switch through break reach this point. Every
                    // branch that already showed its own message or handler returns early. For the
                    // listed operations this adds the service's user message when no specific
                    // error code matched. For example, GET_HOSPITALS with any code other than 169
                    // ends up here. A new early-handled code must therefore return, or the user
                    // sees a second box.
                    if (ws_Cmd.wsOperation == AlvarelWS_OPERATION.GET_DOCTORS_PRESCRIBING_UNITS || ws_Cmd.wsOperation == AlvarelWS_OPERATION.GET_HOSPITALS || ws_Cmd.wsOperation == AlvarelWS_OPERATION.GET_SPECIALTIES || ws_Cmd.wsOperation == AlvarelWS_OPERATION.DOWNLOAD_ALL_ICD_10_CODES || ws_Cmd.wsOperation == AlvarelWS_OPERATION.DOWNLOAD_ALL_EXAMINATIONS || ws_Cmd.wsOperation == AlvarelWS_OPERATION.CONSUMABLES_REIMBURSEMENT_QUOTA || ws_Cmd.wsOperation == AlvarelWS_OPERATION.GET_SCHEMA_VERSION || ws_Cmd.wsOperation == AlvarelWS_OPERATION.ASYNC_GET_PROXIMITY_CARD_DATA || ws_Cmd.wsOperation == AlvarelWS_OPERATION.ASYNC_GET_AMKA_INFO || ws_Cmd.wsOperation == AlvarelWS_OPERATION.GET_SPECIALIZED_EKAS_RULES_DATA_FOR_TOPIC)
                    {
                        ShowMessageBoxFromThread(syncMsg.getUserMsg(), "Ενημέρωση", MessageBoxButton.OK, MessageBoxImage.Information, null);
                    }
                }
                else
                {
                    // The success message is shown before the per-operation handler is dispatched,
                    // and separately from it.
                    if (showMsgOnSuccess)
                    {
                        ShowMessageBoxFromThread(syncMsg.getUserMsg(), "Ενημέρωση", MessageBoxButton.OK, MessageBoxImage.Information, null);
                    }
                    switch (ws_Cmd.wsOperation)
                    {
                        case AlvarelWS_OPERATION.GET_DOCTOR_SETTINGS:
                            if (ws_Cmd.data["WSCaller"] is ISettings)
                            {
                                runFun_WithDispatcher((Action)delegate
                                {
                                    SideWindow sideWindow = new SideWindow(new UC_UserPreferences());
                                    (sideWindow.ContentGrid.Children[0] as UC_UserPreferences).InitSideWindow(sideWindow, null);
                                    ((ISettings)ws_Cmd.data["WSCaller"]).highlightInvalidSettings(sideWindow.secondaryPanelUC as UC_UserPreferences);
                                    sideWindow.Show();
                                });
                            }
                            break;
                        case AlvarelWS_OPERATION.GET_EXAMINATION_VIEW_ROWS:
                        case AlvarelWS_OPERATION.GET_EXAMINATION_VIEW_ROWS_FOR_PATIENT:
                            runFun_WithDispatcher((Action)delegate
                            {
                                onGetExaminationViewRowsCompleted(ws_Cmd, syncMsg);
                            });
                            break;
                        case AlvarelWS_OPERATION.GET_PATIENTS_PHARMACEUTICAL_INFO_SUMMARIES_HOSPITAL:
                            runFun_WithDispatcher((Action)delegate
                            {
                                onGetPatientsPharmaceuticalInfoSummariesCompleted(ws_Cmd, syncMsg);
                            });
                            break;
                        case AlvarelWS_OPERATION.CHECK_DRUG_INTERACTION:
                            runFun_WithDispatcher((Action)delegate
                            {
                                onCheckDrugInteractionCompleted(ws_Cmd, syncMsg);
                            });
                            break;
                        case AlvarelWS_OPERATION.GET_DOCTORS_PRESCRIBING_UNITS:
                            {
                                // The response dictionary must hold the key
                                // "DoctorsPrescribingUnits" of type SearchDoctorsPrescribingUnits.
                                // A missing key or a wrong type throws, and the outer catch
                                // handles it.
                                List<DoctorsPrescribingUnit> doctorPrescribingUnits = ConvertersFromModelToUIClass.convertToDoctorsPrescribingUnits((SearchDoctorsPrescribingUnits)((Dictionary<string, object>)syncMsg.wsResponses)["DoctorsPrescribingUnits"]);
                                // An empty list warns and sends the main window back to
                                // MainWindow.xaml. A null list matches neither branch and nothing
                                // happens.
                                if (doctorPrescribingUnits != null && doctorPrescribingUnits.Count < 1)
                                {
                                    ShowMessageBoxFromThread("Δεν βρέθηκε ενεργή μονάδα συνταγογράφησης!", "Σφάλμα", MessageBoxButton.OK, MessageBoxImage.Exclamation, null);
                                    runFun_WithDispatcher((Action)delegate
                                    {
                                        ((System.Windows.Controls.Page)System.Windows.Application.Current.MainWindow.Content).NavigationService.Navigate(new Uri("MainWindow.xaml", UriKind.Relative));
                                    });
                                }
                                else if (ws_Cmd.data.ContainsKey("ChangeUnitRequest") || MainViewModel.doctorSessionInfo.doctor == null || MainViewModel.doctorSessionInfo.doctor.currentPrescribingUnit == null || MainViewModel.doctorSessionInfo.doctor.currentPrescribingUnit.getHtmlSiteEquivalentText() == "")
                                {
                                    runFun_WithDispatcher((Action)delegate
                                    {
                                        onGetDoctorsPrescribingUnitsCompleted(ws_Cmd, syncMsg, doctorPrescribingUnits);
                                    });
                                }
                                break;
                            }
                        case AlvarelWS_OPERATION.GET_SPECIALTIES:
                            runFun_WithDispatcher((Action)delegate
                            {
                                onGetSpecialtiesCompleted(ws_Cmd, syncMsg);
                            });
                            break;
                        case AlvarelWS_OPERATION.GET_HOSPITAL_RELATED_APPOINTMENTS:
                            runFun_WithDispatcher((Action)delegate
                            {
                                onGetHospitalRelatedAppointmentsCompleted(ws_Cmd, syncMsg);
                            });
                            break;
                        case AlvarelWS_OPERATION.GET_PBS_TICKETS:
                            runFun_WithDispatcher((Action)delegate
                            {
                                onGetPbsTicketsCompleted(ws_Cmd, syncMsg);
                            });
                            break;
                        case AlvarelWS_OPERATION.GET_PBS_VOUCHER:
                            runFun_WithDispatcher((Action)delegate
                            {
                                onGetPbsVoucherCompleted(ws_Cmd, syncMsg);
                            });
                            break;
                        case AlvarelWS_OPERATION.GET_HOSPITALS:
                            runFun_WithDispatcher((Action)delegate
                            {
                                onGetHospitalsCompleted(ws_Cmd, syncMsg);
                            });
                            break;
                        case AlvarelWS_OPERATION.ACTIVE_AT_THE_MOMENT_SUBSTANCES:
                            runFun_WithDispatcher((Action)delegate
                            {
                                onActiveAtTheMomentSubstancesCompleted(ws_Cmd, syncMsg);
                            });
                            break;
                        case AlvarelWS_OPERATION.GET_INJECTIVES_INFO:
                        case AlvarelWS_OPERATION.ASYNC_GET_ELLINIKA_SYSTATIKA_FOR_REGIMEN:
                            runFun_WithDispatcher((Action)delegate
                            {
                                onGetInjectivesInfoCompleted(ws_Cmd, syncMsg);
                            });
                            break;
                        case AlvarelWS_OPERATION.GET_ELLINIKA_SYSTATIKA_INFO:
                            runFun_WithDispatcher((Action)delegate
                            {
                                onGetEllinikaSystatikaInfoCompleted(ws_Cmd, syncMsg);
                            });
                            break;
                        case AlvarelWS_OPERATION.GET_DISPOSABLE_ANTIBIOTIC_CATEGORY:
                        case AlvarelWS_OPERATION.GET_DISPOSABLE_ANTIBIOTIC_INFO:
                        case AlvarelWS_OPERATION.DHS_ANTIBIOTIC_WARNING:
                            runFun_WithDispatcher((Action)delegate
                            {
                                onGetDisposableAntibioticCompleted(ws_Cmd, syncMsg);
                            });
                            break;
                        case AlvarelWS_OPERATION.FETCH_PRESCRIPTION_DATA:
                            runFun_WithDispatcher((Action)delegate
                            {
                                onFetchPrescriptionDataCompleted(ws_Cmd, syncMsg);
                            });
                            break;
                        case AlvarelWS_OPERATION.ASYNC_GET_AMKA_INFO:
                        case AlvarelWS_OPERATION.ASYNC_READ_MAGNETIC_CARD:
                            runFun_WithDispatcher((Action)delegate
                            {
                                onGetAmkaInfoCompleted(ws_Cmd, syncMsg);
                            });
                            break;
                        case AlvarelWS_OPERATION.SEND_PRESCRIPTION:
                            runFun_WithDispatcher((Action)delegate
                            {
                                ShowMessageBoxFromThread("Η ηλεκτρονική αποστολή της συνταγής ήταν επιτυχής!", "Ενημέρωση", MessageBoxButton.OK, MessageBoxImage.Asterisk, null);
                            });
                            break;
                        case AlvarelWS_OPERATION.CANCEL_PRESCRIPTION:
                            runFun_WithDispatcher((Action)delegate
                            {
                                onCancelPrescriptionCompleted(ws_Cmd, syncMsg);
                            });
                            break;
                        case AlvarelWS_OPERATION.ASYNC_GET_PROXIMITY_CARD_DATA:
                        case AlvarelWS_OPERATION.ASYNC_GET_PROXIMITY_CARD_DATA_FOR_PATIENT:
                            runFun_WithDispatcher((Action)delegate
                            {
                                onGetProximityCardDataCompleted(ws_Cmd, syncMsg);
                            });
                            break;
                        case AlvarelWS_OPERATION.FETCH_PRESCRIPTIONS_INFO:
                            runFun_WithDispatcher((Action)delegate
                            {
                                onFetchPrescriptionsInfoCompleted(ws_Cmd, syncMsg);
                            });
                            break;
                        case AlvarelWS_OPERATION.FETCH_PRESCRIPTION_WITH_STATUS:
                            runFun_WithDispatcher((Action)delegate
                            {
                                onFetchPrescriptionWithStatusCompleted(ws_Cmd, syncMsg);
                            });
                            break;
                        case AlvarelWS_OPERATION.CANCEL_REFERRAL:
                            runFun_WithDispatcher((Action)delegate
                            {
                                onCancelReferralCompleted(ws_Cmd, syncMsg);
                            });
                            break;
                        case AlvarelWS_OPERATION.FETCH_REFERRAL_DATA:
                            runFun_WithDispatcher((Action)delegate
                            {
                                onFetchReferralDataCompleted(ws_Cmd, syncMsg);
                            });
                            break;
                        case AlvarelWS_OPERATION.FETCH_REFERRALS_INFO:
                            runFun_WithDispatcher((Action)delegate
                            {
                                onFetchReferralsInfoCompleted(ws_Cmd, syncMsg);
                            });
                            break;
                        case AlvarelWS_OPERATION.FETCH_REFERRAL_WITH_STATUS:
                            runFun_WithDispatcher((Action)delegate
                            {
                                onFetchReferralWithStatusCompleted(ws_Cmd, syncMsg);
                            });
                            break;
                        case AlvarelWS_OPERATION.GET_PATIENT_PRESCRIPTIONS_HISTORY:
                            runFun_WithDispatcher((Action)delegate
                            {
                                onGetPatientPrescriptionsHistoryCompleted(ws_Cmd, syncMsg);
                            });
                            break;
                        case AlvarelWS_OPERATION.SEND_REFERRAL:
                            runFun_WithDispatcher((Action)delegate
                            {
                                ShowMessageBoxFromThread("Η ηλεκτρονική αποστολή του παραπεμπτικού ήταν επιτυχής!", "Ενημέρωση", MessageBoxButton.OK, MessageBoxImage.Asterisk, null);
                            });
                            break;
                        case AlvarelWS_OPERATION.GET_HOSPITAL_UNITS:
                            runFun_WithDispatcher((Action)delegate
                            {
                                onGetHospitalUnitsCompleted(ws_Cmd, syncMsg);
                            });
                            break;
                        case AlvarelWS_OPERATION.GET_HOSPITAL_CLINICS:
                            runFun_WithDispatcher((Action)delegate
                            {
                                onGetHospitalClinicsCompleted(ws_Cmd, syncMsg);
                            });
                            break;
                        case AlvarelWS_OPERATION.GET_PATIENT_DIAGNOSES_HISTORY:
                            runFun_WithDispatcher((Action)delegate
                            {
                                onGetPatientDiagnosesHistoryCompleted(ws_Cmd, syncMsg);
                            });
                            break;
                        case AlvarelWS_OPERATION.SEARCH_DRUGS:
                        case AlvarelWS_OPERATION.SEARCH_DRUGS_BY_SUBSTANCE:
                            runFun_WithDispatcher((Action)delegate
                            {
                                onSearchDrugsCompleted(ws_Cmd, syncMsg);
                            });
                            break;
                        case AlvarelWS_OPERATION.SEARCH_SUBSTANCES:
                        case AlvarelWS_OPERATION.SEARCH_SUBSTANCES_BY_CATEGORY:
                            runFun_WithDispatcher((Action)delegate
                            {
                                onSearchSubstancesCompleted(ws_Cmd, syncMsg);
                            });
                            break;
                        case AlvarelWS_OPERATION.SEARCH_ICD_10_CODES:
                            runFun_WithDispatcher((Action)delegate
                            {
                                onSearchIcd10CodesCompleted(ws_Cmd, syncMsg);
                            });
                            break;
                        case AlvarelWS_OPERATION.GET_PATIENT_CHRONIC_DISEASES:
                            runFun_WithDispatcher((Action)delegate
                            {
                                onGetPatientChronicDiseasesCompleted(ws_Cmd, syncMsg);
                            });
                            break;
                        case AlvarelWS_OPERATION.GET_PATIENT_EXEMPTIONS:
                            runFun_WithDispatcher((Action)delegate
                            {
                                onGetPatientExemptionsCompleted(ws_Cmd, syncMsg);
                            });
                            break;
                        case AlvarelWS_OPERATION.GET_PATIENT_ALLERGIES:
                            runFun_WithDispatcher((Action)delegate
                            {
                                onGetPatientAllergiesCompleted(ws_Cmd, syncMsg);
                            });
                            break;
                        case AlvarelWS_OPERATION.GET_PATIENT_REFERRALS_HISTORY:
                            runFun_WithDispatcher((Action)delegate
                            {
                                onGetPatientReferralsHistoryCompleted(ws_Cmd, syncMsg);
                            });
                            break;
                        case AlvarelWS_OPERATION.UPDATE_VISIT_INFO:
                            runFun_WithDispatcher((Action)delegate
                            {
                                onUpdateVisitInfoCompleted(ws_Cmd, syncMsg);
                            });
                            break;
                        case AlvarelWS_OPERATION.GET_ACTIVE_AT_THE_MOMENT_SUBSTANCES_INFORMATION:
                            runFun_WithDispatcher((Action)delegate
                            {
                                onGetActiveSubstancesInformationCompleted(ws_Cmd, syncMsg);
                            });
                            break;
                        case AlvarelWS_OPERATION.GET_SCHEMA_VERSION:
                            runFun_WithDispatcher((Action)delegate
                            {
                                onGetSchemaVersionCompleted(ws_Cmd, syncMsg);
                            });
                            break;
                        case AlvarelWS_OPERATION.CONSUMABLES_REIMBURSEMENT_QUOTA:
                            runFun_WithDispatcher((Action)delegate
                            {
                                onConsumablesReimbursementQuotaCompleted(ws_Cmd, syncMsg);
                            });
                            break;
                        case AlvarelWS_OPERATION.GET_PATIENT_QUESTIONNAIRE:
                            runFun_WithDispatcher((Action)delegate
                            {
                                onGetPatientQuestionnaireCompleted(ws_Cmd, syncMsg);
                            });
                            break;
                        case AlvarelWS_OPERATION.GET_EXISTING_PATIENT_VISITS_INFO:
                            runFun_WithDispatcher((Action)delegate
                            {
                                onGetExistingPatientVisitsInfoCompleted(ws_Cmd);
                            });
                            break;
                        case AlvarelWS_OPERATION.GET_EXAMINATIONS_CATALOGUE:
                            runFun_WithDispatcher((Action)delegate
                            {
                                onGetExaminationsCatalogueCompleted(ws_Cmd, syncMsg);
                            });
                            break;
                        case AlvarelWS_OPERATION.DOWNLOAD_ALL_ICD_10_CODES:
                            runFun_WithDispatcher((Action)delegate
                            {
                                onDownloadAllIcd10CodesCompleted(ws_Cmd, syncMsg);
                            });
                            break;
                        case AlvarelWS_OPERATION.DOWNLOAD_ALL_DRUGS:
                            runFun_WithDispatcher((Action)delegate
                            {
                                onDownloadAllDrugsCompleted(ws_Cmd, syncMsg);
                            });
                            break;
                        case AlvarelWS_OPERATION.DOWNLOAD_ALL_EXAMINATIONS:
                            runFun_WithDispatcher((Action)delegate
                            {
                                onDownloadAllExaminationsCompleted(ws_Cmd, syncMsg);
                            });
                            break;
                        case AlvarelWS_OPERATION.GET_PRESCRIPTION_PROTOCOLS:
                            runFun_WithDispatcher((Action)delegate
                            {
                                onGetPrescriptionProtocolsCompleted(ws_Cmd, syncMsg);
                            });
                            break;
                        case AlvarelWS_OPERATION.GET_PROTOCOL_DETAILS:
                            runFun_WithDispatcher((Action)delegate
                            {
                                onGetProtocolDetailsCompleted(ws_Cmd, syncMsg);
                            });
                            break;
                        case AlvarelWS_OPERATION.GET_THERAPEUTIC_PROTOCOLS:
                            runFun_WithDispatcher((Action)delegate
                            {
                                onGetTherapeuticProtocolsCompleted(ws_Cmd, syncMsg);
                            });
                            break;
                        case AlvarelWS_OPERATION.GET_THERAPEUTIC_PROTOCOL_DETAILS:
                            runFun_WithDispatcher((Action)delegate
                            {
                                onGetTherapeuticProtocolDetailsCompleted(ws_Cmd, syncMsg);
                            });
                            break;
                        case AlvarelWS_OPERATION.GET_ALLOWED_DRUGS_FOR_PROTOCOL:
                            runFun_WithDispatcher((Action)delegate
                            {
                                onGetAllowedDrugsForProtocolCompleted(ws_Cmd, syncMsg);
                            });
                            break;
                        case AlvarelWS_OPERATION.GET_SPECIALIZED_EKAS_RULES_DATA_FOR_TOPIC:
                            runFun_WithDispatcher((Action)delegate
                            {
                                onGetSpecializedEkasRulesCompleted(ws_Cmd);
                            });
                            break;
                        case AlvarelWS_OPERATION.GET_PRESCRIBING_UNITS_STATISTICS:
                            runFun_WithDispatcher((Action)delegate
                            {
                                onGetPrescribingUnitsStatisticsCompleted(ws_Cmd, syncMsg);
                            });
                            break;
                        case AlvarelWS_OPERATION.GET_DOCTOR_STATISTICS:
                            runFun_WithDispatcher((Action)delegate
                            {
                                onGetDoctorStatisticsCompleted(ws_Cmd, syncMsg);
                            });
                            break;
                        case AlvarelWS_OPERATION.GET_DOCTOR_MONTHLY_STATISTICS:
                            runFun_WithDispatcher((Action)delegate
                            {
                                onGetDoctorMonthlyStatisticsCompleted(ws_Cmd, syncMsg);
                            });
                            break;
                        case AlvarelWS_OPERATION.GET_EKAS_TOPICS:
                            runFun_WithDispatcher((Action)delegate
                            {
                                onGetEkasTopicsCompleted(ws_Cmd, syncMsg);
                            });
                            break;
                        case AlvarelWS_OPERATION.GET_EKAS_RULES:
                            runFun_WithDispatcher((Action)delegate
                            {
                                onGetEkasRulesCompleted(ws_Cmd, syncMsg);
                            });
                            break;
                        case AlvarelWS_OPERATION.REGISTER_PATIENT_EVENT:
                            runFun_WithDispatcher((Action)delegate
                            {
                                onRegisterPatientEventCompleted(ws_Cmd, syncMsg);
                            });
                            break;
                        case AlvarelWS_OPERATION.VERIFY_ELECTRONIC_MEDICATION_CARD_REQUEST:
                            runFun_WithDispatcher((Action)delegate
                            {
                                onVerifyElectronicMedicationCardRequestCompleted(ws_Cmd, syncMsg);
                            });
                            break;
                        case AlvarelWS_OPERATION.CANCEL_PATIENT_EVENT:
                            runFun_WithDispatcher((Action)delegate
                            {
                                onCancelPatientEventCompleted(ws_Cmd);
                            });
                            break;
                        case AlvarelWS_OPERATION.GET_PATIENT_CERTIFICATES:
                            runFun_WithDispatcher((Action)delegate
                            {
                                onGetPatientCertificatesCompleted(ws_Cmd, syncMsg);
                            });
                            break;
                        case AlvarelWS_OPERATION.GET_PATIENT_CONSENT:
                            runFun_WithDispatcher((Action)delegate
                            {
                                onGetPatientConsentCompleted(ws_Cmd, syncMsg);
                            });
                            break;
                        case AlvarelWS_OPERATION.SET_PATIENT_CONSENT:
                            runFun_WithDispatcher((Action)delegate
                            {
                                onSetPatientConsentCompleted(ws_Cmd, syncMsg);
                            });
                            break;
                        case AlvarelWS_OPERATION.GET_PATIENT_SUMMARY:
                            runFun_WithDispatcher((Action)delegate
                            {
                                onGetPatientSummaryCompleted(ws_Cmd, syncMsg);
                            });
                            break;
                        case AlvarelWS_OPERATION.VERIFY_AMKA:
                            runFun_WithDispatcher((Action)delegate
                            {
                                onVerifyAmkaCompleted(ws_Cmd, syncMsg);
                            });
                            break;
                        case AlvarelWS_OPERATION.VERIFY_SINGLE_TICKET_ID:
                            runFun_WithDispatcher((Action)delegate
                            {
                                onVerifySingleTicketIdCompleted(ws_Cmd, syncMsg);
                            });
                            break;
                        case AlvarelWS_OPERATION.GET_TICKETS:
                            runFun_WithDispatcher((Action)delegate
                            {
                                onGetTicketsCompleted(ws_Cmd, syncMsg);
                            });
                            break;
                        case AlvarelWS_OPERATION.CANCEL_TICKET:
                            runFun_WithDispatcher((Action)delegate
                            {
                                onCancelTicketCompleted(ws_Cmd);
                            });
                            break;
                        case AlvarelWS_OPERATION.GET_PATIENT_EVENTS:
                            runFun_WithDispatcher((Action)delegate
                            {
                                onGetPatientEventsCompleted(ws_Cmd);
                            });
                            break;
                        case AlvarelWS_OPERATION.GET_PATIENT_MEASUREMENTS:
                            runFun_WithDispatcher((Action)delegate
                            {
                                onGetPatientMeasurementsCompleted(ws_Cmd, syncMsg);
                            });
                            break;
                        case AlvarelWS_OPERATION.SAVE_PATIENT_MEASUREMENTS:
                            runFun_WithDispatcher((Action)delegate
                            {
                                onSavePatientMeasurementsCompleted(ws_Cmd);
                            });
                            break;
                        case AlvarelWS_OPERATION.GET_DATE_TIME_SERVER:
                            runFun_WithDispatcher((Action)delegate
                            {
                                onGetDateTimeServerCompleted(ws_Cmd, syncMsg);
                            });
                            break;
                        case AlvarelWS_OPERATION.GET_PRESCRIBING_DOCTOR_INFO:
                            runFun_WithDispatcher((Action)delegate
                            {
                                onGetPrescribingDoctorInfoCompleted(ws_Cmd, syncMsg);
                            });
                            break;
                        case AlvarelWS_OPERATION.GET_DOCTOR_SPECIALTY:
                            runFun_WithDispatcher((Action)delegate
                            {
                                onGetDoctorSpecialtyCompleted(ws_Cmd, syncMsg);
                            });
                            break;
                        case AlvarelWS_OPERATION.VERIFY_ELECTRONIC_MEDICATION_CARD_CONFIRMATION:
                            runFun_WithDispatcher((Action)delegate
                            {
                                onVerifyElectronicMedicationCardConfirmationCompleted(ws_Cmd, syncMsg);
                            });
                            break;
                        case AlvarelWS_OPERATION.GET_ELECTRONIC_MEDICATION_CARD:
                            runFun_WithDispatcher((Action)delegate
                            {
                                onGetElectronicMedicationCardCompleted(ws_Cmd);
                            });
                            break;
                        case AlvarelWS_OPERATION.GET_REFERRAL_REGIMEN_INFO:
                            runFun_WithDispatcher((Action)delegate
                            {
                                onGetReferralRegimenInfoCompleted(ws_Cmd, syncMsg);
                            });
                            break;
                        case AlvarelWS_OPERATION.GET_PATIENT_DOCUMENTS:
                            runFun_WithDispatcher((Action)delegate
                            {
                                onGetPatientDocumentsCompleted(ws_Cmd);
                            });
                            break;
                        case AlvarelWS_OPERATION.UPLOAD_PATIENT_DOCUMENT:
                            runFun_WithDispatcher((Action)delegate
                            {
                                onUploadPatientDocumentCompleted(ws_Cmd, syncMsg);
                            });
                            break;
                        case AlvarelWS_OPERATION.DELETE_PATIENT_DOCUMENT:
                            runFun_WithDispatcher((Action)delegate
                            {
                                onDeletePatientDocumentCompleted(ws_Cmd);
                            });
                            break;
                        case AlvarelWS_OPERATION.GET_NOTIFICATIONS:
                            runFun_WithDispatcher((Action)delegate
                            {
                                onGetNotificationsCompleted(ws_Cmd, syncMsg);
                            });
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                // This catches exceptions thrown on this thread, including the "never reached" one
                // above. The exception is passed to the "UIPolicy" handling policy and the user
                // sees only a generic error.
                ExceptionPolicy.HandleException(new ApplicationException("Ooooops we did it again. !!! =>", ex), "UIPolicy");
                ShowMessageBoxFromThread("Συνέβη κάποιο λάθος.", "Σφάλμα", MessageBoxButton.OK, MessageBoxImage.Hand, null);
            }
            finally
            {
                // The busy indicator is cleared only when this call set it. With bShowBlockUI
                // false, the caller owns the indicator state.
                if (bShowBlockUI)
                {
                    setGlobalBusyIndicator(false);
                }
            }
        }
    }
}
