/*
 * Holds the drug prescription being written as bindable state. Each scalar property stores its
 * field through Set, which raises PropertyChanged under the property's own name, so a bound screen
 * redraws. The three collections are created once by the constructor and cannot be replaced from
 * outside, so bindings to them stay attached. The prescription-wide marks are not recalculated
 * when Meds changes; they follow the medicines only when SetTreatmentValuesAccordingToMeds is
 * called. PrescriptionRepeatPeriod supplies the fixed choices for how often a repeating
 * prescription is dispensed again.
 */
using eDoctor.Model;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;

namespace eDoctor.Entities
{
    /// <summary>
    /// The drug prescription being written: what the doctor chose for the whole prescription, its
    /// diagnoses and its medicines. The prescription screen binds to it and builds the service's
    /// document from it.
    /// </summary>
    public class MyPrescription : INotifyPropertyChanged
    {
        /// <summary>
        /// Created in the constructor and never reassigned, since the setter is private. Code that
        /// edits the prescription changes the contents, not the instance, so a grid bound to it
        /// keeps working.
        /// </summary>
        public ObservableCollection<MyICD10> ICD10s { get; private set; }
        /// <summary>
        /// The diagnoses a medicine may be related to; the same as ICD10s.
        /// </summary>
        public ObservableCollection<MyICD10> ICD10sForRelation { get; private set; }
        /// <summary>
        /// SetTreatmentValuesAccordingToMeds reads the MDMedicine of every entry to derive the
        /// prescription-wide marks.
        /// </summary>
        public ObservableCollection<MyPrescriptionMedicine> Meds { get; private set; }

        /// <summary>
        /// Off while a prescription is being filled in from a stored one, so that the screen's
        /// automations do not change what is copied.
        /// </summary>
        public bool bAutomationsOn { get; set; }

        /// <summary>
        /// The barcode of the prescription being edited.
        /// </summary>
        public string PreBarcode { get; set; }

        /// <summary>
        /// These four describe the prescription's type and repetition. Like every property here,
        /// assigning one notifies the screen through Set.
        /// </summary>
        private MDPrescType _PrescType;
        public MDPrescType PrescType { get { return _PrescType; } set { Set(ref _PrescType, value); } }
        private MDPrescriptionRepeatType _PreRepeatType;
        public MDPrescriptionRepeatType PreRepeatType { get { return _PreRepeatType; } set { Set(ref _PreRepeatType, value); } }
        private PrescriptionRepeatPeriod _PreRepeatPeriod;
        public PrescriptionRepeatPeriod PreRepeatPeriod { get { return _PreRepeatPeriod; } set { Set(ref _PreRepeatPeriod, value); } }
        /// <summary>
        /// Defaults to midnight of the day the object is built. A prescription left open past
        /// midnight keeps the earlier date until it is set.
        /// </summary>
        private DateTime _PreStartDate = DateTime.Today;
        public DateTime PreStartDate { get { return _PreStartDate; } set { Set(ref _PreStartDate, value); } }

        /// <summary>
        /// These flags are nullable, so null means not chosen, which differs from an explicit
        /// false.
        /// </summary>
        private bool? _PreIsChronicIllness;
        public bool? PreIsChronicIllness { get { return _PreIsChronicIllness; } set { Set(ref _PreIsChronicIllness, value); } }
        private bool? _PreIsMonthlyPresc;
        public bool? PreIsMonthlyPresc { get { return _PreIsMonthlyPresc; } set { Set(ref _PreIsMonthlyPresc, value); } }
        private bool? _IsTwoMonthPresc;
        public bool? IsTwoMonthPresc { get { return _IsTwoMonthPresc; } set { Set(ref _IsTwoMonthPresc, value); } }
        private bool? _IsEkasBeneficiary;
        public bool? IsEkasBeneficiary { get { return _IsEkasBeneficiary; } set { Set(ref _IsEkasBeneficiary, value); } }
        private bool? _PreIsOneDose;
        public bool? PreIsOneDose { get { return _PreIsOneDose; } set { Set(ref _PreIsOneDose, value); } }

        // Set from the medicines by SetTreatmentValuesAccordingToMeds.
        private bool? _PreIsHighCost;
        /// <summary>
        /// The setter is public, but any value set by hand is overwritten by the next call to
        /// SetTreatmentValuesAccordingToMeds.
        /// </summary>
        public bool? PreIsHighCost { get { return _PreIsHighCost; } set { Set(ref _PreIsHighCost, value); } }
        private bool? _PreVaccineDesensitization;
        public bool? PreVaccineDesensitization { get { return _PreVaccineDesensitization; } set { Set(ref _PreVaccineDesensitization, value); } }
        private bool? _PreExecutedOnlyInEopyyPharmacy;
        public bool? PreExecutedOnlyInEopyyPharmacy { get { return _PreExecutedOnlyInEopyyPharmacy; } set { Set(ref _PreExecutedOnlyInEopyyPharmacy, value); } }
        private bool? _PreContainsDrug;
        public bool? PreContainsDrug { get { return _PreContainsDrug; } set { Set(ref _PreContainsDrug, value); } }
        private long? _PreDrugCategoryId;
        /// <summary>
        /// Holds the category of the first narcotic in Meds that has one, or null when there is
        /// none.
        /// </summary>
        public long? PreDrugCategoryId { get { return _PreDrugCategoryId; } set { Set(ref _PreDrugCategoryId, value); } }
        private bool? _PreIsIfet;
        public bool? PreIsIfet { get { return _PreIsIfet; } set { Set(ref _PreIsIfet, value); } }
        private bool? _PreEoppyApprovalNeeded;
        public bool? PreEoppyApprovalNeeded { get { return _PreEoppyApprovalNeeded; } set { Set(ref _PreEoppyApprovalNeeded, value); } }
        private bool? _PreOutOfEoppyPharmaceuticalExpenditure;
        public bool? PreOutOfEoppyPharmaceuticalExpenditure { get { return _PreOutOfEoppyPharmaceuticalExpenditure; } set { Set(ref _PreOutOfEoppyPharmaceuticalExpenditure, value); } }
        private bool? _PreContainsMedsOfNegativeList;
        public bool? PreContainsMedsOfNegativeList { get { return _PreContainsMedsOfNegativeList; } set { Set(ref _PreContainsMedsOfNegativeList, value); } }

        /// <summary>
        /// The commercial-name choice, its reason and its comment together describe prescribing by
        /// brand name.
        /// </summary>
        private bool? _PreWithCommercialName;
        public bool? PreWithCommercialName { get { return _PreWithCommercialName; } set { Set(ref _PreWithCommercialName, value); } }
        private MDPrescribingReasonWithCommercialName _PrescribingReasonWithCommercialName;
        public MDPrescribingReasonWithCommercialName PrescribingReasonWithCommercialName { get { return _PrescribingReasonWithCommercialName; } set { Set(ref _PrescribingReasonWithCommercialName, value); } }
        private string _CommentPrescribingWithCommercialName;
        public string CommentPrescribingWithCommercialName { get { return _CommentPrescribingWithCommercialName; } set { Set(ref _CommentPrescribingWithCommercialName, value); } }
        /// <summary>
        /// The zero-participation case chosen for the whole prescription; it is null until one is
        /// set.
        /// </summary>
        private MDNullParticipationCase _ZeroParticipationType;
        public MDNullParticipationCase ZeroParticipationType { get { return _ZeroParticipationType; } set { Set(ref _ZeroParticipationType, value); } }

        private bool _HomeDelivery;
        public bool HomeDelivery { get { return _HomeDelivery; } set { Set(ref _HomeDelivery, value); } }
        private string _PreFreeTextDiagnosis;
        public string PreFreeTextDiagnosis { get { return _PreFreeTextDiagnosis; } set { Set(ref _PreFreeTextDiagnosis, value); } }
        private string _PreComments;
        public string PreComments { get { return _PreComments; } set { Set(ref _PreComments, value); } }

        // The opinion (γνωμάτευση) of another doctor that the prescription copies.
        private bool _ContainsGnomateusi;
        /// <summary>
        /// ContainsGnomateusi and EGnomateusi are separate flags, and the remaining fields describe
        /// the opinion's barcode, doctor and date.
        /// </summary>
        public bool ContainsGnomateusi { get { return _ContainsGnomateusi; } set { Set(ref _ContainsGnomateusi, value); } }
        private bool _EGnomateusi;
        public bool EGnomateusi { get { return _EGnomateusi; } set { Set(ref _EGnomateusi, value); } }
        private string _BarcodeGnomateusis;
        public string BarcodeGnomateusis { get { return _BarcodeGnomateusis; } set { Set(ref _BarcodeGnomateusis, value); } }
        private string _DoctorAMKAGnomateusis;
        public string DoctorAMKAGnomateusis { get { return _DoctorAMKAGnomateusis; } set { Set(ref _DoctorAMKAGnomateusis, value); } }
        private string _DoctorNameGnomateusis;
        public string DoctorNameGnomateusis { get { return _DoctorNameGnomateusis; } set { Set(ref _DoctorNameGnomateusis, value); } }
        private string _DoctorSpecialityGnomateusis;
        public string DoctorSpecialityGnomateusis { get { return _DoctorSpecialityGnomateusis; } set { Set(ref _DoctorSpecialityGnomateusis, value); } }
        /// <summary>
        /// Like PreStartDate, it defaults to the date the object was built.
        /// </summary>
        private DateTime _DateGnomateusis = DateTime.Today;
        public DateTime DateGnomateusis { get { return _DateGnomateusis; } set { Set(ref _DateGnomateusis, value); } }

        /// <summary>
        /// Only the collections are initialised. Every nullable flag starts as null and every
        /// reference property as null, except the two dates.
        /// </summary>
        public MyPrescription()
        {
            ICD10s = new ObservableCollection<MyICD10>();
            ICD10sForRelation = new ObservableCollection<MyICD10>();
            Meds = new ObservableCollection<MyPrescriptionMedicine>();
        }

        /// <summary>
        /// The prescription-wide marks that follow from its medicines: each is set when at least one
        /// medicine has the property (high cost, narcotic and its category, desensitization
        /// vaccine, IFET import, EOPYY approval, dispensed only by EOPYY pharmacies, outside the
        /// pharmaceutical expenditure, negative list).
        /// </summary>
        public void SetTreatmentValuesAccordingToMeds()
        {
            // Any is false on an empty Meds, so a prescription without medicines gets false marks,
            // not null, and a null drug category.
            PreIsHighCost = Meds.Any(m => m.MDMedicine.HighCost);
            PreContainsDrug = Meds.Any(m => m.MDMedicine.Drug);
            // Takes the first match in Meds order. For example, with medicines A (narcotic, no
            // category), B (narcotic, category 3) and C (narcotic, category 5), PreDrugCategoryId
            // becomes 3. A narcotic without a category still makes PreContainsDrug true.
            MyPrescriptionMedicine drug = Meds.FirstOrDefault(m => m.MDMedicine.Drug && m.MDMedicine.DrugCategoryID.HasValue);
            PreDrugCategoryId = drug == null ? (long?)null : drug.MDMedicine.DrugCategoryID;
            PreVaccineDesensitization = Meds.Any(m => m.MDMedicine.DesensitizationVaccine);
            PreIsIfet = Meds.Any(m => m.MDMedicine.Ifet);
            PreEoppyApprovalNeeded = Meds.Any(m => m.MDMedicine.EopyyPreapproval);
            // This mark is taken from the medicine's ExecutedAtIka property.
            PreExecutedOnlyInEopyyPharmacy = Meds.Any(m => m.MDMedicine.ExecutedAtIka);
            PreOutOfEoppyPharmaceuticalExpenditure = Meds.Any(m => m.MDMedicine.NotInPharCost);
            PreContainsMedsOfNegativeList = Meds.Any(m => m.MDMedicine.NegativeList);
        }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// CallerMemberName fills name with the calling property, so the PrescType setter raises
        /// "PrescType". The event is raised on every assignment, even when the value is unchanged.
        /// </summary>
        private void Set<T>(ref T field, T value, [CallerMemberName] string name = null)
        {
            // The field is stored before the event is raised, so handlers that read the property
            // see the new value.
            field = value;
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(name));
        }
    }

    /// <summary>
    /// How often a repeating prescription is dispensed again, in months.
    /// </summary>
    public class PrescriptionRepeatPeriod
    {
        public long ID { get; set; }
        public string Name { get; set; }

        /// <summary>
        /// The two fixed choices, shared by all callers. In each, ID equals the number of months
        /// its name gives between dispensings, 1 and 2.
        /// </summary>
        public static readonly PrescriptionRepeatPeriod[] All =
        {
            new PrescriptionRepeatPeriod { ID = 1, Name = "Κάθε μήνα" },
            new PrescriptionRepeatPeriod { ID = 2, Name = "Κάθε 2 μήνες" }
        };
    }
}
