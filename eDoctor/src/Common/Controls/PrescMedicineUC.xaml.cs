/*
 * Edits one medicine line of a prescription by writing every change straight into the shared
 * MyPrescriptionMedicine object, which the view binds to through this control. The constructor
 * reads the frequencies, high-risk groups and participation percentages from the data context,
 * fills defaults for a newly chosen medicine and then builds the view. Diagnosis relations are
 * kept in step between the list's selection and Medicine.ICD10Relations, with a flag that stops
 * the selection handler from reacting to changes made in code. DHPC acknowledgement takes two
 * steps: btnDHPC_Click stores the ticked messages and sends the service call, and
 * InvokeUpdateDHPCs later marks those stored messages as read and raises UpdateDHPCs.
 */
using CommonServiceLocator;
using eDoctor.DHCP;
using eDoctor.Entities;
using eDoctor.Forms;
using eDoctor.Model;
using eDoctor.Repositories;
using eDoctor.Repositories.MasterData;
using eDoctor.ViewModel;
using Microsoft.Practices.EnterpriseLibrary.ExceptionHandling;
using Postman;
using Postman.JsonGeneratedClasses;
using Postman.JsonModels;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using TreatmentProtocolsByDoctor = Model.DoctorApi.GeneratedClassFromXSD.SearchTreatmentProtocolsByDoctor;

namespace eDoctor.Common.Controls
{
    /// <summary>
    /// One medicine line of a prescription: how much, how often and for how long, the disease and
    /// participation, the diagnoses it is related to, its DHPC messages and the patient's
    /// allergies to it.
    /// </summary>
    public partial class PrescMedicineUC : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// The object is edited in place: every setter and Load method writes into it, so the
        /// prescription that holds it sees the changes without any copy step.
        /// </summary>
        public MyPrescriptionMedicine Medicine { get; private set; }
        public MyPrescription Prescription { get; private set; }
        public IList<MDMedicineFrequency> MDMedicineFrequencies { get; private set; }
        public IList<MDHighRiskGroup> MDHighRiskGroups { get; private set; }
        public List<string> ParticipationPercentages { get; private set; }
        /// <summary>
        /// Set by the host. While it is null, IsInProtocol returns false and the protocol button
        /// only shows an information message.
        /// </summary>
        public List<TreatmentProtocolsByDoctor.PageItem> TreatmentProtocolsOfDoctorSpecialty { get; set; }
        /// <summary>
        /// The DHPC messages about the medicine, with whether the doctor acknowledged each.
        /// </summary>
        public Dictionary<MDDHPCMessage, bool> MedicineDHPCMessages { get; private set; }

        /// <summary>
        /// Raised only by the delete button; the control does not remove itself or its medicine, so
        /// the listener must do that.
        /// </summary>
        public event EventHandler MedicineDeleted;
        public event EventHandler UpdateDHPCs;

        private PatientInfo _PatientInfo;
        private IList<MDParticipationPercentage> _MDParticipationPercentages;
        /// <summary>
        /// Holds the messages sent in the last acknowledgement call until InvokeUpdateDHPCs marks
        /// them. Each click replaces the list rather than adding to it.
        /// </summary>
        private List<MDDHPCMessage> _DHPCsToAcknowledge = new List<MDDHPCMessage>();
        /// <summary>
        /// True while UpdateICD10RelationsText changes the list selection in code, so
        /// lstICD10Relations_SelectionChanged ignores those events.
        /// </summary>
        private bool _bSyncingRelations = false;

        public PrescMedicineUC(MyPrescriptionMedicine medicine, MyPrescription prescription, PatientInfo patientInfo)
        {
            Medicine = medicine;
            Prescription = prescription;
            _PatientInfo = patientInfo;
            MedicineDHPCMessages = new Dictionary<MDDHPCMessage, bool>();

            // Each new line queries the three repositories again; the lists are not shared between
            // lines.
            IDataContext context = ServiceLocator.Current.GetInstance<IDataContext>();
            MDMedicineFrequencies = new MDMedicineFrequencyRepository(context).All();
            MDHighRiskGroups = new MDHighRiskGroupRepository(context).All();
            _MDParticipationPercentages = new MDParticipationPercentageRepository(context).All();

            // A medicine just chosen gets the medicine's defaults; one read from a stored
            // prescription keeps its values.
            if (Medicine.Quantity == null)
            {
                // The "0.##" format drops trailing zeros: a default of 2.50 gives "2.5" and 1.00
                // gives "1". When there is no default the dose is cleared to null.
                Medicine.DoseQuantity = Medicine.MDMedicine.DefaultDoseUnitNo.HasValue ? Medicine.MDMedicine.DefaultDoseUnitNo.Value.ToString("0.##") : null;
                // Goes through the Frequency setter so the code and text for the service are
                // filled as well. An ID missing from the master data gives null, which clears all
                // three values.
                if (Medicine.MDMedicine.DefaultMedicineFrequencyID.HasValue)
                    Frequency = MDMedicineFrequencies.FirstOrDefault(f => f.ID == Medicine.MDMedicine.DefaultMedicineFrequencyID.Value);
                LoadQuantities();
                LoadDurationDays();
            }
            // Also runs for stored medicines; if the medicine has a disease, that disease's
            // percentage replaces the stored one.
            LoadParticipationPercentages();

            InitializeComponent();
            // Binding goes to this control, so XAML paths reach the medicine through the Medicine
            // property. The relations are shown again on Loaded because only items already in the
            // list can be selected.
            this.DataContext = this;
            this.Loaded += (s, e) => UpdateICD10RelationsText();
        }

        public MDMedicineFrequency Frequency
        {
            get { return Medicine.MDMedicineFrequency; }
            set
            {
                // The service receives the master-data code of the frequency as its value and its
                // text as its unit.
                Medicine.MDMedicineFrequency = value;
                // For example, a frequency with ID 3 gives FrequencyValue "3"; null clears the
                // value, the unit and the stored frequency.
                Medicine.FrequencyValue = value == null ? null : value.ID.ToString();
                Medicine.FrequencyUnit = value == null ? null : value.Name;
            }
        }

        public string DurationDays
        {
            get { return Medicine.DurationDays == null ? null : Medicine.DurationDays.value; }
            // Blank or whitespace input stores null, which strict CheckData rejects. Other input
            // is trimmed, so " 30 " is stored as "30".
            set { Medicine.DurationDays = string.IsNullOrWhiteSpace(value) ? null : new JSField { value = value.Trim() }; }
        }

        public MDMedicineDisease MedDisease
        {
            get { return Medicine.MedDisease; }
            set
            {
                Medicine.MedDisease = value;
                // Reloading right away makes the new disease's participation percentage take
                // effect.
                LoadParticipationPercentages();
            }
        }

        public bool ShowSuggestGenPanel
        {
            set { chkGenSuggestion.Visibility = value ? Visibility.Visible : Visibility.Collapsed; }
        }

        private List<AllergyIntoleranceItem> _PatientAllergyIntolerances;
        /// <summary>
        /// The patient's allergies; those in force to the medicine or one of its active substances
        /// are shown on the line.
        /// </summary>
        public List<AllergyIntoleranceItem> PatientAllergyIntolerances
        {
            get { return _PatientAllergyIntolerances; }
            set
            {
                _PatientAllergyIntolerances = value;
                List<string> allergies = new List<string>();
                // When the list is null or the allergy check is off in the App, the warning is
                // emptied and hidden.
                if (value != null && ((App)Application.Current).EnableAllergyCheck)
                {
                    foreach (AllergyIntoleranceItem allergy in value.Where(a => !a.isCancelled && !a.isExpired))
                    {
                        // Cancelled and expired entries were filtered out above. Each allergy adds
                        // at most one name, either the medicine's commercial name or the name of a
                        // matching active substance, so two allergies to the same substance list
                        // it twice.
                        if (allergy.MDMedicine != null && allergy.MDMedicine.ID == Medicine.MDMedicine.ID)
                            allergies.Add(allergy.MDMedicine.CommercialName);
                        else if (allergy.MDActiveSubstance != null && Medicine.MDMedicine.MDMedicineActiveSubstances.Any(s => s.ActiveSubstanceID == allergy.MDActiveSubstance.ID))
                            allergies.Add(allergy.MDActiveSubstance.Description);
                    }
                }
                txtAllergyWarning.Text = allergies.Count == 0 ? "" : "Ο ασθενής έχει δηλώσει αλλεργία / δυσανεξία σε: " + string.Join(", ", allergies);
                txtAllergyWarning.Visibility = allergies.Count == 0 ? Visibility.Collapsed : Visibility.Visible;
            }
        }

        private string MedicineName
        {
            // Four fields joined with spaces; it is used only to name the medicine in CheckData's
            // warning.
            get { return Medicine.MDMedicine.CommercialName + " " + Medicine.MDMedicine.FormCode + " " + Medicine.MDMedicine.Content + " " + Medicine.MDMedicine.PackageForm; }
        }

        /// <summary>
        /// The line's own checks: a whole quantity of packages always; in strict mode (a final
        /// save) also the dose, the frequency and the days; a medicine given only by protocol needs
        /// its treatment protocol.
        /// </summary>
        public bool CheckData(bool bStrictMode)
        {
            string message = null;
            int quantity;
            decimal dose;
            int days;
            // The checks run in order and only the first failure is reported. Quantity must parse
            // as a positive whole number, so "2.5", "0" and "" fail even outside strict mode.
            if (!int.TryParse(Medicine.Quantity, out quantity) || quantity <= 0)
                message = "Πρέπει να συμπληρώσετε την ποσότητα (αριθμό συσκευασιών)";
            else if (bStrictMode && (!decimal.TryParse(Medicine.DoseQuantity, out dose) || dose <= 0))
                message = "Πρέπει να συμπληρώσετε τη δόση";
            else if (bStrictMode && Medicine.MDMedicineFrequency == null)
                message = "Πρέπει να επιλέξετε τη συχνότητα";
            else if (bStrictMode && (!int.TryParse(DurationDays, out days) || days <= 0))
                message = "Πρέπει να συμπληρώσετε τις ημέρες θεραπείας";
            else if (Medicine.MDMedicine.OnlyByProtocol && !Medicine.ContainsTreamentProtocol)
                message = "Το φάρμακο συνταγογραφείται μόνο με θεραπευτικό πρωτόκολλο";

            if (message != null)
            {
                MessageBox.Show(message + " του φαρμάκου \"" + MedicineName + "\".", "Προειδοποίηση", MessageBoxButton.OK, MessageBoxImage.Warning);
                return false;
            }
            return true;
        }

        /// <summary>
        /// The number of packages: one for a one-dose prescription, else the medicine's default,
        /// twice that for a two-month prescription.
        /// </summary>
        public void LoadQuantities()
        {
            // Only an explicit true counts as one-dose. Otherwise, for example, a default of 2 on
            // a two-month prescription gives "4", and a missing default counts as 1.
            if (Prescription.PreIsOneDose == true)
                Medicine.Quantity = "1";
            else
                Medicine.Quantity = ((Medicine.MDMedicine.DefaultQuantityPrescribed ?? 1) * (Prescription.IsTwoMonthPresc == true ? 2 : 1)).ToString();
            RaisePropertyChanged("Medicine");
        }

        /// <summary>
        /// The days of treatment: the medicine's default, twice that for a two-month prescription.
        /// </summary>
        public void LoadDurationDays()
        {
            // With no default, the days stay as they were but the change is still raised. For
            // example, a default of 30 on a two-month prescription gives "60".
            if (Medicine.MDMedicine.DefaultDoseDaysNo.HasValue)
                DurationDays = (Medicine.MDMedicine.DefaultDoseDaysNo.Value * (Prescription.IsTwoMonthPresc == true ? 2 : 1)).ToString();
            RaisePropertyChanged("DurationDays");
        }

        /// <summary>
        /// The participation percentages offered, and the one that applies: the chosen disease's,
        /// else the medicine's own.
        /// </summary>
        public void LoadParticipationPercentages()
        {
            ParticipationPercentages = _MDParticipationPercentages.Select(p => p.Name).ToList();
            if (Medicine.MedDisease != null)
            {
                // The disease's percentage always wins, even over one the doctor chose earlier.
                Medicine.ParticipationPercentage = Medicine.MedDisease.ParticipationPercentage.Name;
            }
            else if (Medicine.ParticipationPercentage == null && Medicine.MDMedicine.ParticipationPercentage.HasValue)
            {
                // Names are compared by their digits only: "25%" becomes "25" and is compared with
                // the medicine's value formatted with "0", so 25.0 also gives "25". If no name
                // matches, the result is null. This runs only when no percentage has been set yet.
                Medicine.ParticipationPercentage = ParticipationPercentages.FirstOrDefault(p => new string(p.Where(char.IsDigit).ToArray()) == Medicine.MDMedicine.ParticipationPercentage.Value.ToString("0"));
            }
            RaisePropertyChanged("ParticipationPercentages");
            RaisePropertyChanged("Medicine");
        }

        public void SetGenericSuggestion(bool bSuggest)
        {
            Medicine.GenSuggestion = bSuggest;
            RaisePropertyChanged("Medicine");
        }

        public void AddICD10InRelations(MyICD10 myICD10)
        {
            // Duplicates are skipped; the list selection and the text are refreshed either way.
            if (!Medicine.ICD10Relations.Contains(myICD10))
                Medicine.ICD10Relations.Add(myICD10);
            UpdateICD10RelationsText();
        }

        public void RemoveICD10FromRelations(MyICD10 myICD10)
        {
            Medicine.ICD10Relations.Remove(myICD10);
            UpdateICD10RelationsText();
        }

        /// <summary>
        /// Shows the medicine's related diagnoses, in the list of the prescription's diagnoses and
        /// as text.
        /// </summary>
        public void UpdateICD10RelationsText()
        {
            _bSyncingRelations = true;
            lstICD10Relations.SelectedItems.Clear();
            // Relations whose diagnosis is not among the list's items stay in the medicine and
            // appear in the text, but they are not selected.
            foreach (MyICD10 myICD10 in Medicine.ICD10Relations.Where(i => lstICD10Relations.Items.Contains(i)))
                lstICD10Relations.SelectedItems.Add(myICD10);
            _bSyncingRelations = false;
            txtICD10Relations.Text = string.Join(", ", Medicine.ICD10Relations.Select(i => i.ModelICD10.Code));
        }

        private void lstICD10Relations_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (_bSyncingRelations)
                return;
            // Removals are applied before additions, and additions skip diagnoses already related,
            // so the relations match the doctor's selection without duplicates.
            foreach (MyICD10 myICD10 in e.RemovedItems)
                Medicine.ICD10Relations.Remove(myICD10);
            foreach (MyICD10 myICD10 in e.AddedItems)
                if (!Medicine.ICD10Relations.Contains(myICD10))
                    Medicine.ICD10Relations.Add(myICD10);
            txtICD10Relations.Text = string.Join(", ", Medicine.ICD10Relations.Select(i => i.ModelICD10.Code));
        }

        /// <summary>
        /// Whether the diagnosis belongs to the treatment protocol that the medicine follows.
        /// </summary>
        public bool IsInProtocol(string strICD10Code, string strProtocolStepDescription)
        {
            // An empty step description means the medicine follows no protocol, so no diagnosis
            // belongs to one.
            if (TreatmentProtocolsOfDoctorSpecialty == null || string.IsNullOrEmpty(strProtocolStepDescription))
                return false;
            // True when some protocol has exactly this description and lists the ICD-10 code among
            // its icd10s.
            return TreatmentProtocolsOfDoctorSpecialty.Any(p => p.description == strProtocolStepDescription && p.icd10s != null && p.icd10s.Contains(strICD10Code));
        }

        /// <summary>
        /// Marks the SPC button when the medicine's SPC filters do not cover the related diagnoses.
        /// </summary>
        public void ContourSPCButton(bool bContour)
        {
            btnSPC.BorderBrush = bContour ? Brushes.Red : Brushes.Gray;
            btnSPC.BorderThickness = new Thickness(bContour ? 2 : 1);
        }

        public void SetMedicineDHPCMessages(Dictionary<MDDHPCMessage, bool> medicineDHPCMessages)
        {
            MedicineDHPCMessages = medicineDHPCMessages;
            btnDHPC.Visibility = medicineDHPCMessages.Count > 0 ? Visibility.Visible : Visibility.Collapsed;
            // Red while any message is still unacknowledged (value false); the panel is rebuilt
            // from scratch on every call.
            btnDHPC.Foreground = medicineDHPCMessages.ContainsValue(false) ? Brushes.Red : Brushes.Black;
            pnlDHPCMessages.Children.Clear();
            foreach (KeyValuePair<MDDHPCMessage, bool> pair in medicineDHPCMessages)
                pnlDHPCMessages.Children.Add(new UCDhpcMsg(pair.Key, pair.Value));
        }

        /// <summary>
        /// The service took the doctor's acknowledgement of the DHPC messages: they show
        /// acknowledged, and the prescription is told.
        /// </summary>
        public void InvokeUpdateDHPCs()
        {
            // Only the messages stored by the last btnDHPC_Click are marked. The indexer also adds
            // a message as a key if it is not yet in the dictionary.
            foreach (MDDHPCMessage message in _DHPCsToAcknowledge)
                MedicineDHPCMessages[message] = true;
            _DHPCsToAcknowledge.Clear();
            // Applied again so the button colour and the message panel show the new read state.
            SetMedicineDHPCMessages(MedicineDHPCMessages);
            if (UpdateDHPCs != null)
                UpdateDHPCs(this, EventArgs.Empty);
        }

        /// <summary>
        /// Shows the medicine's DHPC messages; those the doctor ticks as read are acknowledged with
        /// the service.
        /// </summary>
        private void btnDHPC_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                ShowDHPCMessages window = new ShowDHPCMessages(MedicineDHPCMessages);
                window.Owner = Window.GetWindow(this);
                // If the window is cancelled or nothing is ticked, no call is made and the stored
                // list keeps its earlier contents.
                if (window.ShowDialog() != true || window.messagesToAcknowledge.Count == 0)
                    return;

                // The ticked messages are copied, and their MessageIDs are sent as strings in the
                // body of the confirmDHPCMessages command.
                _DHPCsToAcknowledge = window.messagesToAcknowledge.ToList();
                AlvarelWS_CMD wsCmd_ = Utils.NewCommand(AlvarelWS_OPERATION.WI_confirmDHPCMessages, this);
                wsCmd_.data["body"] = ConvertersFromModelToUIClass.convertToDHPCUpdateReadStatusXML(_DHPCsToAcknowledge.Select(m => m.MessageID.ToString()).ToList());
                Utils.callWsForSynt(wsCmd_, null, false, true);
            }
            catch (Exception ex)
            {
                // Failures are logged through UIPolicy, and the doctor sees only a generic error
                // message.
                ExceptionPolicy.HandleException(ex, "UIPolicy");
                MessageBox.Show("Συνέβη κάποιο σφάλμα.", "Σφάλμα", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void btnSPC_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                ShowMedicineSPCFiltersWindow window = new ShowMedicineSPCFiltersWindow(Medicine.MDMedicine);
                window.Owner = Window.GetWindow(this);
                window.ShowDialog();
            }
            catch (Exception ex)
            {
                ExceptionPolicy.HandleException(ex, "UIPolicy");
                MessageBox.Show("Συνέβη κάποιο σφάλμα.", "Σφάλμα", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Prescribes the medicine under one of the treatment protocols of the doctor's specialty,
        /// outside a step of the visit (a procedure plan).
        /// </summary>
        private void btnTreatmentProtocol_Click(object sender, RoutedEventArgs e)
        {
            // A null list and an empty list get the same message.
            if (TreatmentProtocolsOfDoctorSpecialty == null || TreatmentProtocolsOfDoctorSpecialty.Count == 0)
            {
                MessageBox.Show("Δεν υπάρχουν θεραπευτικά πρωτόκολλα για την ειδικότητά σας.", "Ενημέρωση", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }
            AddTreatmentProtocolWindow window = new AddTreatmentProtocolWindow(TreatmentProtocolsOfDoctorSpecialty);
            window.Owner = Window.GetWindow(this);
            if (window.ShowDialog() == true)
            {
                // The step id is set to the description of the PROCEDURE_PLAN special value, and
                // the protocol's description is stored so IsInProtocol can later relate the
                // protocol's diagnoses to this line.
                Medicine.ProtocolStepId = HL7_CUSTOM_SPECIAL_VALUES.PROCEDURE_PLAN.GetEnumDescription();
                Medicine.ProtocolStepDescription = window.TreatmentProtocolSelected.description;
                RaisePropertyChanged("Medicine");
            }
        }

        private void btnDelete_Click(object sender, RoutedEventArgs e)
        {
            if (MedicineDeleted != null)
                MedicineDeleted(this, EventArgs.Empty);
        }

        public event PropertyChangedEventHandler PropertyChanged;
        private void RaisePropertyChanged(string p)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(p));
        }
    }
}
