/*
 * Shows one prescription through the inner UCPrescription control and decides which action buttons
 * appear, based on whether the logged-in doctor owns it, its status label and the application's
 * no-paper settings. Edit and copy clicks raise events for the host to handle. Cancel, print and
 * no-paper send build an AlvarelWS_CMD and pass it to Utils.callWsForSynt. The jsPrescription
 * field, set only by InitializeDisplay, is the state every handler reads. PrescriptionCancelled
 * and PrescriptionUpdated re-run InitializeDisplay with new data so the buttons follow the new
 * status.
 */
using eDoctor.Repositories;
using eDoctor.ViewModel;
using Microsoft.Practices.EnterpriseLibrary.ExceptionHandling;
using Postman;
using Postman.JsonGeneratedClasses.Prescriptions;
using Postman.Utils;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace eDoctor.Common.Controls
{
    /// <summary>
    /// Interaction logic for UCPrescriptionHL7.xaml
    /// </summary>
    public partial class UCPrescriptionHL7 : UserControl, IViewPrescription
    {
        /// <summary>
        /// The prescription on display. It stays null until InitializeDisplay runs, and the cancel,
        /// no-paper and print handlers return early while it is null.
        /// </summary>
        private JSPrescription jsPrescription = null;
        /// <summary>
        /// Holds the barcode of the last prescription passed to PrescriptionCancelled; it keeps its
        /// empty initial value until then.
        /// </summary>
        public string ManagedBarcode = "";
        public event EventHandler<PrescriptionEventArgs> PrescriptionEditRequested;
        public event EventHandler<VisitEventArgs> PrescriptionOfVisitCancelled;       
        /// <summary>
        /// Unlike the two events above, this is a public delegate field, so outside code can assign
        /// it directly as well as add handlers; btnCopy_Click checks it for null before invoking.
        /// </summary>
        public EventHandler<PatientActionEventArgs> PatientActionRequested;

        /// <summary>
        /// Consent data read by InitializeDisplay. Null means no consent information was supplied,
        /// and only a Consent value of exactly "1" counts as consent.
        /// </summary>
        private global::Model.DoctorApi.GeneratedClassFromXSD.GetPatientConsentForNoPaperPrescription.GetPatientConsentForNoPaperPrescription PatientConsentForNoPaper;
        
        public UCPrescriptionHL7(JSPrescription jsPrescription, global::Model.DoctorApi.GeneratedClassFromXSD.GetPatientConsentForNoPaperPrescription.GetPatientConsentForNoPaperPrescription getPatientConsentForNoPaperPrescription = null)
        {
            // InitializeComponent must run first because InitializeDisplay sets the Visibility of
            // the named XAML elements.
            InitializeComponent();

            // With a null prescription the constructor stops here, so the consent field stays
            // unset and every button keeps its XAML default visibility.
            if (jsPrescription == null) return;
            // Assigned before InitializeDisplay because the no-paper branch there reads this
            // field.
            this.PatientConsentForNoPaper = getPatientConsentForNoPaperPrescription;
            this.InitializeDisplay(jsPrescription);
        }

        /// <summary>
        /// Display a given prescription 
        /// </summary>
        /// <param name="jsPrescription"></param>
        public void InitializeDisplay(JSPrescription jsPrescription)
        {
            try
            {
                // Every action control is collapsed first, so a repeat call from
                // PrescriptionUpdated starts from a clean state and only the conditions below make
                // buttons visible again.
                btnEdit.Visibility = Visibility.Collapsed;
                btnCancel.Visibility = Visibility.Collapsed;
                btnPrint.Visibility = Visibility.Collapsed;
                btnCopy.Visibility = Visibility.Collapsed;
                btnPrintFast.Visibility = Visibility.Collapsed;
                btnSendNoPaper.Visibility = Visibility.Collapsed;
                pnlNoPaperInfo.Visibility = Visibility.Collapsed;


                // The inner control receives the prescription before the field is stored, so the
                // content is shown even if a later status check throws.
                UCPrescription.setPrescription(jsPrescription);
                UCPrescription.Visibility = Visibility.Visible;
                this.jsPrescription = jsPrescription;
                                                
                // Show edit button ONLY if the prescription belongs to the logged in doctor
                if (jsPrescription.doctorAMKA.value.Equals(MainViewModel.doctorSessionInfo.doctor.amka))
                {
                    // check date in order to determine if edit is allowed
                    string dateAfter15Days = jsPrescription.prescStartDate.value;
                    // Edit visibility is delegated to Util.PrescHasEpexergasiaButton, which gets
                    // the start date (the local named dateAfter15Days holds prescStartDate
                    // unchanged), the status label, the repetition id and the visit start
                    // date-time.
                    if (Util.PrescHasEpexergasiaButton(dateAfter15Days, jsPrescription.preStatusLabel.value, jsPrescription.repetitionId.value, jsPrescription.visitStartDateTime.value))
                    {
                        btnEdit.Visibility = Visibility.Visible;
                    }

                    // Show cancel button if prescription has the apropriate status
                    if (jsPrescription.preStatusLabel.value.Equals("ΣΥΝΤΑΓΟΓΡΑΦΗΜΕΝΗ") || jsPrescription.preStatusLabel.value.Equals("ΠΡΟΣΩΡΙΝΑ ΣΥΝΤΑΓΟΓΡΑΦΗΜΕΝΗ"))
                    {
                        // Cancel is offered only when the owner test above passed and the status
                        // label equals one of these two strings.
                        btnCancel.Visibility = Visibility.Visible;
                    }
                }

                // Show copy to patient button if prescription has the apropriate status
                if (jsPrescription.preStatusLabel.value.Equals("ΣΥΝΤΑΓΟΓΡΑΦΗΜΕΝΗ") || jsPrescription.preStatusLabel.value.Equals("ΜΕΡΙΚΩΣ ΕΚΤΕΛΕΣΜΕΝΗ") || jsPrescription.preStatusLabel.value.Equals("ΕΚΤΕΛΕΣΜΕΝΗ"))
                {
                    // Copy does not depend on ownership: any doctor sees it when the label equals
                    // one of these three strings.
                    btnCopy.Visibility = Visibility.Visible;
                }

                // For the two labels listed here the whole print/no-paper block is skipped, so
                // print and send stay collapsed. Otherwise exactly one of four branches runs,
                // checked in order: no-paper disabled, no-paper enforced, consent given, and the
                // fallback.
                if (!jsPrescription.preStatusLabel.value.Equals("ΠΡΟΣΩΡΙΝΑ ΣΥΝΤΑΓΟΓΡΑΦΗΜΕΝΗ") &&
                    !jsPrescription.preStatusLabel.value.Equals("ΑΚΥΡΩΜΕΝΗ")
                   )
                {
                    // App.Current is cast to App to read three flags. When
                    // EnableNoPaperPrescription is false, print and fast print appear whatever the
                    // consent is.
                    if (!((App)App.Current).EnableNoPaperPrescription)
                    {
                        btnPrint.Visibility = Visibility.Visible;
                        btnPrintFast.Visibility = Visibility.Visible;
                    }
                    else if (((App)App.Current).EnforceNoPaperPrescription)
                    {
                        /* Επιβάλλεται χρήση ανευ εσωτερικής τυπογραφικής
                         * απλεκτρονική αποστολή πάντα ορατή
                         * Preferences PrintPreview IGNORED*/
                        if (PatientConsentForNoPaper != null && PatientConsentForNoPaper.Consent != "1")
                        {
                            // In the enforced branch the send button becomes visible in both
                            // sub-cases and print stays collapsed. The warning box appears only
                            // when consent data exists and Consent is not "1". With null consent
                            // data the button appears without a warning.
                            btnSendNoPaper.Visibility = Visibility.Visible;
                            MessageBox.Show("Ο ασθενής θα πρέπει να δηλώσει στοιχεία ηλεκτρονικής παραλαβής στο portal του πολίτη", "Προειδοποίηση", MessageBoxButton.OK, MessageBoxImage.Warning);
                        }
                        else
                        {
                            btnSendNoPaper.Visibility = Visibility.Visible;
                        }
                    }
                    else if (PatientConsentForNoPaper != null && PatientConsentForNoPaper.Consent == "1") //user has consent
                    {
                        // Reached only when no-paper is enabled but not enforced and Consent is
                        // "1". It shows send plus the info panel, and adds the print buttons only
                        // if EnablePrintButton is set.
                        btnSendNoPaper.Visibility = Visibility.Visible;
                        pnlNoPaperInfo.Visibility = Visibility.Visible; //show informative text

                        if (((App)App.Current).EnablePrintButton)
                        {
                            btnPrint.Visibility = Visibility.Visible; //show print button
                            btnPrintFast.Visibility = Visibility.Visible;
                        }

                    }
                    else
                    {
                        // No-paper is enabled and not enforced, but consent data is null or
                        // Consent is not "1", so only the normal print buttons appear.
                        btnPrint.Visibility = Visibility.Visible; //show normal print button
                        btnPrintFast.Visibility = Visibility.Visible;
                    }

                }
            }
            catch (Exception ex)
            {
                // Any exception, such as a null .value member on the prescription, is logged
                // through the "UIPolicy" exception policy. Buttons already made visible before the
                // failure stay visible.
                ExceptionPolicy.HandleException(ex, "UIPolicy");
                MessageBox.Show("Σφάλμα κατά την αρχικοποίηση της καρτέλας συνταγής.", "Σφάλμα", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Edit button was pressed.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnEdit_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Passes the displayed prescription to subscribers; with no subscriber the click
                // does nothing.
                if (PrescriptionEditRequested != null) PrescriptionEditRequested(this, new PrescriptionEventArgs(jsPrescription));
            }
            catch (Exception ex)
            {
                ExceptionPolicy.HandleException(ex, "UIPolicy");
                MessageBox.Show("Σφάλμα κατά την μετάβαση για επεξεργασία.", "Σφάλμα", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Cancel button was preeed
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Without a prescription the click returns silently, before any dialog is shown.
                if (jsPrescription == null) return;

                string strConfirm = "Είστε σίγουρος-η;";
                if (jsPrescription != null)
                {
                    strConfirm = "Είστε σίγουρος-η ότι θέλετε να ακυρώσετε την συνταγή;";
                }

                ConfirmWindow cw = new ConfirmWindow(strConfirm, "Επιβεβαίωση", "Όχι", "Ναι");
                // ShowDialog returns a nullable bool; closing the window yields null or false, and
                // only true lets the cancel call proceed.
                bool? bRes = cw.ShowDialog();
                if (bRes == null || bRes == false) return;      // user did not click NAI

                if (jsPrescription != null)
                {
                    // The cancel command carries the stored username and password settings and the
                    // CANCEL_PRESCRIPTION_HL7 operation. The barcode goes under the key
                    // "PrescriptionId", and the control itself is passed as "WSCaller".
                    AlvarelWS_CMD wsCMD = new AlvarelWS_CMD()
                    {
                        ws_docUsername = MainViewModel._settingsManager.getSetting(SETTINGS_KIND.USERNAME),
                        ws_docPassword = MainViewModel._settingsManager.getSetting(SETTINGS_KIND.PASSWORD),
                        wsOperation = AlvarelWS_OPERATION.CANCEL_PRESCRIPTION_HL7,
                    };
                    wsCMD.data["PrescriptionId"] = jsPrescription.preBarcode.value;
                    wsCMD.data["WSCaller"] = this;
                    // The same argument pattern (null, false, true) is used for every web-service
                    // call in this control.
                    Utils.callWsForSynt(wsCMD, null, false, true);
                }

            }
            catch (Exception ex)
            {
                ExceptionPolicy.HandleException(ex, "UIPolicy");
                MessageBox.Show("Σφάλμα κατά την ακύρωση.", "Σφάλμα", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Print button was pressed.  Create a new print preview window and send this prescription to be printed
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnPrint_Click(object sender, RoutedEventArgs e)
        {
            // false selects the print preview path in PrintPrescription.
            PrintPrescription(false);
        }

        private void btnPrintFast_Click(object sender, RoutedEventArgs e)
        {
            // true adds the openPrinter flag in PrintPrescription.
            PrintPrescription(true);

        }

        private void btnSendNoPaper_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (jsPrescription == null) return;

                // Same credentials as the cancel command, but this operation expects the barcode
                // under the key "preBarcode" rather than "PrescriptionId".
                AlvarelWS_CMD wsCMD = new AlvarelWS_CMD()
                {
                    ws_docUsername = MainViewModel._settingsManager.getSetting(SETTINGS_KIND.USERNAME),
                    ws_docPassword = MainViewModel._settingsManager.getSetting(SETTINGS_KIND.PASSWORD),
                    wsOperation = AlvarelWS_OPERATION.NO_PAPER_PRESCRIPTION,
                };
                wsCMD.data["preBarcode"] = jsPrescription.preBarcode.value;
                wsCMD.data["WSCaller"] = this;
                Utils.callWsForSynt(wsCMD, null, false, true);
            }
            catch (Exception ex)
            {
                ExceptionPolicy.HandleException(ex, "UIPolicy");
                MessageBox.Show("Σφάλμα κατά την ηλεκτρονική αποστολή συνταγής.", "Σφάλμα", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Copy button was pressed, load the prescription to patient searcher control
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnCopy_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (PatientActionRequested != null)
                {
                    // The handler receives the DeepClone result rather than the displayed object,
                    // while the patient AMKA is read from the original.
                    var presCopy = JSPrescription.DeepClone(jsPrescription);
                    // A preHasConsumables value of exactly "1" selects
                    // REPEAT_PRESCRIPTION_CONSUMABLES. Any other value, including empty, selects
                    // REPEAT_PRESCRIPTION. Both calls pass null, null and -1 for the remaining
                    // arguments.
                    if (jsPrescription.preHasConsumables.value == "1")
                        PatientActionRequested(this, new PatientActionEventArgs(jsPrescription.patientAMKA.value,
                            PatientOperation.REPEAT_PRESCRIPTION_CONSUMABLES, presCopy, null, null, -1));
                    else

                        PatientActionRequested(this, new PatientActionEventArgs(jsPrescription.patientAMKA.value,
                            PatientOperation.REPEAT_PRESCRIPTION, presCopy, null, null, -1));
                }
            }
            catch (Exception ex)
            {
                ExceptionPolicy.HandleException(ex, "UIPolicy");
                MessageBox.Show("Σφάλμα κατά την επανάληψη συνταγής.", "Σφάλμα", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Internal method to print prescription
        /// </summary>
        /// <param name="bFastPrint">
        ///  true= fast print,  false=print preview window
        /// </param>
        private void PrintPrescription(bool bFastPrint)
        {
            try
            {
                if (jsPrescription == null) return;
                if (jsPrescription != null)
                {
                    // If this prescription belongs to the logged in doctor
                    if (jsPrescription.doctorAMKA.value.Equals(MainViewModel.doctorSessionInfo.doctor.amka))
                    {
                        AlvarelWS_CMD wsCMD = new AlvarelWS_CMD()
                        {
                            ws_docUsername = MainViewModel._settingsManager.getSetting(SETTINGS_KIND.USERNAME),
                            ws_docPassword = MainViewModel._settingsManager.getSetting(SETTINGS_KIND.PASSWORD),
                            wsOperation = AlvarelWS_OPERATION.PRINT,
                        };

                        // Owner branch: it sends only printType, the barcode as "number", the
                        // optional openPrinter flag and WSCaller.
                        wsCMD.data["printType"] = "PrintPrescription";

                        wsCMD.data["number"] = jsPrescription.preBarcode.value;
                        // openPrinter is added only for fast print. For preview the key is absent
                        // rather than set to false.
                        if (bFastPrint)
                            wsCMD.data["openPrinter"] = true;
                        wsCMD.data["WSCaller"] = this;
                        Utils.callWsForSynt(wsCMD, null, false, true);
                    }
                    else
                    {         // prescription belongs to a different doctor
                        AlvarelWS_CMD wsCMD = new AlvarelWS_CMD()
                        {
                            ws_docUsername = MainViewModel._settingsManager.getSetting(SETTINGS_KIND.USERNAME),
                            ws_docPassword = MainViewModel._settingsManager.getSetting(SETTINGS_KIND.PASSWORD),
                            wsOperation = AlvarelWS_OPERATION.PRINT,
                        };

                        // Other-doctor branch: it adds the patient AMKA and a fixed
                        // patientsConsent of "true", and sets no "WSCaller" entry.
                        wsCMD.data["printType"] = "PrintPrescriptionFromAnotherDoctor";
                        wsCMD.data["amka"] = jsPrescription.patientAMKA.value;
                        wsCMD.data["number"] = jsPrescription.preBarcode.value;
                        if (bFastPrint)
                            wsCMD.data["openPrinter"] = true;

                        wsCMD.data["patientsConsent"] = "true";
                        Utils.callWsForSynt(wsCMD, null, false, true);
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionPolicy.HandleException(ex, "UIPolicy");
                MessageBox.Show("Σφάλμα κατά την εκτύπωση.", "Σφάλμα", MessageBoxButton.OK, MessageBoxImage.Error);
            }

        }

        /// <summary>
        /// A prescription was cancelled from this control
        /// </summary>
        /// <param name="jsPrescription"></param>
        public void PrescriptionCancelled(JSPrescription jsPrescription)
        {
            try
            {
                // The barcode is recorded before the refresh. The refresh re-runs
                // InitializeDisplay with the returned data, so a new status label re-evaluates
                // which buttons are visible, and a label that excludes cancel or print hides them.
                ManagedBarcode = jsPrescription.preBarcode.value;
                // After the refresh, the cancelled prescription's visit barcode is sent through
                // PrescriptionOfVisitCancelled so the host can hide the prescriptions of that
                // visit.
                this.PrescriptionUpdated(jsPrescription);

                // Hide the prescriptions of this visit and resize accordingly
                if (PrescriptionOfVisitCancelled != null) PrescriptionOfVisitCancelled(this, new VisitEventArgs(jsPrescription.visitBarcode.value));
            }
            catch (Exception ex)
            {
                ExceptionPolicy.HandleException(ex, "UIPolicy");
                MessageBox.Show("Σφάλμα κατά την άντληση της συνταγής.", "Σφάλμα", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Updates this view model with the data passed
        /// </summary>
        public void PrescriptionUpdated(JSPrescription jsPrescription)
        {
            try
            {
                // InitializeDisplay catches its own exceptions, so this catch only sees what
                // escapes that handler.
                InitializeDisplay(jsPrescription);
            }
            catch (Exception ex)
            {
                ExceptionPolicy.HandleException(ex, "UIPolicy");
                MessageBox.Show("Συνέβη κάποιο σφάλμα στην ανάκτηση συνταγής.", "Σφάλμα", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Get the currently active prescripiton
        /// </summary>
        public JSPrescription getJSPrescription()
        {
            // Returns null until InitializeDisplay has stored a prescription, for example when the
            // constructor received null.
            return jsPrescription;
        }



    }
}
