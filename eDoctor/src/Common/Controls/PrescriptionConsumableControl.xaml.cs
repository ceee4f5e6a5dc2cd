/*
 * Builds, checks and submits a prescription of consumables. The owner supplies the patient, the
 * active visit and the MDICD10s list from outside, because FillFromJS, the diagnosis window and
 * CheckData read them. On the first Loaded event the master lists are read and, in edit or copy
 * mode, the given prescription is mapped into ICD10s and Lines. Save runs CheckData, builds the
 * service document from the JSON template and sends it, keeping the command. Replies come back
 * through IEditPrescription: override reasons or a mobile number rebuild the document and resend
 * that same command, and a saved prescription raises PrescriptionCreated.
 */
using CommonServiceLocator;
using eDoctor.Entities;
using eDoctor.Forms;
using eDoctor.Model;
using eDoctor.Repositories;
using eDoctor.Repositories.MasterData;
using eDoctor.ViewModel;
using Microsoft.Practices.EnterpriseLibrary.ExceptionHandling;
using Newtonsoft.Json;
using Postman;
using Postman.JsonGeneratedClasses.Prescriptions;
using Postman.JsonGeneratedClasses.Visits;
using Postman.JsonModels;
using Postman.Services;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Xsd = Model.DoctorApi.GeneratedClassFromXSD;

namespace eDoctor.Common.Controls
{
    /// <summary>
    /// A prescription of consumables (a new, edited or repeated one): its diagnoses and, for each
    /// consumable, its kind, the diagnosis it serves and the quantity. It is saved with the service
    /// like a prescription of medicines, marked as holding consumables.
    /// </summary>
    public partial class PrescriptionConsumableControl : UserControl, INotifyPropertyChanged, IEditPrescription, IManageConsumables
    {
        /// <summary>
        /// One consumable of the prescription.
        /// </summary>
        public class ConsumableLine
        {
            /// <summary>
            /// The line's identity: its Barcode blocks duplicates and matches service replies and
            /// rule overrides to the line.
            /// </summary>
            public MDMedicine Consumable { get; set; }
            /// <summary>
            /// Chosen in the grid; CheckData refuses to save a line that has none.
            /// </summary>
            public Xsd.SearchConsumablesTypes.PageItem ConsumableType { get; set; }
            /// <summary>
            /// Must be one of ICD10s; it is set to null when that diagnosis is removed.
            /// </summary>
            public MyICD10 ICD10 { get; set; }
            /// <summary>
            /// Kept as text from the grid; CheckData accepts only a whole number above zero.
            /// </summary>
            public string Quantity { get; set; }
            public string Comments { get; set; }
        }

        /// <summary>
        /// Fixed at construction. NEW ignores any given prescription; EDIT also keeps its barcode,
        /// its start date and the status "completed".
        /// </summary>
        private readonly PrescriptionManageMode _ManageMode;
        /// <summary>
        /// The prescription to edit or copy; it may be null for a new one.
        /// </summary>
        private JSPrescription _jsPrescriptionForEditOrCopy;
        /// <summary>
        /// The last command sent; Resend reuses it with a rebuilt document, so a resend before any
        /// save does nothing.
        /// </summary>
        private AlvarelWS_CMD _lastWsCmd;
        /// <summary>
        /// Loaded is raised again each time the control re-enters the visual tree; this flag stops
        /// the lists from reloading and the lines from being added twice.
        /// </summary>
        private bool _bInitialDataLoaded;

        public JSVisit ActiveVisit { get; set; }
        public IList<MDICD10> MDICD10s { get; set; }
        public PatientInfo PatientInfo { get; private set; }
        public Xsd.SearchUserUnitLimits.SearchUserUnitLimits UserUnitLimits { get; private set; }
        public List<Xsd.SearchConsumablesParticipationPercent.SearchConsumablesParticipationPercent> ParticipationPercents { get; private set; }
        public List<Xsd.SearchConsumablesMaxQuantity.SearchConsumablesMaxQuantity> MaxQuantities { get; private set; }

        public ObservableCollection<MyICD10> ICD10s { get; private set; }
        public ObservableCollection<ConsumableLine> Lines { get; private set; }
        public IList<MDMedicine> MDConsumables { get; private set; }
        public IList<Xsd.SearchConsumablesTypes.PageItem> ConsumableTypes { get; private set; }
        public IList<MDNullParticipationCase> MDNullParticipationCases { get; private set; }
        public DateTime PreStartDate { get; set; }
        public MDNullParticipationCase ZeroParticipationType { get; set; }
        public string PreComments { get; set; }

        public event EventHandler<PrescriptionEventArgs> PrescriptionCreated;
        public event EventHandler<PatientShowEventArgs> SelfDestructRequested;

        /// <summary>
        /// The collections exist before InitializeComponent so the bindings find them, and
        /// DataContext is this control itself, so the XAML binds to its public properties.
        /// </summary>
        public PrescriptionConsumableControl(PrescriptionManageMode manageMode, JSPrescription jsPrescription)
        {
            _ManageMode = manageMode;
            _jsPrescriptionForEditOrCopy = jsPrescription;
            ICD10s = new ObservableCollection<MyICD10>();
            Lines = new ObservableCollection<ConsumableLine>();
            PreStartDate = DateTime.Today;
            InitializeComponent();
            this.DataContext = this;
        }

        public void setPatientInfo(PatientInfo patientInfo, string strSocialInsuranceID)
        {
            // Kept for the diagnosis window and for the tab that asks for the patient's AMKA, and
            // shown in the doctor-and-patient panel.
            PatientInfo = patientInfo;
            ucDoctorAndPatient.setPatient(patientInfo, strSocialInsuranceID, true);
        }

        public void SetDoctorLimits(Xsd.SearchUserUnitLimits.SearchUserUnitLimits limits)
        {
            UserUnitLimits = limits;
        }

        public void SetParticipationPercentsOfConsumables(List<Xsd.SearchConsumablesParticipationPercent.SearchConsumablesParticipationPercent> participationPercents)
        {
            ParticipationPercents = participationPercents;
        }

        public void SetMaxQuantitiesOfConsumables(List<Xsd.SearchConsumablesMaxQuantity.SearchConsumablesMaxQuantity> maxQuantities)
        {
            MaxQuantities = maxQuantities;
        }

        /// <summary>
        /// The lists are loaded once; an edited or repeated prescription is filled in then. A
        /// consumable of it that is no longer in the master data stops a repeat, and the screen asks
        /// to be closed.
        /// </summary>
        private void OnPageLoaded(object sender, RoutedEventArgs e)
        {
            if (_bInitialDataLoaded)
                return;
            try
            {
                IDataContext context = ServiceLocator.Current.GetInstance<IDataContext>();
                // Only items flagged as consumables and not withdrawn are offered, sorted by
                // commercial name.
                MDConsumables = new MDMedicineRepository(context).All().Where(m => m.IsConsumable && !m.Withdrawn).OrderBy(m => m.CommercialName).ToList();
                MDNullParticipationCases = new MDNullParticipationCaseRepository(context).getActiveForConsumable();
                // The kinds of consumable come from the service, not from the local database.
                ConsumableTypes = AlvarelWS.getConsumablesTypes();
                // The flag is set before filling in, so a copy that fails is not tried again on
                // the next Loaded.
                _bInitialDataLoaded = true;

                // Any mode other than NEW fills the controls from the given prescription.
                if (_jsPrescriptionForEditOrCopy != null && _ManageMode != PrescriptionManageMode.NEW)
                {
                    FillFromJS(_jsPrescriptionForEditOrCopy);
                }
                // A null property name tells listeners that every property changed, so all
                // bindings refresh at once.
                RaisePropertyChanged(null);
            }
            catch (CopyPrescriptionException ex)
            {
                // A missing consumable stops the copy: after the warning the owner is asked to
                // remove this screen, with the patient's AMKA so it can return to that patient.
                MessageBox.Show(ex.Message, "Προειδοποίηση", MessageBoxButton.OK, MessageBoxImage.Warning);
                if (SelfDestructRequested != null)
                    SelfDestructRequested(this, new PatientShowEventArgs(_jsPrescriptionForEditOrCopy.patientAMKA.value));
            }
            catch (Exception ex)
            {
                ExceptionPolicy.HandleException(ex, "UIPolicy");
                MessageBox.Show("Συνέβη κάποιο σφάλμα.", "Σφάλμα", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Returns null for a missing or empty field and for any of the template's special
        /// placeholder values, matched by enum description, so callers can use ?? and TryParse on
        /// real data only.
        /// </summary>
        private static string JsValue(Postman.JsonGeneratedClasses.JSField field)
        {
            if (field == null || string.IsNullOrEmpty(field.value))
                return null;
            return Enum.GetValues(typeof(JSON_OBJ_SPECIAL_VALUES)).Cast<JSON_OBJ_SPECIAL_VALUES>().Any(m => m.GetEnumDescription() == field.value) ? null : field.value;
        }

        private void FillFromJS(JSPrescription js)
        {
            DateTime startDate;
            // Only an edit keeps the old start date; a copy, or a date not in yyyyMMdd form,
            // leaves the constructor's default of today.
            if (_ManageMode == PrescriptionManageMode.EDIT && DateTime.TryParseExact(JsValue(js.prescStartDate), "yyyyMMdd", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out startDate))
                PreStartDate = startDate;
            long id;
            // The id counts only if it matches a loaded null-participation case; otherwise
            // ZeroParticipationType stays null.
            if (long.TryParse(JsValue(js.preZeroPartisipationId), out id))
                ZeroParticipationType = MDNullParticipationCases.FirstOrDefault(c => c.ID == id);
            // References are linked by "#" plus itemID: an item "prescription_notes" matches the
            // id "#prescription_notes", the form that GetJSPrescriptionFromControls writes.
            Value2 notes = js.prescriptionReferences.value.FirstOrDefault(r => "#" + r.itemID.value == js.preNoteReferenceID.value);
            PreComments = notes == null ? null : JsValue(notes.itemValue);

            foreach (Value3 icd in js.icd10s.value)
            {
                // A code that is still valid (no end date, or one not before today) is preferred,
                // else any entry with that code; a code missing from MDICD10s is dropped. The
                // handwritten label wins over the master title.
                MDICD10 mdICD10 = MDICD10s.FirstOrDefault(i => i.Code == JsValue(icd.preIcd10Code) && (i.EndDate == null || i.EndDate >= DateTime.Today))
                                  ?? MDICD10s.FirstOrDefault(i => i.Code == JsValue(icd.preIcd10Code));
                if (mdICD10 != null)
                    ICD10s.Add(new MyICD10 { ModelICD10 = mdICD10, Icd10CurrentLabel = JsValue(icd.preIcd10HandWrittenDiagnosis) ?? mdICD10.Title });
            }
            foreach (Value4 med in js.meds.value)
            {
                // Consumables are matched by barcode among those not withdrawn.
                MDMedicine consumable = MDConsumables.FirstOrDefault(m => m.Barcode == med.barcodeOfMedLine.value);
                if (consumable == null)
                    throw new CopyPrescriptionException("Το αναλώσιμο \"" + med.medName.value + "\" δεν υπάρχει πλέον στα δεδομένα της Η/Σ.");
                Value2 lineNotes = js.prescriptionReferences.value.FirstOrDefault(r => "#" + r.itemID.value == med.medCommentsReferenceItemID.value);
                Lines.Add(new ConsumableLine
                {
                    Consumable = consumable,
                    ConsumableType = ConsumableTypes.FirstOrDefault(t => t.code == JsValue(med.medConsumableTypeID)),
                    ICD10 = ICD10s.FirstOrDefault(i => i.ModelICD10.Code == JsValue(med.medConsumableDiseaseID)),
                    Quantity = JsValue(med.medQuantity),
                    Comments = lineNotes == null ? null : JsValue(lineNotes.itemValue)
                });
            }
        }

        private void btnSelectICD10s_Click(object sender, RoutedEventArgs e)
        {
            // The window starts from the current diagnoses; on cancel nothing changes.
            SelectICD10sWindow window = new SelectICD10sWindow(MDICD10s, false, PatientInfo, ICD10s, Window.GetWindow(this));
            if (window.ShowDialog() != true)
                return;
            // ToList takes a copy first, so ICD10s can be changed inside the loop; lines tied to a
            // removed diagnosis lose it.
            foreach (MyICD10 removed in ICD10s.Where(i => !window.SelectedICD10s.Any(m => m.ID == i.ModelICD10.ID)).ToList())
            {
                ICD10s.Remove(removed);
                foreach (ConsumableLine line in Lines.Where(l => l.ICD10 == removed))
                    line.ICD10 = null;
            }
            // Only newly chosen diagnoses are added, so kept ones keep their handwritten labels.
            foreach (MDICD10 added in window.SelectedICD10s.Where(m => !ICD10s.Any(i => i.ModelICD10.ID == m.ID)))
                ICD10s.Add(new MyICD10 { ModelICD10 = added, Icd10CurrentLabel = added.Title });
            // ConsumableLine raises no change notifications, so the grid is refreshed by hand to
            // show the cleared diagnoses.
            gridConsumables.Items.Refresh();
        }

        private void btnAddConsumable_Click(object sender, RoutedEventArgs e)
        {
            MDMedicine consumable = cmbConsumables.SelectedItem as MDMedicine;
            // Nothing is added without a selection, or when the same barcode is already on the
            // prescription.
            if (consumable == null || Lines.Any(l => l.Consumable.Barcode == consumable.Barcode))
                return;
            // A new line starts at quantity 1 and takes the diagnosis only when there is exactly
            // one; otherwise the doctor picks it.
            Lines.Add(new ConsumableLine { Consumable = consumable, Quantity = "1", ICD10 = ICD10s.Count == 1 ? ICD10s[0] : null });
        }

        private void btnDeleteConsumable_Click(object sender, RoutedEventArgs e)
        {
            // The delete button's DataContext is its row's line.
            Lines.Remove((ConsumableLine)((FrameworkElement)sender).DataContext);
        }

        /// <summary>
        /// One to ten diagnoses, at least one consumable, and for each consumable its kind, its
        /// diagnosis (one of the prescription's) and a whole quantity.
        /// </summary>
        private bool CheckData()
        {
            // The rules are checked in order, and only the first one that fails is shown.
            string message = null;
            int quantity;
            if (ActiveVisit == null)
                message = "Δεν υπάρχει ενεργή επίσκεψη";
            else if (ICD10s.Count == 0 || ICD10s.Count > 10)
                message = "Η συνταγή πρέπει να έχει από 1 έως 10 διαγνώσεις";
            else if (Lines.Count == 0)
                message = "Η συνταγή πρέπει να έχει τουλάχιστον ένα αναλώσιμο";
            else if (Lines.Any(l => l.ConsumableType == null))
                message = "Πρέπει να επιλέξετε το είδος κάθε αναλωσίμου";
            else if (Lines.Any(l => l.ICD10 == null || !ICD10s.Contains(l.ICD10)))
                message = "Κάθε αναλώσιμο πρέπει να συσχετιστεί με μία διάγνωση της συνταγής";
            else if (Lines.Any(l => !int.TryParse(l.Quantity, out quantity) || quantity <= 0))
                message = "Πρέπει να συμπληρώσετε την ποσότητα κάθε αναλωσίμου";

            if (message != null)
            {
                MessageBox.Show(message, "Προειδοποίηση", MessageBoxButton.OK, MessageBoxImage.Warning);
                return false;
            }
            return true;
        }

        /// <summary>
        /// The service's document of the prescription, from the template, in the same way as a
        /// prescription of medicines; each line carries the kind of consumable and the diagnosis
        /// it serves.
        /// </summary>
        private JSPrescription GetJSPrescriptionFromControls(List<PrescriptionRuleOverride> overrides, string strPatientMobile)
        {
            // The template's marker for an empty value, used here for the repetition period of a
            // prescription that does not repeat.
            string empty = JSON_OBJ_SPECIAL_VALUES.SPECIAL_EMPTY.GetEnumDescription();
            // A fresh copy of the template is read on every build and reset, so nothing from an
            // earlier build carries over.
            JSPrescription js = JsonConvert.DeserializeObject<JSPrescription>(XMLandJsonUtils.LoadJsonDocument(Service.preJsonModel_FilePathName).ToString());
            js.ResetFields();

            DoctorInfo doctorInfo = ConvertersFromModelToUIClass.getDoctor();
            js.doctorId.value = doctorInfo.doctorID;
            js.doctorAMKA.value = doctorInfo.amka;
            js.doctorSpecialityDescription.value = doctorInfo.speciality;
            js.doctorSpecialityId.value = doctorInfo.specialityId;
            js.doctorETAA.value = doctorInfo.etaa;
            js.prescribingUnitId.value = doctorInfo.currentPrescribingUnit.id;

            // The prescription is marked as holding consumables, with type 1 and repetition 1.
            js.preHasConsumables.value = "1";
            js.prescType.value = "1";
            js.repetitionId.value = "1";
            js.ifRepetitive_repetitionPeriod.value = empty;
            js.prescStartDate.value = String.Format("{0:yyyyMMdd}", PreStartDate);
            js.preStartDate.value = String.Format("{0:yyyyMMdd}", PreStartDate);
            // A new prescription gets an all-zero id and barcode; an edit carries its existing
            // barcode with the status "completed".
            js.internalWsPreId.value = "0000000";
            js.preBarcode.value = _ManageMode == PrescriptionManageMode.EDIT ? _jsPrescriptionForEditOrCopy.preBarcode.value : "0000000000000";
            js.preStatusCode.value = _ManageMode == PrescriptionManageMode.EDIT ? "completed" : "new";
            js.preIsCopiedFromOtherDoctor.value = "0";
            if (ZeroParticipationType != null)
                js.preZeroPartisipationId.value = ZeroParticipationType.ID.ToString();

            // The template's first entry serves as the prototype: it is kept, the list is emptied,
            // and one deep clone is added per item, so the template must hold at least one entry
            // in each such list.
            Value3 icd10Prototype = js.icd10s.value[0];
            js.icd10s.value.Clear();
            foreach (MyICD10 icd10 in ICD10s)
            {
                Value3 clone = Value3.DeepClone<Value3>(icd10Prototype);
                clone.preIcd10Code.value = icd10.ModelICD10.Code;
                clone.preIcd10HandWrittenDiagnosis.value = icd10.Icd10CurrentLabel;
                clone.preIcd10Label.value = icd10.ModelICD10.Title;
                js.icd10s.value.Add(clone);
            }

            js.preNoteReferenceID.value = "#prescription_notes";
            // The same prototype step applies to meds and references; clearing
            // prescriptionReferences before the loop also drops the template's own references.
            Value4 medPrototype = js.meds.value[0];
            js.meds.value.Clear();
            Value2 referencePrototype = js.prescriptionReferences.value[0];
            js.prescriptionReferences.value.Clear();

            // References are numbered from 1: the second line gets "med_barcode_2" with its med
            // pointing at "#med_barcode_2", and "med_notes_2" only when it has comments.
            int counter = 0;
            foreach (ConsumableLine line in Lines)
            {
                counter++;
                Value2 barcodeReference = Value2.DeepClone<Value2>(referencePrototype);
                barcodeReference.itemID.value = "med_barcode_" + counter;
                barcodeReference.itemValue.value = line.Consumable.Barcode;
                js.prescriptionReferences.value.Add(barcodeReference);

                Value4 med = Value4.DeepClone<Value4>(medPrototype);
                med.medBarcodeReferenceItemID.value = "#med_barcode_" + counter;
                if (!string.IsNullOrEmpty(line.Comments))
                {
                    Value2 notesReference = Value2.DeepClone<Value2>(referencePrototype);
                    notesReference.itemID.value = "med_notes_" + counter;
                    notesReference.itemValue.value = line.Comments;
                    js.prescriptionReferences.value.Add(notesReference);
                    med.medCommentsReferenceItemID.value = "#med_notes_" + counter;
                }
                // The displayed name joins commercial name, form code, content and package form
                // with single spaces.
                string name = line.Consumable.CommercialName + " " + line.Consumable.FormCode + " " + line.Consumable.Content + " " + line.Consumable.PackageForm;
                med.medCodeId.value = line.Consumable.Eofcode;
                med.barcodeOfMedLine.value = line.Consumable.Barcode;
                med.medName.value = name;
                med.epsosContainerPackagedMedicineName.value = name;
                med.epsosContainerPackagedMedicineForm.value = line.Consumable.PackageForm;
                med.medQuantity.value = line.Quantity;
                // The residual quantity starts equal to the prescribed quantity.
                med.medResidualQuantity.value = line.Quantity;
                med.medConsumableTypeID.value = line.ConsumableType.code;
                med.medConsumableDiseaseID.value = line.ICD10.ModelICD10.Code;
                med.epsosPrimeActiveSubstances.value.Clear();

                // Each line is related to exactly one diagnosis, the one chosen for it in the
                // grid.
                Value7 icd10Relation = med.medIcd10s.value[0];
                med.medIcd10s.value.Clear();
                Value7 relation = Value7.DeepClone<Value7>(icd10Relation);
                relation.medIcd10Code.value = line.ICD10.ModelICD10.Code;
                relation.medIcd10Label.value = line.ICD10.Icd10CurrentLabel;
                med.medIcd10s.value.Add(relation);

                Value8 exceptionPrototype = med.medsExceptionsInfo.value[0];
                med.medsExceptionsInfo.value.Clear();
                if (overrides != null)
                {
                    // Overrides are matched to the line by barcode, which OverrideReasonsNeeded
                    // writes into LineNumber; the first save passes null, so no exceptions are
                    // sent.
                    foreach (PrescriptionRuleOverride ruleOverride in overrides.Where(o => o.LineNumber == line.Consumable.Barcode))
                        med.medsExceptionsInfo.value.Add(PrescriptionControl.NewMedException(exceptionPrototype, ruleOverride));
                }
                js.meds.value.Add(med);
            }

            // The patient, insurance and visit data are copied from the active visit, which
            // CheckData requires before a save.
            js.patientInsuranceAgencyId_History.value = ActiveVisit.patientInsuranceAgencyId_History.value;
            js.patientInsuranceAgencyName_History.value = ActiveVisit.patientInsuranceAgencyName_History.value;
            js.patientInsuranceType_History.value = ActiveVisit.patientInsuranceType_History.value;
            js.patientAMKA.value = ActiveVisit.patientAMKA.value;
            js.visitBarcode.value = ActiveVisit.visitBarcode.value;
            js.visitStartDateTime.value = ActiveVisit.visitStartDateTime.value;
            js.patientAMA_History.value = ActiveVisit.patientAMA_History.value;
            js.visitEndDateTime.value = ActiveVisit.visitEndDateTime.value;
            // Set only on the resend after the service asked for the patient's mobile, written as
            // "tel:+" followed by the number.
            if (strPatientMobile != null)
                js.patientTelephone.value = "tel:+" + strPatientMobile;
            if (!string.IsNullOrEmpty(PreComments))
            {
                // The prescription note gets id "prescription_notes", which the
                // "#prescription_notes" set in preNoteReferenceID points to.
                Value2 notes = Value2.DeepClone<Value2>(referencePrototype);
                notes.itemID.value = "prescription_notes";
                notes.itemValue.value = PreComments;
                js.prescriptionReferences.value.Add(notes);
            }
            return JSEntitiesEscaper.GetEscapedCharactersJSPrescription(js);
        }

        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (!CheckData())
                    return;
                AlvarelWS_CMD wsCmd_ = Utils.NewCommand(AlvarelWS_OPERATION.WI_setPrescription, this);
                wsCmd_.data["Prescription"] = GetJSPrescriptionFromControls(null, null);
                // The command is kept so that the service's later requests can resend it through
                // Resend.
                _lastWsCmd = wsCmd_;
                Utils.callWsForSynt(wsCmd_, null, false, true);
            }
            catch (Exception ex)
            {
                ExceptionPolicy.HandleException(ex, "UIPolicy");
                MessageBox.Show("Συνέβη κάποιο σφάλμα κατά την καταχώρηση της συνταγής.", "Σφάλμα", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Sends the last save again with a rebuilt document (override reasons or the patient's
        /// mobile added).
        /// </summary>
        private void Resend(List<PrescriptionRuleOverride> overrides, string strPatientMobile)
        {
            // Nothing has been sent yet, so there is nothing to resend.
            if (_lastWsCmd == null)
                return;
            // Only the document is rebuilt; the command object itself is sent again.
            _lastWsCmd.data["Prescription"] = GetJSPrescriptionFromControls(overrides, strPatientMobile);
            Utils.callWsForSynt(_lastWsCmd, null, false, true);
        }

        #region IEditPrescription

        public void PrescriptionSaved(JSPrescription jsPrescription)
        {
            if (jsPrescription != null && PrescriptionCreated != null)
                PrescriptionCreated(this, new PrescriptionEventArgs(jsPrescription));
        }

        public void OverrideReasonsNeeded(List<ViolationDetail> violationDetails, List<Xsd.SearchOverrideTypes.PageItem> overrideTypes)
        {
            // Each override's line is found by barcode, and its consumable's name is added so the
            // window can show which line it concerns.
            List<PrescriptionRuleOverride> ruleOverrides = ConvertersFromModelToUIClass.convertToPrescriptionRuleOverrides(violationDetails, overrideTypes);
            foreach (PrescriptionRuleOverride ruleOverride in ruleOverrides)
            {
                ConsumableLine line = Lines.FirstOrDefault(l => l.Consumable.Barcode == ruleOverride.LineNumber);
                if (line != null)
                    ruleOverride.MedicineCommercialName = line.Consumable.CommercialName + " " + line.Consumable.PackageForm;
            }
            PrescriptionRuleOverridesWindow window = new PrescriptionRuleOverridesWindow(ruleOverrides);
            // On cancel the prescription is not sent again.
            if (window.ShowDialog() == true)
                Resend(window.RuleOverrides, null);
        }

        public void AskMobileForValidation()
        {
            PatientMobilePromptWindow window = new PatientMobilePromptWindow(null);
            if (window.ShowDialog() == true)
                Resend(null, window.PatientMobilePhone);
        }

        public void DisplayErrorMessageForMedWithBarcode(string strMessage, string strBarcode)
        {
            // The line is looked up by barcode so the message can name the consumable; for an
            // unknown barcode the message is shown alone.
            ConsumableLine line = Lines.FirstOrDefault(l => l.Consumable.Barcode == strBarcode);
            MessageBox.Show(Application.Current.MainWindow, strMessage + (line == null ? "" : "\n--> \"" + line.Consumable.CommercialName + "\""), "Ενημέρωση", MessageBoxButton.OK, MessageBoxImage.Asterisk);
        }

        public void WarnUserForSPCFilters(string strMessage)
        {
            MessageBox.Show(Application.Current.MainWindow, strMessage, "Προειδοποίηση", MessageBoxButton.OK, MessageBoxImage.Asterisk);
        }

        public void InvalidParticipationException(string strMessage)
        {
            MessageBox.Show(Application.Current.MainWindow, strMessage, "Προειδοποίηση", MessageBoxButton.OK, MessageBoxImage.Warning);
        }

        public void InvalidTwoMonthPrescription()
        {
            MessageBox.Show("Η συνταγή δεν έγινε δεκτή ως δίμηνη.", "Προειδοποίηση", MessageBoxButton.OK, MessageBoxImage.Warning);
        }

        public void UnsupportedRepeatTypePrescription()
        {
            MessageBox.Show("Η επαναληψιμότητα δεν επιτρέπεται για αυτή τη συνταγή.", "Προειδοποίηση", MessageBoxButton.OK, MessageBoxImage.Warning);
        }

        // Consumables follow no treatment protocol step: the service's demands about steps are
        // shown as they are.
        public void VisitReadyForPreCopy(JSPrescription jsPrescription)
        {
        }

        /// <summary>
        /// Only the warning is shown; the protocol maps and the prescription passed in are not
        /// used.
        /// </summary>
        public void ProtocolNeedsFix(string strWarningMessage, Dictionary<Xsd.GetUsedTreatmentProtocolsAndDiagnosisByDoctor.CollectionItem, Xsd.GetUsedStepsOfTreatmentProtocolsByPatient.CollectionItem> protocolsNeedingFix,
                                     Dictionary<string, Xsd.GetUsedTreatmentProtocolsAndDiagnosisByDoctor.CollectionItem> barcodesOfMedsWithProtocolsForFix, JSPrescription jsPrescription)
        {
            MessageBox.Show(Application.Current.MainWindow, strWarningMessage, "Προειδοποίηση", MessageBoxButton.OK, MessageBoxImage.Warning);
        }

        public void EPrescriptionOperationHandler(WsResponseToUI syncMsg)
        {
            object prescription;
            // A reply holding no JSPrescription under "Prescription" is ignored.
            if (syncMsg.wsResponses.TryGetValue("Prescription", out prescription) && prescription is JSPrescription)
                PrescriptionSaved((JSPrescription)prescription);
        }

        #endregion

        public event PropertyChangedEventHandler PropertyChanged;
        private void RaisePropertyChanged(string p)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(p));
        }
    }
}
