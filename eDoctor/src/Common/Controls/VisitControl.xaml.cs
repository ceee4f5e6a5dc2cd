/*
 * Runs one visit tab in one of three states, chosen from the mode and the visit's status: a past
 * visit shown read only, the active visit, or no visit, where a patient is searched by AMKA and a
 * visit is submitted. Service calls are commands built with this control and sent through
 * Utils.callWsForSynt, and the public callbacks below update Visit, the grids and the owning
 * WorkingAreaViewModel. Closing takes two calls: the quota first, then the close from
 * setVisitQuota. _automations and Case carry operations queued for a patient across these calls
 * until CheckOngoingAutomation finds that patient's visit active.
 */
using eDoctor.Entities;
using eDoctor.Forms;
using eDoctor.Model;
using eDoctor.Repositories;
using eDoctor.ViewModel;
using CommonServiceLocator;
using Microsoft.Practices.EnterpriseLibrary.ExceptionHandling;
using Model.DoctorApi.GeneratedClassFromXSD.GetVisitLimitWithoutCharge;
using Model.DoctorApi.GeneratedClassFromXSD.SearchOverrideTypes;
using Model.DoctorApi.GeneratedClassFromXSD.SearchPatientInfo;
using SearchPrescriptions = Model.DoctorApi.GeneratedClassFromXSD.SearchPrescriptions.SearchPrescriptions;
using SearchReferrals = Model.DoctorApi.GeneratedClassFromXSD.SearchReferrals.SearchReferrals;
using Postman;
using Postman.JsonGeneratedClasses.Prescriptions;
using Postman.JsonGeneratedClasses.Referrals;
using Postman.JsonGeneratedClasses.Visits;
using Postman.Services;
using Postman.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;

namespace eDoctor.Common.Controls
{
    /// <summary>
    /// The visit tab. Without an active visit it starts one: the doctor gives the patient's AMKA,
    /// the patient and their insurances come from the service, and the visit is submitted. With the
    /// active visit it updates, closes (with the quota of visits without charge) or cancels it and
    /// starts the patient's prescriptions and referrals. In DISPLAY mode it shows a past visit,
    /// which can be printed, reopened or cancelled. The patient's prescriptions and referrals of
    /// this doctor are listed for preview, edit and cancellation. Operations asked for a patient
    /// without a visit (AUTOMATION_*) wait until the visit they need is active.
    /// </summary>
    public partial class VisitControl : UserControl, IViewVisit, ISearchPrescriptions, ISearchReferrals
    {
        /// <summary>
        /// A change of the active visit, with its patient, as the working area hears of it.
        /// </summary>
        public class VisitEventArgs : EventArgs
        {
            /// <summary>
            /// Built only in VisitEnded, where patientInfo is the patient shown before it is reset,
            /// so it is null when no patient was loaded.
            /// </summary>
            public VisitEventArgs(JSVisit jsVisit, PatientInfo patientInfo)
            {
                visit = jsVisit;
                this.patientInfo = patientInfo;
            }

            public JSVisit visit { get; set; }
            public PatientInfo patientInfo { get; set; }
        }

        /// <summary>
        /// Fixed at construction; DISPLAY makes the texts read only and turns VisitUpdated,
        /// VisitCancelled and DocumentOfVisitCancelled away from the owner's active visit.
        /// </summary>
        private readonly PrescriptionManageMode _mode;
        private readonly WorkingAreaViewModel _owner;
        /// <summary>
        /// The patient last shown. SubmitVisit needs its AMKA to equal txtAMKA, UpdateDBPatient
        /// copies from it, and VisitEnded clears it.
        /// </summary>
        private PatientInfo _patientInfo;
        /// <summary>
        /// The last create or close command, kept so OverrideReasonsNeeded can send it again with
        /// the overrides attached; update and cancel commands are not kept.
        /// </summary>
        private AlvarelWS_CMD _lastVisitCmd;
        /// <summary>
        /// Queued operations, all for one AMKA: AUTOMATION_SubmitNewVisit clears the queue for a
        /// different AMKA, most refusals and failed steps clear it, and CheckOngoingAutomation
        /// empties it.
        /// </summary>
        private readonly List<PatientActionEventArgs> _automations = new List<PatientActionEventArgs>();

        /// <summary>
        /// The visit passed in, or the one last returned by the service for this tab; null until
        /// one exists.
        /// </summary>
        public JSVisit Visit { get; set; }

        /// <summary>
        /// What the tab is doing: a past visit shown, the doctor's own work, or the visit an
        /// operation waits for (submitted, after closing another patient's, or reopened).
        /// </summary>
        public VisitCase Case { get; private set; }

        public event EventHandler<PrescriptionEventArgs> PrescriptionPreviewRequested;
        public event EventHandler<PrescriptionEventArgs> PrescriptionEditRequested;
        public event EventHandler<ReferralEventArgs> ReferralPreviewRequested;
        public event EventHandler<ReferralEventArgs> ReferralEditRequested;
        public event EventHandler<PatientActionEventArgs> PatientActionRequested;
        /// <summary>
        /// These events use the ViewModel's VisitEventArgs, which is written out in full because
        /// the nested class has the same name.
        /// </summary>
        public event EventHandler<eDoctor.ViewModel.VisitEventArgs> VisitClosedOrCancelled;
        public event EventHandler<eDoctor.ViewModel.VisitEventArgs> SelfVisitUpdatePreviewRequested;

        public VisitControl(PrescriptionManageMode mode, WorkingAreaViewModel owner, JSVisit jsVisit)
        {
            InitializeComponent();
            _mode = mode;
            _owner = owner;
            Visit = jsVisit;
            // Any mode other than DISPLAY starts in the UI case; only the AUTOMATION methods and
            // their follow-ups change it.
            Case = mode == PrescriptionManageMode.DISPLAY ? VisitCase.DISPLAY_OLD : VisitCase.UI;
        }

        private void VisitControl_Loaded(object sender, RoutedEventArgs e)
        {
            // The panels are set once the control has loaded, not in the constructor.
            RefreshByVisitStatus();
        }

        private bool IsActive(JSVisit jsVisit)
        {
            // Only the status code "active" counts; a null visit or a missing status counts as not
            // active, so callers can pass the owner's visit without checking it.
            return jsVisit != null && jsVisit.visitStatusCode != null && jsVisit.visitStatusCode.value == "active";
        }

        /// <summary>
        /// The visit to act on: this tab's, or the working area's active one when the tab has
        /// none yet.
        /// </summary>
        private JSVisit CurrentVisit()
        {
            // A tab created without a visit still acts on the owner's active visit, for example
            // for biometrics or closing.
            return Visit ?? (_owner == null ? null : _owner.ActiveVisit);
        }

        /// <summary>
        /// Shows what the visit's status allows: a past visit is read only, the active visit can
        /// be changed, and without one a new visit can be started.
        /// </summary>
        public void RefreshByVisitStatus()
        {
            // Exactly one of display, active and newVisit is true. For example, a non-DISPLAY tab
            // holding a visit whose status is "completed" gets newVisit, so it offers to start a
            // new visit.
            bool display = _mode == PrescriptionManageMode.DISPLAY;
            bool active = !display && IsActive(Visit);
            bool newVisit = !display && !active;

            pnlNewVisit.Visibility = newVisit ? Visibility.Visible : Visibility.Collapsed;
            btnSubmitVisit.Visibility = newVisit ? Visibility.Visible : Visibility.Collapsed;
            btnUpdateVisit.Visibility = active ? Visibility.Visible : Visibility.Collapsed;
            btnCloseVisit.Visibility = active ? Visibility.Visible : Visibility.Collapsed;
            // Cancel is offered for the active visit, and for a past visit only when it is
            // "completed"; reopening and printing need the same status.
            btnCancelVisit.Visibility = active || (display && Visit != null && Visit.visitStatusCode.value == "completed") ? Visibility.Visible : Visibility.Collapsed;
            btnOpenVisit.Visibility = display && Visit != null && Visit.visitStatusCode.value == "completed" ? Visibility.Visible : Visibility.Collapsed;
            btnPrintVisit.Visibility = display && Visit != null && Visit.visitStatusCode.value == "completed" ? Visibility.Visible : Visibility.Collapsed;
            pnlActions.Visibility = active ? Visibility.Visible : Visibility.Collapsed;
            txtVisitCause.IsReadOnly = display;
            txtVisitComments.IsReadOnly = display;
            cmbInsurance.IsEnabled = newVisit;

            if (Visit != null && !newVisit)
            {
                // The header joins the barcode, status, surname, name and AMKA of the visit.
                txtVisitInfo.Text = Visit.visitBarcode.value + " (" + Visit.visitStatusCode.value + ") - " + Visit.patientSurname.value + " " + Visit.patientName.value + ", ΑΜΚΑ " + Visit.patientAMKA.value;
                txtVisitCause.Text = Visit.visitCause == null ? "" : Visit.visitCause.value;
                txtVisitComments.Text = Visit.visitComments == null ? "" : Visit.visitComments.value;
                // A one-item list with the insurance recorded on the visit, selected at once, so
                // the disabled combo shows it.
                cmbInsurance.ItemsSource = new List<SocialInsurance> { new SocialInsurance { ID = Visit.patientInsuranceAgencyId_History.value, Name = Visit.patientInsuranceAgencyName_History.value } };
                cmbInsurance.SelectedIndex = 0;
                // The patient panel is filled from the owner only for an active visit that the
                // owner has patient details for.
                if (_owner != null && IsActive(Visit) && _owner.PatientInfo != null)
                    ShowPatient(_owner.PatientInfo);
                // The documents are fetched again each time a visit is shown, including after
                // every update.
                LoadDocuments();
            }
            else
            {
                txtVisitInfo.Text = "Δεν υπάρχει ενεργή επίσκεψη.";
                gridPrescriptions.ItemsSource = null;
                gridReferrals.ItemsSource = null;
                // A patient found by AMKA but without a submitted visit stays on screen with their
                // insurances; VisitEnded clears _patientInfo first, so the panel hides after a
                // close.
                if (_patientInfo == null)
                {
                    ucPatientData.Visibility = Visibility.Collapsed;
                    cmbInsurance.ItemsSource = null;
                }
            }
        }

        private void ShowPatient(PatientInfo patientInfo)
        {
            _patientInfo = patientInfo;
            ucPatientData.setPatientInfo(patientInfo, true);
            ucPatientData.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// The doctor's prescriptions and referrals of the visit's patient, issued from the
        /// visit's start on.
        /// </summary>
        private void LoadDocuments()
        {
            // The HL7 start time limits the documents; without one, no fromDate is added to either
            // request.
            DateTime? start = Visit.visitStartDateTime == null ? null : Util.ParseHL7Date(Visit.visitStartDateTime.value);
            // The same AMKA and date go into two requests, one for prescriptions and one for
            // referrals, which fill the two grids through setResultsPrescriptions and
            // setResultsReferrals.
            foreach (AlvarelWS_OPERATION operation in new[] { AlvarelWS_OPERATION.FETCH_PRESCRIPTIONS_INFO, AlvarelWS_OPERATION.FETCH_REFERRALS_INFO })
            {
                AlvarelWS_CMD cmd = Utils.NewCommand(operation, this);
                cmd.data["amka"] = Visit.patientAMKA.value;
                if (start.HasValue)
                    cmd.data["fromDate"] = start.Value.ToString("yyyy-MM-dd");
                Utils.callWsForSynt(cmd, null, false, false);
            }
        }

        public void setResultsPrescriptions(List<SearchPrescriptions> searchPrescriptionsList)
        {
            // Each result replaces the whole grid rather than adding to it.
            gridPrescriptions.ItemsSource = ConvertersFromModelToUIClass.convertToPrescriptionSummaries(searchPrescriptionsList);
        }

        public void setResultsReferrals(List<SearchReferrals> searchReferralsList)
        {
            gridReferrals.ItemsSource = ConvertersFromModelToUIClass.convertToReferralSummaries(searchReferralsList);
        }

        #region New visit

        private void btnSearchPatient_Click(object sender, RoutedEventArgs e)
        {
            RequestPatient(txtAMKA.Text.Trim());
        }

        private void RequestPatient(string amka)
        {
            // The AMKA must be exactly 11 digits: ten digits, a letter or a space inside it is
            // refused before any call, and the refusal also drops any queued operation.
            if (!Regex.IsMatch(amka, "^[0-9]{11}$"))
            {
                ErrorAMKAGiven();
                return;
            }
            AlvarelWS_CMD cmd = Utils.NewCommand(AlvarelWS_OPERATION.WI_getPatient, this);
            cmd.data["amka"] = amka;
            Utils.callWsForSynt(cmd);
        }

        public void ErrorAMKAGiven()
        {
            // Clearing here stops an automation that was waiting for this patient's visit.
            _automations.Clear();
            MessageBox.Show("Το ΑΜΚΑ πρέπει να έχει 11 ψηφία.", "Προειδοποίηση", MessageBoxButton.OK, MessageBoxImage.Warning);
            txtAMKA.Focus();
        }

        /// <summary>
        /// The patient of the AMKA given: their details and active insurances. An EU patient whose
        /// card has expired is asked to be updated first. When an operation waits for this
        /// patient's visit, the visit is submitted at once.
        /// </summary>
        public void setPatientInfo(SearchPatientInfo searchPatientInfo, string strLastPrescriptionDate)
        {
            try
            {
                // A null conversion is treated like an invalid AMKA: the same warning is shown and
                // the queue is cleared.
                PatientInfo patientInfo = ConvertersFromModelToUIClass.convertToPatientInfo(searchPatientInfo);
                if (patientInfo == null)
                {
                    ErrorAMKAGiven();
                    return;
                }
                if (!string.IsNullOrEmpty(strLastPrescriptionDate))
                    patientInfo.setLastPrescriptionDate(strLastPrescriptionDate);
                ShowPatient(patientInfo);
                // The field takes the service's AMKA, so the check in SubmitVisit against txtAMKA
                // passes.
                txtAMKA.Text = patientInfo.AMKA;
                cmbInsurance.ItemsSource = patientInfo.SocialInsurances;
                // The patient's current insurance is preselected, otherwise the first one; with no
                // insurances nothing is selected and SubmitVisit warns.
                cmbInsurance.SelectedItem = patientInfo.CurrentSocialInsurance ?? patientInfo.SocialInsurances.FirstOrDefault();

                // Only a card that expired before today counts; a card expiring today is still
                // valid. If the doctor declines the update, the flow goes on as for a valid card.
                if (patientInfo.euPpa && patientInfo.euCardExpiration.HasValue && patientInfo.euCardExpiration.Value.Date < DateTime.Today)
                {
                    EKAANeedsUpdateWindow ekaaWindow = new EKAANeedsUpdateWindow();
                    ekaaWindow.Owner = Window.GetWindow(this);
                    ekaaWindow.Title = "Η ευρωπαϊκή κάρτα του ασθενή έχει λήξει (" + patientInfo.euCardExpiration.Value.ToString("dd/MM/yyyy") + ")";
                    if (ekaaWindow.ShowDialog() == true)
                    {
                        // The doctor updates the patient's card first; nothing is submitted.
                        _automations.Clear();
                        EditPatient();
                        return;
                    }
                }

                // A visit is submitted automatically only in NEW_VISIT and only when the first
                // queued operation is for this AMKA, so a manual search of another patient submits
                // nothing.
                if (Case == VisitCase.NEW_VISIT && _automations.Count > 0 && _automations[0].amka == patientInfo.AMKA)
                    SubmitVisit();
            }
            catch (Exception ex)
            {
                ExceptionPolicy.HandleException(ex, "UIPolicy");
                MessageBox.Show("Σφάλμα κατά την άντληση των στοιχείων του ασθενή.", "Σφάλμα", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void btnNewEKAAPatient_Click(object sender, RoutedEventArgs e)
        {
            // Only a confirmed dialog replaces the patient shown.
            CreateEKAAPatientWindow frm = new CreateEKAAPatientWindow { Owner = Window.GetWindow(this) };
            if (frm.ShowDialog() == true)
                ShowPatient(frm.PatientInfo);
        }

        /// <summary>
        /// The patient's details changed at the service are shown as the service returned them.
        /// </summary>
        private void EditPatient()
        {
            // The dialog edits _patientInfo, and only a confirmed dialog shows its result.
            EditPatientDataWindow frm = new EditPatientDataWindow(_patientInfo) { Owner = Window.GetWindow(this) };
            if (frm.ShowDialog() == true)
                ShowPatient(frm.PatientInfo);
        }

        private void btnEditPatient_Click(object sender, RoutedEventArgs e)
        {
            if (_patientInfo != null)
                EditPatient();
        }

        private void btnBiometrics_Click(object sender, RoutedEventArgs e)
        {
            JSVisit visit = CurrentVisit();
            // CurrentVisit lets this work from the owner's active visit; with no visit the click
            // does nothing.
            if (visit != null)
                new PatientBiometricsWindow(visit.patientAMKA.value) { Owner = Window.GetWindow(this) }.ShowDialog();
        }

        private void btnNewReference_Click(object sender, RoutedEventArgs e)
        {
            JSVisit visit = CurrentVisit();
            if (visit != null)
                new NewReferenceWindow(visit.patientAMKA.value, visit.visitBarcode.value) { Owner = Window.GetWindow(this) }.ShowDialog();
        }

        private void btnSubmitVisit_Click(object sender, RoutedEventArgs e)
        {
            SubmitVisit();
        }

        private void SubmitVisit()
        {
            // A search must come first, and its AMKA must still be in the field: a search followed
            // by typing another AMKA gets this warning.
            if (_patientInfo == null || _patientInfo.AMKA != txtAMKA.Text.Trim())
            {
                MessageBox.Show("Αναζητήστε πρώτα τον ασθενή με το ΑΜΚΑ του.", "Προειδοποίηση", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            SocialInsurance insurance = cmbInsurance.SelectedItem as SocialInsurance;
            if (insurance == null)
            {
                MessageBox.Show("Ο ασθενής δεν έχει ενεργή ασφάλιση. Επιλέξτε ασφαλιστικό φορέα.", "Προειδοποίηση", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            // A prescribing unit is required, since its id is sent with the visit.
            if (MainViewModel.doctorSessionInfo.doctor == null || MainViewModel.doctorSessionInfo.doctor.currentPrescribingUnit == null)
            {
                MessageBox.Show("Δεν έχει επιλεγεί μονάδα συνταγογράφησης.", "Προειδοποίηση", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            // The chosen insurance becomes current before sending, so UpdateDBPatient later takes
            // the AM number from it.
            _patientInfo.CurrentSocialInsurance = insurance;
            AlvarelWS_CMD cmd = Utils.NewCommand(AlvarelWS_OPERATION.WI_createVisit, this);
            cmd.data["amka"] = _patientInfo.AMKA;
            cmd.data["insuranceId"] = insurance.ID;
            cmd.data["visitCause"] = txtVisitCause.Text;
            cmd.data["visitComments"] = txtVisitComments.Text;
            cmd.data["UnitId"] = MainViewModel.doctorSessionInfo.doctor.currentPrescribingUnit.id;
            if (insurance.IsN4368)
            {
                // An uninsured patient (law 4368) is seen under one of the law's exceptions.
                PromptForUninsuredException exception = new PromptForUninsuredException();
                exception.Owner = Window.GetWindow(this);
                // If the prompt is dismissed, nothing is sent and _lastVisitCmd keeps the previous
                // command.
                if (exception.ShowDialog() != true)
                    return;
                cmd.data["uninsuredException"] = exception.selectedData;
            }
            // Kept before sending, so a reply asking for override reasons can send the same
            // command again.
            _lastVisitCmd = cmd;
            Utils.callWsForSynt(cmd);
        }

        public void VisitSubmitted(JSVisit jsvisit)
        {
            Visit = jsvisit;
            // The local database is updated first, then the tab shows the active visit, then the
            // owner reloads its active visit data.
            UpdateDBPatient();
            RefreshByVisitStatus();
            if (_owner != null)
                _owner.GetActiveVisitData(false);
        }

        /// <summary>
        /// The patient's details from the service replace those of the patient in the database,
        /// if the patient is there.
        /// </summary>
        public void UpdateDBPatient()
        {
            // With no patient searched, there is nothing to copy.
            if (_patientInfo == null)
                return;
            try
            {
                using (IDataContext context = ServiceLocator.Current.GetInstance<IDataContext>())
                {
                    ((EDoctorContext)context).Connection.Open();
                    // Every local patient with this AMKA is updated; with none, Save runs with no
                    // changes.
                    foreach (Patient patient in new PatientRepository(context).SearchPatientsByAMKA(_patientInfo.AMKA))
                    {
                        patient.PersonalDetail.Name = _patientInfo.FirstName;
                        patient.PersonalDetail.Surname = _patientInfo.LastName;
                        // The birth date, email and AM number are overwritten only when the
                        // service has a value, while name and surname always are.
                        if (_patientInfo.BirthDate.HasValue)
                            patient.PersonalDetail.DateOfBirth = _patientInfo.BirthDate.Value;
                        if (!string.IsNullOrEmpty(_patientInfo.Email))
                            patient.PersonalDetail.Email = _patientInfo.Email;
                        if (_patientInfo.CurrentSocialInsurance != null && !string.IsNullOrEmpty(_patientInfo.CurrentSocialInsurance.AM))
                            patient.AM = _patientInfo.CurrentSocialInsurance.AM;
                    }
                    context.Save();
                    ((EDoctorContext)context).Connection.Dispose();
                }
            }
            catch (Exception ex)
            {
                // Database failures go to the exception policy without a message, since the visit
                // was already submitted.
                ExceptionPolicy.HandleException(ex, "UIPolicy");
            }
        }

        #endregion

        #region Active visit

        private void btnUpdateVisit_Click(object sender, RoutedEventArgs e)
        {
            AlvarelWS_CMD cmd = Utils.NewCommand(AlvarelWS_OPERATION.WI_updateVisit, this);
            // An update sends only the cause and the comments; the insurance stays as submitted.
            cmd.data["VisitId"] = Visit.visitBarcode.value;
            cmd.data["visitCause"] = txtVisitCause.Text;
            cmd.data["visitComments"] = txtVisitComments.Text;
            Utils.callWsForSynt(cmd);
        }

        public void VisitUpdated(JSVisit jsVisit)
        {
            Visit = jsVisit;
            RefreshByVisitStatus();
            // In DISPLAY the reply refreshes only this tab and leaves the owner's active visit
            // alone.
            if (_mode == PrescriptionManageMode.DISPLAY)
                return;
            if (_owner != null)
                _owner.GetActiveVisitData(false);
        }

        private void btnCloseVisit_Click(object sender, RoutedEventArgs e)
        {
            RequestCloseVisit();
        }

        /// <summary>
        /// Closing asks first for the quota of visits without charge; setVisitQuota goes on.
        /// </summary>
        private void RequestCloseVisit()
        {
            JSVisit visit = CurrentVisit();
            // Only an active visit can be closed; this return leaves the queue as it is.
            if (!IsActive(visit))
                return;
            // When the owner refuses closing, the queued operations are dropped too.
            if (_owner != null && !_owner.CanCloseOrCancelVisit())
            {
                _automations.Clear();
                return;
            }
            AlvarelWS_CMD cmd = Utils.NewCommand(AlvarelWS_OPERATION.WI_getFreeVisitsLimit, this);
            cmd.data["VisitId"] = visit.visitBarcode.value;
            Utils.callWsForSynt(cmd);
        }

        public void setVisitQuota(GetVisitLimitWithoutCharge getVisitLimitWithoutCharge)
        {
            try
            {
                // CurrentVisit is read again here, so it must still be the visit whose quota was
                // asked for.
                JSVisit visit = CurrentVisit();
                VisitQuota quota = ConvertersFromModelToUIClass.convertToVisitQuota(getVisitLimitWithoutCharge);
                DateTime? end = visit.visitEndDateTime == null ? null : Util.ParseHL7Date(visit.visitEndDateTime.value);
                // The window gets this object, and its VisitXreosimi, which starts true, is read
                // back after the dialog. A missing end time becomes DateTime.MinValue.
                MyVisit myVisit = new MyVisit { VisitEndDateTime = end ?? DateTime.MinValue, VisitXreosimi = true };
                CloseVisitConfirmWindow confirm = new CloseVisitConfirmWindow(quota, myVisit);
                confirm.Owner = Window.GetWindow(this);
                if (confirm.ShowDialog() != true)
                {
                    _automations.Clear();
                    return;
                }
                AlvarelWS_CMD cmd = Utils.NewCommand(AlvarelWS_OPERATION.WI_closeVisit, this);
                cmd.data["VisitId"] = visit.visitBarcode.value;
                // Sent as the text "true" or "false".
                cmd.data["xreosimi"] = myVisit.VisitXreosimi ? "true" : "false";
                // Kept so that override reasons can be added to this close and it can be sent
                // again.
                _lastVisitCmd = cmd;
                Utils.callWsForSynt(cmd);
            }
            catch (Exception ex)
            {
                ExceptionPolicy.HandleException(ex, "UIPolicy");
                MessageBox.Show("Σφάλμα κατά το κλείσιμο της επίσκεψης.", "Σφάλμα", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        public void VisitClosed(JSVisit jsVisit)
        {
            // Closing and cancelling an active visit end the same way.
            VisitEnded(jsVisit);
        }

        private void btnCancelVisit_Click(object sender, RoutedEventArgs e)
        {
            JSVisit visit = CurrentVisit();
            if (visit == null)
                return;
            // The owner is asked only for an active visit; a past visit is cancelled without its
            // check.
            if (IsActive(visit) && _owner != null && !_owner.CanCloseOrCancelVisit())
                return;
            ConfirmWindow confirm = new ConfirmWindow("Είστε σίγουρος-η ότι θέλετε να ακυρώσετε την επίσκεψη;", "Επιβεβαίωση", "Όχι", "Ναι");
            if (confirm.ShowDialog() != true)
                return;
            AlvarelWS_CMD cmd = Utils.NewCommand(AlvarelWS_OPERATION.CANCEL_VISIT, this);
            cmd.data["VisitId"] = visit.visitBarcode.value;
            Utils.callWsForSynt(cmd);
        }

        public void VisitCancelled(JSVisit jsVisit)
        {
            // In DISPLAY the cancelled past visit is asked to be previewed again by barcode,
            // rather than ending the active visit.
            if (_mode == PrescriptionManageMode.DISPLAY)
            {
                if (SelfVisitUpdatePreviewRequested != null)
                    SelfVisitUpdatePreviewRequested(this, new eDoctor.ViewModel.VisitEventArgs(jsVisit.visitBarcode.value));
                return;
            }
            VisitEnded(jsVisit);
        }

        /// <summary>
        /// The active visit was closed or cancelled: its editors close, the working area hears of
        /// it, and a visit waited for by an operation of another patient is submitted next.
        /// </summary>
        private void VisitEnded(JSVisit jsVisit)
        {
            // Visit now holds the closed or cancelled visit, so the refresh below sees no active
            // visit and offers a new one.
            Visit = jsVisit;
            if (_owner != null)
            {
                // The open editors of the visit close before the owner hears of the status change.
                _owner.CloseAllActiveTabs();
                _owner.ActiveVisitStatusChanged(new VisitEventArgs(jsVisit, _patientInfo));
            }
            if (VisitClosedOrCancelled != null)
                VisitClosedOrCancelled(this, new eDoctor.ViewModel.VisitEventArgs(jsVisit));
            // Cleared before the refresh, so the patient panel and the insurances hide.
            _patientInfo = null;
            txtVisitCause.Text = "";
            txtVisitComments.Text = "";
            RefreshByVisitStatus();
            // For example, AUTOMATION_CloseVisit for AMKA X sets CLOSE_OTHER_EXISTING; when the
            // close comes back here, Case becomes NEW_VISIT and X is searched, setPatientInfo
            // submits X's visit because the queue starts with X, and the queued operation waits
            // for that visit.
            if (Case == VisitCase.CLOSE_OTHER_EXISTING && _automations.Count > 0)
            {
                Case = VisitCase.NEW_VISIT;
                txtAMKA.Text = _automations[0].amka;
                RequestPatient(_automations[0].amka);
            }
            else if (_owner != null)
            {
                // Without a queued visit to start, the owner reloads its active visit data now; in
                // the automation branch that reload follows the submission, through
                // VisitSubmitted.
                _owner.GetActiveVisitData(false);
            }
        }

        public void OverrideReasonsNeeded(List<ViolationDetail> violationDetails, List<PageItem> overrideTypes)
        {
            try
            {
                // The violations and the override types are merged into one list that the window
                // fills in.
                List<VisitRuleOverride> ruleOverrides = ConvertersFromModelToUIClass.convertToVisitRuleOverrides(violationDetails, overrideTypes);
                VisitRuleOverridesWindow overridesWindow = new VisitRuleOverridesWindow(ruleOverrides);
                overridesWindow.Owner = Window.GetWindow(this);
                // A dismissed window, or no create or close command in this tab, ends the attempt
                // and drops the queue.
                if (overridesWindow.ShowDialog() != true || _lastVisitCmd == null)
                {
                    _automations.Clear();
                    return;
                }
                // The same command object is sent again with its data unchanged, except for the
                // overrides it now carries.
                _lastVisitCmd.data["overrides"] = ConvertersFromModelToUIClass.convertVisitRuleOverridesToXML(ruleOverrides);
                Utils.callWsForSynt(_lastVisitCmd);
            }
            catch (Exception ex)
            {
                ExceptionPolicy.HandleException(ex, "UIPolicy");
                MessageBox.Show("Σφάλμα κατά την αιτιολόγηση των υπερβάσεων.", "Σφάλμα", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void RaisePatientAction(PatientOperation operation)
        {
            JSVisit visit = CurrentVisit();
            // With no visit or no handler, the click does nothing.
            if (visit != null && PatientActionRequested != null)
                PatientActionRequested(this, new PatientActionEventArgs(visit.patientAMKA.value, operation));
        }

        private void btnNewPrescription_Click(object sender, RoutedEventArgs e)
        {
            RaisePatientAction(PatientOperation.NEW_PRESCRIPTION);
        }

        private void btnNewConsumables_Click(object sender, RoutedEventArgs e)
        {
            RaisePatientAction(PatientOperation.NEW_PRESCRIPTION_CONSUMABLES);
        }

        private void btnNewReferral_Click(object sender, RoutedEventArgs e)
        {
            RaisePatientAction(PatientOperation.NEW_REFERRAL);
        }

        private void btnHistory_Click(object sender, RoutedEventArgs e)
        {
            RaisePatientAction(PatientOperation.HISTORY);
        }

        /// <summary>
        /// A reference (παραπομπή) another doctor made for the patient, found by its number; the
        /// working area opens it to be answered.
        /// </summary>
        private void btnAnswerReference_Click(object sender, RoutedEventArgs e)
        {
            // A barcode and an owner are both required; the owner, not this control, is put in the
            // command as WSCaller.
            if (txtReferenceBarcode.Text.Trim() == "" || _owner == null)
                return;
            AlvarelWS_CMD cmd = Utils.NewCommand(AlvarelWS_OPERATION.WI_getRelocationData_Barcode, this);
            cmd.data["barcode"] = txtReferenceBarcode.Text.Trim();
            // The AMKA is read from this tab's Visit, not from CurrentVisit.
            cmd.data["amka"] = Visit.patientAMKA.value;
            cmd.data["WSCaller"] = _owner;
            Utils.callWsForSynt(cmd);
        }

        public void setReferences(List<global::Model.DoctorApi.GeneratedClassFromXSD.SearchReferenceOfAnotherDoctor.SearchReferenceOfAnotherDoctor> searchReferenceOfAnotherDoctor,
            List<global::Model.DoctorApi.GeneratedClassFromXSD.SearchReferenceOfSameDoctor.SearchReferenceOfSameDoctor> searchReferenceOfSameDoctor)
        {
            // Items are counted across all pages, and a null list or page adds zero: pages of 3
            // and 2 items give 5.
            int another = searchReferenceOfAnotherDoctor == null ? 0 : searchReferenceOfAnotherDoctor.Sum(page => page.contents == null ? 0 : page.contents.Count);
            int same = searchReferenceOfSameDoctor == null ? 0 : searchReferenceOfSameDoctor.Sum(page => page.contents == null ? 0 : page.contents.Count);
            lblReferences.Text = "Παραπομπές του ασθενή από άλλους ιατρούς: " + another + ", απαντημένες από εσάς: " + same;
        }

        #endregion

        #region Past visit

        private void btnOpenVisit_Click(object sender, RoutedEventArgs e)
        {
            // Only one visit can be active, so reopening is refused while the owner has one, and
            // the queue is dropped.
            if (_owner != null && IsActive(_owner.ActiveVisit))
            {
                MessageBox.Show("Υπάρχει ήδη ενεργή επίσκεψη. Κλείστε την πρώτα.", "Προειδοποίηση", MessageBoxButton.OK, MessageBoxImage.Warning);
                _automations.Clear();
                return;
            }
            // The visit reopened is the one this tab shows.
            OpenVisit(Visit.visitBarcode.value);
        }

        private void OpenVisit(string visitBarcode)
        {
            AlvarelWS_CMD cmd = Utils.NewCommand(AlvarelWS_OPERATION.WI_openVisit, this);
            cmd.data["VisitId"] = visitBarcode;
            Utils.callWsForSynt(cmd);
        }

        public void VisitOpened(JSVisit jsVisit)
        {
            // In DISPLAY the tab keeps showing the past visit, and the owner takes the reopened
            // one.
            if (_mode != PrescriptionManageMode.DISPLAY)
                Visit = jsVisit;
            if (_owner != null)
                _owner.OldVisitOpened(jsVisit);
        }

        private void btnPrintVisit_Click(object sender, RoutedEventArgs e)
        {
            AlvarelWS_CMD cmd = Utils.NewCommand(AlvarelWS_OPERATION.PRINT_PDF, this);
            // The service prints the visit by its number; the local form is printed by
            // btnPrintVisitForm_Click.
            cmd.data["printType"] = "PrintVisit";
            cmd.data["number"] = Visit.visitBarcode.value;
            Utils.callWsForSynt(cmd);
        }

        /// <summary>
        /// The individual form of the visit, from the visit as the program's database holds it, with
        /// the diagnosis the doctor gives; the PDF opens when written.
        /// </summary>
        private void btnPrintVisitForm_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                using (IDataContext context = ServiceLocator.Current.GetInstance<IDataContext>())
                {
                    // Looked up in the local database by barcode, where it appears only after
                    // synchronization.
                    eDoctor.Model.Visit visit = new VisitRepository(context).GetByVisitNumber(Visit.visitBarcode.value);
                    if (visit == null)
                    {
                        MessageBox.Show("Η επίσκεψη δεν έχει ακόμη συγχρονιστεί με τη βάση του προγράμματος.", "Ενημέρωση", MessageBoxButton.OK, MessageBoxImage.Information);
                        return;
                    }
                    // The local diagnoses, joined with commas, are the text the doctor starts
                    // from.
                    atomikoEntypoDiagnosiWindow diagnosisWindow = new atomikoEntypoDiagnosiWindow(string.Join(", ", visit.Diagnoses.Select(d => d.DiagnosisText)), "Ατομικό έντυπο", "Διάγνωση:") { Owner = Window.GetWindow(this) };
                    diagnosisWindow.ShowDialog();
                    // The text in the response box is used whatever the dialog returned, and the
                    // file PrintVisit names is opened with the shell's default application.
                    System.Diagnostics.Process.Start(new VisitPdfWriter().PrintVisit(visit, diagnosisWindow.ResponseTextBox.Text));
                }
            }
            catch (Exception ex)
            {
                ExceptionPolicy.HandleException(ex, "UIPolicy");
                MessageBox.Show("Συνέβη κάποιο σφάλμα κατά την εκτύπωση.", "Σφάλμα", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        #endregion

        #region Documents of the visit

        private static string RowBarcode(object sender, bool prescription)
        {
            object row = ((FrameworkElement)sender).DataContext;
            // The cast follows the flag, so the flag must match the grid that holds the button:
            // true for prescriptions, false for referrals.
            return prescription ? ((PrescriptionSummary)row).prescriptionNum : ((ReferralSummary)row).referralNum;
        }

        private void PreviewPrescription_Click(object sender, RoutedEventArgs e)
        {
            if (PrescriptionPreviewRequested != null)
                PrescriptionPreviewRequested(this, new PrescriptionEventArgs(RowBarcode(sender, true)));
        }

        private void EditPrescription_Click(object sender, RoutedEventArgs e)
        {
            if (PrescriptionEditRequested != null)
                PrescriptionEditRequested(this, new PrescriptionEventArgs(RowBarcode(sender, true)));
        }

        private void PreviewReferral_Click(object sender, RoutedEventArgs e)
        {
            if (ReferralPreviewRequested != null)
                ReferralPreviewRequested(this, new ReferralEventArgs(RowBarcode(sender, false)));
        }

        private void EditReferral_Click(object sender, RoutedEventArgs e)
        {
            if (ReferralEditRequested != null)
                ReferralEditRequested(this, new ReferralEventArgs(RowBarcode(sender, false)));
        }

        private void CancelPrescription_Click(object sender, RoutedEventArgs e)
        {
            string barcode = RowBarcode(sender, true);
            // The doctor confirms with the barcode in view; after that the service replies through
            // PrescriptionCancelled.
            if (new ConfirmWindow("Είστε σίγουρος-η ότι θέλετε να ακυρώσετε την συνταγή " + barcode + ";", "Επιβεβαίωση", "Όχι", "Ναι").ShowDialog() != true)
                return;
            AlvarelWS_CMD cmd = Utils.NewCommand(AlvarelWS_OPERATION.CANCEL_PRESCRIPTION, this);
            cmd.data["PrescriptionId"] = barcode;
            Utils.callWsForSynt(cmd);
        }

        private void CancelReferral_Click(object sender, RoutedEventArgs e)
        {
            string barcode = RowBarcode(sender, false);
            if (new ConfirmWindow("Είστε σίγουρος-η ότι θέλετε να ακυρώσετε το παραπεμπτικό " + barcode + ";", "Επιβεβαίωση", "Όχι", "Ναι").ShowDialog() != true)
                return;
            AlvarelWS_CMD cmd = Utils.NewCommand(AlvarelWS_OPERATION.CANCEL_REFERRAL, this);
            cmd.data["ReferralId"] = barcode;
            Utils.callWsForSynt(cmd);
        }

        public void PrescriptionCancelled(JSPrescription jsPrescription)
        {
            // A cancelled prescription and a cancelled referral refresh the tab the same way.
            DocumentOfVisitCancelled();
        }

        public void ReferralCancelled(JSReferral jsReferral)
        {
            DocumentOfVisitCancelled();
        }

        /// <summary>
        /// A past visit is shown again as the service now has it; the active one is taken again,
        /// since the cancelled document may have carried treatment-protocol steps.
        /// </summary>
        private void DocumentOfVisitCancelled()
        {
            if (_mode == PrescriptionManageMode.DISPLAY)
            {
                if (SelfVisitUpdatePreviewRequested != null)
                    SelfVisitUpdatePreviewRequested(this, new eDoctor.ViewModel.VisitEventArgs(Visit.visitBarcode.value));
                return;
            }
            // For the active visit, both grids and the owner's active visit data are loaded again.
            LoadDocuments();
            if (_owner != null)
                _owner.GetActiveVisitData(false);
        }

        #endregion

        #region Automation

        /// <summary>
        /// An operation for a patient without an active visit: the patient's visit is submitted
        /// first, and the operation follows once it is active (CheckOngoingAutomation).
        /// </summary>
        public void AUTOMATION_SubmitNewVisit(PatientActionEventArgs e)
        {
            // If the queue already starts with this AMKA, a visit for it is already under way, so
            // the operation is only appended. For example, NEW_PRESCRIPTION and then HISTORY for
            // the same AMKA make one search and two queued operations.
            bool waiting = _automations.Count > 0 && _automations[0].amka == e.amka;
            // An operation for a different patient replaces whatever was queued.
            if (_automations.Count > 0 && _automations[0].amka != e.amka)
                _automations.Clear();
            _automations.Add(e);
            if (waiting)
                return;
            Case = VisitCase.NEW_VISIT;
            txtAMKA.Text = e.amka;
            RequestPatient(e.amka);
        }

        /// <summary>
        /// An operation for a patient other than the active visit's: the active visit is closed
        /// first, then the patient's visit is submitted.
        /// </summary>
        public void AUTOMATION_CloseVisit(PatientActionEventArgs e)
        {
            JSVisit visit = CurrentVisit();
            string message = "Υπάρχει ενεργή επίσκεψη για τον ασθενή " + visit.patientSurname.value + " " + visit.patientName.value + ".\nΝα κλείσει, ώστε να ξεκινήσει επίσκεψη για τον ασθενή με ΑΜΚΑ " + e.amka + ";";
            if (new ConfirmWindow(message, "Επιβεβαίωση", "Όχι", "Ναι").ShowDialog() != true)
                return;
            // The queue holds only this operation, which CLOSE_OTHER_EXISTING hands on in
            // VisitEnded.
            _automations.Clear();
            _automations.Add(e);
            Case = VisitCase.CLOSE_OTHER_EXISTING;
            RequestCloseVisit();
        }

        /// <summary>
        /// A prescription to edit whose visit is not active: its visit is reopened, and the edit
        /// follows once it is active.
        /// </summary>
        public void AUTOMATION_OpenOldVisitForEditPre(PatientActionEventArgs e)
        {
            string message = "Η συνταγή ανήκει στην επίσκεψη " + e.JSPrescription.visitBarcode.value + ", που δεν είναι ενεργή.\nΝα ανοίξει ξανά η επίσκεψη για να γίνει η επεξεργασία;";
            if (new ConfirmWindow(message, "Επιβεβαίωση", "Όχι", "Ναι").ShowDialog() != true)
                return;
            _automations.Clear();
            _automations.Add(e);
            // VisitOpened tells the owner, and the edit runs from CheckOngoingAutomation once the
            // reopened visit is active.
            Case = VisitCase.OPEN_OLD_VISIT;
            OpenVisit(e.JSPrescription.visitBarcode.value);
        }

        /// <summary>
        /// The active visit changed: the operations waiting for it are carried out if it is their
        /// patient's; otherwise they are dropped.
        /// </summary>
        public void CheckOngoingAutomation()
        {
            // With nothing queued, no owner, or no active visit yet, the queue is kept for a later
            // call.
            if (_automations.Count == 0 || _owner == null || !IsActive(_owner.ActiveVisit))
                return;
            // The queue is copied and cleared before any handler runs, so a handler that queues a
            // new operation does not change the list being walked.
            List<PatientActionEventArgs> pending = new List<PatientActionEventArgs>(_automations);
            _automations.Clear();
            // After the queued operations run, the tab goes back to ordinary use.
            Case = VisitCase.UI;
            foreach (PatientActionEventArgs e in pending)
            {
                // An empty AMKA matches any patient; an operation for a different patient is
                // dropped, not kept.
                if (e.amka != "" && e.amka != _owner.ActiveVisit.patientAMKA.value)
                    continue;
                if (e.patientOperation == PatientOperation.EDIT_PRESCRIPTION)
                {
                    // An edit is raised with the prescription itself; every other operation is
                    // passed on unchanged.
                    if (PrescriptionEditRequested != null)
                        PrescriptionEditRequested(this, new PrescriptionEventArgs(e.JSPrescription));
                }
                else if (PatientActionRequested != null)
                {
                    PatientActionRequested(this, e);
                }
            }
        }

        #endregion
    }
}
