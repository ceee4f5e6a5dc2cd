/*
 * Routes web-service replies for patient, visit, referral, prescription and treatment-protocol
 * commands back to the object that issued each command. Every handler reads the issuer from
 * commandCallbacks.ws_Cmd.data, tests its runtime type, takes entries from syncMsg.wsResponses
 * viewed as a string-keyed dictionary, casts them to the model types the issuer expects and calls
 * one of its methods or sets its properties. The handlers read those two shared fields and write
 * neither, so both must hold the command and the reply of the same request when a handler runs.
 * Several handlers test more than one caller type, and there the first type that matches is the
 * only one served.
 */
using eDoctor.Common.Controls;
using eDoctor.Forms;
using eDoctor.ViewModel;
using Model.DoctorApi.GeneratedClassFromXSD.GetCopyDoctor;
using Model.DoctorApi.GeneratedClassFromXSD.GetPatientBiovalues;
using Model.DoctorApi.GeneratedClassFromXSD.GetPrescHistoryForPatient;
using Model.DoctorApi.GeneratedClassFromXSD.GetUsedTreatmentProtocolsAndDiagnosisByDoctor;
using Model.DoctorApi.GeneratedClassFromXSD.GetVisitLimitWithoutCharge;
using Model.DoctorApi.GeneratedClassFromXSD.GetVisitStepsTreatmentProtocol;
using Model.DoctorApi.GeneratedClassFromXSD.SearchBiometricData;
using Model.DoctorApi.GeneratedClassFromXSD.SearchCategoriesOfReferenceDoctors;
using Model.DoctorApi.GeneratedClassFromXSD.SearchCountries;
using Model.DoctorApi.GeneratedClassFromXSD.SearchExaminationResults;
using Model.DoctorApi.GeneratedClassFromXSD.SearchGenders;
using Model.DoctorApi.GeneratedClassFromXSD.SearchMedicalSpecialities;
using Model.DoctorApi.GeneratedClassFromXSD.SearchMedicinesInTreatmentProtocol;
using Model.DoctorApi.GeneratedClassFromXSD.SearchPatientInfo;
using Model.DoctorApi.GeneratedClassFromXSD.SearchPrescriptions;
using Model.DoctorApi.GeneratedClassFromXSD.SearchReferenceOfAnotherDoctor;
using Model.DoctorApi.GeneratedClassFromXSD.SearchReferenceOfSameDoctor;
using Model.DoctorApi.GeneratedClassFromXSD.SearchReferrals;
using Model.DoctorApi.GeneratedClassFromXSD.SearchVisits;
using Newtonsoft.Json;
using Postman.JsonGeneratedClasses.Prescriptions;
using Postman.JsonGeneratedClasses.Referrals;
using Postman.JsonGeneratedClasses.Visits;
using System.Collections.Generic;


namespace eDoctor.Common {
    internal static partial class Utils {
        private sealed partial class WsReplyHandlers {
            internal void NotifyReferencesRetrieved() {
                // Every handler in this class follows the same rule. The caller stored under
                // "WSCaller" in the command data decides the target, and a caller of any other
                // type makes the call a no-op. The casts of the reply and its entries, and the
                // key lookups, throw if the shapes differ. Both reference lists must be
                // present in the response.
                if (commandCallbacks.ws_Cmd.data["WSCaller"] is IGetActiveVisit) {
                    ((IGetActiveVisit)commandCallbacks.ws_Cmd.data["WSCaller"]).setReferences((List<SearchReferenceOfAnotherDoctor>)((Dictionary<string, object>)syncMsg.wsResponses)["ReferencesOfAnotherDoctor"], (List<SearchReferenceOfSameDoctor>)((Dictionary<string, object>)syncMsg.wsResponses)["ReferencesOfSameDoctor"]);
                }
            }

            /// <summary>
            /// Reads the same two reference keys as NotifyReferencesRetrieved but serves
            /// IUpdateReferences through ReferencesUpdated, so an object implementing both
            /// interfaces gets whichever callback matches the handler invoked.
            /// </summary>
            internal void NotifyReferencesUpdated() {
                if (commandCallbacks.ws_Cmd.data["WSCaller"] is IUpdateReferences) {
                    ((IUpdateReferences)commandCallbacks.ws_Cmd.data["WSCaller"]).ReferencesUpdated((List<SearchReferenceOfAnotherDoctor>)((Dictionary<string, object>)syncMsg.wsResponses)["ReferencesOfAnotherDoctor"], (List<SearchReferenceOfSameDoctor>)((Dictionary<string, object>)syncMsg.wsResponses)["ReferencesOfSameDoctor"]);
                }
            }

            /// <summary>
            /// Both lists, categories and specialities, arrive in one call. The test is against the
            /// concrete NewReferenceWindow type, so a subclass of it qualifies but no other window
            /// does.
            /// </summary>
            internal void NotifyReferenceDoctorsDataRetrieved() {
                if (commandCallbacks.ws_Cmd.data["WSCaller"] is NewReferenceWindow) {
                    ((NewReferenceWindow)commandCallbacks.ws_Cmd.data["WSCaller"]).ReferenceDoctorsDataRetrieved((List<SearchCategoriesOfReferenceDoctors>)((Dictionary<string, object>)syncMsg.wsResponses)["CategoriesOfReferenceDoctors"], (List<SearchMedicalSpecialities>)((Dictionary<string, object>)syncMsg.wsResponses)["MedicalSpecialities"]);
                }
            }

            /// <summary>
            /// Unlike most handlers here the entry is a single GetPrescHistoryForPatient object
            /// rather than a list.
            /// </summary>
            internal void NotifyPrescriptionMedsHistoryRetrieved() {
                if (commandCallbacks.ws_Cmd.data["WSCaller"] is IEditPrescriptionMedicine) {
                    ((IEditPrescriptionMedicine)commandCallbacks.ws_Cmd.data["WSCaller"]).PrescriptionMedsHistoryForPatientRetrieved((GetPrescHistoryForPatient)((Dictionary<string, object>)syncMsg.wsResponses)["PrescHistory"]);
                }
            }

            /// <summary>
            /// The updated examination results come back as a full list under "ExaminationResults"
            /// and are handed over in one call.
            /// </summary>
            internal void NotifyExaminationResultsUpdated() {
                if (commandCallbacks.ws_Cmd.data["WSCaller"] is IUpdateExaminationResults) {
                    ((IUpdateExaminationResults)commandCallbacks.ws_Cmd.data["WSCaller"]).ExaminationResultsUpdated((List<SearchExaminationResults>)((Dictionary<string, object>)syncMsg.wsResponses)["ExaminationResults"]);
                }
            }

            /// <summary>
            /// The list under lowercase "jsreferrals" is already typed as List&lt;JSReferral&gt;,
            /// so no JSON parsing happens here, in contrast to NotifyReferralDispensedPartially.
            /// </summary>
            internal void NotifyReferralsRetrieved() {
                if (commandCallbacks.ws_Cmd.data["WSCaller"] is ISearchReferralsForUpdateResults) {
                    ((ISearchReferralsForUpdateResults)commandCallbacks.ws_Cmd.data["WSCaller"]).ReferralsRetrieved((List<JSReferral>)((Dictionary<string, object>)syncMsg.wsResponses)["jsreferrals"]);
                }
            }

            /// <summary>
            /// The referral arrives as JSON text, not as an object, and is parsed with Json.NET
            /// only after the caller has passed the type test.
            /// </summary>
            internal void NotifyReferralDispensedPartially() {
                if (commandCallbacks.ws_Cmd.data["WSCaller"] is IDispenseReferral) {
                    // A reply entry that is not a string fails the cast before any parsing; JSON
                    // that does not fit JSReferral makes Json.NET throw before the caller is
                    // notified.
                    JSReferral referral = JsonConvert.DeserializeObject<JSReferral>((string)((Dictionary<string, object>)syncMsg.wsResponses)["referral"]);
                    ((IDispenseReferral)commandCallbacks.ws_Cmd.data["WSCaller"]).ReferralDispensedPartially(referral);
                }
            }

            internal void NotifyVisitRetrieved() {
                // A viewer window takes the whole reply, where the visit is jsonData_GetVisitData.
                // Order matters: PatientRecordViewModel is tested before IWorkingArea. A caller
                // that is both gets only VisitRetrieved and never the preview call with the
                // references.
                if (commandCallbacks.ws_Cmd.data["WSCaller"] is HL7ViewerWindow) {
                    ((HL7ViewerWindow)commandCallbacks.ws_Cmd.data["WSCaller"]).InitializeDisplay((Dictionary<string, object>)syncMsg.wsResponses);
                } else if (commandCallbacks.ws_Cmd.data["WSCaller"] is PatientRecordViewModel) {
                    ((PatientRecordViewModel)commandCallbacks.ws_Cmd.data["WSCaller"]).VisitRetrieved((JSVisit)((Dictionary<string, object>)syncMsg.wsResponses)["jsvisit"]);
                } else if (commandCallbacks.ws_Cmd.data["WSCaller"] is IWorkingArea) {
                    ((IWorkingArea)commandCallbacks.ws_Cmd.data["WSCaller"]).VisitRetrievedForPreview((JSVisit)((Dictionary<string, object>)syncMsg.wsResponses)["jsvisit"], (List<SearchReferenceOfAnotherDoctor>)((Dictionary<string, object>)syncMsg.wsResponses)["ReferencesOfAnotherDoctor"], (List<SearchReferenceOfSameDoctor>)((Dictionary<string, object>)syncMsg.wsResponses)["ReferencesOfSameDoctor"]);
                }
            }

            /// <summary>
            /// The quota is one GetVisitLimitWithoutCharge object under "visitQuota" and goes to
            /// the same IViewVisit caller that NotifyPatientRetrieved serves.
            /// </summary>
            internal void NotifyVisitQuotaRetrieved() {
                if (commandCallbacks.ws_Cmd.data["WSCaller"] is IViewVisit) {
                    ((IViewVisit)commandCallbacks.ws_Cmd.data["WSCaller"]).setVisitQuota((GetVisitLimitWithoutCharge)((Dictionary<string, object>)syncMsg.wsResponses)["visitQuota"]);
                }
            }

            /// <summary>
            /// IViewVisit is tested first, so an object that is also one of the three window types
            /// below is served only as IViewVisit and receives the last prescription date as well.
            /// </summary>
            internal void NotifyPatientRetrieved() {
                if (commandCallbacks.ws_Cmd.data["WSCaller"] is IViewVisit) {
                    // The date is optional: with no "lastPrescriptionDt" key it becomes an empty
                    // string; a key holding null passes null on; a key holding a non-string value
                    // throws on the cast. For example, a reply with only "patient" calls
                    // setPatientInfo(patient, "").
                    string lastPrescriptionDt = (((Dictionary<string, object>)syncMsg.wsResponses).ContainsKey("lastPrescriptionDt") ? ((string)((Dictionary<string, object>)syncMsg.wsResponses)["lastPrescriptionDt"]) : "");
                    ((IViewVisit)commandCallbacks.ws_Cmd.data["WSCaller"]).setPatientInfo((SearchPatientInfo)((Dictionary<string, object>)syncMsg.wsResponses)["patient"], lastPrescriptionDt);
                } else {
                    // Only the patient object is passed here; the date extra is never read for
                    // this or the following callers.
                    if (commandCallbacks.ws_Cmd.data["WSCaller"] is EKPYConsumablesWindow) {
                        ((EKPYConsumablesWindow)commandCallbacks.ws_Cmd.data["WSCaller"]).setPatientInfo((SearchPatientInfo)((Dictionary<string, object>)syncMsg.wsResponses)["patient"]);
                        // Returning here skips the next two tests, which has the same effect as an
                        // else-if chain.
                        return;
                    }

                    // PromptForPatientReceipt receives the whole patient record through
                    // SetPatientEmail, and UCPatientQuestionnaire through setPatientInfo; a caller
                    // that is neither is ignored.
                    if (commandCallbacks.ws_Cmd.data["WSCaller"] is PromptForPatientReceipt) {
                        ((PromptForPatientReceipt)commandCallbacks.ws_Cmd.data["WSCaller"]).SetPatientEmail((SearchPatientInfo)((Dictionary<string, object>)syncMsg.wsResponses)["patient"]);
                    } else if (commandCallbacks.ws_Cmd.data["WSCaller"] is UCPatientQuestionnaire) {
                        ((UCPatientQuestionnaire)commandCallbacks.ws_Cmd.data["WSCaller"]).setPatientInfo((SearchPatientInfo)((Dictionary<string, object>)syncMsg.wsResponses)["patient"]);
                    }
                }
            }

            /// <summary>
            /// The updated patient record comes back under the same "patient" key used by
            /// NotifyPatientRetrieved.
            /// </summary>
            internal void NotifyPatientUpdated() {
                if (commandCallbacks.ws_Cmd.data["WSCaller"] is EditPatientDataWindow) {
                    ((EditPatientDataWindow)commandCallbacks.ws_Cmd.data["WSCaller"]).PatientUpdated((SearchPatientInfo)((Dictionary<string, object>)syncMsg.wsResponses)["patient"]);
                }
            }

            /// <summary>
            /// Genders are assigned before countries, so a reply missing "countries" throws after
            /// SearchGenders has already been set on the window.
            /// </summary>
            internal void NotifyPatientDataRetrieved() {
                if (commandCallbacks.ws_Cmd.data["WSCaller"] is CreateEKAAPatientWindow) {
                    ((CreateEKAAPatientWindow)commandCallbacks.ws_Cmd.data["WSCaller"]).SearchGenders = (SearchGenders)((Dictionary<string, object>)syncMsg.wsResponses)["genders"];
                    ((CreateEKAAPatientWindow)commandCallbacks.ws_Cmd.data["WSCaller"]).SearchCountries = (SearchCountries)((Dictionary<string, object>)syncMsg.wsResponses)["countries"];
                }
            }

            /// <summary>
            /// The biometric values are one GetPatientBiovalues object under "patientBiometrics",
            /// passed to the window's PatientBiometricsRetrieved.
            /// </summary>
            internal void NotifyBiometricsRetrieved() {
                if (commandCallbacks.ws_Cmd.data["WSCaller"] is PatientBiometricsWindow) {
                    ((PatientBiometricsWindow)commandCallbacks.ws_Cmd.data["WSCaller"]).PatientBiometricsRetrieved((GetPatientBiovalues)((Dictionary<string, object>)syncMsg.wsResponses)["patientBiometrics"]);
                }
            }

            /// <summary>
            /// After a save the window is refreshed through the same PatientBiometricsRetrieved
            /// callback and the same "patientBiometrics" key as a plain load, so it cannot tell the
            /// two replies apart.
            /// </summary>
            internal void NotifyBiometricsSaved() {
                if (commandCallbacks.ws_Cmd.data["WSCaller"] is PatientBiometricsWindow) {
                    ((PatientBiometricsWindow)commandCallbacks.ws_Cmd.data["WSCaller"]).PatientBiometricsRetrieved((GetPatientBiovalues)((Dictionary<string, object>)syncMsg.wsResponses)["patientBiometrics"]);
                }
            }

            /// <summary>
            /// The GetPatientAllergies type is written with its full global:: namespace path here
            /// and in NotifyPatientAllergiesUpdated rather than brought in by a using directive.
            /// </summary>
            internal void NotifyPatientAllergiesRetrieved() {
                if (commandCallbacks.ws_Cmd.data["WSCaller"] is IGetPatientAllergies) {
                    ((IGetPatientAllergies)commandCallbacks.ws_Cmd.data["WSCaller"]).PatientAllergiesRetrieved((global::Model.DoctorApi.GeneratedClassFromXSD.GetPatientAllergies.GetPatientAllergies)((Dictionary<string, object>)syncMsg.wsResponses)["patientAllergies"]);
                }
            }

            /// <summary>
            /// Two window types share this reply and read the same "patientAllergies" key;
            /// EditPatientIntolerancesReactions is tested first.
            /// </summary>
            internal void NotifyPatientAllergiesUpdated() {
                if (commandCallbacks.ws_Cmd.data["WSCaller"] is EditPatientIntolerancesReactions) {
                    ((EditPatientIntolerancesReactions)commandCallbacks.ws_Cmd.data["WSCaller"]).PatientAllergiesUpdated((global::Model.DoctorApi.GeneratedClassFromXSD.GetPatientAllergies.GetPatientAllergies)((Dictionary<string, object>)syncMsg.wsResponses)["patientAllergies"]);
                } else if (commandCallbacks.ws_Cmd.data["WSCaller"] is AddPatientIntoleranceWindow) {
                    ((AddPatientIntoleranceWindow)commandCallbacks.ws_Cmd.data["WSCaller"]).PatientAllergiesUpdated((global::Model.DoctorApi.GeneratedClassFromXSD.GetPatientAllergies.GetPatientAllergies)((Dictionary<string, object>)syncMsg.wsResponses)["patientAllergies"]);
                }
            }

            /// <summary>
            /// The lookup data is stored in the window's SearchBiometricData property rather than
            /// passed to a method, so the window reads it whenever it next needs it.
            /// </summary>
            internal void NotifyBiometricDataRetrieved() {
                if (commandCallbacks.ws_Cmd.data["WSCaller"] is PatientBiometricsWindow) {
                    ((PatientBiometricsWindow)commandCallbacks.ws_Cmd.data["WSCaller"]).SearchBiometricData = (SearchBiometricData)((Dictionary<string, object>)syncMsg.wsResponses)["BiometricData"];
                }
            }

            /// <summary>
            /// The PageItem type is written with its full namespace because a different PageItem,
            /// from SearchTreatmentProtocolsByDoctor, is used in NotifyTreatmentProtocolsRetrieved.
            /// </summary>
            internal void NotifySocialInsurancesRetrieved() {
                if (commandCallbacks.ws_Cmd.data["WSCaller"] is IGetSocialInsurances) {
                    ((IGetSocialInsurances)commandCallbacks.ws_Cmd.data["WSCaller"]).PushMDSocialInsurances((List<global::Model.DoctorApi.GeneratedClassFromXSD.SearchSocialInsurances.PageItem>)((Dictionary<string, object>)syncMsg.wsResponses)["SocialInsurances"]);
                }
            }

            /// <summary>
            /// The visit search results come back as a List&lt;SearchVisits&gt; under "Visits" and
            /// replace the caller's results through setResultsVisits.
            /// </summary>
            internal void NotifyVisitSearchResults() {
                if (commandCallbacks.ws_Cmd.data["WSCaller"] is ISearchVisits) {
                    ((ISearchVisits)commandCallbacks.ws_Cmd.data["WSCaller"]).setResultsVisits((List<SearchVisits>)((Dictionary<string, object>)syncMsg.wsResponses)["Visits"]);
                }
            }

            /// <summary>
            /// The prescription search results are a List&lt;SearchPrescriptions&gt; under
            /// "Prescriptions", passed to setResultsPrescriptions.
            /// </summary>
            internal void NotifyPrescriptionSearchResults() {
                if (commandCallbacks.ws_Cmd.data["WSCaller"] is ISearchPrescriptions) {
                    ((ISearchPrescriptions)commandCallbacks.ws_Cmd.data["WSCaller"]).setResultsPrescriptions((List<SearchPrescriptions>)((Dictionary<string, object>)syncMsg.wsResponses)["Prescriptions"]);
                }
            }

            /// <summary>
            /// The referral search results are a List&lt;SearchReferrals&gt; under "Referrals",
            /// passed to setResultsReferrals.
            /// </summary>
            internal void NotifyReferralSearchResults() {
                if (commandCallbacks.ws_Cmd.data["WSCaller"] is ISearchReferrals) {
                    ((ISearchReferrals)commandCallbacks.ws_Cmd.data["WSCaller"]).setResultsReferrals((List<SearchReferrals>)((Dictionary<string, object>)syncMsg.wsResponses)["Referrals"]);
                }
            }

            /// <summary>
            /// The whole reply dictionary is handed over, so the caller itself picks and casts the
            /// entries it needs.
            /// </summary>
            internal void NotifyPatientHistoryRetrieved() {
                if (commandCallbacks.ws_Cmd.data["WSCaller"] is ISearchHistory) {
                    ((ISearchHistory)commandCallbacks.ws_Cmd.data["WSCaller"]).SetPatientHistoryResponses((Dictionary<string, object>)syncMsg.wsResponses);
                }
            }

            /// <summary>
            /// A page of prescriptions arrives as JSPrescription objects under "jsprescriptions"
            /// and goes to the same ISearchHistory caller that takes the full history.
            /// </summary>
            internal void NotifyPrescriptionsHistoryPage() {
                if (commandCallbacks.ws_Cmd.data["WSCaller"] is ISearchHistory) {
                    ((ISearchHistory)commandCallbacks.ws_Cmd.data["WSCaller"]).SetPrescriptionsHistoryPage((List<JSPrescription>)((Dictionary<string, object>)syncMsg.wsResponses)["jsprescriptions"]);
                }
            }

            /// <summary>
            /// Same pattern as the prescriptions page, with referrals under "jsreferrals".
            /// </summary>
            internal void NotifyReferralsHistoryPage() {
                if (commandCallbacks.ws_Cmd.data["WSCaller"] is ISearchHistory) {
                    ((ISearchHistory)commandCallbacks.ws_Cmd.data["WSCaller"]).SetReferralsHistoryPage((List<JSReferral>)((Dictionary<string, object>)syncMsg.wsResponses)["jsreferrals"]);
                }
            }

            /// <summary>
            /// The copy doctor is one GetCopyDoctor object under "CopyDoctor", passed to
            /// SetCopyDoctor.
            /// </summary>
            internal void NotifyCopyDoctorRetrieved() {
                if (commandCallbacks.ws_Cmd.data["WSCaller"] is IGetCopyDoctor) {
                    ((IGetCopyDoctor)commandCallbacks.ws_Cmd.data["WSCaller"]).SetCopyDoctor((GetCopyDoctor)((Dictionary<string, object>)syncMsg.wsResponses)["CopyDoctor"]);
                }
            }

            /// <summary>
            /// The used protocols are always delivered first; the second list depends on the
            /// command, not the reply.
            /// </summary>
            internal void NotifyTreatmentProtocolsRetrieved() {
                if (commandCallbacks.ws_Cmd.data["WSCaller"] is IManageTreatmentProtocol) {
                    ((IManageTreatmentProtocol)commandCallbacks.ws_Cmd.data["WSCaller"]).setPatientTreatmentProtocols((GetUsedTreatmentProtocolsAndDiagnosisByDoctor)((Dictionary<string, object>)syncMsg.wsResponses)["TreatmentProtocols"]);
                    // Only the key's presence counts, not its value. If it is present but the
                    // reply lacks "TreatmentProtocolsByDoctor", the lookup throws after
                    // setPatientTreatmentProtocols has already run.
                    if (commandCallbacks.ws_Cmd.data.ContainsKey("RetrieveProtocolsBySpecialty")) {
                        ((IManageTreatmentProtocol)commandCallbacks.ws_Cmd.data["WSCaller"]).setTreatmentProtocolsByDoctor((List<global::Model.DoctorApi.GeneratedClassFromXSD.SearchTreatmentProtocolsByDoctor.PageItem>)((Dictionary<string, object>)syncMsg.wsResponses)["TreatmentProtocolsByDoctor"]);
                    }
                }
            }

            /// <summary>
            /// Serves the same IGetActiveVisit caller as NotifyReferencesRetrieved, here with one
            /// GetVisitStepsTreatmentProtocol object.
            /// </summary>
            internal void NotifyProtocolStepsRetrieved() {
                if (commandCallbacks.ws_Cmd.data["WSCaller"] is IGetActiveVisit) {
                    ((IGetActiveVisit)commandCallbacks.ws_Cmd.data["WSCaller"]).setProtocolSteps((GetVisitStepsTreatmentProtocol)((Dictionary<string, object>)syncMsg.wsResponses)["TreatmentProtocolSteps"]);
                }
            }

            /// <summary>
            /// The prescription under "Prescription" is already a JSPrescription object and is
            /// passed straight to VisitReadyForPreCopy.
            /// </summary>
            internal void NotifyVisitReadyForPreCopy() {
                if (commandCallbacks.ws_Cmd.data["WSCaller"] is IEditPrescription) {
                    ((IEditPrescription)commandCallbacks.ws_Cmd.data["WSCaller"]).VisitReadyForPreCopy((JSPrescription)((Dictionary<string, object>)syncMsg.wsResponses)["Prescription"]);
                }
            }

            /// <summary>
            /// The ICD10 entries are one SearchICD10InVisitTreatmentProtocols object under
            /// "icd10s", written with its full namespace.
            /// </summary>
            internal void NotifyICD10FromVisitTreatmentProtocols() {
                if (commandCallbacks.ws_Cmd.data["WSCaller"] is IGetICD10sFromVisitTreatmentProtocols) {
                    ((IGetICD10sFromVisitTreatmentProtocols)commandCallbacks.ws_Cmd.data["WSCaller"]).SetICD10FromVisitTreatmentProtocols((global::Model.DoctorApi.GeneratedClassFromXSD.SearchICD10InVisitTreatmentProtocols.SearchICD10InVisitTreatmentProtocols)((Dictionary<string, object>)syncMsg.wsResponses)["icd10s"]);
                }
            }

            /// <summary>
            /// The medicines are one SearchMedicinesInTreatmentProtocol object under "medicines",
            /// passed to SetMedicinesByTreatmentProtocol.
            /// </summary>
            internal void NotifyMedicinesByTreatmentProtocol() {
                if (commandCallbacks.ws_Cmd.data["WSCaller"] is IGetMedicinesByTreatmentProtocol) {
                    ((IGetMedicinesByTreatmentProtocol)commandCallbacks.ws_Cmd.data["WSCaller"]).SetMedicinesByTreatmentProtocol((SearchMedicinesInTreatmentProtocol)((Dictionary<string, object>)syncMsg.wsResponses)["medicines"]);
                }
            }
        }
    }
}
