/*
 * Looks up a patient's history by AMKA. After the AMKA check and the PatientHistoryWarning dialog,
 * a WI_getHistory command is sent through Utils.callWsForSynt with this control as its receiver.
 * SetPatientHistoryResponses fills the medicines and referrals grids from the reply's lists. The
 * AMKA and consent choice of the last accepted search are kept, and the label and every preview
 * use them. A preview raises an event when someone listens, and otherwise builds a
 * GET_*_FROM_HISTORY command for the viewer window.
 */
using CommonServiceLocator;
using eDoctor.Entities;
using eDoctor.Forms;
using eDoctor.Model;
using eDoctor.Repositories;
using eDoctor.Repositories.MasterData;
using eDoctor.ViewModel;
using Microsoft.Practices.EnterpriseLibrary.ExceptionHandling;
using Postman;
using Postman.JsonGeneratedClasses.Prescriptions;
using Postman.JsonGeneratedClasses.Referrals;
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;

namespace eDoctor.Common.Controls
{
    /// <summary>
    /// A patient's history of medicines and referrals, from every doctor, as the service gives it.
    /// The doctor confirms first that they treat the patient (PatientHistoryWarning), which the
    /// service needs for the full history. Each prescription or referral of it opens where the
    /// history is shown: as a tab of the working area, which listens to the preview events, or
    /// else in the viewer window.
    /// </summary>
    public partial class UCPatientHistory : UserControl, ISearchHistory
    {
        /// <summary>
        /// Until LoadControl runs this list is empty, so referrals converted before then get no
        /// exam categories.
        /// </summary>
        private IList<MDExamCategory> _examCategories = new List<MDExamCategory>();
        /// <summary>
        /// Set only after the warning dialog is accepted, so a rejected search leaves the previous
        /// AMKA in use for the label and previews.
        /// </summary>
        private string _amka = "";
        private bool _patientsConsent;

        public event EventHandler<PrescriptionEventArgs> PrescriptionPreviewRequested;
        public event EventHandler<ReferralEventArgs> ReferralPreviewRequested;

        public UCPatientHistory()
        {
            InitializeComponent();
        }

        public void LoadControl()
        {
            // The connection is opened explicitly for the read and released right after it.
            using (IDataContext context = ServiceLocator.Current.GetInstance<IDataContext>())
            {
                ((EDoctorContext)context).Connection.Open();
                _examCategories = new MDExamCategoryRepository(context).GetActiveSorted();
                ((EDoctorContext)context).Connection.Dispose();
            }
        }

        public void UnloadControl()
        {
            // Only the grids are cleared; the AMKA, consent and exam categories stay.
            gridMedicines.ItemsSource = null;
            gridReferrals.ItemsSource = null;
        }

        private void btnSearch_Click(object sender, RoutedEventArgs e)
        {
            ShowHistoryForAMKA(txtAMKA.Text.Trim());
        }

        public void ShowHistoryForAMKA(string amka)
        {
            txtAMKA.Text = amka;
            // The check needs exactly 11 digits with nothing around them. The text box is filled
            // before the check, so an invalid value stays visible. This button trims, but callers
            // of ShowHistoryForAMKA must pass the AMKA already trimmed.
            if (!Regex.IsMatch(amka, "^[0-9]{11}$"))
            {
                MessageBox.Show("Το ΑΜΚΑ πρέπει να έχει 11 ψηφία.", "Προειδοποίηση", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            PatientHistoryWarning warning = new PatientHistoryWarning();
            warning.Owner = Window.GetWindow(this);
            // Cancelling sends nothing and leaves the earlier state untouched.
            if (warning.ShowDialog() != true)
                return;
            _amka = amka;
            _patientsConsent = warning.FullHistory;
            AlvarelWS_CMD cmd = Utils.NewCommand(AlvarelWS_OPERATION.WI_getHistory, this);
            cmd.data["amka"] = amka;
            // The dialog's FullHistory choice travels as the string "true" or "false".
            cmd.data["patientsConsent"] = _patientsConsent ? "true" : "false";
            Utils.callWsForSynt(cmd);
        }

        public void SetPatientHistoryResponses(Dictionary<string, object> wsResponses)
        {
            // Each list is optional: a reply without one leaves that grid as it was.
            if (wsResponses.ContainsKey("jsprescriptions"))
                SetPrescriptionsHistoryPage((List<JSPrescription>)wsResponses["jsprescriptions"]);
            if (wsResponses.ContainsKey("jsreferrals"))
                SetReferralsHistoryPage((List<JSReferral>)wsResponses["jsreferrals"]);
            // The label reflects the consent of the search that produced the reply, e.g. "Πλήρες
            // ιστορικό του ασθενή " followed by the AMKA when FullHistory was chosen.
            lblPatient.Text = _patientsConsent ? "Πλήρες ιστορικό του ασθενή " + _amka : "Ιστορικό του ασθενή " + _amka + " από τα δικά σας έγγραφα";
        }

        public void SetPrescriptionsHistoryPage(List<JSPrescription> jsPrescriptions)
        {
            gridMedicines.ItemsSource = ConvertersFromModelToUIClass.convertToHistoryMedicines(jsPrescriptions);
        }

        public void SetReferralsHistoryPage(List<JSReferral> jsReferrals)
        {
            gridReferrals.ItemsSource = ConvertersFromModelToUIClass.convertToHistoryReferrals(jsReferrals, _examCategories);
        }

        private void PreviewPrescription_Click(object sender, RoutedEventArgs e)
        {
            HistoryMedicine medicine = (HistoryMedicine)((FrameworkElement)sender).DataContext;
            if (PrescriptionPreviewRequested != null)
            {
                // The AMKA is sent along with the event because a history document is fetched by
                // the patient's AMKA. The return keeps the viewer from opening as well.
                PrescriptionPreviewRequested(this, new PrescriptionEventArgs(medicine.PrescriptionNum) { IsFromHistory = true, HistoryAMKA = _amka });
                return;
            }
            // With no listener, the document is requested by its barcode and opened in the viewer
            // window.
            AlvarelWS_CMD cmd = Utils.NewCommand(AlvarelWS_OPERATION.GET_PRESCRIPTION_FROM_HISTORY, this);
            cmd.data["preBarcode"] = medicine.PrescriptionNum;
            ShowInViewer(cmd);
        }

        private void PreviewReferral_Click(object sender, RoutedEventArgs e)
        {
            HistoryReferral referral = (HistoryReferral)((FrameworkElement)sender).DataContext;
            if (ReferralPreviewRequested != null)
            {
                ReferralPreviewRequested(this, new ReferralEventArgs(referral.ReferralNum) { IsFromHistory = true, HistoryAMKA = _amka });
                return;
            }
            AlvarelWS_CMD cmd = Utils.NewCommand(AlvarelWS_OPERATION.GET_REFERRAL_FROM_HISTORY, this);
            cmd.data["refBarcode"] = referral.ReferralNum;
            ShowInViewer(cmd);
        }

        /// <summary>
        /// The patient's document, asked for with their consent, is shown in the viewer window; a
        /// document cancelled there is shown cancelled in the history when it is asked for again.
        /// </summary>
        private void ShowInViewer(AlvarelWS_CMD cmd)
        {
            cmd.data["amka"] = _amka;
            // Viewer requests always send consent as "true", whatever was chosen in the warning
            // dialog.
            cmd.data["patientsConsent"] = "true";
            Utils.ShowInViewer(cmd, Window.GetWindow(this));
        }
    }
}
