using eDoctor.Model;
using eDoctor.ViewModel;
using Microsoft.Practices.EnterpriseLibrary.ExceptionHandling;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace eDoctor.Common.Controls
{
    /// <summary>
    /// The tab of a patient's record (PatientRecordViewModel): from it the doctor starts the
    /// patient's prescriptions and referrals (through the visit), opens the history, the
    /// questionnaires and the GDPR form, and previews the visits, prescriptions and referrals.
    /// </summary>
    public partial class PatientControl : UserControl
    {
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
            PatientRecordViewModel viewModel = new PatientRecordViewModel();
            viewModel.PropertyChanged += ViewModel_PropertyChanged;
            DataContext = viewModel;
            try
            {
                viewModel.Load(patient);
            }
            catch (Exception ex)
            {
                ExceptionPolicy.HandleException(ex, "UIPolicy");
                MessageBox.Show("Σφάλμα κατά την άντληση της καρτέλας ασθενή.", "Σφάλμα", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "LastVisit")
                ucLastVisit.setVisit(((PatientRecordViewModel)DataContext).LastVisit);
        }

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

        private void btnGDPR_Click(object sender, RoutedEventArgs e)
        {
            if (GDPRPrintRequested != null)
                GDPRPrintRequested(this, new PatientShowEventArgs(Patient));
        }

        private void PreviewVisit_Click(object sender, RoutedEventArgs e)
        {
            Visit visit = (Visit)((FrameworkElement)sender).DataContext;
            if (VisitPreviewRequested != null && !string.IsNullOrEmpty(visit.VisitNumber))
                VisitPreviewRequested(this, new eDoctor.ViewModel.VisitEventArgs(visit.VisitNumber));
        }

        private void PreviewPrescription_Click(object sender, RoutedEventArgs e)
        {
            Prescription prescription = (Prescription)((FrameworkElement)sender).DataContext;
            if (PrescriptionPreviewRequested != null)
                PrescriptionPreviewRequested(this, new PrescriptionEventArgs(prescription.PrescriptionNumber));
        }

        private void PreviewReferral_Click(object sender, RoutedEventArgs e)
        {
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
