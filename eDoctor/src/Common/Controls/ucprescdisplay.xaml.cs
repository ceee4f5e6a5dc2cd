/*
 * Fills a read-only WPF view of one prescription and exposes the lists and flags its XAML binds
 * to. setPrescription copies doctor, patient, insurance and header values from a JSPrescription
 * into named text elements. It then builds the ICD10s rows from the coded diagnoses plus an
 * optional free-text diagnosis. It builds one DisplayMed row per entry in meds, taking either the
 * medicine branch or the consumables branch depending on preHasConsumables. Last, it switches grid
 * columns on or off to match that branch. The control is its own DataContext, so bindings resolve
 * against the properties here, and each property setter raises PropertyChanged.
 */
using Postman.JsonGeneratedClasses.Prescriptions;
using Postman.Utils;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace eDoctor.Common.Controls
{
    /// <summary>
    /// One display row for the medicine grid, with every value already formatted as text. Fields
    /// whose source held the ignored-object marker are set to an empty string. Which fields get
    /// filled depends on the branch taken in setPrescription.
    /// </summary>
    public class DisplayMed
    {
        public string GenericSuggested { get; set; }
        public string TreatmentProtocol { get; set; }
        public string Barcode { get; set; }
        public string ActiveSubstances { get; set; }
        public string Description { get; set; }
        public string DoseQuantityUnit { get; set; }
        public string DoseQuantity { get; set; }
        public string Frequency { get; set; }
        public string RateQuantity { get; set; }
        public string Quantity { get; set; }
        public string ResidualQuantity { get; set; }
        public string ParticipationPercent { get; set; }
        public string Participation { get; set; }
        public string InsurancePersonDiff { get; set; }
        /// <summary>
        /// Comma-separated ICD10 codes linked to this row, for example codes A and B give "A, B".
        /// It stays null when the row has no codes.
        /// </summary>
        public string ICD10RelationsDescription { get; set; }
        //
        // added for consumables logic
        //
        public string ConsumableDisease { get; set; }
        /// <summary>
        /// Set only in the consumables branch; in the medicine branch both consumable fields stay
        /// null.
        /// </summary>
        public string ConsumableGroup { get; set; }
    }

    /// <summary>
    /// One row in the diagnosis list; the row made from the free-text diagnosis has an empty
    /// preIcd10Code.
    /// </summary>
    public class DisplayICD10
    {
        public string preIcd10Code { get; set; }
        public string preIcd10Label { get; set; }
    }

    /// <summary>
    /// Interaction logic for UCPrescDisplay.xaml
    /// </summary>
    public partial class UCPrescDisplay : UserControl, INotifyPropertyChanged
    {
        private JSPrescription _jsprescription;
        /// <summary>
        /// Created non-null so setPrescription can Add to them straight away; adding items raises
        /// no PropertyChanged, only replacing the list does.
        /// </summary>
        private List<DisplayMed> _Meds = new List<DisplayMed>();
        private List<DisplayICD10> _ICD10s = new List<DisplayICD10>();
        private bool _IsDifferentDoctor;

        /// <summary>
        /// Each setter raises PropertyChanged with the property's own name so bound XAML elements
        /// re-read the value.
        /// </summary>
        public JSPrescription jsprescription { get => _jsprescription; set { _jsprescription = value; RaisePropertyChanged("jsprescription"); } }
        public List<DisplayMed> Meds { get => _Meds; set { _Meds = value; RaisePropertyChanged("Meds"); } }
        public List<DisplayICD10> ICD10s { get => _ICD10s; set { _ICD10s = value; RaisePropertyChanged("ICD10s"); } }

        public UCPrescDisplay()
        {
            InitializeComponent();
            // Pointing DataContext at the control itself lets XAML bindings to Meds, ICD10s and
            // IsDifferentDoctor resolve without a separate view model.
            this.DataContext = this;
        }
        /// <summary>
        /// True when the prescription's doctor AMKA differs from the AMKA of the doctor in the
        /// current session.
        /// </summary>
        public bool IsDifferentDoctor { get => _IsDifferentDoctor; set { _IsDifferentDoctor = value; RaisePropertyChanged("IsDifferentDoctor"); } }
        /// <summary>
        /// Every value wrapper read below must be non-null. Rows are appended to the existing Meds
        /// and ICD10s lists, and column visibility is decided after the rows are built.
        /// </summary>
        public void setPrescription(JSPrescription jsPrescription)
        {
            jsprescription = jsPrescription;
            // Only ever sets the flag to true; a matching AMKA leaves the current value as it is.
            if (!jsprescription.doctorAMKA.value.Equals(eDoctor.ViewModel.MainViewModel.doctorSessionInfo.doctor.amka))
                IsDifferentDoctor = true;

            doctorFullName.Text = jsprescription.doctorName.value + " " + jsprescription.doctorSurname.value;
            doctorAMKA.Text = jsprescription.doctorAMKA.value;
            doctorAMETAA.Text = jsprescription.doctorETAA.value;

            // The first name is blanked when it equals the ignored-object marker, but the surname
            // and the spaces are always appended. For example, a marker name and surname "X" give
            // " X ".
            patientFullName.Text = ((jsprescription.patientName.value == Utilities.Utils.GetEnumDescription(Postman.JsonModels.JSON_OBJ_SPECIAL_VALUES.IGNORED_OBJECT)) ? "" : jsprescription.patientName.value) + " " + jsprescription.patientSurname.value + " "; ;
            patientBirthDate.Text = HL7ValueConverters.getDisplayDate(jsprescription.patientBirthΥΥYYΜΜDD.value);
            // Any sex code containing "F" shows the female label; every other code, empty
            // included, shows the male label.
            patientSex.Text = jsprescription.patientSexCode.value.Contains("F") ? "ΘΗΛΥ" : "ΑΡΡΕΝ";
            patientTelephone.Text = HL7ValueConverters.getDisplayTelephone(jsprescription.patientEmailAndTelephone.value);
            patientAddress.Text = jsprescription.patientStreetAddressLine.value;
            patientCity.Text = jsprescription.patientCity.value;
            patientPostalCode.Text = jsprescription.patientPostalCode.value;

            // An ID of exactly 20 characters is labelled "EKAA"; any other length is labelled
            // "AMKA".
            patientAMKALabel.Content = (jsprescription.patientAMKA.value.Length==20) ? "EKAA" : "AMKA";
            patientAMKA.Text = jsprescription.patientAMKA.value;
            InsuranceAgency.Text = jsprescription.patientInsuranceAgencyName_History.value;
            InsuranceDirection.Text = jsprescription.patientInsuranceType_History.value;

            preBarcode.Text = jsprescription.preBarcode.value;
            preStatus.Text = jsprescription.preStatusLabel.value;
            preType.Text = HL7ValueConverters.getDisplayPrescType(jsprescription.prescType.value);
            preStartDate.Text = HL7ValueConverters.getDisplayDate(jsprescription.prescStartDate.value);
            preDeadlineDate.Text = HL7ValueConverters.getDisplayDate(jsprescription.prescDeadLineDate.value);
            // Status IDs "5" and "6" reveal the execution-date panel. That date is read from
            // preDeadLineDate, not from the prescDeadLineDate used above.
            if(jsprescription.preStatusId.value == "5" || jsprescription.preStatusId.value == "6")
            {
                pnlExecutionDate.Visibility = Visibility.Visible;
                preExecutionDate.Text = HL7ValueConverters.getDisplayDate(jsprescription.preDeadLineDate.value);
            }
            else
            {
                pnlExecutionDate.Visibility = Visibility.Collapsed;
                preExecutionDate.Text = " - ";
            }
            preRepeatType.Text = HL7ValueConverters.getDisplayRepetitionType(jsprescription.repetitionId.value);
            preTreatment.Text = HL7ValueConverters.getDisplayTreatmentDurationType(jsprescription.isMonthlyPresc.value, jsprescription.isTwoMonthPresc.value);
            // Only "1" shows yes; any other value shows no.
            if(jsprescription.preIsCopiedFromOtherDoctor.value == "1")
                preGnomateusi.Text = "ΝΑΙ"; else preGnomateusi.Text = "ΟΧΙ";

            // One row per coded diagnosis, with its label taken from the handwritten diagnosis
            // text.
            foreach(Value3 val in jsprescription.icd10s.value)
            {
                DisplayICD10 newDisplayICD10 = new DisplayICD10();
                newDisplayICD10.preIcd10Code = val.preIcd10Code.value;
                newDisplayICD10.preIcd10Label = val.preIcd10HandWrittenDiagnosis.value;
                ICD10s.Add(newDisplayICD10);
            }
            // A free-text diagnosis is appended after the coded ones as a code-less row, unless it
            // equals the ignored-object marker.
            if(jsprescription.preFreeTextDiagnosis.value != Utilities.Utils.GetEnumDescription(Postman.JsonModels.JSON_OBJ_SPECIAL_VALUES.IGNORED_OBJECT))
            {
                DisplayICD10 newDisplayICD10 = new DisplayICD10();
                newDisplayICD10.preIcd10Code = "";
                newDisplayICD10.preIcd10Label = jsprescription.preFreeTextDiagnosis.value;
                ICD10s.Add(newDisplayICD10);
            }

            // Commercial-name prescriptions show the barcode and description columns and hide the
            // generic-suggested one. The consumables block further down can override these
            // choices.
            if (jsprescription.prescWithComName.value.Equals("1"))
            {
                this.colBarcode.IsVisible = true; this.colDescription.IsVisible = true; this.colGenSuggested.IsVisible = false;
            }
            // Only the grid's heading changes here; the columns are switched after the rows are
            // built.
            if (jsprescription.preHasConsumables.value == "1")
            {
                this.lblMeds.Content = "ΑΝΑΛΩΣΙΜΑ";
            }
            // Rows keep the order of meds. A preHasConsumables value other than "0" or "1" still
            // adds a row, with all its fields null.
            foreach (Value4 val in jsprescription.meds.value)
            {
                DisplayMed displayMed = new DisplayMed();
                if (jsprescription.preHasConsumables.value == "0")
                {
                    displayMed.GenericSuggested = HL7ValueConverters.getDisplayGenericSuggested(val.medHasProposalGeneric.value);
                    displayMed.TreatmentProtocol = HL7ValueConverters.getDisplayTreatmentProtocol(val.medTreatmentProtocolLabel.value);
                    // A reference matches when its itemID contains "barcode" and its itemValue
                    // contains this medicine's code. Later matches overwrite earlier ones, so the
                    // last match wins, and Barcode stays null when nothing matches.
                    foreach (Value2 val2 in jsprescription.prescriptionReferences.value)
                    {
                        if (val2.itemID.value.Contains("barcode") && val2.itemValue.value.Contains(val.medCodeId.value))
                        {
                            displayMed.Barcode = val2.itemValue.value;
                        }
                    }
                    displayMed.ActiveSubstances = HL7ValueConverters.getDisplayActiveSubstances(val.epsosPrimeActiveSubstances.value);
                    displayMed.Description = val.medName.value;
                    displayMed.DoseQuantityUnit = val.medDoseQuantityUnit.value;
                    displayMed.DoseQuantity = val.medDoseQuantityValue.value;
                    // Value and unit are joined before conversion, so the converter receives one
                    // combined string.
                    displayMed.Frequency = HL7ValueConverters.getDisplayFrequency(val.medFrequencyValue.value + val.medFrequencyUnit.value);
                    displayMed.RateQuantity = val.medRateQuantityValue.value;
                    displayMed.Quantity = val.medQuantity.value;
                    displayMed.ResidualQuantity = val.medResidualQuantity.value;
                    // The marker is detected with Contains, so any value that includes it becomes
                    // empty. Otherwise the value gets a "%" suffix, and the amounts below get a
                    // "€" suffix.
                    displayMed.ParticipationPercent = (val.medPercentageParticipation.value.Contains(Utilities.Utils.GetEnumDescription(Postman.JsonModels.JSON_OBJ_SPECIAL_VALUES.IGNORED_OBJECT))) ? "" : val.medPercentageParticipation.value + "%";
                    displayMed.Participation = (val.medParticipation.value.Contains(Utilities.Utils.GetEnumDescription(Postman.JsonModels.JSON_OBJ_SPECIAL_VALUES.IGNORED_OBJECT))) ? "" : val.medParticipation.value + "€";
                    displayMed.InsurancePersonDiff = (val.medDiaforaAsfalismenou.value.Contains(Utilities.Utils.GetEnumDescription(Postman.JsonModels.JSON_OBJ_SPECIAL_VALUES.IGNORED_OBJECT))) ? "" : val.medDiaforaAsfalismenou.value + "€";
                    foreach (Value7 val2 in val.medIcd10s.value)
                    {
                        // The separator is added only once something is already present, so the
                        // first code has no leading comma.
                        if (displayMed.ICD10RelationsDescription != null && !displayMed.ICD10RelationsDescription.Equals(""))
                            displayMed.ICD10RelationsDescription += ", ";
                        displayMed.ICD10RelationsDescription += val2.medIcd10Code.value;
                    }
                }
                else if (jsprescription.preHasConsumables.value == "1")
                {
                    displayMed.ConsumableGroup = HL7ValueConverters.getConsumableGroupLabel(val.medConsumableTypeID.value);
                    displayMed.ConsumableDisease = HL7ValueConverters.getConsumableDiseaseLabel(val.medConsumableDiseaseID.value);

                    // Consumables match the other way round: the item's barcode reference ID must
                    // contain the reference's itemID. The last match still wins.
                    foreach (Value2 val2 in jsprescription.prescriptionReferences.value)
                    {
                        if (val2.itemID.value.Contains("barcode") && val.medBarcodeReferenceItemID.value.Contains(val2.itemID.value))
                        {
                            displayMed.Barcode = val2.itemValue.value;
                        }
                    }
                    displayMed.Description = val.medName.value;
                    displayMed.Quantity = val.medQuantity.value;
                    displayMed.ResidualQuantity = val.medResidualQuantity.value;
                    displayMed.ParticipationPercent = (val.medPercentageParticipation.value.Contains(Utilities.Utils.GetEnumDescription(Postman.JsonModels.JSON_OBJ_SPECIAL_VALUES.IGNORED_OBJECT))) ? "" : val.medPercentageParticipation.value + "%";
                    displayMed.Participation = (val.medParticipation.value.Contains(Utilities.Utils.GetEnumDescription(Postman.JsonModels.JSON_OBJ_SPECIAL_VALUES.IGNORED_OBJECT))) ? "" : val.medParticipation.value + "€";
                    displayMed.InsurancePersonDiff = (val.medDiaforaAsfalismenou.value.Contains(Utilities.Utils.GetEnumDescription(Postman.JsonModels.JSON_OBJ_SPECIAL_VALUES.IGNORED_OBJECT))) ? "" : val.medDiaforaAsfalismenou.value + "€";
                    foreach (Value7 val2 in val.medIcd10s.value)
                    {
                        if (displayMed.ICD10RelationsDescription != null && !displayMed.ICD10RelationsDescription.Equals(""))
                            displayMed.ICD10RelationsDescription += ", ";
                        displayMed.ICD10RelationsDescription += val2.medIcd10Code.value;
                    }
                }
                Meds.Add(displayMed);
            }
            // Consumable prescriptions hide the dosing and generic columns. Description and
            // barcode are shown only when the status label is "ΕΚΤΕΛΕΣΜΕΝΗ", which overrides the
            // choice made for commercial names above.
            if (jsprescription.preHasConsumables.value == "1")
            {
                this.colConsumableDisease.IsVisible = true;
                this.colConsumableGroup.IsVisible = true;

                this.colActiveSubstance.IsVisible = false;
                this.colGenSuggested.IsVisible = false;
                this.colTreatmentProtocol.IsVisible = false;
                this.colDoseQuantity.IsVisible = false;
                this.colDoseQuantityUnit.IsVisible = false;
                this.colFrequency.IsVisible = false;
                this.colRateQuantity.IsVisible = false;

                if (jsPrescription.preStatusLabel.value == "ΕΚΤΕΛΕΣΜΕΝΗ")
                {
                    this.colDescription.IsVisible = true;
                    this.colBarcode.IsVisible = true;
                }
                else
                {
                    this.colDescription.IsVisible = false;
                    this.colBarcode.IsVisible = false;
                }
            }
            else
            {
                // Medicine prescriptions, and any other flag value, hide both consumable columns.
                this.colConsumableDisease.IsVisible = false;
                this.colConsumableGroup.IsVisible = false;
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Does nothing when no handler is subscribed; otherwise it notifies with the given
        /// property name.
        /// </summary>
        private void RaisePropertyChanged(string p)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(p));
        }
    }
}
