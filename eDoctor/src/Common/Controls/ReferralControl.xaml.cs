/*
 * Builds a referral for the active visit from a category combo box, a list of examinations and a
 * list of diagnoses, keeping each limit group's count in step with the examinations, and sends it
 * as a JSReferral through Utils.callWsForSynt. The Loaded handler runs once: it loads the active
 * categories, fills the controls from a given referral, then applies the limits. Save validates
 * with CheckData, builds the referral with the current rule overrides, and keeps the command so
 * AskMobileForValidation can send it again carrying a mobile number. The service's answers come
 * back through the public callbacks: OverrideReasonsNeeded sets the overrides that CheckData then
 * requires justified, and ReferralSaved clears them and raises ReferralCreated. MDExaminations and
 * MDICD10s are read without null checks when a referral is filled in, when an edited referral's
 * limits are recounted and when examinations or diagnoses are picked.
 */
using CommonServiceLocator;
using eDoctor.Entities;
using eDoctor.Forms;
using eDoctor.Model;
using eDoctor.Repositories;
using eDoctor.Repositories.MasterData;
using eDoctor.ViewModel;
using Microsoft.Practices.EnterpriseLibrary.ExceptionHandling;
using Model.DoctorApi.GeneratedClassFromXSD.SearchInsurancePersonExamsLimit;
using Newtonsoft.Json;
using Postman;
using Postman.JsonGeneratedClasses;
using Postman.JsonGeneratedClasses.Referrals;
using Postman.JsonGeneratedClasses.Visits;
using Postman.JsonModels;
using Postman.Services;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using OverrideTypes = Model.DoctorApi.GeneratedClassFromXSD.SearchOverrideTypes;

namespace eDoctor.Common.Controls
{
    /// <summary>
    /// Writes a referral of the active visit: a category of examinations, the examinations of it
    /// (checked against the patient's limits per group), the diagnoses, the cause and notes. It is
    /// issued (or issued provisionally) through the service; rules the service reports broken are
    /// justified in the control and the referral is sent again. EDIT changes an issued referral,
    /// COPY starts from one (a repeat, or a referral of a pack).
    /// </summary>
    public partial class ReferralControl : UserControl, IEditReferral
    {
        /// <summary>
        /// EDIT reuses the given referral's barcode, status label and start time and discounts its
        /// examinations from the limits. In any mode a given referral fills the controls when the
        /// control loads.
        /// </summary>
        private readonly PrescriptionManageMode _mode;
        /// <summary>
        /// May be null; the control then starts empty, and EDIT behaves like a new referral (empty
        /// related identifier, all-zeros barcode).
        /// </summary>
        private readonly JSReferral _jsReferralForEditOrCopy;
        /// <summary>
        /// Replaced by SetExamLimits; its items become the ExamLimits wrappers.
        /// </summary>
        private SearchInsurancePersonExamsLimit _limits;
        /// <summary>
        /// When true, a saved referral that passes the status-label check in ReferralSaved is also
        /// sent to print through PrintForRenvirex.
        /// </summary>
        private readonly bool _bRenvirex;
        /// <summary>
        /// Chooses the patient's insurance whose name is sent, is sent as the agency id whenever it
        /// is set, and decides which examination filter windows open.
        /// </summary>
        private string _insuranceId;
        /// <summary>
        /// Loaded can fire more than once for a WPF element, for example when it is added to a
        /// visual tree again; this flag makes the setup run only the first time.
        /// </summary>
        private bool _bInitialized;
        private IList<MDExamCategory> _categories = new List<MDExamCategory>();
        /// <summary>
        /// Null until the service reports broken rules. Set by OverrideReasonsNeeded and cleared by
        /// ReferralSaved. While it is set, CheckData requires every entry to be checkable, checked
        /// and given a reason.
        /// </summary>
        private List<ReferralRuleOverride> _ruleOverrides;
        /// <summary>
        /// The last command Save sent, kept so AskMobileForValidation can send it again with the
        /// patient's mobile.
        /// </summary>
        private AlvarelWS_CMD _lastWsCmd;

        public int PackID { get; private set; }
        public IList<MDICD10> MDICD10s { get; set; }
        public IList<MDExamination> MDExaminations { get; set; }
        /// <summary>
        /// CheckData requires this visit with an "active" status code. Its patient fields take
        /// precedence over PatientInfo in the referral.
        /// </summary>
        public JSVisit ActiveVisit { get; set; }
        public PatientInfo PatientInfo { get; private set; }
        /// <summary>
        /// The same examination may appear several times, once for each unit of the quantity
        /// picked. Each entry counts once in the limits and once in popularity.
        /// </summary>
        public ObservableCollection<MyReferralExamination> Examinations { get; private set; }
        public ObservableCollection<MyICD10> ICD10s { get; private set; }
        public ObservableCollection<PersonExamsLimitWrapper> ExamLimits { get; private set; }

        public event EventHandler<ReferralEventArgs> ReferralCreated;
        public event EventHandler<PatientActionEventArgs> PatientActionRequested;

        public ReferralControl(PrescriptionManageMode mode, JSReferral jsReferral, SearchInsurancePersonExamsLimit limits, bool bRenvirex, int packId)
        {
            InitializeComponent();
            _mode = mode;
            _jsReferralForEditOrCopy = jsReferral;
            _limits = limits;
            _bRenvirex = bRenvirex;
            PackID = packId;
            Examinations = new ObservableCollection<MyReferralExamination>();
            ICD10s = new ObservableCollection<MyICD10>();
            ExamLimits = new ObservableCollection<PersonExamsLimitWrapper>();
            // Making the control its own data context lets bindings resolve against its public
            // collections and properties.
            DataContext = this;
        }

        /// <summary>
        /// The barcode of the referral edited; "" for a new one.
        /// </summary>
        public string GetRelatedIdentifier()
        {
            return _mode == PrescriptionManageMode.EDIT && _jsReferralForEditOrCopy != null ? _jsReferralForEditOrCopy.referralBarcode.value : "";
        }

        public void setPatientInfo(PatientInfo patientInfo, string insuranceId)
        {
            PatientInfo = patientInfo;
            _insuranceId = insuranceId;
            // A null patient still clears PatientInfo, but the patient data panel keeps what it
            // last showed.
            if (patientInfo != null)
                ucPatientData.setPatientInfo(patientInfo, true);
        }

        private void ReferralControl_Loaded(object sender, RoutedEventArgs e)
        {
            if (_bInitialized)
                return;
            _bInitialized = true;
            try
            {
                // The categories come from a fresh data context whose connection is opened
                // explicitly and disposed before the using block ends.
                using (IDataContext context = ServiceLocator.Current.GetInstance<IDataContext>())
                {
                    ((EDoctorContext)context).Connection.Open();
                    _categories = new MDExamCategoryRepository(context).GetActiveSorted();
                    ((EDoctorContext)context).Connection.Dispose();
                }
                cmbCategory.ItemsSource = _categories;
                // Filling must come after ItemsSource is set, so SelectedItem can match a loaded
                // category. The limits come last, so the recount sees the examinations just added.
                if (_jsReferralForEditOrCopy != null)
                    InitializeFromReferral(_jsReferralForEditOrCopy);
                SetExamLimits(_limits);
            }
            catch (Exception ex)
            {
                // Any failure goes to the UI exception policy and a message box. The flag stays
                // true, so the setup is not tried again on a later Loaded.
                ExceptionPolicy.HandleException(ex, "UIPolicy");
                MessageBox.Show("Σφάλμα κατά την αρχικοποίηση του παραπεμπτικού.", "Σφάλμα", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Fills the control from an issued referral: its category, examinations (by id, from the
        /// master data), the diagnoses its examinations give and its cause and notes.
        /// </summary>
        private void InitializeFromReferral(JSReferral jsReferral)
        {
            // IDs are matched as text against categoryExamId; no match leaves nothing selected.
            // Setting SelectedItem raises cmbCategory_SelectionChanged, but Examinations is still
            // empty here, so nothing is cleared.
            cmbCategory.SelectedItem = _categories.FirstOrDefault(c => c.ID.ToString() == jsReferral.categoryExamId.value);
            foreach (Value2 exam in jsReferral.exams.value)
            {
                // Examinations missing from the master data are dropped without notice, but their
                // diagnosis text is still read.
                MDExamination mdExamination = MDExaminations.FirstOrDefault(m => m.ID.ToString() == exam.examinationId.value);
                if (mdExamination != null)
                    Examinations.Add(new MyReferralExamination { MDExamination = mdExamination });
                // Every examination carries the same diagnosis text, so codes repeat. The ID check
                // keeps one entry per diagnosis, and only active diagnoses with a matching code
                // are taken.
                foreach (string code in DiagnosisCodes(exam.examICD10DiagnosisLabelCauseReference == null ? null : exam.examICD10DiagnosisLabelCauseReference.value))
                {
                    MDICD10 icd10 = MDICD10s.FirstOrDefault(m => m.Code == code && new MyICD10 { ModelICD10 = m }.isActive());
                    if (icd10 != null && !ICD10s.Any(i => i.ModelICD10.ID == icd10.ID))
                        ICD10s.Add(new MyICD10 { ModelICD10 = icd10, Icd10CurrentLabel = icd10.Title });
                }
            }
            txtReferralCase.Text = TextOf(jsReferral.referralCase);
            txtReferralNotes.Text = TextOf(jsReferral.referralNotes);
        }

        private static string TextOf(JSField field)
        {
            // Null fields, null values and values starting with "__" all show as an empty box.
            return field == null || field.value == null || field.value.StartsWith("__") ? "" : field.value;
        }

        /// <summary>
        /// The codes of a diagnosis text as the referral writes it: "code - label" entries joined
        /// by "; ".
        /// </summary>
        private static IEnumerable<string> DiagnosisCodes(string diagnoses)
        {
            if (string.IsNullOrEmpty(diagnoses) || diagnoses.StartsWith("__"))
                return new string[0];
            // For "X1 - label one; X2 - label two" the split on "; " gives two entries, and the
            // part before " - " gives "X1" and "X2". An entry without " - " is returned whole,
            // trimmed.
            return diagnoses.Split(new[] { "; " }, StringSplitOptions.RemoveEmptyEntries).Select(d => d.Split(new[] { " - " }, StringSplitOptions.None)[0].Trim());
        }

        #region Examinations and limits

        /// <summary>
        /// Public so the limits can be replaced after loading. Null limits, or limits with no
        /// items, leave ExamLimits empty.
        /// </summary>
        public void SetExamLimits(SearchInsurancePersonExamsLimit limits)
        {
            _limits = limits;
            ExamLimits.Clear();
            if (limits != null && limits.item != null)
            {
                foreach (CollectionItem item in limits.item)
                    ExamLimits.Add(new PersonExamsLimitWrapper(item));
            }
            RecountLimits();
        }

        /// <summary>
        /// Each group's count is what the service counted plus the examinations of the group in
        /// this referral; an edited referral's own examinations, which the service already
        /// counted, are not counted twice.
        /// </summary>
        private void RecountLimits()
        {
            foreach (PersonExamsLimitWrapper limit in ExamLimits)
            {
                int actual;
                // Text that does not parse leaves actual at 0.
                int.TryParse(limit.collectionItem.actual, out actual);
                int counted = Examinations.Count(e => InGroup(e.MDExamination, limit.collectionItem));
                if (_mode == PrescriptionManageMode.EDIT && _jsReferralForEditOrCopy != null)
                {
                    // Example in EDIT: the service counted 3 in a group and the issued referral
                    // had 2 of them. With 3 such examinations now, counted is 3 − 2 = 1, so
                    // RealActual is 4.
                    counted -= _jsReferralForEditOrCopy.exams.value.Count(exam => MDExaminations.Any(m => m.ID.ToString() == exam.examinationId.value && InGroup(m, limit.collectionItem)));
                }
                limit.RealActual = actual + counted;
            }
        }

        private static bool InGroup(MDExamination examination, CollectionItem limit)
        {
            // Group IDs are compared as text. An empty subgroup id matches the whole group;
            // otherwise the examination's subgroup must match too.
            if (examination.ExaminationGroupID.ToString() != limit.examinationGroupId)
                return false;
            return string.IsNullOrEmpty(limit.examinationSubgroupId) || (examination.ExaminationSubgroupID.HasValue && examination.ExaminationSubgroupID.Value.ToString() == limit.examinationSubgroupId);
        }

        private void cmbCategory_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            MDExamCategory category = cmbCategory.SelectedItem as MDExamCategory;
            // Each examination's group ID is compared with the category ID. An empty list passes
            // All, so selecting a category with no examinations clears nothing.
            if (category == null || Examinations.All(exam => exam.MDExamination.ExaminationGroupID == category.ID))
                return;
            // A referral holds examinations of one category.
            Examinations.Clear();
            // The recount brings each group's count back to the service's figure, minus any EDIT
            // discount.
            RecountLimits();
        }

        private void btnAddExaminations_Click(object sender, RoutedEventArgs e)
        {
            SelectExaminations(false);
        }

        private void btnFavoriteExaminations_Click(object sender, RoutedEventArgs e)
        {
            SelectExaminations(true);
        }

        private void SelectExaminations(bool bShowOnlyFavorites)
        {
            try
            {
                MDExamCategory category = cmbCategory.SelectedItem as MDExamCategory;
                if (category == null)
                {
                    MessageBox.Show("Επιλέξτε πρώτα κατηγορία εξετάσεων.", "Προειδοποίηση", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }
                // The current examinations are passed so the window can open with them already
                // picked.
                SelectExaminationsWindow selectWindow = new SelectExaminationsWindow(category, MDExaminations, PatientInfo, Examinations, bShowOnlyFavorites, _categories);
                if (selectWindow.ShowDialog() != true)
                    return;
                // The dialog's result replaces the whole list rather than adding to it. Cancelling
                // keeps the list unchanged.
                Examinations.Clear();
                foreach (CheckingExamination selected in selectWindow.SelectedExaminations)
                {
                    // A quantity of 0 or less still adds one entry; a quantity of 3 adds three
                    // entries.
                    for (int i = 0; i < Math.Max(1, selected.Quantity); i++)
                        Examinations.Add(new MyReferralExamination { MDExamination = selected.examination });
                    // A filter window opens for each picked examination when the application
                    // enables filters and the examination has a filter for the patient's
                    // insurance.
                    if (((App)Application.Current).EnableExaminationFilters && selected.examination.MDExaminationSPCFilter.Any(spc => spc.MDSocialInsuranceID.ToString() == _insuranceId))
                        new ShowExaminationSPCFiltersWindow(selected.examination, _insuranceId) { Owner = Window.GetWindow(this) }.ShowDialog();
                }
                RecountLimits();
            }
            catch (Exception ex)
            {
                ExceptionPolicy.HandleException(ex, "UIPolicy");
                MessageBox.Show("Σφάλμα κατά την επιλογή εξετάσεων.", "Σφάλμα", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void DeleteExamination_Click(object sender, RoutedEventArgs e)
        {
            // The clicked button's DataContext is the row's entry; Remove takes out that exact
            // instance, even when the same examination appears more than once.
            Examinations.Remove((MyReferralExamination)((FrameworkElement)sender).DataContext);
            RecountLimits();
        }

        private void ShowExaminationFilters_Click(object sender, RoutedEventArgs e)
        {
            MDExamination examination = ((MyReferralExamination)((FrameworkElement)sender).DataContext).MDExamination;
            new ShowExaminationSPCFiltersWindow(examination, _insuranceId) { Owner = Window.GetWindow(this) }.ShowDialog();
        }

        #endregion

        #region Diagnoses

        private void btnAddICD10s_Click(object sender, RoutedEventArgs e)
        {
            SelectICD10sWindow selectWindow = new SelectICD10sWindow(MDICD10s, false, PatientInfo, ICD10s, Window.GetWindow(this));
            if (selectWindow.ShowDialog() != true)
                return;
            // The dialog's selection is final: unselected diagnoses are removed and new ones
            // added. Diagnoses kept from before keep their current label rather than being
            // rebuilt.
            foreach (MyICD10 removed in ICD10s.Where(i => !selectWindow.SelectedICD10s.Any(s => s.ID == i.ModelICD10.ID)).ToList())
                ICD10s.Remove(removed);
            foreach (MDICD10 added in selectWindow.SelectedICD10s.Where(s => !ICD10s.Any(i => i.ModelICD10.ID == s.ID)))
                ICD10s.Add(new MyICD10 { ModelICD10 = added, Icd10CurrentLabel = added.Title });
        }

        private void DeleteICD10_Click(object sender, RoutedEventArgs e)
        {
            ICD10s.Remove((MyICD10)((FrameworkElement)sender).DataContext);
        }

        #endregion

        #region Issue

        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            Save(AlvarelWS_OPERATION.WI_setReferral);
        }

        private void btnSaveTemporarily_Click(object sender, RoutedEventArgs e)
        {
            // Follows the same path as btnSave_Click; only the operation sent differs.
            Save(AlvarelWS_OPERATION.WI_setReferral_Temporarily);
        }

        /// <summary>
        /// What keeps the referral from being issued, "" when nothing does.
        /// </summary>
        private string CheckData()
        {
            // The checks run in order and the first failure's message is returned. Save shows it
            // in lblErrorMsg and sends nothing.
            if (ActiveVisit == null || ActiveVisit.visitStatusCode.value != "active")
                return "Δεν υπάρχει ενεργή επίσκεψη.";
            if (cmbCategory.SelectedItem == null)
                return "Επιλέξτε κατηγορία εξετάσεων.";
            if (Examinations.Count == 0)
                return "Προσθέστε τουλάχιστον μία εξέταση.";
            if (ICD10s.Count == 0)
                return "Προσθέστε τουλάχιστον μία διάγνωση.";
            // A diagnosis can become inactive after it was picked or filled from a referral; the
            // first such code is named.
            if (ICD10s.Any(i => !i.isActive()))
                return "Η διάγνωση " + ICD10s.First(i => !i.isActive()).ModelICD10.Code + " δεν ισχύει πλέον.";
            // A group with a non-empty ErrorMessage blocks issuing unless a checked override is
            // flagged ExceedsLimit.
            PersonExamsLimitWrapper exceeded = ExamLimits.FirstOrDefault(l => l.ErrorMessage != "");
            if (exceeded != null && (_ruleOverrides == null || !_ruleOverrides.Any(r => r.ExceedsLimit && r.IsChecked)))
                return exceeded.collectionItem.examinationGroupDescription + ": " + exceeded.ErrorMessage;
            if (_ruleOverrides != null)
            {
                // Once the service has listed overrides, each one must be checkable, checked and
                // have a reason from OverrideReason. An empty list passes both checks.
                if (_ruleOverrides.Any(r => !r.Checkable))
                    return "Υπάρχουν υπερβάσεις που δεν αιτιολογούνται: αφαιρέστε τις εξετάσεις τους.";
                if (_ruleOverrides.Any(r => !r.IsChecked || (OverrideReason(r) == "")))
                    return "Επιλέξτε και αιτιολογήστε όλες τις υπερβάσεις.";
            }
            return "";
        }

        private static string OverrideReason(ReferralRuleOverride ruleOverride)
        {
            // A chosen reason with a description wins over the typed text. Typed text that is only
            // whitespace counts as no reason.
            if (ruleOverride.WSPresOverrideReason != null && !string.IsNullOrEmpty(ruleOverride.WSPresOverrideReason.description))
                return ruleOverride.WSPresOverrideReason.description;
            return ruleOverride.Reason == null ? "" : ruleOverride.Reason.Trim();
        }

        private void Save(AlvarelWS_OPERATION operation)
        {
            try
            {
                // Commits a row still being edited in the overrides grid, so the last check or
                // reason typed is in _ruleOverrides before CheckData reads it.
                gridOverrides.CommitEdit(DataGridEditingUnit.Row, true);
                string error = CheckData();
                lblErrorMsg.Text = error;
                if (error != "")
                    return;
                AlvarelWS_CMD cmd = Utils.NewCommand(operation, this);
                // On the first send _ruleOverrides is null, so no justifications go out; after
                // OverrideReasonsNeeded, the checked ones do.
                cmd.data["Referral"] = GetJSReferralFromControls(_ruleOverrides, null);
                _lastWsCmd = cmd;
                Utils.callWsForSynt(cmd);
            }
            catch (Exception ex)
            {
                ExceptionPolicy.HandleException(ex, "UIPolicy");
                MessageBox.Show("Σφάλμα κατά την καταχώρηση του παραπεμπτικού.", "Σφάλμα", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// The referral as the doctor wrote it: the visit's patient and insurance, the signed-in
        /// doctor, the category and each examination with the diagnoses, and the justifications of
        /// the overridden rules (of an examination, or of the whole referral). An edited referral
        /// keeps its barcode; a new one carries the all-zeros barcode the service replaces.
        /// </summary>
        public JSReferral GetJSReferralFromControls(List<ReferralRuleOverride> overrides, string strPatientMobile)
        {
            // These markers fill any field that has no value: notSet for unknown data, empty for
            // fields the doctor left blank.
            string notSet = JSON_OBJ_SPECIAL_VALUES.NOT_SET.GetEnumDescription();
            string empty = JSON_OBJ_SPECIAL_VALUES.SPECIAL_EMPTY.GetEnumDescription();
            bool edit = _mode == PrescriptionManageMode.EDIT && _jsReferralForEditOrCopy != null;
            JSReferral referral = new JSReferral();
            referral.referralBarcode = Field(edit ? _jsReferralForEditOrCopy.referralBarcode.value : "0000000000000");
            referral.refStatusLabel = Field(edit ? _jsReferralForEditOrCopy.refStatusLabel.value : notSet);
            referral.referralStartDateTime = Field(edit ? _jsReferralForEditOrCopy.referralStartDateTime.value : notSet);
            referral.referralExecDateTime = Field(notSet);
            // Text is trimmed, and blank text becomes the empty marker.
            referral.referralCase = Field(txtReferralCase.Text.Trim() == "" ? empty : txtReferralCase.Text.Trim());
            referral.referralNotes = Field(txtReferralNotes.Text.Trim() == "" ? empty : txtReferralNotes.Text.Trim());
            MDExamCategory category = cmbCategory.SelectedItem as MDExamCategory;
            referral.categoryExamId = Field(category == null ? notSet : category.ID.ToString());

            DoctorInfo doctor = MainViewModel.doctorSessionInfo == null ? null : MainViewModel.doctorSessionInfo.doctor;
            referral.doctorAMKA = Field(doctor == null ? notSet : doctor.amka);
            referral.doctorName = Field(doctor == null ? notSet : doctor.name);
            referral.doctorSurname = Field(doctor == null ? notSet : doctor.surname);

            referral.visitBarcode = Field(ActiveVisit == null ? notSet : ActiveVisit.visitBarcode.value);
            // Each patient field comes from the visit first, then PatientInfo, and is notSet when
            // both are missing.
            referral.patientAMKA = Field(ActiveVisit != null ? ActiveVisit.patientAMKA.value : PatientInfo != null ? PatientInfo.AMKA : notSet);
            referral.patientName = Field(ActiveVisit != null ? ActiveVisit.patientName.value : PatientInfo != null ? PatientInfo.FirstName : notSet);
            referral.patientSurname = Field(ActiveVisit != null ? ActiveVisit.patientSurname.value : PatientInfo != null ? PatientInfo.LastName : notSet);
            SocialInsurance insurance = PatientInfo == null ? null : PatientInfo.SocialInsurances.FirstOrDefault(s => s.ID == _insuranceId);
            // A set _insuranceId wins over the visit's agency id. The name comes from the matching
            // insurance, or from the visit when none matches.
            referral.patientInsuranceAgencyId_History = Field(_insuranceId ?? (ActiveVisit == null ? notSet : ActiveVisit.patientInsuranceAgencyId_History.value));
            referral.patientInsuranceAgencyName_History = Field(insurance != null ? insurance.Name : ActiveVisit == null ? notSet : ActiveVisit.patientInsuranceAgencyName_History.value);
            // Only AskMobileForValidation passes a number, which is sent prefixed with "tel:+";
            // otherwise the field is notSet.
            referral.patientTelephone = Field(strPatientMobile == null ? notSet : "tel:+" + strPatientMobile);

            // Written in the "code - label" form joined by "; " that DiagnosisCodes reads back.
            // The same text goes on every examination.
            string diagnoses = string.Join("; ", ICD10s.Select(i => i.ModelICD10.Code + " - " + i.Icd10CurrentLabel));
            // Only checked overrides are sent.
            List<ReferralRuleOverride> justified = overrides == null ? new List<ReferralRuleOverride>() : overrides.Where(o => o.IsChecked).ToList();
            referral.exams = new JSList<Value2>();
            foreach (MyReferralExamination examination in Examinations)
            {
                Value2 exam = new Value2();
                exam.examinationId = Field(examination.MDExamination.ID.ToString());
                exam.examinationTitle = Field(examination.MDExamination.Description);
                exam.examPerfomerDoctorAMKA = Field(notSet);
                exam.examinationComment = Field(empty);
                exam.examICD10DiagnosisLabelCauseReference = Field(diagnoses == "" ? empty : diagnoses);
                exam.examExceptionsInfo = new JSList<Value3>();
                // Overrides are matched to examinations by examination ID text, and each one
                // becomes "type: reason". An override for an examination not in the list is sent
                // nowhere.
                foreach (ReferralRuleOverride ruleOverride in justified.Where(o => o.ExaminationID == exam.examinationId.value))
                    exam.examExceptionsInfo.value.Add(new Value3 { examExceptionJustification = Field(ruleOverride.OverrideTypeID + ": " + OverrideReason(ruleOverride)) });
                referral.exams.value.Add(exam);
            }
            referral.refExceptionsInfo = new JSList<Value5>();
            // Overrides with no examination ID justify the referral as a whole.
            foreach (ReferralRuleOverride ruleOverride in justified.Where(o => string.IsNullOrEmpty(o.ExaminationID)))
                referral.refExceptionsInfo.value.Add(new Value5 { refExceptionJustification = Field(ruleOverride.OverrideTypeID + ": " + OverrideReason(ruleOverride)) });

            // Special characters are escaped before the referral is returned.
            return JSEntitiesEscaper.GetEscapedCharactersJSReferral(referral);
        }

        private static JSField Field(string value)
        {
            return new JSField { value = value };
        }

        public void ReferralSaved(JSReferral jsReferral)
        {
            if (jsReferral == null)
                return;
            try
            {
                // Any saved referral clears the overrides, so a later Save needs no justifications
                // until the service asks again.
                _ruleOverrides = null;
                // A status label containing this text returns right after raising ReferralCreated
                // with the referral alone, skipping popularity, printing and consent.
                if (jsReferral.refStatusLabel.value.Contains("ΠΡΟΣΩΡΙΝΑ"))
                {
                    if (ReferralCreated != null)
                        ReferralCreated(this, new ReferralEventArgs(jsReferral));
                    return;
                }
                // Popularity and printing run even when nobody listens to ReferralCreated.
                IncreasePopularity();
                if (_bRenvirex)
                    PrintForRenvirex(jsReferral);
                if (ReferralCreated == null)
                    return;
                // Consent is passed as "1" or "0" only when the patient has a recorded choice;
                // otherwise the event gets false and no consent object.
                if (PatientInfo != null && PatientInfo.ConsentForNoPaperRef != null)
                {
                    global::Model.DoctorApi.GeneratedClassFromXSD.GetPatientConsentForNoPaperExpres.GetPatientConsentForNoPaperExpres consent = new global::Model.DoctorApi.GeneratedClassFromXSD.GetPatientConsentForNoPaperExpres.GetPatientConsentForNoPaperExpres();
                    consent.Consent = PatientInfo.ConsentForNoPaperRef.Value ? "1" : "0";
                    ReferralCreated(this, new ReferralEventArgs(jsReferral, PatientInfo.ConsentForNoPaperRef.Value, consent));
                }
                else
                {
                    ReferralCreated(this, new ReferralEventArgs(jsReferral, false, null));
                }
            }
            catch (Exception ex)
            {
                // A failure here goes only to the exception policy; no message box is shown.
                ExceptionPolicy.HandleException(ex, "UIPolicy");
            }
        }

        /// <summary>
        /// Each examination issued counts once more among the doctor's most used ones.
        /// </summary>
        private void IncreasePopularity()
        {
            // All increments share one data context and are saved once. An examination listed
            // three times is incremented three times.
            using (IDataContext context = ServiceLocator.Current.GetInstance<IDataContext>())
            {
                ((EDoctorContext)context).Connection.Open();
                DoctorsExaminationRepository repository = new DoctorsExaminationRepository(context);
                foreach (MyReferralExamination examination in Examinations)
                    repository.IncrementExaminationPopularity(examination.MDExamination.ID);
                context.Save();
                ((EDoctorContext)context).Connection.Dispose();
            }
        }

        /// <summary>
        /// In the prevention programme's automation the issued referral is printed to a file that
        /// RENVIREXManager uploads, not shown.
        /// </summary>
        private void PrintForRenvirex(JSReferral jsReferral)
        {
            // These static fields are set before the print command is sent.
            RENVIREXManager.InsideRENVIREX_FTP_AUTOMATION = true;
            RENVIREXManager.REFERRALBARCODE_AUTOMATION = jsReferral.referralBarcode.value;
            RENVIREXManager.AMKA_FTP_AUTOMATION = jsReferral.patientAMKA.value;
            RENVIREXManager.VISITBARCODE_FTP_AUTOMATION = jsReferral.visitBarcode.value;
            // The year comes from the local clock at the time of printing.
            RENVIREXManager.YEAR_FTP_AUTOMATION = DateTime.Now.Year.ToString();
            AlvarelWS_CMD cmd = Utils.NewCommand(AlvarelWS_OPERATION.PREP_FOR_PRINT, null);
            cmd.data["printType"] = "PrintReferral";
            cmd.data["number"] = jsReferral.referralBarcode.value;
            Utils.callWsForSynt(cmd);
        }

        /// <summary>
        /// The rules the referral breaks are listed for the doctor to justify before sending it
        /// again.
        /// </summary>
        public void OverrideReasonsNeeded(List<ViolationDetail> violationDetails, List<OverrideTypes.PageItem> overrideTypes)
        {
            // The chosen reasons are cleared so the doctor picks each one anew. CheckData then
            // blocks Save until every entry is justified.
            _ruleOverrides = ConvertersFromModelToUIClass.convertToReferralRuleOverrides(violationDetails, overrideTypes);
            foreach (ReferralRuleOverride ruleOverride in _ruleOverrides)
                ruleOverride.WSPresOverrideReason = null;
            gridOverrides.ItemsSource = _ruleOverrides;
            // An empty list hides the panel, but _ruleOverrides stays non-null and the CheckData
            // checks on it pass.
            pnlOverrides.Visibility = _ruleOverrides.Count > 0 ? Visibility.Visible : Visibility.Collapsed;
            lblErrorMsg.Text = "Το παραπεμπτικό παραβιάζει κανόνες: επιλέξτε και αιτιολογήστε τις υπερβάσεις και καταχωρήστε ξανά.";
        }

        public void DisplayErrorMessageForLackOfExaminationReason(string strMessage, string strXMLInfo)
        {
            lblErrorMsg.Text = strMessage;
            // The service's info is matched against examination IDs as text to highlight that row;
            // no match clears the selection.
            gridExaminations.SelectedItem = Examinations.FirstOrDefault(e => e.MDExamination.ID.ToString() == strXMLInfo);
        }

        public void InvalidParticipationException(string strMessage)
        {
            lblErrorMsg.Text = strMessage;
            MessageBox.Show(strMessage, "Προειδοποίηση", MessageBoxButton.OK, MessageBoxImage.Warning);
        }

        /// <summary>
        /// The service asks for the patient's mobile: the referral is sent again carrying it.
        /// </summary>
        public void AskMobileForValidation()
        {
            PatientMobilePromptWindow window = new PatientMobilePromptWindow(null);
            // The referral is sent again only when the dialog is confirmed and Save has sent a
            // command before. The same command is reused with only the referral replaced.
            if (window.ShowDialog() == true && _lastWsCmd != null)
            {
                _lastWsCmd.data["Referral"] = GetJSReferralFromControls(_ruleOverrides, window.PatientMobilePhone);
                Utils.callWsForSynt(_lastWsCmd);
            }
        }

        /// <summary>
        /// The reply of sending the referral to the patient or updating it: the referral it
        /// carries is taken as saved; otherwise the service's message is shown.
        /// </summary>
        public void EReferralOperationHandler(WsResponseToUI_Abstract syncMsg)
        {
            // A "referral" reply holding JSON text is deserialized and handled as saved; any other
            // reply shows only the service's message.
            Dictionary<string, object> replies = (Dictionary<string, object>)syncMsg.wsResponses;
            if (replies.ContainsKey("referral") && replies["referral"] is string)
                ReferralSaved(JsonConvert.DeserializeObject<JSReferral>((string)replies["referral"]));
            else
                MessageBox.Show(syncMsg.getUserMsg(), "Ενημέρωση", MessageBoxButton.OK, MessageBoxImage.Information);
        }

        private void btnHistory_Click(object sender, RoutedEventArgs e)
        {
            // The request is raised only when a handler is attached and a patient is known.
            if (PatientActionRequested != null && PatientInfo != null)
                PatientActionRequested(this, new PatientActionEventArgs(PatientInfo.AMKA, PatientOperation.HISTORY));
        }

        #endregion
    }
}
