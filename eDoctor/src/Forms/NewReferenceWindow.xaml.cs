/*
 * On load it asks with WI_getRelocationData for the doctor categories and specialities that fill
 * the two combo boxes. Save requires both choices and a diagnosis. It then builds a JSReference
 * from a JSON template file and sends it with the active visit id in a WI_relocate command.
 * ReferenceSaved shows the barcode from the service's JSON answer and closes the dialog with true.
 */
using eDoctor.Common;
using eDoctor.ViewModel;
using Microsoft.Practices.EnterpriseLibrary.ExceptionHandling;
using Model.DoctorApi.GeneratedClassFromXSD.SearchCategoriesOfReferenceDoctors;
using Model.DoctorApi.GeneratedClassFromXSD.SearchMedicalSpecialities;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Postman;
using Postman.JsonGeneratedClasses;
using Postman.JsonGeneratedClasses.References;
using Postman.JsonModels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace eDoctor.Forms
{
    /// <summary>
    /// A new reference (παραπομπή) of the patient to another doctor, of a category of doctors and
    /// a speciality that the service lists, with the diagnosis and comments; the doctor it is made
    /// to finds it by the number the service gives it. Closes with true once it is kept.
    /// </summary>
    public partial class NewReferenceWindow : Window
    {
        private readonly string _patientAMKA;
        /// <summary>
        /// Sent beside the reference in the command, not inside it.
        /// </summary>
        private readonly string _activeVisitId;

        public NewReferenceWindow(string patientAMKA, string activeVisitId)
        {
            InitializeComponent();
            _patientAMKA = patientAMKA;
            _activeVisitId = activeVisitId;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            Utils.callWsForSynt(Utils.NewCommand(AlvarelWS_OPERATION.WI_getRelocationData, this), null, false, true);
        }

        public void ReferenceDoctorsDataRetrieved(List<SearchCategoriesOfReferenceDoctors> categories, List<SearchMedicalSpecialities> specialities)
        {
            // Pages are merged into one list each, skipping pages without contents; the id of the
            // chosen item is what goes into the reference.
            cmbCategory.ItemsSource = categories.Where(page => page.contents != null).SelectMany(page => page.contents).ToList();
            cmbSpecialty.ItemsSource = specialities.Where(page => page.contents != null).SelectMany(page => page.contents).ToList();
        }

        private void Save_Click(object sender, RoutedEventArgs e)
        {
            // The next-examination date and the comments are optional.
            if (cmbCategory.SelectedItem == null || cmbSpecialty.SelectedItem == null || txtDiagnosis.Text.Trim() == "")
            {
                MessageBox.Show(this, "Επιλέξτε κατηγορία ιατρού και ειδικότητα και συμπληρώστε τη διάγνωση.", "Προειδοποίηση", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            try
            {
                AlvarelWS_CMD cmd = Utils.NewCommand(AlvarelWS_OPERATION.WI_relocate, this);
                cmd.data["Reference"] = GetJSReferenceFromControls();
                cmd.data["activeVisitId"] = _activeVisitId;
                Utils.callWsForSynt(cmd, null, false, true);
            }
            catch (Exception ex)
            {
                ExceptionPolicy.HandleException(ex, "UIPolicy");
                MessageBox.Show("Σφάλμα κατά την καταχώρηση της παραπομπής.", "Σφάλμα", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// The reference from the template: the category and the speciality go in its items, the
        /// diagnosis and comments in its fields; its diagnosis lists are empty.
        /// </summary>
        private JSReference GetJSReferenceFromControls()
        {
            // The template is read from its file again on every save.
            JSReference template = JsonConvert.DeserializeObject<JSReference>(XMLandJsonUtils.LoadJsonDocument(Postman.Services.Service.referenceJsonModel_FilePathName).ToString());
            // The deep copy is the one edited, so the template's first referenceReferences entry
            // is still there to clone after the copy's list is cleared.
            JSReference reference = JSObject.DeepClone(template);
            // All lists are cleared so nothing carried in the template is sent as a diagnosis or
            // reference item.
            reference.icd10s.value.Clear();
            reference.icpc2s.value.Clear();
            reference.relatedDiseaseIcd10s.value.Clear();
            reference.relatedDiseaseIcpc2s.value.Clear();
            reference.closingIcd10s.value.Clear();
            reference.closingIcpc2s.value.Clear();
            reference.referenceReferences.value.Clear();
            reference.patientAMKA.value = _patientAMKA;
            reference.referenceStatusCode.value = "active";
            reference.referenceCustomDiagnosis.value = txtDiagnosis.Text.Trim();
            reference.referenceComments.value = txtComments.Text.Trim();
            if (dtNextExamination.SelectedDate.HasValue)
                reference.referenceNextExaminationDateTime.value = string.Format("{0:yyyyMMdd}", dtNextExamination.SelectedDate.Value);
            // This adds exactly two entries, one per key. Each clones the template's first
            // referenceReferences entry and sets its id to the key and its value to the selected
            // id, so the template must hold at least one such entry.
            foreach (KeyValuePair<string, string> item in new Dictionary<string, string>
            {
                { "referenceDoctorCategory", ((global::Model.DoctorApi.GeneratedClassFromXSD.SearchCategoriesOfReferenceDoctors.PageItem)cmbCategory.SelectedItem).id },
                { "referenceSpeciality", ((global::Model.DoctorApi.GeneratedClassFromXSD.SearchMedicalSpecialities.PageItem)cmbSpecialty.SelectedItem).id }
            })
            {
                Value2 value = JSObject.DeepClone(template.referenceReferences.value[0]);
                value.itemID.value = item.Key;
                value.itemValue.value = item.Value;
                reference.referenceReferences.value.Add(value);
            }
            // Characters are escaped by JSEntitiesEscaper before the reference is put in the
            // command.
            return JSEntitiesEscaper.GetEscapedCharactersJSReference(reference);
        }

        /// <summary>
        /// The service kept the reference: its number is shown for the patient.
        /// </summary>
        public void ReferenceSaved(string strReference)
        {
            // The answer is parsed as JSON and its barcode field is shown; DialogResult true then
            // closes the dialog.
            MessageBox.Show(this, "Η παραπομπή καταχωρήθηκε με αριθμό " + (string)JObject.Parse(strReference)["barcode"] + ".", "Ενημέρωση", MessageBoxButton.OK, MessageBoxImage.Information);
            DialogResult = true;
        }
    }
}
