/*
 * Shows one visit, prescription or referral that arrives as a JSON string in a dictionary, and
 * offers edit, cancel and print actions on it. The constructor passes the dictionary to
 * InitializeDisplay. That method deserializes each entry it finds, hands it to the matching user
 * control and stores it in a field. It then decides which buttons to reveal from the record's
 * status label and from whether its doctor AMKA equals the logged-in doctor's. The click handlers
 * read those fields in the order prescription, referral, visit to build web service commands or to
 * navigate to editing, while the *Cancelled methods set public flags and ManagedBarcode.
 */
using eDoctor.Common;
using eDoctor.ViewModel;
using Microsoft.Practices.EnterpriseLibrary.ExceptionHandling;
using Newtonsoft.Json;
using Postman;
using Postman.JsonGeneratedClasses.Prescriptions;
using Postman.JsonGeneratedClasses.Referrals;
using Postman.JsonGeneratedClasses.Visits;
using Postman.Utils;
using System;
using System.Collections.Generic;
using System.Windows;

namespace eDoctor.Forms
{
    public partial class HL7ViewerWindow : Window
    {
        /// <summary>
        /// Set only by InitializeDisplay; the click handlers use whichever of these is non-null to
        /// decide what to edit, cancel or print.
        /// </summary>
        JSVisit jsVisit;
        JSPrescription jsPrescription;
        JSReferral jsReferral;

        /// <summary>
        /// All start false. PrescriptionCancelled, VisitCancelled and ReferralCancelled each set
        /// one of them and copy the cancelled item's barcode into ManagedBarcode, which stays empty
        /// until one of them runs.
        /// </summary>
        public bool VisitWasCancelled = false;
        public bool PrescriptionWasCancelled = false;
        public bool ReferralWasCancelled = false;
        public string ManagedBarcode = "";

        /// <summary>
        /// data holds raw JSON under keys such as jsonData_GetVisitData. Exceptions raised after
        /// InitializeComponent are logged through the UIPolicy exception policy and reported to the
        /// user in a message box.
        /// </summary>
        public HL7ViewerWindow(Dictionary<string, object> data)
        {
            InitializeComponent();
            try
            {
                if (data == null)
                {
                    this.DialogResult = false;
                    return;
                }

                InitializeDisplay(data);
            }
            catch (Exception ex)
            {
                ExceptionPolicy.HandleException(ex, "UIPolicy");
                MessageBox.Show("Σφάλμα κατά την αρχικοποίηση του παραθύρου προβολής.", "Σφάλμα", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Αρχικοποίηση προβολής δεδομένων.
        /// </summary>
        public void InitializeDisplay(Dictionary<string, object> data)
        {
            try
            {
                // All three action buttons start collapsed and are revealed only by the status
                // checks below, so a record that matches none of those checks shows none of them.
                btnEdit.Visibility = Visibility.Collapsed;
                btnCancel.Visibility = Visibility.Collapsed;
                btnPrint.Visibility = Visibility.Collapsed;

                // The visit check is a separate if. A dictionary carrying both visit and
                // prescription JSON fills both controls, and the title ends as the prescription
                // one. Prescription and referral exclude each other, and prescription wins.
                if(data.ContainsKey("jsonData_GetVisitData"))
                {
                    // The local variable shadows the field and is copied into it only after the
                    // control has accepted it, so an exception in setVisit leaves jsVisit null.
                    JSVisit jsVisit = JsonConvert.DeserializeObject<JSVisit>((string)data["jsonData_GetVisitData"]);
                    UCVisit.setVisit(jsVisit);
                    UCVisit.Visibility = Visibility.Visible;
                    Title = "Προβολή Επίσκεψης";
                    this.jsVisit = jsVisit;

                    //Ορατότητα κουμπιού Προβολή
                    if(jsVisit.visitStatusCode.value.Equals("completed"))
                    {
                        // Only a visit whose status code value is exactly "completed"
                        // (case-sensitive comparison) can be printed.
                        btnPrint.Visibility = Visibility.Visible;
                    }
                }

                if(data.ContainsKey("jsonData_GetPrescriptionData"))
                {
                    JSPrescription jsPrescription = JsonConvert.DeserializeObject<JSPrescription>((string)data["jsonData_GetPrescriptionData"]);
                    UCPrescription.setPrescription(jsPrescription);
                    UCPrescription.Visibility = Visibility.Visible;
                    Title = "Προβολή Συνταγής";
                    this.jsPrescription = jsPrescription;

                    //Ορατότητα κουμπιών
                    if (jsPrescription.doctorAMKA.value.Equals(MainViewModel.doctorSessionInfo.doctor.amka))
                    {
                        // Edit and Cancel can appear only on the session doctor's own
                        // prescriptions. The start date used for the edit rule defaults to the one
                        // in the JSON.
                        string prescStartDate = jsPrescription.prescStartDate.value;

                        //Έχει γίνει τροποποίησενταγής από UC
                        if (data.ContainsKey("prescStartDate"))
                        {
                            // The caller-supplied date replaces the JSON one, so
                            // Util.PrescHasEpexergasiaButton judges editability from the changed
                            // value.
                            prescStartDate = (string)data["prescStartDate"];
                        }

                        //Ορατότητα κουμπιού Επεξεργασία
                        if (Util.PrescHasEpexergasiaButton(
                            prescStartDate,
                            jsPrescription.preStatusLabel.value,
                            jsPrescription.repetitionId.value,
                            jsPrescription.visitStartDateTime.value))
                        {
                            btnEdit.Visibility = Visibility.Visible;
                        }

                        //Ορατότητα κουμπιού Ακύρωση
                        if (jsPrescription.preStatusLabel.value.Equals("ΣΥΝΤΑΓΟΓΡΑΦΗΜΕΝΗ") ||
                            jsPrescription.preStatusLabel.value.Equals("ΠΡΟΣΩΡΙΝΑ ΣΥΝΤΑΓΟΓΡΑΦΗΜΕΝΗ"))
                        {
                            // Cancel is offered only for the two labels compared here by exact
                            // string; any other label keeps it hidden.
                            btnCancel.Visibility = Visibility.Visible;
                        }
                    }

                    //Ορατότητα κουμπιού Προβολή
                    //Ισχύει για συνταγές που μετρούν στο earchive (ή τουλάχιστον πάνε να μετρήσουν)
                    if (!jsPrescription.preStatusLabel.value.Equals("ΠΡΟΣΩΡΙΝΑ ΣΥΝΤΑΓΟΓΡΑΦΗΜΕΝΗ") &&
                        !jsPrescription.preStatusLabel.value.Equals("ΑΚΥΡΩΜΕΝΗ"))
                    {
                        // Print does not depend on ownership. It is shown for every label except
                        // the temporary and cancelled ones, so another doctor's prescription can
                        // be printed too.
                        btnPrint.Visibility = Visibility.Visible;
                    }
                }
                else if(data.ContainsKey("jsonData_GetReferralData"))
                {
                    // Follows the same flow as the prescription branch, using the referral's
                    // neuter-form status labels and with no date override taken from data.
                    JSReferral jsReferral = JsonConvert.DeserializeObject<JSReferral>((string)data["jsonData_GetReferralData"]);
                    UCReferral.setReferral(jsReferral);
                    UCReferral.Visibility = Visibility.Visible;
                    Title = "Προβολή Παραπεμπτικού";
                    this.jsReferral = jsReferral;
                    
                    //Ορατότητα κουμπιών
                    if (jsReferral.doctorAMKA.value.Equals(MainViewModel.doctorSessionInfo.doctor.amka))
                    {
                        //Ορατότητα κουμπιού Επεξεργασία
                        if (Util.RefHasEpexergasiaButton(
                            jsReferral.referralStartDateTime.value,
                            jsReferral.refStatusLabel.value))
                        {
                            btnEdit.Visibility = Visibility.Visible;
                        }
                        
                        //Ορατότητα κουμπιού Ακύρωση
                        if (jsReferral.refStatusLabel.value.Equals("ΣΥΝΤΑΓΟΓΡΑΦΗΜΕΝΟ") ||
                            jsReferral.refStatusLabel.value.Equals("ΠΡΟΣΩΡΙΝΑ ΣΥΝΤΑΓΟΓΡΑΦΗΜΕΝΟ"))
                        {
                            btnCancel.Visibility = Visibility.Visible;
                        }
                    }
                    
                    //Ορατότητα κουμπιού Προβολή
                    //Ισχύει για παραπεμπτικά που έχουν save_message_status
                    if (!jsReferral.refStatusLabel.value.Equals("ΠΡΟΣΩΡΙΝΑ ΣΥΝΤΑΓΟΓΡΑΦΗΜΕΝΟ") &&
                        !jsReferral.refStatusLabel.value.Equals("ΑΚΥΡΩΜΕΝΟ"))
                    {
                        // As with prescriptions, the owner check is left to btnPrint_Click, which
                        // picks the other-doctor print type when the AMKA differs.
                        btnPrint.Visibility = Visibility.Visible;
                    }
                }
            }
            catch (Exception ex)
            {
                // Malformed JSON, or a missing field dereferenced through .value, lands here.
                // Buttons revealed before the failure stay visible.
                ExceptionPolicy.HandleException(ex, "UIPolicy");
                MessageBox.Show("Σφάλμα κατά την ανάθεση τιμών του HL7.", "Σφάλμα", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Επιστροφή.
        /// </summary>
        private void btnReturn_Click(object sender, RoutedEventArgs e)
        {
            // Closes the dialog with a true result; the cancelled flags and ManagedBarcode are
            // returned to the opener as they stand.
            this.DialogResult = true;
        }

        /// <summary>
        /// Επεξεργασία.
        /// </summary>
        private void btnEdit_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The barcode is the only value passed to Utils.navigateToESyntagografisi,
                // together with a search-for-edit operation type for a prescription or a referral.
                Dictionary<string, object> data = new Dictionary<string, object>();

                if (jsPrescription != null)
                {
                    data.Add("Barcode", jsPrescription.preBarcode.value);
                    Utils.navigateToESyntagografisi(OPERATION_TYPE.SEARCH_PRE_ONLINE_FOR_EDIT, FINAL_OPERATION_TYPE.NONE, data);
                }
                else if(jsReferral != null)
                {
                    data.Add("Barcode", jsReferral.referralBarcode.value);

                    Utils.navigateToESyntagografisi(
                        OPERATION_TYPE.SEARCH_REF_ONLINE_FROM_VISIT_FOR_EDIT,
                        FINAL_OPERATION_TYPE.NONE,
                        data);
                }
            }
            catch (Exception ex)
            {
                ExceptionPolicy.HandleException(ex, "UIPolicy");
                MessageBox.Show("Σφάλμα κατά την μετάβαση για επεξεργασία.", "Σφάλμα", MessageBoxButton.OK, MessageBoxImage.Error);
            }

            // The dialog closes with true whether or not navigation succeeded. It also closes when
            // only a visit is shown, in which case nothing is navigated.
            this.DialogResult = true;
        }

        /// <summary>
        /// Διαγραφή.
        /// </summary>
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // With nothing loaded there is nothing to cancel, and the method returns before
                // any confirmation is asked.
                if (jsReferral == null &&
                    jsPrescription == null &&
                    jsVisit == null)
                    return;

                //Δημιουργία μηνύματος επιβεβαίωσης.
                string messageBoxText = "Είστε σίγουρος-η;";

                // The same priority (prescription, then referral, then visit) is used here and for
                // the command below, so the question always names the item that will be cancelled.
                if (jsPrescription != null)
                    messageBoxText = "Είστε σίγουρος-η ότι θέλετε να ακυρώσετε την συνταγή;";
                else if (jsReferral != null)
                    messageBoxText = "Είστε σίγουρος-η ότι θέλετε να ακυρώσετε το παραπεμπτικό;";
                else if (jsVisit != null)
                    messageBoxText = "Είστε σίγουρος-η ότι θέλετε να ακυρώσετε την επίσκεψη;";

                //add YesNo buttons
                ConfirmWindow cDialog = new ConfirmWindow(messageBoxText,
                                                          "Επιβεβαίωση",
                                                          "Όχι",
                                                          "Ναι");
                //show confirmation message
                if (cDialog.ShowDialog() != true)
                    return;

                // Any result from the confirm window other than true has already returned, so no
                // service call is made without confirmation.
                if (jsPrescription != null)
                {
                    //Ακύρωση συνταγής.
                    AlvarelWS_CMD cmd = new AlvarelWS_CMD();
                    // Each command carries the doctor's username and password from the settings
                    // manager, the operation, and the item's barcode under a key specific to the
                    // operation. WSCaller passes this window along with the command.
                    cmd.ws_docUsername = MainViewModel._settingsManager.getSetting(Common.SETTINGS_KIND.USERNAME);
                    cmd.ws_docPassword = MainViewModel._settingsManager.getSetting(Common.SETTINGS_KIND.PASSWORD);
                    cmd.wsOperation = AlvarelWS_OPERATION.CANCEL_PRESCRIPTION;
                    cmd.data["PrescriptionId"] = jsPrescription.preBarcode.value;
                    cmd.data["WSCaller"] = this;

                    Utils.callWsForSynt(cmd, null, false, true);
                }
                else if (jsReferral != null)
                {
                    //Ακύρωση παραπεμπτικού.
                    AlvarelWS_CMD cmd = new AlvarelWS_CMD();
                    cmd.ws_docUsername = MainViewModel._settingsManager.getSetting(Common.SETTINGS_KIND.USERNAME);
                    cmd.ws_docPassword = MainViewModel._settingsManager.getSetting(Common.SETTINGS_KIND.PASSWORD);
                    cmd.wsOperation = AlvarelWS_OPERATION.CANCEL_REFERRAL;
                    cmd.data["ReferralId"] = jsReferral.referralBarcode.value;
                    cmd.data["WSCaller"] = this;

                    Utils.callWsForSynt(cmd, null, false, true);
                }
                else if (jsVisit != null)
                {
                    //Ακύρωση επίσκεψης.
                    AlvarelWS_CMD cmd = new AlvarelWS_CMD();
                    cmd.ws_docUsername = MainViewModel._settingsManager.getSetting(Common.SETTINGS_KIND.USERNAME);
                    cmd.ws_docPassword = MainViewModel._settingsManager.getSetting(Common.SETTINGS_KIND.PASSWORD);
                    cmd.wsOperation = AlvarelWS_OPERATION.CANCEL_VISIT;
                    cmd.data["VisitId"] = jsVisit.visitBarcode.value;
                    cmd.data["WSCaller"] = this;

                    Utils.callWsForSynt(cmd, null, false, true);
                }
            }
            catch (Exception ex)
            {
                ExceptionPolicy.HandleException(ex, "UIPolicy");
                MessageBox.Show("Σφάλμα κατά την ακύρωση.", "Σφάλμα", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Εκτύπωση.
        /// </summary>
        private void btnPrint_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (jsReferral == null &&
                    jsPrescription == null &&
                    jsVisit == null)
                    return;

                // The print type depends on ownership. The session doctor's own item uses the
                // plain type with only the barcode. Another doctor's item adds the patient AMKA
                // and sets patientsConsent to the string "true".
                if (jsPrescription != null)
                {
                    if (jsPrescription.doctorAMKA.value.Equals(MainViewModel.doctorSessionInfo.doctor.amka))
                    {
                        //Δική μου.
                        AlvarelWS_CMD cmd = new AlvarelWS_CMD();
                        cmd.ws_docUsername = MainViewModel._settingsManager.getSetting(Common.SETTINGS_KIND.USERNAME);
                        cmd.ws_docPassword = MainViewModel._settingsManager.getSetting(Common.SETTINGS_KIND.PASSWORD);
                        cmd.wsOperation = AlvarelWS_OPERATION.PRINT_PDF;
                        cmd.data["printType"] = "PrintPrescription";
                        cmd.data["number"] = jsPrescription.preBarcode.value;
                        // Among the print commands, only this one passes the window as WSCaller.
                        cmd.data["WSCaller"] = this;

                        Utils.callWsForSynt(cmd, null, false, true);
                    }
                    else
                    {
                        //Ξένη.
                        AlvarelWS_CMD cmd = new AlvarelWS_CMD();
                        cmd.ws_docUsername = MainViewModel._settingsManager.getSetting(Common.SETTINGS_KIND.USERNAME);
                        cmd.ws_docPassword = MainViewModel._settingsManager.getSetting(Common.SETTINGS_KIND.PASSWORD);
                        cmd.wsOperation = AlvarelWS_OPERATION.PRINT_PDF;
                        cmd.data["printType"] = "PrintPrescriptionFromAnotherDoctor";
                        cmd.data["amka"] = jsPrescription.patientAMKA.value;
                        cmd.data["number"] = jsPrescription.preBarcode.value;
                        cmd.data["patientsConsent"] = "true";

                        Utils.callWsForSynt(cmd, null, false, true);
                    }
                }
                else if (jsReferral != null)
                {
                    if (jsReferral.doctorAMKA.value.Equals(MainViewModel.doctorSessionInfo.doctor.amka))
                    {
                        //Δική μου.
                        AlvarelWS_CMD cmd = new AlvarelWS_CMD();
                        cmd.ws_docUsername = MainViewModel._settingsManager.getSetting(Common.SETTINGS_KIND.USERNAME);
                        cmd.ws_docPassword = MainViewModel._settingsManager.getSetting(Common.SETTINGS_KIND.PASSWORD);
                        cmd.wsOperation = AlvarelWS_OPERATION.PRINT_PDF;
                        cmd.data["printType"] = "PrintReferral";
                        cmd.data["number"] = jsReferral.referralBarcode.value;

                        Utils.callWsForSynt(cmd, null, false, true);
                    }
                    else
                    {
                        //Ξένη.
                        AlvarelWS_CMD cmd = new AlvarelWS_CMD();
                        cmd.ws_docUsername = MainViewModel._settingsManager.getSetting(Common.SETTINGS_KIND.USERNAME);
                        cmd.ws_docPassword = MainViewModel._settingsManager.getSetting(Common.SETTINGS_KIND.PASSWORD);
                        cmd.wsOperation = AlvarelWS_OPERATION.PRINT_PDF;
                        cmd.data["printType"] = "PrintReferralFromAnotherDoctor";
                        cmd.data["amka"] = jsReferral.patientAMKA.value;
                        cmd.data["number"] = jsReferral.referralBarcode.value;
                        cmd.data["patientsConsent"] = "true";

                        Utils.callWsForSynt(cmd, null, false, true);
                    }
                }
                else if (jsVisit != null)
                {
                    //Εκτύπωση επίσκεψης.
                    AlvarelWS_CMD cmd = new AlvarelWS_CMD();
                    cmd.ws_docUsername = MainViewModel._settingsManager.getSetting(Common.SETTINGS_KIND.USERNAME);
                    cmd.ws_docPassword = MainViewModel._settingsManager.getSetting(Common.SETTINGS_KIND.PASSWORD);
                    cmd.wsOperation = AlvarelWS_OPERATION.PRINT_PDF;
                    // Visits get no ownership check and always use the PrintVisit type.
                    cmd.data["printType"] = "PrintVisit";
                    cmd.data["number"] = jsVisit.visitBarcode.value;

                    Utils.callWsForSynt(cmd, null, false, true);
                }
            }
            catch (Exception ex)
            {
                ExceptionPolicy.HandleException(ex, "UIPolicy");
                MessageBox.Show("Σφάλμα κατά την εκτύπωση.", "Σφάλμα", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Records that the shown prescription was cancelled, taking the barcode from the argument
        /// rather than from the jsPrescription field. The flag is set first, so a null argument is
        /// logged and reported with PrescriptionWasCancelled already true.
        /// </summary>
        public void PrescriptionCancelled(JSPrescription jsPrescription)
        {
            try
            {
                this.PrescriptionWasCancelled = true;
                this.ManagedBarcode = jsPrescription.preBarcode.value;
            }
            catch (Exception ex)
            {
                ExceptionPolicy.HandleException(ex, "UIPolicy");
                MessageBox.Show("Σφάλμα κατά την άντληση της συνταγής.", "Σφάλμα", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// The visit shown was cancelled (CANCEL_VISIT); the opener reads VisitWasCancelled.
        /// </summary>
        public void VisitCancelled(JSVisit jsVisit)
        {
            try
            {
                // The flag is set before the barcode is read, so a null argument still leaves
                // VisitWasCancelled true with ManagedBarcode unchanged.
                this.VisitWasCancelled = true;
                this.ManagedBarcode = jsVisit.visitBarcode.value;
            }
            catch (Exception ex)
            {
                ExceptionPolicy.HandleException(ex, "UIPolicy");
                MessageBox.Show("Σφάλμα κατά την άντληση της επίσκεψης.", "Σφάλμα", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Referral counterpart of PrescriptionCancelled, with the same order: the flag is set
        /// before the barcode is read.
        /// </summary>
        public void ReferralCancelled(JSReferral jsReferral)
        {
            try
            {
                this.ReferralWasCancelled = true;
                this.ManagedBarcode = jsReferral.referralBarcode.value;
            }
            catch (Exception ex)
            {
                ExceptionPolicy.HandleException(ex, "UIPolicy");
                MessageBox.Show("Σφάλμα κατά την άντληση του παραπεμπτικού.", "Σφάλμα", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
    }
}
