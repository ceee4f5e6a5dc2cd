using Model.DoctorApi.GeneratedClassFromXSD.SearchPatientInfo;
using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace eDoctor.Common.Controls
{
    /// <summary>
    /// Interaction logic for UCQuestionnaireDisplay.xaml
    /// </summary>
    public partial class UCQuestionnaireDisplay : UserControl
    {
        public UCQuestionnaireDisplay()
        {
            // Loads the XAML and sets the named fields; use them only after this call.
            InitializeComponent();
        }

        /// <summary>
        /// Shows a patient's self-monitoring questionnaire: the patient as the e-prescription
        /// service describes them, the questionnaire in the second group (its id, type, dates,
        /// whether it is enabled, whether the answers stay within the alert limits, the limits) and
        /// its answers, one row per time the patient answered, in the first grid. The second grid
        /// has nothing to show and is hidden.
        /// </summary>
        public void setQuestionnaire(SearchPatientInfo patient, EasyHealthQuestionaireAnswers questionnaire)
        {
            patientFullName.Text = patient.lastName + " " + patient.firstName;
            patientBirthDate.Text = patient.birthDate;
            patientSex.Text = patient.sex?.name;
            patientTelephone.Text = patient.telephone;
            patientAddress.Text = patient.address;
            patientCity.Text = patient.city;
            patientPostalCode.Text = patient.postalCode;
            patientAMKA.Text = patient.amka;
            PatientActiveInsurance insurance = patient.activeInsurances?.FirstOrDefault();
            InsuranceAgency.Text = insurance?.socialInsurance?.name;
            InsuranceDirection.Text = insurance?.memberType?.name;

            visBarcode.Text = questionnaire.ID;
            visReason.Text = questionnaire.Type;
            visStartDate.Text = questionnaire.StartDate.ToString("dd/MM/yyyy", CultureInfo.InvariantCulture);
            visEndDate.Text = questionnaire.EndDate.ToString("dd/MM/yyyy", CultureInfo.InvariantCulture);
            visStatus.Text = questionnaire.IsEnabled ? "Ενεργό" : "Ανενεργό";
            visInQuota.Text = questionnaire.Alert ? "ΟΧΙ" : "ΝΑΙ";
            CustomQuestionnaireAlert limits = questionnaire.CustomAlerts;
            visNotes.Text = limits == null ? "" :
                "Γλυκόζη προγευματική " + limits.GlikoziProgevmatikiMin + "-" + limits.GlikoziProgevmatikiMax +
                ", μεταγευματική έως " + limits.GlikoziMetagevmatikiMax +
                ", συστολική έως " + limits.SistolikiMax + ", διαστολική έως " + limits.DiastolikiMax;

            gridPrescriptions.ItemsSource = questionnaire.Answers
                .OrderByDescending(a => a.DateTaken)
                .Select(a => new
                {
                    Ημερομηνία = a.DateTaken.ToString("dd/MM/yyyy HH:mm", CultureInfo.InvariantCulture),
                    Απαντήσεις = string.Join(", ", (a.AnswerList ?? Enumerable.Empty<Tracker.SingleAnswer>())
                        .OrderBy(s => s.number)
                        .Select(s => s.value ?? string.Join("/", s.values ?? Enumerable.Empty<string>())))
                })
                .ToList();
            pnlReferrals.Visibility = Visibility.Collapsed;
        }
    }
}
