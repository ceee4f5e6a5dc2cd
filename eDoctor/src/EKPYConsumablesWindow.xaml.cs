using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using eDoctor.Common;
using eDoctor.Synt;
using eDoctor.ViewModel;
using Model.DoctorApi.GeneratedClassFromXSD.SearchPatientInfo;
using Postman;

namespace eDoctor
{
    /// <summary>
    /// An opinion for the consumables of a patient, prescribed on the EKPY portal: the AMKA is
    /// checked through the e-prescription service (WS_OPERATION_DAPI_CONSUMABLES_PRESCRIBE); a
    /// refused AMKA comes back to ErrorAMKAGiven, the patient's details to setPatientInfo. The
    /// doctor then chooses what the opinion holds, and the embedded browser fills the portal's
    /// form (SyncOperation.DAPI_CONSUMABLES_PRESCRIBE) with the EKPY (e-DAPY) credentials of the
    /// settings.
    /// </summary>
    public partial class EKPYConsumablesWindow : Window
    {
        /// <summary>
        /// The page that opened the window.
        /// </summary>
        public string NavigatedFrom { get; set; }

        /// <summary>
        /// The portal's material categories as the window offers them, each with its diagnoses
        /// (the ICD10 and, when it has one, the code of its zero-participation case), durations
        /// and materials. The unknown category ("00000") fills only the patient and the health
        /// structure and leaves the rest to the doctor on the portal; the codes of the others
        /// must be those of the portal's lists.
        /// </summary>
        private static List<ConsumableCategory> Categories()
        {
            ConsumableCategory unknown = new ConsumableCategory("00000", "Άγνωστη κατηγορία (συμπλήρωση στο site)");
            ConsumableCategory diabetes = new ConsumableCategory("1", "Υλικά αυτοελέγχου σακχαρώδη διαβήτη");
            diabetes.OpinionDurations.AddRange(new[] { "6", "12" });
            foreach (ICD10ForConsumables icd10 in new[] {
                new ICD10ForConsumables("E10", "E10", "E10 - Σακχαρώδης διαβήτης τύπου 1"),
                new ICD10ForConsumables("E11", "", "E11 - Σακχαρώδης διαβήτης τύπου 2"),
                new ICD10ForConsumables("O24.4", "", "O24.4 - Σακχαρώδης διαβήτης της κύησης") })
            {
                icd10.TreatmentDurations.AddRange(new[] { "1", "2", "3" });
                icd10.Materials.Add(new MaterialForConsumables("10", "Ταινίες μέτρησης σακχάρου", new List<string> { "50", "100", "150" }, icd10.TreatmentDurations));
                icd10.Materials.Add(new MaterialForConsumables("20", "Σκαρφιστήρες", new List<string> { "50", "100", "150" }, icd10.TreatmentDurations));
                if (icd10.ICD10 != "E11")
                    icd10.Materials.Add(new MaterialForConsumables("30", "Βελόνες ινσουλίνης", new List<string> { "100", "200" }, icd10.TreatmentDurations));
                diabetes.ICD10s.Add(icd10);
            }
            return new List<ConsumableCategory> { unknown, diabetes };
        }

        private static readonly List<SanitaryStructure> SanitaryStructures = new List<SanitaryStructure>
        {
            new SanitaryStructure("1", "ΙΔΙΩΤΙΚΟ ΙΑΤΡΕΙΟ"),
            new SanitaryStructure("2", "ΚΕΝΤΡΟ ΥΓΕΙΑΣ"),
            new SanitaryStructure("3", "ΝΟΣΟΚΟΜΕΙΟ")
        };

        private List<ConsumableMaterialForSite> materials = new List<ConsumableMaterialForSite>();

        public EKPYConsumablesWindow(string amka, object caller)
        {
            InitializeComponent();
            txtAMKA.Text = amka;
            cmbCategory.ItemsSource = Categories();
            cmbSanitaryStructure.ItemsSource = SanitaryStructures;
            cmbSanitaryStructure.SelectedIndex = 0;
            cmbTreatmentMethod.ItemsSource = Enum.GetValues(typeof(TreatmentMethod));
            cmbTreatmentMethod.SelectedItem = TreatmentMethod.NONE;
            cmbCategory.SelectedIndex = 0;
        }

        private void cmdCheck_Click(object sender, RoutedEventArgs e)
        {
            cmdPrescribe.IsEnabled = false;
            if (!Regex.IsMatch(txtAMKA.Text.Trim(), "^[0-9]{11}$"))
            {
                ErrorAMKAGiven();
                return;
            }
            AlvarelWS_CMD cmd = Utils.NewCommand(AlvarelWS_OPERATION.WS_OPERATION_DAPI_CONSUMABLES_PRESCRIBE, this);
            cmd.data["amka"] = txtAMKA.Text.Trim();
            // RunWS shows the service's answer; the patient comes back to setPatientInfo, a
            // refused AMKA to ErrorAMKAGiven.
            Utilities.Utils.CallAsync(state => Utils.RunWS((AlvarelWS_CMD)state, true, true), cmd);
        }

        public void ErrorAMKAGiven()
        {
            MessageBox.Show(this, "Ο ΑΜΚΑ του ασθενή δεν είναι έγκυρος.", "Ενημέρωση", MessageBoxButton.OK, MessageBoxImage.Warning);
            txtAMKA.Focus();
        }

        public void setPatientInfo(SearchPatientInfo patient)
        {
            txtAMKA.Text = patient.amka;
            txtPatient.Text = patient.lastName + " " + patient.firstName;
            txtTelephone.Text = patient.telephone;
            cmdPrescribe.IsEnabled = true;
        }

        private void cmbCategory_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ConsumableCategory category = cmbCategory.SelectedItem as ConsumableCategory;
            cmbICD10.ItemsSource = category == null ? null : category.ICD10s;
            cmbOpinionDuration.ItemsSource = category == null ? null : category.OpinionDurations;
            cmbICD10.SelectedIndex = 0;
            cmbOpinionDuration.SelectedIndex = 0;
        }

        private void cmbICD10_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ICD10ForConsumables icd10 = cmbICD10.SelectedItem as ICD10ForConsumables;
            cmbTreatmentDuration.ItemsSource = icd10 == null ? null : icd10.TreatmentDurations;
            cmbTreatmentDuration.SelectedIndex = 0;
            ListMaterials();
        }

        private void cmbTreatmentDuration_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ListMaterials();
        }

        /// <summary>
        /// The materials of the diagnosis that may be given for the treatment's duration; the
        /// doctor enters the quantity of those to prescribe.
        /// </summary>
        private void ListMaterials()
        {
            ICD10ForConsumables icd10 = cmbICD10.SelectedItem as ICD10ForConsumables;
            string duration = cmbTreatmentDuration.SelectedItem as string;
            materials = icd10 == null ? new List<ConsumableMaterialForSite>() : icd10.Materials
                .Where(m => m.TreatmentDurationsValidFor == null || m.TreatmentDurationsValidFor.Contains(duration))
                .Select(m => new ConsumableMaterialForSite { Code = m.Code, Description = m.Description, Quantity = "", Comments = "" }).ToList();
            gridMaterials.ItemsSource = materials;
        }

        private void cmdPrescribe_Click(object sender, RoutedEventArgs e)
        {
            gridMaterials.CommitEdit(DataGridEditingUnit.Row, true);
            ConsumableCategory category = (ConsumableCategory)cmbCategory.SelectedItem;
            ICD10ForConsumables icd10 = cmbICD10.SelectedItem as ICD10ForConsumables;
            List<ConsumableMaterialForSite> prescribed = materials.Where(m => !string.IsNullOrWhiteSpace(m.Quantity)).ToList();
            if (category.Code != "00000" && (icd10 == null || prescribed.Count == 0))
            {
                MessageBox.Show(this, "Επιλέξτε διάγνωση και συμπληρώστε την ποσότητα τουλάχιστον ενός υλικού.", "Ενημέρωση", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            DapiConsumablesCommand command = new DapiConsumablesCommand
            {
                username = MainViewModel._settingsManager.getSetting(SETTINGS_KIND.USERNAME_DAPI),
                password = MainViewModel._settingsManager.getSetting(SETTINGS_KIND.PASSWORD_DAPI),
                Category = category.Label,
                CategoryCode = category.Code,
                AMKA = txtAMKA.Text.Trim(),
                Telephone = txtTelephone.Text.Trim(),
                SanitaryStructure = (SanitaryStructure)cmbSanitaryStructure.SelectedItem,
                ICD10Code = icd10 == null ? "" : icd10.ICD10,
                ICD10CodeZeroParticipation = icd10 == null ? "" : icd10.Code,
                OpinionDuration = cmbOpinionDuration.SelectedItem as string ?? "",
                TreatmentDuration = cmbTreatmentDuration.SelectedItem as string ?? "",
                TreatmentMethod = (TreatmentMethod)cmbTreatmentMethod.SelectedItem,
                Materials = prescribed
            };
            Utils.OpenBrowser(Application.Current.MainWindow.Content, new Operations { operation = SyncOperation.DAPI_CONSUMABLES_PRESCRIBE, dapiConsumablesCmd = command });
            DialogResult = true;
        }
    }
}
