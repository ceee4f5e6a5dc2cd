using eDoctor.Model;
using Postman.JsonGeneratedClasses;
using Postman.JsonModels;
using System.Collections.ObjectModel;
using System.ComponentModel;
using VisitSteps = Model.DoctorApi.GeneratedClassFromXSD.GetVisitStepsTreatmentProtocol;

namespace eDoctor.Entities
{
    /// <summary>
    /// A medicine on the prescription being written, with what the doctor set for it and the
    /// prescription's diagnoses it is related to.
    /// </summary>
    public class MyPrescriptionMedicine
    {
        public MDMedicine MDMedicine { get; set; }
        public ObservableCollection<MyICD10> ICD10Relations { get; set; }
        public MDMedicineDisease MedDisease { get; set; }
        public MDHighRiskGroup MDHighRiskGroup { get; set; }
        public string DoseQuantity { get; set; }
        public string Quantity { get; set; }
        public string ParticipationPercentage { get; set; }
        /// <summary>
        /// The treatment duration in days; null while none is chosen.
        /// </summary>
        public JSField DurationDays { get; set; }
        /// <summary>
        /// The dose frequency as the prescription sends it: a value and its unit.
        /// </summary>
        public string FrequencyValue { get; set; }
        public string FrequencyUnit { get; set; }
        public MDMedicineFrequency MDMedicineFrequency { get; set; }
        /// <summary>
        /// Whether the doctor proposes that a generic be dispensed.
        /// </summary>
        public bool GenSuggestion { get; set; }
        public string MedComments { get; set; }
        public string ProtocolStepId { get; set; }
        public string ProtocolStepDescription { get; set; }
        public bool ContainsTreamentProtocol { get { return !string.IsNullOrEmpty(ProtocolStepDescription); } }
        /// <summary>
        /// The active substance and content of the treatment protocol step the medicine was
        /// chosen for.
        /// </summary>
        public string ActiveSubstanceId { get; set; }
        public string ActiveSubstanceContent { get; set; }

        public MyPrescriptionMedicine()
        {
            ICD10Relations = new ObservableCollection<MyICD10>();
        }

        /// <summary>
        /// The frequency's unit, or the service's empty marker while no frequency is set.
        /// </summary>
        public string getMedFrequencyUnit()
        {
            return string.IsNullOrEmpty(FrequencyUnit) ? JSON_OBJ_SPECIAL_VALUES.SPECIAL_EMPTY.GetEnumDescription() : FrequencyUnit;
        }

        /// <summary>
        /// The frequency's value, or the service's empty marker while no frequency is set.
        /// </summary>
        public string getMedFrequencyValue()
        {
            return string.IsNullOrEmpty(FrequencyValue) ? JSON_OBJ_SPECIAL_VALUES.SPECIAL_EMPTY.GetEnumDescription() : FrequencyValue;
        }
    }

    /// <summary>
    /// A treatment protocol step of the visit, marked Used once a medicine of the prescription
    /// follows it.
    /// </summary>
    public class VisitStepWrapper : INotifyPropertyChanged
    {
        public VisitSteps.CollectionItem collectionItem { get; set; }

        private bool _Used;
        public bool Used
        {
            get { return _Used; }
            set { _Used = value; RaisePropertyChanged("Used"); }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        private void RaisePropertyChanged(string p)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(p));
        }
    }
}
