/*
 * Searches a patient's self-monitoring questionnaires by AMKA. The search shows the locally stored
 * patient name and fetches the questionnaires from TrackerManager with the saved credentials and
 * the first stored doctor's details. It then asks the e-prescription service for the patient
 * through a WI_getPatient command. setPatientInfo stores the service's patient and shows the
 * selected questionnaire, which is displayed only when both a grid selection and that patient
 * exist. Export picks an XLS exporter by the questionnaire's kind. LoadControl must run before any
 * search or export, since the repositories use the context it creates.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using CommonServiceLocator;
using eDoctor.Common.XlsExporters.MyHealthExporters;
using eDoctor.Model;
using eDoctor.Repositories;
using eDoctor.ViewModel;
using Microsoft.Practices.EnterpriseLibrary.ExceptionHandling;
using Model.DoctorApi.GeneratedClassFromXSD.SearchPatientInfo;
using Postman;
using Utilities;

namespace eDoctor.Common.Controls
{
    /// <summary>
    /// The questionnaires tab of the searches: a patient's self-monitoring questionnaires with
    /// their answers, from the questionnaire service (TrackerManager), and the answers of one
    /// exported to XLS by its kind. The data context lives from LoadControl to UnloadControl.
    /// </summary>
    public partial class UCPatientQuestionnaire : UserControl
    {
        /// <summary>
        /// Created in LoadControl and disposed in UnloadControl; it is null outside that span.
        /// </summary>
        private IDataContext _context;
        /// <summary>
        /// Set only after the questionnaires have been fetched, and used by export to name the file
        /// and find the patient.
        /// </summary>
        private string searchedAMKA;
        /// <summary>
        /// The searched patient as the e-prescription service describes them.
        /// </summary>
        private SearchPatientInfo searchedPatient;

        public UCPatientQuestionnaire()
        {
            InitializeComponent();
        }

        public void LoadControl()
        {
            _context = ServiceLocator.Current.GetInstance<IDataContext>();
        }

        public void UnloadControl()
        {
            gridQuestionnaires.ItemsSource = null;
            // Unloading hides the questionnaire display along with clearing the grid.
            ucQuestionnaireDisplay.Visibility = Visibility.Collapsed;
            if (_context != null)
                _context.Dispose();
            _context = null;
        }

        public void ShowQuestionnairesForAMKA(string amka)
        {
            txtAMKA.Text = amka;
            // The search handler reads neither argument, so passing null for the event args is
            // harmless.
            btnSearch_Click(this, null);
        }

        public void ErrorAMKAGiven()
        {
            MessageBox.Show("Ο ΑΜΚΑ του ασθενή δεν είναι έγκυρος.", "Ενημέρωση", MessageBoxButton.OK, MessageBoxImage.Warning);
            txtAMKA.Focus();
        }

        public void setPatientInfo(SearchPatientInfo patient)
        {
            // The service's name, surname first, replaces the local name shown by the search.
            txtPatient.Text = patient.lastName + " " + patient.firstName;
            searchedPatient = patient;
            // Calling this again shows a questionnaire that was selected before the patient's
            // details arrived.
            ShowSelectedQuestionnaire();
        }

        private void gridQuestionnaires_SelectionChanged(object sender, Telerik.Windows.Controls.SelectionChangeEventArgs e)
        {
            ShowSelectedQuestionnaire();
        }

        /// <summary>
        /// The chosen questionnaire with its answers, once the service has described the patient.
        /// </summary>
        private void ShowSelectedQuestionnaire()
        {
            EasyHealthQuestionaireAnswers questionnaire = gridQuestionnaires.SelectedItem as EasyHealthQuestionaireAnswers;
            // Both are needed because the display takes the service's patient together with the
            // answers.
            if (questionnaire == null || searchedPatient == null)
            {
                ucQuestionnaireDisplay.Visibility = Visibility.Collapsed;
                return;
            }
            ucQuestionnaireDisplay.setQuestionnaire(searchedPatient, questionnaire);
            ucQuestionnaireDisplay.Visibility = Visibility.Visible;
        }

        private void btnSearch_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                string amka = txtAMKA.Text.Trim();
                if (!Regex.IsMatch(amka, "^[0-9]{11}$"))
                {
                    ErrorAMKAGiven();
                    return;
                }

                // A patient not stored locally leaves the name blank until setPatientInfo fills
                // it.
                Patient patient = new PatientRepository(_context).SearchPatientsByAMKA(amka).FirstOrDefault();
                txtPatient.Text = patient == null ? "" : patient.PersonalDetail.Surname + " " + patient.PersonalDetail.Name;
                // As elsewhere, the doctor is the first row of a one-row page.
                Doctor doctor = new DoctorRepository(_context).GetPage(0, 1).FirstOrDefault();

                string username = MainViewModel._settingsManager.getSetting(SETTINGS_KIND.USERNAME);
                string password = MainViewModel._settingsManager.getSetting(SETTINGS_KIND.PASSWORD);
                string pass;
                // The credentials go as base64 of "username:password", while the username and AMKA
                // are passed through createHash. The doctor's speciality title is sent as an empty
                // string when there is no speciality.
                List<EasyHealthQuestionaireAnswers> questionnaires = new TrackerManager().GetPatientData(out pass,
                    Convert.ToBase64String(Encoding.UTF8.GetBytes(username + ":" + password)), Utilities.Utils.createHash(username), Utilities.Utils.createHash(amka),
                    doctor.PersonalDetail.Name, doctor.PersonalDetail.Surname, doctor.Speciality != null ? doctor.Speciality.Title : "", doctor.PersonalDetail.MobileNumber);

                // These are reached only if the fetch did not throw; a failed search leaves the
                // previous AMKA and patient in place.
                searchedAMKA = amka;
                // Cleared so the new questionnaires aren't shown with the previous patient until
                // setPatientInfo runs.
                searchedPatient = null;
                // A null result becomes an empty grid, and the no-questionnaires message waits
                // until the patient request has been sent.
                gridQuestionnaires.ItemsSource = questionnaires ?? new List<EasyHealthQuestionaireAnswers>();
                // The patient's details come back to setPatientInfo.
                AlvarelWS_CMD cmd = Utils.NewCommand(AlvarelWS_OPERATION.WI_getPatient, this);
                cmd.data["amka"] = amka;
                Utils.callWsForSynt(cmd);
                if (questionnaires == null)
                    MessageBox.Show("Δεν βρέθηκαν ερωτηματολόγια του ασθενή.", "Ενημέρωση", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            catch (Exception ex)
            {
                ExceptionPolicy.HandleException(ex, "UIPolicy");
                MessageBox.Show("Σφάλμα κατά την αναζήτηση ερωτηματολογίων.", "Σφάλμα", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// The answers of the chosen questionnaire, in the sheet of its kind, into the receipts
        /// folder; the file opens when written.
        /// </summary>
        private void btnExport_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Export uses the grid's selection and the AMKA of the last successful search, not
                // the text box.
                EasyHealthQuestionaireAnswers questionnaire = gridQuestionnaires.SelectedItem as EasyHealthQuestionaireAnswers;
                if (questionnaire == null)
                {
                    MessageBox.Show("Επιλέξτε ένα ερωτηματολόγιο.", "Ενημέρωση", MessageBoxButton.OK, MessageBoxImage.Information);
                    return;
                }
                // The patient may be null when the AMKA is not stored locally, and is passed on as
                // it is.
                Patient patient = new PatientRepository(_context).SearchPatientsByAMKA(searchedAMKA).FirstOrDefault();
                Doctor doctor = new DoctorRepository(_context).GetPage(0, 1).FirstOrDefault();
                // The doctor's name is given as surname then name.
                string doctorAcronym = doctor.PersonalDetail.Surname + " " + doctor.PersonalDetail.Name;
                // The folder setting is joined directly to the name, so it must end with a path
                // separator. The name is "Questionnaire_", the AMKA and an "_ddMMyyyy_HH_mm_ss"
                // timestamp.
                string fileName = AppConfigManager.PATIENT_RECEIPTS_FOLDER + "Questionnaire_" + searchedAMKA + DateTime.Now.ToString("_ddMMyyyy_HH_mm_ss") + ".xls";

                XlsQuestionnariesExporters exporter = new XlsQuestionnariesExporters();
                // The kinds are tested in this order. A questionnaire of none of the four kinds
                // writes no file and shows no message.
                if (questionnaire.IsDiabetes())
                    exporter.XlsDiabetesExporter(questionnaire.Answers, doctorAcronym, fileName, patient);
                else if (questionnaire.IsPressure())
                    exporter.XlsPressureExporter(questionnaire.Answers, doctorAcronym, fileName, patient);
                else if (questionnaire.IsBodyPain())
                    exporter.XlsBodyPainExporter(questionnaire.Answers, doctorAcronym, fileName, patient);
                else if (questionnaire.IsEpilepsy())
                    exporter.XlsEpilepsyExporter(questionnaire.Answers, doctorAcronym, fileName, patient);
            }
            catch (Exception ex)
            {
                // Failures from the repositories or an exporter end here with a logged error and a
                // message.
                ExceptionPolicy.HandleException(ex, "UIPolicy");
                MessageBox.Show("Σφάλμα κατά την εξαγωγή του ερωτηματολογίου.", "Σφάλμα", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
    }
}
