/*
 * Chooses the busy-indicator text for a web-service operation, sets the application's global busy
 * flag, and builds and dispatches prescription-service and myDATA commands. Methods that write to
 * the App object wrap their work in Dispatcher.Invoke, so the write happens on the UI thread, and
 * send any exception to the "UIPolicy" exception policy before showing a generic error. NewCommand
 * and NewMyDATACommand fill a command's credentials from the main view model's settings manager
 * and store the reply target under the "WSCaller" key of its data. Prescription commands then go
 * either through CallAsync (callWsForSynt) or straight to callWsLayer on the calling thread
 * (callWsForSynt_InSync); myDATA commands go through CallAsync to RunWS (callWsMyDATA).
 * ShowInViewer relies on the direct path: it swaps in its own viewer as the reply target, makes
 * the call, and only then opens the viewer modally.
 */
using Microsoft.Practices.EnterpriseLibrary.ExceptionHandling;
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.Wpf;
using Newtonsoft.Json;
using Postman;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Threading;
using Utilities;

namespace eDoctor.Common
{
    internal static partial class Utils
    {
        /// <summary>
        /// Sets App.BusyIndicatorMessage to a label chosen by operation, followed by a fixed
        /// "please wait" suffix. Many operations share one label, and any operation without a case
        /// gets the default label. A new enum value therefore needs no change here to work, but it
        /// shows the generic text until a case is added for it.
        /// </summary>
        public static void setBlockUIMessageByOperation(Postman.AlvarelWS_OPERATION operation)
        {
            // Dispatcher.Invoke is synchronous. A background caller waits until the UI thread has
            // stored the message, so the label is in place before that caller goes on. A call made
            // on the UI thread runs the delegate directly. Application.Current is read before the
            // try, so a failure there reaches the caller instead of the catch below.
            Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, (Action)delegate
            {
                try
                {
                    // Every branch, including default, assigns message, so the empty starting
                    // value is never the one displayed.
                    string message = "";
                    // Case labels stacked with no statements between them share the next
                    // assignment. For example, WI_getReferralData, GET_REFERRAL_BY_BARCODE and six
                    // other referral lookups all get the same label. C# forbids falling from a
                    // case that has statements into the next one, so each group ends in break.
                    switch (operation)
                    {
                        // The WI_-prefixed operation and its upper-case counterparts are matched
                        // together, so both naming families display identical text.
                        case Postman.AlvarelWS_OPERATION.WI_cancelPrescription:
                        case Postman.AlvarelWS_OPERATION.CANCEL_PRESCRIPTION:
                        case Postman.AlvarelWS_OPERATION.CANCEL_PRESCRIPTION_HL7:
                            message = "Ακύρωση συνταγής";
                            break;
                        case Postman.AlvarelWS_OPERATION.WI_cancelReferral:
                        case Postman.AlvarelWS_OPERATION.CANCEL_REFERRAL:
                            message = "Ακύρωση παραπεμπτικού";
                            break;
                        case Postman.AlvarelWS_OPERATION.WI_cancelVisit:
                        case Postman.AlvarelWS_OPERATION.CANCEL_VISIT:
                            message = "Ακύρωση επίσκεψης";
                            break;
                        case Postman.AlvarelWS_OPERATION.WI_closeVisit:
                            message = "Κλείσιμο επίσκεψης";
                            break;
                        case Postman.AlvarelWS_OPERATION.WI_createPEKA:
                            message = "Δημιουργία ΕΚΑΑ";
                            break;
                        case Postman.AlvarelWS_OPERATION.WI_deleteTreatmentProtocol:
                            message = "Διαγραφή Θεραπευτικού Πρωτοκόλλου";
                            break;
                        case Postman.AlvarelWS_OPERATION.WI_deleteTreatmentProtocolStep:
                        case Postman.AlvarelWS_OPERATION.DELETE_VISIT_STEP:
                            message = "Διαγραφή βήματος Θεραπευτικού Πρωτοκόλλου";
                            break;
                        case Postman.AlvarelWS_OPERATION.WI_getBiometrics:
                            message = "Ανανέωση βιομετρικών στοιχείων ασθενή";
                            break;
                        case Postman.AlvarelWS_OPERATION.WI_getPatient:
                            message = "Ανανέωση στοιχείων ασθενή";
                            break;
                        case Postman.AlvarelWS_OPERATION.WI_getPatientContraindictionsIntollerances:
                            message = "Ανανέωση αντενδείξεων-δυσανεξιών ασθενή";
                            break;
                        case Postman.AlvarelWS_OPERATION.WI_getPatientIntollerances:
                        case Postman.AlvarelWS_OPERATION.GET_PATIENT_ALLERGIES:
                        case Postman.AlvarelWS_OPERATION.PATIENT_ALLERGIES_GET:
                            message = "Ανανέωση δυσανεξιών - αλλεργιών - αντενδείξεων";
                            break;
                        case Postman.AlvarelWS_OPERATION.WI_getPatientVisitLimits:
                            message = "Ανανέωση ορίου επισκέψεων";
                            break;
                        case Postman.AlvarelWS_OPERATION.WI_getTreatmentProtocol:
                            message = "Προσθήκη Θεραπευτικού Πρωτοκόλλου";
                            break;
                        case Postman.AlvarelWS_OPERATION.WI_getGenericsSavings:
                            message = "Άντληση στόχου γενοσήμων";
                            break;
                        case Postman.AlvarelWS_OPERATION.WI_getGetConsumablePaymentPerc:
                            message = "Άντληση ποσοστών συμμετοχής αναλωσίμου";
                            break;
                        case Postman.AlvarelWS_OPERATION.WI_getSubstances:
                        case Postman.AlvarelWS_OPERATION.YPOSTIRIKTIKA_ASTHENI_SINTAGOLOGISIS_OU_DRWNTOS:
                            message = "Άντληση δραστικών ουσιών";
                            break;
                        case Postman.AlvarelWS_OPERATION.WI_getActiveVisit:
                        case Postman.AlvarelWS_OPERATION.GET_ACTIVE_VISIT:
                        case Postman.AlvarelWS_OPERATION.WI_getActiveVisitTreatmentProtocols:
                            message = "Άντληση ενεργής επίσκεψης";
                            break;
                        case Postman.AlvarelWS_OPERATION.WI_getDoctorRating:
                        // _GetDoctorOpinion is matched with its leading underscore as it stands.
                        // It shares its label with WI_getDoctorRating and GET_COPY_DOCTOR_INFO.
                        case Postman.AlvarelWS_OPERATION._GetDoctorOpinion:
                        case Postman.AlvarelWS_OPERATION.GET_COPY_DOCTOR_INFO:
                            message = "Άντληση ιατρού γνωμάτευσης";
                            break;
                        case Postman.AlvarelWS_OPERATION.WI_getDrugMeasurementUnit:
                        case Postman.AlvarelWS_OPERATION.GET_ALL_DOCTOR_PRESCRIBING_UNITS:
                            message = "Άντληση μονάδων συνταγογράφησης";
                            break;
                        case Postman.AlvarelWS_OPERATION.WI_getLastBiometrics:
                        case Postman.AlvarelWS_OPERATION.WI_getLastCustomBiometrics:
                            message = "Άντληση βιομετρικών στοιχείων";
                            break;
                        case Postman.AlvarelWS_OPERATION.WI_getTreatmentProtocolData:
                            message = "Άντληση δεδομένων του θεραπευτικού πρωτοκόλλου";
                            break;
                        case Postman.AlvarelWS_OPERATION.WI_getLatestSideEffects:
                            message = "Άντληση ανεπιθύμητων ενεργειών";
                            break;
                        case Postman.AlvarelWS_OPERATION.WI_getPatientInsuranceData:
                        case Postman.AlvarelWS_OPERATION.GetSocInsur:
                            message = "Άντληση ασφαλιστικών φορέων";
                            break;
                        case Postman.AlvarelWS_OPERATION.WI_getPatientData:
                            message = "Άντληση στοιχείων ασθενή";
                            break;
                        case Postman.AlvarelWS_OPERATION.WI_getPrescriptionData:
                        case Postman.AlvarelWS_OPERATION.GET_PRESCRIPTION_BY_BARCODE:
                        case Postman.AlvarelWS_OPERATION.GET_PRESCRIPTION_FROM_HISTORY:
                        case Postman.AlvarelWS_OPERATION.WI_getPrescriptionData_Barcode:
                        case Postman.AlvarelWS_OPERATION.WI_getPrescriptionData_Barcode_new:
                            message = "Άντληση συνταγής";
                            break;
                        case Postman.AlvarelWS_OPERATION.WI_getTreatmentProtocolSteps:
                            message = "Άντληση βημάτων Θεραπευτικού Πρωτοκόλλου";
                            break;
                        case Postman.AlvarelWS_OPERATION.WI_getReferralData:
                        case Postman.AlvarelWS_OPERATION.GET_REFERRAL_BY_BARCODE:
                        case Postman.AlvarelWS_OPERATION.GET_REFERRAL_FROM_HISTORY:
                        case Postman.AlvarelWS_OPERATION.GET_REFERRAL_BY_BARCODE_FOR_EDIT:
                        case Postman.AlvarelWS_OPERATION.WI_getReferralDataCompleted:
                        case Postman.AlvarelWS_OPERATION.WI_getReferralDataInitial:
                        case Postman.AlvarelWS_OPERATION.WI_getReferralDataInitial_Barcode:
                        case Postman.AlvarelWS_OPERATION.WI_getReferralData_Barcode_new:
                            message = "Άντληση παραπεμπτικού";
                            break;
                        case Postman.AlvarelWS_OPERATION.WI_completeReferral:
                            message = "Εκτέλεση παραπεμπτικού";
                            break;
                        case Postman.AlvarelWS_OPERATION.WI_completeReferralPartly:
                            message = "Μερική Εκτέλεση παραπεμπτικού";
                            break;
                        case Postman.AlvarelWS_OPERATION.WI_getReferralResultsData:
                            message = "Άντληση αποτελεσμάτων εξετάσεων";
                            break;
                        case Postman.AlvarelWS_OPERATION.WI_setReferralResultsData:
                            message = "Καταχώρηση αποτελεσμάτων εξετάσεων";
                            break;
                        case Postman.AlvarelWS_OPERATION.WI_getReferralResultsKeysData:
                            message = "Άντληση δεικτών εξετάσεων";
                            break;
                        case Postman.AlvarelWS_OPERATION.WI_getCompletedReferrals:
                            message = "Άντληση εκτελεσμένων παραπεμπτικών";
                            break;
                        case Postman.AlvarelWS_OPERATION.WI_getNewReferralData:
                            message = "Άντληση στοιχείων για νέα παραπομπή";
                            break;
                        case Postman.AlvarelWS_OPERATION.WI_getRelocationData:
                        case Postman.AlvarelWS_OPERATION.WI_getRelocationData_Barcode:
                            message = "Άντληση παραπομπής";
                            break;
                        case Postman.AlvarelWS_OPERATION.WI_relocate:
                            message = "Καταχώρηση παραπομπής";
                            break;
                        case Postman.AlvarelWS_OPERATION.WI_completeRelocation:
                            message = "Ολοκλήρωση παραπομπής";
                            break;
                        case Postman.AlvarelWS_OPERATION.WI_cancelRelocation:
                            message = "Ακύρωση παραπομπής";
                            break;
                        case Postman.AlvarelWS_OPERATION.WI_cancelRelocationCompletion:
                            message = "Ακύρωση ολοκλήρωσης παραπομπής";
                            break;
                        case Postman.AlvarelWS_OPERATION.WI_getDrugPatientPrescriptions:
                            message = "Άντληση ιστορικού συνταγογράφησης φαρμάκου";
                            break;
                        case Postman.AlvarelWS_OPERATION.WI_getTreatmentProtocolContraindictionsIntollerances:
                            message = "Άντληση αντενδείξεων-δυσανεξιών Θεραπευτικού Πρωτοκόλλου";
                            break;
                        case Postman.AlvarelWS_OPERATION.WI_getTreatmentProtocolMetrics:
                        case Postman.AlvarelWS_OPERATION.WI_getTreatmentProtocolMetrics_v2:
                        case Postman.AlvarelWS_OPERATION.WI_getTreatmentProtocolMetricsAll:
                            message = "Άντληση δεδομένων Θεραπευτικού Πρωτοκόλλου";
                            break;
                        case Postman.AlvarelWS_OPERATION.WI_getTreatmentProtocols:
                            message = "Άντληση Θεραπευτικών Πρωτοκόλλων";
                            break;
                        case Postman.AlvarelWS_OPERATION.WI_getLimit:
                            message = "Άντληση ορίου εξετάσεων";
                            break;
                        case Postman.AlvarelWS_OPERATION.WI_createVisit:
                            message = "Καταχώρηση επίσκεψης";
                            break;
                        case Postman.AlvarelWS_OPERATION.WI_openVisit:
                            message = "Άνοιγμα επίσκεψης";
                            break;
                        case Postman.AlvarelWS_OPERATION.WI_setActiveVisitTreatmentProtocols:
                            message = "Ρύθμιση Θεραπευτικών Πρωτοκόλλων επίσκεψης";
                            break;
                        case Postman.AlvarelWS_OPERATION.WI_getVisit:
                        case Postman.AlvarelWS_OPERATION.GET_VISIT_BY_BARCODE:
                            message = "Άντληση επίσκεψης";
                            break;
                        case Postman.AlvarelWS_OPERATION.WI_request_upload:
                        case Postman.AlvarelWS_OPERATION.WI_request_upload_barcode:
                            message = "Φόρτωση αρχείου";
                            break;
                        case Postman.AlvarelWS_OPERATION.WI_completeTreatmentProtocolStepAgain:
                        // ENARXI_VIMATOS_ANTIMETOPISIS_ASTHENI is grouped with
                        // WI_completeTreatmentProtocolStepAgain, so both show the step-repeat
                        // label.
                        case Postman.AlvarelWS_OPERATION.ENARXI_VIMATOS_ANTIMETOPISIS_ASTHENI:
                            message = "Επανάληψη βήματος Θεραπευτικού Πρωτοκόλλου";
                            break;
                        case Postman.AlvarelWS_OPERATION.WI_syncSubmit:
                            message = "Φόρτωση δεδομένων";
                            break;
                        case Postman.AlvarelWS_OPERATION.WI_setPrescription:
                            message = "Καταχώρηση συνταγής";
                            break;
                        case Postman.AlvarelWS_OPERATION.WI_setReferral:
                            message = "Καταχώρηση παραπεμπτικού";
                            break;
                        case Postman.AlvarelWS_OPERATION.WI_setPrescription_Temporarily:
                            message = "Προσωρινή καταχώρηση συνταγής";
                            break;
                        case Postman.AlvarelWS_OPERATION.WI_setReferral_Temporarily:
                            message = "Προσωρινή καταχώρηση παραπεμπτικού";
                            break;
                        case Postman.AlvarelWS_OPERATION.WI_getICD10TreatmentProtocols:
                            message = "Άντληση ICD10 Θεραπευτικών Πρωτοκόλλων επίσκεψης";
                            break;
                        case Postman.AlvarelWS_OPERATION.WI_getTreatmentProtocolDrugs:
                            message = "Άντληση φαρμάκων Θεραπευτικού Πρωτοκόλλου";
                            break;
                        case Postman.AlvarelWS_OPERATION.WI_getHistory:
                            message = "Άντληση ιστορικού";
                            break;
                        case Postman.AlvarelWS_OPERATION.WI_getHistoryPrescriptions:
                            message = "Άντληση συνταγών ιστορικού";
                            break;
                        case Postman.AlvarelWS_OPERATION.WI_getHistoryReferrals:
                            message = "Άντληση παραπεμπτικών ιστορικού";
                            break;
                        case Postman.AlvarelWS_OPERATION.WI_geTrxsByDate:
                        case Postman.AlvarelWS_OPERATION.FETCH_PRESCRIPTIONS_INFO:
                            message = "Αναζήτηση συνταγών";
                            break;
                        case Postman.AlvarelWS_OPERATION.WI_getClinicalTrailsByDate:
                        case Postman.AlvarelWS_OPERATION.FETCH_REFERRALS_INFO:
                            message = "Αναζήτηση παραπεμπτικών";
                            break;
                        case Postman.AlvarelWS_OPERATION.WI_getVisitsByDate:
                            message = "Αναζήτηση επισκέψεων";
                            break;
                        case Postman.AlvarelWS_OPERATION.WI_syncUpdate_Prescription:
                            message = "Συγχρονισμός συνταγής";
                            break;
                        case Postman.AlvarelWS_OPERATION.WI_syncUpdate_Referral:
                            message = "Συγχρονισμός παραπεμπτικού";
                            break;
                        case Postman.AlvarelWS_OPERATION.WI_syncUpdate_Visit:
                            message = "Συγχρονισμός επίσκεψης";
                            break;
                        case Postman.AlvarelWS_OPERATION.WI_getVisitTreatmentProtocolsExceptions:
                            message = "Ανανέωση δεδομένων πριν την οριστική καταχώρηση";
                            break;
                        case Postman.AlvarelWS_OPERATION.WI_updateVisit:
                            message = "Ανανέωση επίσκεψης";
                            break;
                        case Postman.AlvarelWS_OPERATION.WI_getFreeVisitsLimit:
                            message = "Άντληση ορίου επισκέψεων χωρίς χρέωση";
                            break;
                        case Postman.AlvarelWS_OPERATION.WI_initClientApp:
                            message = "Αρχικοποίηση περιβάλλοντος Η/Σ";
                            break;
                        // This group mixes the unit-change operation with two GET_ lookups of
                        // limits and units. All three display the unit-change text.
                        case Postman.AlvarelWS_OPERATION.WI_changeMeasurementUnit:
                        case Postman.AlvarelWS_OPERATION.GET_LIMITS_AND_UNIT:
                        case Postman.AlvarelWS_OPERATION.GET_TREATMENT_PROTOCOLS_AND_LIMITS_AND_UNIT:
                            message = "Αλλαγή μονάδας συνταγογράφησης";
                            break;
                        case Postman.AlvarelWS_OPERATION.WI_eSubmit_prescription:
                        case Postman.AlvarelWS_OPERATION.NO_PAPER_PRESCRIPTION:
                            message = "Ηλεκτρονική αποστολή συνταγής";
                            break;
                        case Postman.AlvarelWS_OPERATION.WI_eSubmit_referral:
                        case Postman.AlvarelWS_OPERATION.NO_PAPER_EXPRES:
                            message = "Ηλεκτρονική αποστολή παραπεμπτικού";
                            break;
                        case Postman.AlvarelWS_OPERATION.WI_disableTreatmentProtocols:
                        case Postman.AlvarelWS_OPERATION.DEACTIVATE_TREATMENT_PROTOCOLS:
                            message = "Απενεργοποίηση Θεραπευτικών Πρωτοκόλλων";
                            break;
                        case Postman.AlvarelWS_OPERATION.WI_getQuestionnaires:
                            message = "Αναζήτηση ερωτηματολογίων";
                            break;
                        case Postman.AlvarelWS_OPERATION.WI_GetIDHEDABlockingStatus:
                            message = "Έλεγχος συγχρονισμού με ΗΔΙΚΑ";
                            break;
                        case Postman.AlvarelWS_OPERATION.WI_getMyDataDocuments:
                            message = "Άντληση απεσταλμένων παραστατικών από myDATA";
                            break;
                        case Postman.AlvarelWS_OPERATION.WI_invoicesSendInvoices:
                        // WS_OPERATION_MYDATA_SEND_INVOICE_OBJ shares the invoice-send label with
                        // WI_invoicesSendInvoices.
                        case Postman.AlvarelWS_OPERATION.WS_OPERATION_MYDATA_SEND_INVOICE_OBJ:
                            message = "Αποστολή παραστατικού στο myDATA";
                            break;
                        case Postman.AlvarelWS_OPERATION.WI_invoicesCancelInvoice:
                            message = "Ακύρωση παραστατικού στο myDATA";
                            break;
                        case Postman.AlvarelWS_OPERATION.WI_login:
                            message = "Επαλήθευση κωδικών Ηλεκτρονικής Συνταγογράφησης";
                            break;
                        case Postman.AlvarelWS_OPERATION.WI_loginMyDATA:
                            message = "Επαλήθευση κωδικών myDATA";
                            break;
                        case Postman.AlvarelWS_OPERATION.WI_getDHPCMessages:
                            message = "Άντληση μηνυμάτων DHPC προς ενημέρωση";
                            break;
                        case Postman.AlvarelWS_OPERATION.WI_readDHPCMessages:
                            message = "Άντληση μηνυμάτων DHPC";
                            break;
                        case Postman.AlvarelWS_OPERATION.WI_confirmDHPCMessages:
                            message = "Ενυμέρωση μηνυμάτων DHPC";
                            break;
                        // Reached by every operation value without a case above, including values
                        // added to the enum later.
                        default:
                            message = "Εκτέλεση Αυτοματισμού";
                            break;
                    }
                    // The suffix is appended once, after the switch, so no case label should carry
                    // it itself. For example, WI_getVisit selects "Άντληση επίσκεψης", and after
                    // this line the message is "Άντληση επίσκεψης, παρακαλώ περιμένετε...".
                    message += ", παρακαλώ περιμένετε...";

                    // The `as` cast gives null when the current application is not an App. The
                    // next line then throws a NullReferenceException inside the try, and the catch
                    // below handles it like any other failure.
                    App app = Application.Current as App;
                    app.BusyIndicatorMessage = message;
                }
                catch (Exception ex)
                {
                    // Logging and handling follow whatever the "UIPolicy" configuration specifies.
                    // Nothing is rethrown from this catch, so Invoke returns normally to the
                    // caller once the error message has been dealt with.
                    ExceptionPolicy.HandleException(ex, "UIPolicy");
                    // The user sees only a generic error text. The exception details go to the
                    // policy above and not to the message box.
                    ShowMessageBoxFromThread(
                        "Συνέβη κάποιο λάθος.",
                        "Σφάλμα",
                        MessageBoxButton.OK,
                        MessageBoxImage.Error,
                        null
                    );
                }

            });
        }
        /// <summary>
        /// Writes isbusy to App.IsBusyIndicatorGlobalFlag on the UI thread. The value is written
        /// exactly as given; this method keeps no count or state of its own between calls.
        /// </summary>
        public static void setGlobalBusyIndicator(bool isbusy)
        {
            // The same synchronous UI-thread dispatch as the message setter. A background caller
            // returns only after the flag has been written.
            Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, (Action)delegate
            {
                try
                {
                    // A current application that is not an App makes the next line throw. That
                    // failure is caught below rather than passed to the caller.
                    App app = Application.Current as App;
                    app.IsBusyIndicatorGlobalFlag = isbusy;
                }
                catch (Exception ex)
                {
                    // Failures go through the same policy and generic error box as the message
                    // setter, and the caller gets no exception.
                    ExceptionPolicy.HandleException(ex, "UIPolicy");
                    ShowMessageBoxFromThread(
                        "Συνέβη κάποιο λάθος.",
                        "Σφάλμα",
                        MessageBoxButton.OK,
                        MessageBoxImage.Error,
                        null
                    );
                }

            });
        }

        /// <summary>
        /// Runs navigateToESyntagografisi on the UI thread and blocks until it returns. Any
        /// exception is passed to "UIPolicy" and reported to the user, so none propagates to the
        /// thread that called this method.
        /// </summary>
        public static void navigateToESyntagografisi_WithDispatcher(OPERATION_TYPE operation, FINAL_OPERATION_TYPE finalOperation, Dictionary<string, object> browserData)
        {
            // This Invoke overload takes a plain Action and runs at the dispatcher's default Send
            // priority, unlike the explicit Normal priority used by the two setters above.
            Application.Current.Dispatcher.Invoke(() =>
            {
                try { navigateToESyntagografisi(operation, finalOperation, browserData); }
                catch (Exception ex)
                {
                    ExceptionPolicy.HandleException(ex, "UIPolicy");
                    // MessageBox.Show is called directly here because the catch already runs on
                    // the UI thread inside the dispatched delegate.
                    MessageBox.Show("Συνέβη κάποιο σφάλμα.", "Σφάλμα", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            });
        }

        public static void navigateToESyntagografisi(OPERATION_TYPE operation, FINAL_OPERATION_TYPE finalOperation, Dictionary<string, object> browserData)
        {
            App app = Application.Current as App;


        }

        /// <summary>
        /// Hands the prescription-service command to Utilities.Utils.CallAsync instead of calling
        /// callWsLayer on this thread. browserData, showMsgOnSuccess and bShowBlockUI reach
        /// callWsLayer through the lambda's closure; only wsCmd travels as the state object.
        /// </summary>
        public static void callWsForSynt(Postman.AlvarelWS_CMD wsCmd, Dictionary<String, Object> browserData = null, bool showMsgOnSuccess = false, bool bShowBlockUI = true)
        {
            // The state object is cast back to AlvarelWS_CMD, so it must stay that type. The
            // completion callback is empty, so nothing follows here once the call has run; any
            // handling of the reply happens inside callWsLayer.
            Utilities.Utils.CallAsync((s) => { callWsLayer((Postman.AlvarelWS_CMD)s, browserData, showMsgOnSuccess, bShowBlockUI); }, wsCmd, 0, (d) => { });
        }
        /// <summary>
        /// Calls callWsLayer directly on the calling thread, so the caller stays in this method for
        /// as long as callWsLayer runs. The block-UI flag is always passed as true, which is why
        /// there is no bShowBlockUI parameter.
        /// </summary>
        public static void callWsForSynt_InSync(Postman.AlvarelWS_CMD wsCmd, Dictionary<String, Object> browserData = null, bool showMsgOnSuccess = false)
        {
            callWsLayer(wsCmd, browserData, showMsgOnSuccess, true);
        }
        /// <summary>
        /// Starts a tax-invoice (myDATA) service call in the background, mirroring callWsForSynt
        /// but with no browser data; results are handled inside RunWS.
        /// </summary>
        public static void callWsMyDATA(Postman.AlvarelWS_CMD_MyDATA wsCmd, bool showMsgOnSuccess, bool bShowBlockUI = true)
        {
            // The command goes through CallAsync as an object and is cast back to
            // AlvarelWS_CMD_MyDATA, so the state argument must stay that type.
            Utilities.Utils.CallAsync((s) => { RunWS((Postman.AlvarelWS_CMD_MyDATA)s, bShowBlockUI, showMsgOnSuccess); }, wsCmd, 0, (d) => { });
        }

        /// <summary>
        /// A prescription-service command with the doctor's username and password from the
        /// settings, answered to caller (the "WSCaller" that callWsLayer hands the reply to).
        /// </summary>
        public static AlvarelWS_CMD NewCommand(AlvarelWS_OPERATION operation, object caller)
        {
            // Only the credentials, the operation and the reply target are set here; everything
            // else in the command is whatever the AlvarelWS_CMD constructor leaves.
            AlvarelWS_CMD cmd = new AlvarelWS_CMD();
            // The username and password are read from the settings manager on each call, so a
            // changed setting applies to the next command built. MainViewModel._settingsManager
            // must already be assigned, or this line throws.
            cmd.ws_docUsername = eDoctor.ViewModel.MainViewModel._settingsManager.getSetting(SETTINGS_KIND.USERNAME);
            cmd.ws_docPassword = eDoctor.ViewModel.MainViewModel._settingsManager.getSetting(SETTINGS_KIND.PASSWORD);
            cmd.wsOperation = operation;
            // The indexer overwrites any value already stored under "WSCaller". ShowInViewer
            // depends on this to replace the caller given here with its own viewer.
            cmd.data["WSCaller"] = caller;
            return cmd;
        }

        /// <summary>
        /// The document that cmd asks for is taken into a viewer window, which is then shown over
        /// owner; a document cancelled there is told.
        /// </summary>
        public static void ShowInViewer(AlvarelWS_CMD cmd, Window owner)
        {
            try
            {
                // The viewer is created with an empty data dictionary; its content arrives through
                // the service reply, since the viewer is the reply target.
                eDoctor.Forms.HL7ViewerWindow viewer = new eDoctor.Forms.HL7ViewerWindow(new Dictionary<string, object>());
                // Owner must be set before ShowDialog. WPF keeps an owned window above its owner
                // while it is open.
                viewer.Owner = owner;
                // Replaces the reply target in the command, so the reply goes to this viewer no
                // matter which caller the command was built with.
                cmd.data["WSCaller"] = viewer;
                // The synchronous path runs callWsLayer on this thread and finishes before
                // ShowDialog is reached, so the request is made before the modal window opens.
                callWsForSynt_InSync(cmd);
                // ShowDialog blocks until the viewer closes, so the cancellation flags read below
                // reflect everything done while it was open.
                viewer.ShowDialog();
                // If any of the three flags is set, one notice is shown naming the viewer's
                // ManagedBarcode; if none is set, nothing is shown. For example, a cancelled
                // prescription produces a single notice even if no visit or referral was
                // cancelled.
                if (viewer.VisitWasCancelled || viewer.PrescriptionWasCancelled || viewer.ReferralWasCancelled)
                    MessageBox.Show("Το έγγραφο " + viewer.ManagedBarcode + " ακυρώθηκε.", "Ενημέρωση", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            catch (Exception ex)
            {
                // Any failure while building the viewer, calling the service or showing the window
                // ends here. The cancellation notice is skipped, and the user sees a viewer error
                // instead.
                ExceptionPolicy.HandleException(ex, "UIPolicy");
                MessageBox.Show("Σφάλμα κατά την προβολή.", "Σφάλμα", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// A myDATA command with the user id and subscription key from the settings, answered to
        /// caller.
        /// </summary>
        public static AlvarelWS_CMD_MyDATA NewMyDATACommand(AlvarelWS_OPERATION operation, object caller)
        {
            // The myDATA counterpart of NewCommand, which sets AADE credentials in place of a
            // username and password.
            AlvarelWS_CMD_MyDATA cmd = new AlvarelWS_CMD_MyDATA();
            // The user id and subscription key are read from settings each time a command is
            // built, so changes made in settings apply to the next command.
            cmd.ws_docAadeUserID = eDoctor.ViewModel.MainViewModel._settingsManager.getSetting(SETTINGS_KIND.MYDATA_AADE_USERID);
            cmd.ws_docSubscriptionKey = eDoctor.ViewModel.MainViewModel._settingsManager.getSetting(SETTINGS_KIND.MYDATA_SUBSCRIPTION_KEY);
            cmd.wsOperation = operation;
            // Uses the same "WSCaller" key as prescription commands, so a command built here and
            // passed to callWsMyDATA carries its reply target the same way.
            cmd.data["WSCaller"] = caller;
            return cmd;
        }

    }
}
