/*
 * Builds the tab of one patient's record. The record page is hosted in frmRecord and navigated
 * with the patient, and its view model is shared as this control's DataContext. The patient's
 * visits are then read once from the database, and their prescriptions and referrals are flattened
 * into two grids. The buttons do no work themselves: each raises an event carrying the patient's
 * AMKA and an operation, or the number of the clicked document, and whoever owns the control
 * handles it. A failed load goes through the UI exception policy and is reported to the doctor.
 */
using CommonServiceLocator;
using eDoctor.Model;
using eDoctor.Repositories;
using eDoctor.ViewModel;
using Microsoft.Practices.EnterpriseLibrary.ExceptionHandling;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace eDoctor.Common.Controls
{
    /// <summary>
    /// The tab of a patient's record: the record page (PatientRecordView, whose
    /// PatientRecordViewModel is this control's DataContext too) with the patient's details,
    /// visits and notes, and the patient's prescriptions and referrals kept in the database. From
    /// it the doctor starts the patient's prescriptions and referrals (through the visit), opens
    /// the history, the questionnaires and the GDPR form, and previews the documents.
    /// </summary>
    public partial class PatientControl : UserControl
    {
        /// <summary>
        /// The page hosted in frmRecord, kept so that PreviewVisit_Click can read the selection of
        /// its visit grid.
        /// </summary>
        private readonly PatientRecordView _recordView;

        public Patient Patient { get; private set; }

        public event EventHandler<PatientActionEventArgs> PatientActionRequested;
        public event EventHandler<eDoctor.ViewModel.VisitEventArgs> VisitPreviewRequested;
        public event EventHandler<PrescriptionEventArgs> PrescriptionPreviewRequested;
        public event EventHandler<ReferralEventArgs> ReferralPreviewRequested;
        public event EventHandler<ReferralEventArgs> ReferralDispenseRequested;
        public event EventHandler<PatientShowEventArgs> GDPRPrintRequested;

        public PatientControl(Patient patient)
        {
            InitializeComponent();
            Patient = patient;
            _recordView = new PatientRecordView();
            // Bindings of this control and of the record page work on one and the same view model.
            DataContext = _recordView.DataContext;
            // The record page takes its patient from the navigation, as it does in the main window.
            frmRecord.Navigated += (s, e) => ((PatientRecordViewModel)_recordView.DataContext).OnNavigatedTo(s, e);
            // The Navigated handler is attached before this call, so the "Patient" entry of this
            // first navigation reaches OnNavigatedTo.
            frmRecord.Navigate(_recordView, new Dictionary<string, object> { { "Patient", patient } });
            try
            {
                // The context comes from the service locator and is disposed when the using block
                // ends.
                using (IDataContext context = ServiceLocator.Current.GetInstance<IDataContext>())
                {
                    ((EDoctorContext)context).Connection.Open();
                    // Include loads each visit's prescriptions and referrals with their status in
                    // the same query, so the grids can show the status after the context is gone.
                    List<Visit> visits = context.Visits.Include("Prescriptions.Status").Include("Referrals.Status")
                        .Where(v => v.PatientId == patient.ID).ToList();
                    // Prescriptions of all visits are mixed together and sorted by their own
                    // publication date, newest first.
                    gridPrescriptions.ItemsSource = visits.SelectMany(v => v.Prescriptions).OrderByDescending(p => p.PublicationDate).ToList();
                    // Referrals are sorted by their visit's date, newest visit first; within one
                    // visit they keep the order of the loaded collection.
                    gridReferrals.ItemsSource = visits.OrderByDescending(v => v.VisitDate).SelectMany(v => v.Referrals).ToList();
                    ((EDoctorContext)context).Connection.Dispose();
                }
            }
            catch (Exception ex)
            {
                ExceptionPolicy.HandleException(ex, "UIPolicy");
                MessageBox.Show("Σφάλμα κατά την άντληση της καρτέλας ασθενή.", "Σφάλμα", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Every patient action carries the patient's AMKA; when no handler is attached, nothing
        /// happens.
        /// </summary>
        private void RaisePatientAction(PatientOperation operation)
        {
            if (PatientActionRequested != null)
                PatientActionRequested(this, new PatientActionEventArgs(Patient.PersonalDetail.AMKA, operation));
        }

        private void btnNewPrescription_Click(object sender, RoutedEventArgs e)
        {
            RaisePatientAction(PatientOperation.NEW_PRESCRIPTION);
        }

        private void btnNewReferral_Click(object sender, RoutedEventArgs e)
        {
            RaisePatientAction(PatientOperation.NEW_REFERRAL);
        }

        private void btnHistory_Click(object sender, RoutedEventArgs e)
        {
            RaisePatientAction(PatientOperation.HISTORY);
        }

        private void btnQuestionnaires_Click(object sender, RoutedEventArgs e)
        {
            RaisePatientAction(PatientOperation.QUESTIONNAIRE);
        }

        private void btnMoreOptions_Click(object sender, RoutedEventArgs e)
        {
            // The more-options window takes its patient from the static MainViewModel.PatientAMKA,
            // so that value is set before the dialog opens.
            MainViewModel.PatientAMKA = Patient.PersonalDetail.AMKA;
            new Forms.MoreOptionsWindow { Owner = Window.GetWindow(this) }.ShowDialog();
        }

        private void btnGDPR_Click(object sender, RoutedEventArgs e)
        {
            if (GDPRPrintRequested != null)
                GDPRPrintRequested(this, new PatientShowEventArgs(Patient));
        }

        private void PreviewVisit_Click(object sender, RoutedEventArgs e)
        {
            // The visit comes from the record page's grid selection; nothing is raised when no
            // visit is selected or when it has no number.
            Visit visit = _recordView.gvVisits.SelectedItem as Visit;
            if (visit != null && VisitPreviewRequested != null && !string.IsNullOrEmpty(visit.VisitNumber))
                VisitPreviewRequested(this, new eDoctor.ViewModel.VisitEventArgs(visit.VisitNumber));
        }

        private void PreviewPrescription_Click(object sender, RoutedEventArgs e)
        {
            // The button sits in a grid row, so its DataContext is the row's item, here the
            // clicked prescription.
            Prescription prescription = (Prescription)((FrameworkElement)sender).DataContext;
            if (PrescriptionPreviewRequested != null)
                PrescriptionPreviewRequested(this, new PrescriptionEventArgs(prescription.PrescriptionNumber));
        }

        private void PreviewReferral_Click(object sender, RoutedEventArgs e)
        {
            // Both referral buttons pass only the referral's number; the handler of each event
            // decides what to open.
            Referral referral = (Referral)((FrameworkElement)sender).DataContext;
            if (ReferralPreviewRequested != null)
                ReferralPreviewRequested(this, new ReferralEventArgs(referral.ReferralNumber));
        }

        private void DispenseReferral_Click(object sender, RoutedEventArgs e)
        {
            Referral referral = (Referral)((FrameworkElement)sender).DataContext;
            if (ReferralDispenseRequested != null)
                ReferralDispenseRequested(this, new ReferralEventArgs(referral.ReferralNumber));
        }
    }
}
