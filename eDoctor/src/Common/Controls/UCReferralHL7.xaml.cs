/*
 * Shows one referral in a card, decides which action buttons the card offers, and turns button
 * clicks into events for the host or into web-service commands. InitializeDisplay is the only
 * place that sets button visibility. It first collapses every button, then shows them again based
 * on the referral's status label, whether the signed-in doctor's AMKA matches the referral's,
 * several App flags and the patient's consent record. The referral that InitializeDisplay stores
 * is the state every click handler reads. ReferralUpdated and ReferralCancelled re-run
 * InitializeDisplay with a new referral, so the buttons are recomputed from a clean state each
 * time.
 */
using Model.DoctorApi.GeneratedClassFromXSD.GetPatientConsentForNoPaperExpres;
using Postman;
using Postman.JsonGeneratedClasses.Referrals;
using Postman.Utils;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using eDoctor.ViewModel;
using eDoctor;
using Microsoft.Practices.EnterpriseLibrary.ExceptionHandling;
using eDoctor.Forms;

namespace eDoctor.Common.Controls
{
    /// <summary>
    /// Interaction logic for UCReferralHL7.xaml
    /// </summary>
    public partial class UCReferralHL7 : UserControl, IViewReferral
    {
        /// <summary>
        /// Referral currently shown. InitializeDisplay sets it, and the click handlers and
        /// GetJSReferral read it. It stays null if the constructor received a null referral.
        /// </summary>
        Postman.JsonGeneratedClasses.Referrals.JSReferral jsReferral;

        /// <summary>
        /// Set by ReferralCancelled to the barcode of the referral that was just cancelled.
        /// </summary>
        public String ManagedBarcode = "";

        public event EventHandler<ReferralEventArgs> ReferralEditRequested;
        public event EventHandler<VisitEventArgs> ReferralOfVisitCancelled;
        /// <summary>
        /// Unlike the members around it, this is a plain public delegate field, not an event.
        /// Outside code can therefore assign it with = (replacing other handlers) or invoke it
        /// directly.
        /// </summary>
        public EventHandler<PatientActionEventArgs> PatientActionRequested;
        public event EventHandler<ReferralEventArgs> ReferralDispenseRequested;
        public JSReferral GetJSReferral()
        {
            return jsReferral;
        }
        private global::Model.DoctorApi.GeneratedClassFromXSD.GetPatientConsentForNoPaperExpres.GetPatientConsentForNoPaperExpres PatientConsentForNoPaperExpres = null;

        /// <summary>
        /// With a null referral, only the XAML is loaded. The consent stays null, no display logic
        /// runs, and the buttons keep their XAML defaults.
        /// </summary>
        public UCReferralHL7(Postman.JsonGeneratedClasses.Referrals.JSReferral jsReferral, GetPatientConsentForNoPaperExpres getPatientConsentForNoPaperExpres = null)
        {
            InitializeComponent();

            if (jsReferral == null)
                return;

            // Must be stored before InitializeDisplay runs, because the no-paper branch there
            // reads this consent.
            PatientConsentForNoPaperExpres = getPatientConsentForNoPaperExpres;

            InitializeDisplay(jsReferral);
        }

        /// <summary>
        /// The parameter shadows the field of the same name. The field is updated explicitly a few
        /// lines below.
        /// </summary>
        public void InitializeDisplay(Postman.JsonGeneratedClasses.Referrals.JSReferral jsReferral)
        {
            try
            {
                // Every button and the no-paper panel are collapsed first. A second call, for
                // example through ReferralUpdated, then starts from a clean state instead of
                // keeping buttons from the previous status.
                this.btnEdit.Visibility = Visibility.Collapsed;
                this.btnCancel.Visibility = Visibility.Collapsed;
                this.btnPrint.Visibility = Visibility.Collapsed;
                this.btnCopy.Visibility = Visibility.Collapsed;
                this.btnDispense.Visibility = Visibility.Collapsed;
                this.btnPrintFast.Visibility = Visibility.Collapsed;
                this.btnInsertExaminationResults.Visibility = Visibility.Collapsed;
                this.btnSendNoPaper.Visibility = Visibility.Collapsed;
                this.pnlNoPaperInfo.Visibility = Visibility.Collapsed;

                this.UCReferral.setReferral(jsReferral);
                this.UCReferral.Visibility = Visibility.Visible;


                // The field is assigned after setReferral. If setReferral throws, the handlers
                // keep acting on the previous referral.
                this.jsReferral = jsReferral;

                // Edit and cancel are offered only when the referral's doctor AMKA equals the
                // signed-in doctor's. Edit also depends on the start date and status through
                // Util.RefHasEpexergasiaButton.
                if (jsReferral.doctorAMKA.value.Equals(MainViewModel.doctorSessionInfo.doctor.amka))
                {
                    if (Util.RefHasEpexergasiaButton(jsReferral.referralStartDateTime.value, jsReferral.refStatusLabel.value))
                        this.btnEdit.Visibility = Visibility.Visible;
                    if (jsReferral.refStatusLabel.value.Equals("ΣΥΝΤΑΓΟΓΡΑΦΗΜΕΝΟ") || jsReferral.refStatusLabel.value.Equals("ΠΡΟΣΩΡΙΝΑ ΣΥΝΤΑΓΟΓΡΑΦΗΜΕΝΟ"))
                        this.btnCancel.Visibility = Visibility.Visible;
                }

                // Copy does not depend on who issued the referral. It is offered for these three
                // status labels.
                if (jsReferral.refStatusLabel.value.Equals("ΣΥΝΤΑΓΟΓΡΑΦΗΜΕΝΟ") || jsReferral.refStatusLabel.value.Equals("ΜΕΡΙΚΩΣ ΕΚΤΕΛΕΣΜΕΝΟ") || jsReferral.refStatusLabel.value.Equals("ΕΚΤΕΛΕΣΜΕΝΟ"))
                    this.btnCopy.Visibility = Visibility.Visible;

                // Dispense needs both the first status label and PublishedInLastMonth. For
                // example, a referral with that label published two months ago gets no dispense
                // button.
                if (jsReferral.refStatusLabel.value.Equals("ΣΥΝΤΑΓΟΓΡΑΦΗΜΕΝΟ") && jsReferral.PublishedInLastMonth())
                    this.btnDispense.Visibility = Visibility.Visible;

                // The print and no-paper choices are skipped entirely for the two excluded status
                // labels, so neither print nor send is shown for them.
                if (!jsReferral.refStatusLabel.value.Equals("ΠΡΟΣΩΡΙΝΑ ΣΥΝΤΑΓΟΓΡΑΦΗΜΕΝΟ") && !jsReferral.refStatusLabel.value.Equals("ΑΚΥΡΩΜΕΝΟ"))
                {
                    // With the no-paper feature off, only the two print buttons are shown, and
                    // consent is never consulted.
                    if (!((App)Application.Current).EnableNoPaperExpres)
                    {
                        this.btnPrint.Visibility = Visibility.Visible;

                        this.btnPrintFast.Visibility = Visibility.Visible;

                    }
                    else
                    {
                        // When no-paper is enforced, only the send button is shown and printing is
                        // not offered. The warning appears only when a consent record exists and
                        // its value is not "1". A null record shows no warning.
                        if (((App)Application.Current).EnforceNoPaperExpres)
                        {
                            this.btnSendNoPaper.Visibility = Visibility.Visible;
                            if (PatientConsentForNoPaperExpres != null && PatientConsentForNoPaperExpres.Consent != "1")
                            {
                                // This dialog opens inside InitializeDisplay. It therefore appears
                                // again on every re-render of the same card, including after
                                // ReferralUpdated.
                                MessageBox.Show("Ο ασθενής θα πρέπει να δηλώσει στοιχεία ηλεκτρονικής παραλαβής στο portal του πολίτη", "Προειδοποίηση",
                                    MessageBoxButton.OK, MessageBoxImage.Warning);
                            }
                        }
                        else if (PatientConsentForNoPaperExpres != null && PatientConsentForNoPaperExpres.Consent == "1")
                        {
                            this.btnSendNoPaper.Visibility = Visibility.Visible;
                            this.pnlNoPaperInfo.Visibility = Visibility.Visible;

                            if (((App)Application.Current).EnablePrintButtonExpres)
                            {
                                this.btnPrint.Visibility = Visibility.Visible;
                                this.btnPrintFast.Visibility = Visibility.Visible;
                            }
                        }
                        else
                        {
                            // No-paper is enabled but there is no consent record, or the consent
                            // is not "1", so the card falls back to the print buttons.
                            this.btnPrint.Visibility = Visibility.Visible;

                            this.btnPrintFast.Visibility = Visibility.Visible;
                        }
                    }
                }
                // The results button appears only for the two executed status labels, and only if
                // at least one exam was performed by the signed-in doctor. The loop stops at the
                // first match.
                if (((App)Application.Current).EnableExamIndicatorResults)
                {
                    if (jsReferral.refStatusLabel.value.Equals("ΜΕΡΙΚΩΣ ΕΚΤΕΛΕΣΜΕΝΟ") || jsReferral.refStatusLabel.value.Equals("ΕΚΤΕΛΕΣΜΕΝΟ"))
                    {
                        foreach (var ex in jsReferral.exams.value)
                        {
                            if (ex.examPerfomerDoctorAMKA.value.Equals(MainViewModel.doctorSessionInfo.doctor.amka))
                            {
                                this.btnInsertExaminationResults.Visibility = Visibility.Visible;
                                break;
                            }
                        }
                    }

                }
            }
            catch (Exception ex)
            {
                // Any failure, such as a null value inside the referral, is logged through the
                // UIPolicy policy. Buttons processed before the failure keep whatever visibility
                // they had been given.
                ExceptionPolicy.HandleException(ex, "UIPolicy");
                MessageBox.Show("Σφάλμα κατά την αρχικοποίηση της καρτέλας παραπεμπτικού.", "Σφάλμα", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void btnEdit_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Passes the whole referral object to the host, unlike dispense, which passes only
                // the barcode.
                if (this.ReferralEditRequested != null)
                    this.ReferralEditRequested(this, new ReferralEventArgs(this.jsReferral));
            }
            catch (Exception ex)
            {
                ExceptionPolicy.HandleException(ex, "UIPolicy");
                MessageBox.Show("Σφάλμα κατά την μετάβαση για επεξεργασία.", "Σφάλμα", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // With no referral loaded, there is nothing to cancel, and no confirmation is
                // shown.
                if (jsReferral == null)
                    return;

                string message = "Είστε σίγουρος-η;";
                if (jsReferral != null)
                    message = "Είστε σίγουρος-η ότι θέλετε να ακυρώσετε το παραπεμπτικό;";

                // ShowDialog returns a nullable bool. A closed window (null) and a "no" answer
                // (false) both abort before any web-service call.
                ConfirmWindow cw = new ConfirmWindow(message, "Επιβεβαίωση", "Όχι", "Ναι");
                var result = cw.ShowDialog();
                if (result == null || result == false)
                    return;

                if (jsReferral != null)
                {
                    // Builds a cancel command from the stored username and password and the
                    // referral barcode. The control itself goes into the data under WSCaller.
                    AlvarelWS_CMD cmd = new AlvarelWS_CMD();
                    cmd.ws_docUsername = MainViewModel._settingsManager.getSetting(SETTINGS_KIND.USERNAME);
                    cmd.ws_docPassword = MainViewModel._settingsManager.getSetting(SETTINGS_KIND.PASSWORD);
                    cmd.wsOperation = AlvarelWS_OPERATION.CANCEL_REFERRAL;
                    cmd.data["ReferralId"] = this.jsReferral.referralBarcode.value;
                    cmd.data["WSCaller"] = this;
                    Utils.callWsForSynt(cmd);
                }
            }
            catch (Exception ex)
            {
                ExceptionPolicy.HandleException(ex, "UIPolicy");
                MessageBox.Show("Σφάλμα κατά την ακύρωση.", "Σφάλμα", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void btnPrint_Click(object sender, RoutedEventArgs e)
        {
            PrintReferral(false);
        }

        private void btnPrintFast_Click(object sender, RoutedEventArgs e)
        {
            PrintReferral(true);
        }

        /// <summary>
        /// Sends the current referral's barcode with the NO_PAPER_EXPRES operation, using the same
        /// credential and WSCaller pattern as cancel.
        /// </summary>
        private void btnSendNoPaper_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (jsReferral == null)
                    return;

                AlvarelWS_CMD cmd = new AlvarelWS_CMD();
                cmd.ws_docUsername = MainViewModel._settingsManager.getSetting(SETTINGS_KIND.USERNAME);
                cmd.ws_docPassword = MainViewModel._settingsManager.getSetting(SETTINGS_KIND.PASSWORD);
                cmd.wsOperation = AlvarelWS_OPERATION.NO_PAPER_EXPRES;
                cmd.data["refBarcode"] = this.jsReferral.referralBarcode.value;
                cmd.data["WSCaller"] = this;
                Utils.callWsForSynt(cmd);
            }
            catch (Exception ex)
            {
                ExceptionPolicy.HandleException(ex, "UIPolicy");
                MessageBox.Show("Σφάλμα κατά την ηλεκτρονική αποστολή παραπεμπτικού.", "Σφάλμα", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void btnCopy_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The inner catch handles every exception from the event call. The outer catch
                // runs only if the inner catch block itself throws.
                try
                {
                    if (this.PatientActionRequested != null)
                        this.PatientActionRequested(this, new PatientActionEventArgs(jsReferral.patientAMKA.value, PatientOperation.REPEAT_REFERRAL, null, jsReferral));
                }
                catch (Exception ex)
                {
                    ExceptionPolicy.HandleException(ex, "UIPolicy");
                    MessageBox.Show("Σφάλμα κατά την επανάληψη συνταγής.", "Σφάλμα", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
            catch (Exception ex)
            {
                ExceptionPolicy.HandleException(ex, "UIPolicy");
                MessageBox.Show("Σφάλμα κατά την επανάληψη παραπεμπτικού.", "Σφάλμα", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void btnDispense_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (this.ReferralDispenseRequested != null)
                    this.ReferralDispenseRequested(this, new ReferralEventArgs(jsReferral.referralBarcode.value));
            }
            catch (Exception ex)
            {
                ExceptionPolicy.HandleException(ex, "UIPolicy");
                MessageBox.Show("Σφάλμα κατά την μετάβαση για εκτέλεση.", "Σφάλμα", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void btnInsertExaminationResults_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The dialog works on the current referral. Its UpdatedResults are applied only
                // when ShowDialog returns true.
                InsertExaminationResultsWindow insertExamWindow = new InsertExaminationResultsWindow(this.jsReferral);
                var result = insertExamWindow.ShowDialog();
                if (result != null && result == true)
                    setExaminationResults(insertExamWindow.UpdatedResults);

            }
            catch (Exception ex)
            {
                ExceptionPolicy.HandleException(ex, "UIPolicy");
                MessageBox.Show("Σφάλμα κατά την εισαγωγή αποτελεσμάτων εξετάσεων.", "Σφάλμα", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Both branches send a PREP_FOR_PRINT command. bFastPrint only adds an openPrinter entry
        /// set to true; for normal print the key is left out rather than set to false.
        /// </summary>
        private void PrintReferral(bool bFastPrint)
        {
            try
            {
                if (jsReferral == null)
                    return;

                if (jsReferral != null)
                {
                    // For the signed-in doctor's own referral, the barcode is enough. For another
                    // doctor's referral, the patient's AMKA and a patientsConsent value of the
                    // string "true" are sent as well.
                    if (jsReferral.doctorAMKA.value.Equals(MainViewModel.doctorSessionInfo.doctor.amka))
                    {
                        AlvarelWS_CMD cmd = new AlvarelWS_CMD();
                        cmd.ws_docUsername = MainViewModel._settingsManager.getSetting(SETTINGS_KIND.USERNAME);
                        cmd.ws_docPassword = MainViewModel._settingsManager.getSetting(SETTINGS_KIND.PASSWORD);
                        cmd.wsOperation = AlvarelWS_OPERATION.PREP_FOR_PRINT;
                        cmd.data["printType"] = "PrintReferral";

                        if (bFastPrint)
                            cmd.data["openPrinter"] = true;

                        cmd.data["number"] = this.jsReferral.referralBarcode.value;
                        Utils.callWsForSynt(cmd);
                    }
                    else
                    {
                        AlvarelWS_CMD cmd = new AlvarelWS_CMD();
                        cmd.ws_docUsername = MainViewModel._settingsManager.getSetting(SETTINGS_KIND.USERNAME);
                        cmd.ws_docPassword = MainViewModel._settingsManager.getSetting(SETTINGS_KIND.PASSWORD);
                        cmd.wsOperation = AlvarelWS_OPERATION.PREP_FOR_PRINT;
                        cmd.data["printType"] = "PrintReferralFromAnotherDoctor";
                        cmd.data["amka"] = this.jsReferral.patientAMKA.value;
                        cmd.data["number"] = this.jsReferral.referralBarcode.value;
                        if (bFastPrint)
                            cmd.data["openPrinter"] = true;

                        cmd.data["patientsConsent"] = "true";
                        Utils.callWsForSynt(cmd);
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
        /// The order matters. ManagedBarcode is recorded first, then the card is re-rendered from
        /// the cancelled referral, and only then is the host told which visit barcode was affected.
        /// </summary>
        public void ReferralCancelled(Postman.JsonGeneratedClasses.Referrals.JSReferral jsReferral)
        {
            try
            {
                this.ManagedBarcode = jsReferral.referralBarcode.value;
                ReferralUpdated(jsReferral);

                if (this.ReferralOfVisitCancelled != null)
                    this.ReferralOfVisitCancelled(this, new VisitEventArgs(jsReferral.visitBarcode.value));
            }
            catch (Exception ex)
            {
                ExceptionPolicy.HandleException(ex, "UIPolicy");
                MessageBox.Show("Σφάλμα κατά την άντληση του παραπεμπτικού.", "Σφάλμα", MessageBoxButton.OK, MessageBoxImage.Error);
            }

        }

        /// <summary>
        /// Re-renders the card from the given referral. InitializeDisplay catches its own
        /// exceptions, so this outer catch covers only failures that escape it.
        /// </summary>
        public void ReferralUpdated(Postman.JsonGeneratedClasses.Referrals.JSReferral jsReferral)
        {
            try
            {
                InitializeDisplay(jsReferral);
            }
            catch (Exception ex)
            {
                ExceptionPolicy.HandleException(ex, "UIPolicy");
                MessageBox.Show("Συνέβη κάποιο σφάλμα στην ανάκτηση παραπεμπτικού.", "Σφάλμα", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Raises the same repeat-referral action as the copy button, this time with exam limits
        /// attached. Nothing happens if no handler is assigned.
        /// </summary>
        public void ReferralRetrievedForCopy(JSReferral jsReferral, global::Model.DoctorApi.GeneratedClassFromXSD.SearchInsurancePersonExamsLimit.SearchInsurancePersonExamsLimit limits)
        {
            if (this.PatientActionRequested != null)
                this.PatientActionRequested(this, new PatientActionEventArgs(jsReferral.patientAMKA.value, PatientOperation.REPEAT_REFERRAL, null, jsReferral, limits));
        }

        /// <summary>
        /// A null list is ignored and the embedded referral view keeps its current results.
        /// Otherwise the list is handed to that view.
        /// </summary>
        public void setExaminationResults(List<global::Model.DoctorApi.GeneratedClassFromXSD.SearchExaminationResults.SearchExaminationResults> examResults)
        {
            if (examResults != null)
                UCReferral.setExaminationResults(examResults);
        }
    }
}
