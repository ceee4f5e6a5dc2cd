/*
 * Hosts the searches tabs, bound to a SearchesViewModel taken from the service locator and handed
 * the child tab controls so it can drive them. Requests raised by the child controls are raised
 * again by this control, with this control as the sender and the child's event arguments. Public
 * methods move to a tab by setting SelectedTabIndex from SearchTab and then tell that tab's
 * control what to load. PrintGDPRForm reads the first stored doctor, collects the form fields,
 * lets the doctor confirm them in a dialog, fills the PDF template into a timestamped temp file
 * and shows it.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using eDoctor.Forms;
using eDoctor.Model;
using eDoctor.Repositories;
using eDoctor.ViewModel;
using Microsoft.Practices.EnterpriseLibrary.ExceptionHandling;
using CommonServiceLocator;
using System.Linq;

namespace eDoctor.Common.Controls
{
    /// <summary>
    /// The searches as a tab of the working area: the same tabs and SearchesViewModel as the
    /// searches page, with what the tabs ask for (a patient's record or an operation on a patient,
    /// a visit, prescription or referral to preview, a prescription to edit) passed on as events.
    /// </summary>
    public partial class SearchesControl : UserControl
    {
        /// <summary>
        /// The tabs, in the order the control shows them.
        /// </summary>
        public enum SearchTab
        {
            /// <summary>
            /// These members are cast to int for SelectedTabIndex, so reordering or inserting one
            /// changes which tab every such method selects.
            /// </summary>
            PATIENTS,
            VISITS,
            PRESCRIPTIONS,
            REFERRALS,
            HISTORY,
            RECEIPTS,
            QUESTIONNAIRES
        }

        /// <summary>
        /// Raised only when the matching child event fires; with no subscriber here the request is
        /// dropped.
        /// </summary>
        public event EventHandler<PatientShowEventArgs> PatientShowRecordRequested;
        public event EventHandler<PatientActionEventArgs> PatientOperationRequested;
        public event EventHandler<VisitEventArgs> VisitPreviewRequested;
        public event EventHandler<PrescriptionEventArgs> PrescriptionPreviewRequested;
        public event EventHandler<PrescriptionEventArgs> PrescriptionEditRequested;
        public event EventHandler<ReferralEventArgs> ReferralPreviewRequested;

        /// <summary>
        /// The same instance serves as DataContext and receives the child control references.
        /// </summary>
        private SearchesViewModel viewModel;

        public SearchesControl()
        {
            InitializeComponent();

            // These assignments must follow InitializeComponent, which creates the named child
            // controls they pass on.
            DataContext = viewModel = ServiceLocator.Current.GetInstance<SearchesViewModel>();
            viewModel.ucPatients = ucPatientsView;
            viewModel.ucSearchVisits = ucSearchVisits;
            viewModel.ucSearchPrescriptions = ucSearchPrescriptions;
            viewModel.ucSearchReferrals = ucSearchReferrals;
            viewModel.ucPatientHistory = ucPatientHistory;
            viewModel.ucSearchReceipts = ucSearchReceipts;
            viewModel.ucPatientQuestionnaire = ucPatientQuestionnaire;

            // Each forwarder checks for subscribers and raises with this as the sender. The args
            // stay the child's own, so a host can still read flags such as IsFromHistory.
            ucPatientsView.PatientShowRecordRequested += (s, e) => { if (PatientShowRecordRequested != null) PatientShowRecordRequested(this, e); };
            ucPatientsView.PatientOperationRequested += (s, e) => { if (PatientOperationRequested != null) PatientOperationRequested(this, e); };
            ucSearchVisits.VisitPreviewRequested += (s, e) => { if (VisitPreviewRequested != null) VisitPreviewRequested(this, e); };
            ucSearchPrescriptions.PrescriptionPreviewRequested += (s, e) => { if (PrescriptionPreviewRequested != null) PrescriptionPreviewRequested(this, e); };
            ucSearchPrescriptions.PrescriptionEditRequested += (s, e) => { if (PrescriptionEditRequested != null) PrescriptionEditRequested(this, e); };
            ucSearchReferrals.ReferralPreviewRequested += (s, e) => { if (ReferralPreviewRequested != null) ReferralPreviewRequested(this, e); };
            // Subscribing here means the history tab always sees a subscriber and raises its
            // preview events rather than opening its own viewer window. The previews therefore
            // arrive on the same two events as the prescriptions and referrals tabs, and are told
            // apart only by their args.
            ucPatientHistory.PrescriptionPreviewRequested += (s, e) => { if (PrescriptionPreviewRequested != null) PrescriptionPreviewRequested(this, e); };
            ucPatientHistory.ReferralPreviewRequested += (s, e) => { if (ReferralPreviewRequested != null) ReferralPreviewRequested(this, e); };
        }

        /// <summary>
        /// The tabs load, and the insurers are asked for, the first time the control is shown.
        /// </summary>
        private void SearchesControl_Loaded(object sender, RoutedEventArgs e)
        {
            // All loading work is left to the view model.
            viewModel.OnPageLoaded(sender, e);
        }

        public void SelectPatientsTab()
        {
            viewModel.SelectedTabIndex = (int)SearchTab.PATIENTS;
        }

        public void ReloadPatients()
        {
            ucPatientsView.ReloadPatients();
        }

        /// <summary>
        /// The tab is selected before the search, which validates the AMKA and may open a warning
        /// dialog over it.
        /// </summary>
        public void showHistoryForAMKA(string amka)
        {
            viewModel.SelectedTabIndex = (int)SearchTab.HISTORY;
            ucPatientHistory.ShowHistoryForAMKA(amka);
        }

        public void showQuestionnairesForAMKA(string amka)
        {
            viewModel.SelectedTabIndex = (int)SearchTab.QUESTIONNAIRES;
            ucPatientQuestionnaire.ShowQuestionnairesForAMKA(amka);
        }

        /// <summary>
        /// The patient's consent to the processing of personal data (GDPR), filled with the
        /// doctor's and the patient's details as confirmed in ConfirmGDPRConsentDataWindow, from
        /// the template Assets\GDPR_template.pdf into the temp folder, and shown.
        /// </summary>
        public void PrintGDPRForm(Patient patient)
        {
            // Any failure, from the database read to showing the PDF, ends in the catch with a
            // message and the UI policy.
            try
            {
                using (IDataContext context = ServiceLocator.Current.GetInstance<IDataContext>())
                {
                    // The doctor is the first row of a one-row page of stored doctors.
                    Doctor doctor = new DoctorRepository(context).GetPage(0, 1).FirstOrDefault();
                    Dictionary<string, string> fieldValues = new Dictionary<string, string>();
                    fieldValues["DoctorName"] = doctor.PersonalDetail.Name;
                    fieldValues["DoctorSurname"] = doctor.PersonalDetail.Surname;
                    ContactDetail contact = doctor.PersonalDetail.ContactDetails.FirstOrDefault();
                    // Only the first contact detail is used, as street number and city joined by a
                    // space; with no contact detail the address is empty.
                    fieldValues["DoctorAddress"] = contact == null ? "" : contact.StreetNumber + " " + contact.City;
                    fieldValues["PatientName"] = patient.PersonalDetail.Name;
                    fieldValues["PatientSurname"] = patient.PersonalDetail.Surname;

                    ConfirmGDPRConsentDataWindow window = new ConfirmGDPRConsentDataWindow(fieldValues);
                    // Cancelling or closing the dialog (any result but true) ends the method
                    // without writing a file.
                    if (window.ShowDialog() != true)
                        return;

                    // The name is built from the temp folder, the AMKA and a timestamp. The
                    // timestamp is a four-digit year from "yyy" and an unpadded hour after a
                    // space, down to seconds, so two prints of one patient in the same second get
                    // the same name.
                    string resultFile = System.IO.Path.GetTempPath() + "GDPR_" + patient.PersonalDetail.AMKA + DateTime.Now.ToString("_ddMMyyy H_mm_ss") + ".pdf";
                    // The template is read from the Assets folder under the application's base
                    // directory.
                    Utilities.Utils.fillPdfTemplate(fieldValues, System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Assets", "GDPR_template.pdf"), resultFile);
                    Utils.ShowPDF(resultFile, Application.Current.MainWindow.Content);
                }
            }
            catch (Exception ex)
            {
                // The user sees a generic message, while the original exception goes to the UI
                // policy wrapped in an ApplicationException.
                MessageBox.Show("Συνέβη κάποιο λάθος ", "Σφάλμα", MessageBoxButton.OK, MessageBoxImage.Error);
                ExceptionPolicy.HandleException(new ApplicationException("Πρόβλημα με τη φόρμα gdpr", ex), "UIPolicy");
            }
        }
    }
}
