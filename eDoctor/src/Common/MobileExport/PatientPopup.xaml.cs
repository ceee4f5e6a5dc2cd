/*
 * Fills a popup window with one patient's summary: name, birth date, AMKA, diagnosis titles, and
 * the commercial names of the medicines across all prescriptions.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace eDoctor.Common.MobileExport
{
    /// <summary>
    /// Interaction logic for PatientPopup.xaml
    /// </summary>
    public partial class PatientPopup : Window
    {
        public PatientPopup(PatientDataExport patientDataExport )
        {
            InitializeComponent();
            txtSurnameName.Text = patientDataExport.Surname + " " + patientDataExport.Name;
            txtBirthDate.Text = patientDataExport.dtBirthDate.ToShortDateString();
            txtAMKA.Text = patientDataExport.AMKA;
            txtLastVisit.Text = "27/12/2020";
            String allIcd10s = "";
            // Each title is followed by ", ", and the joined text is cut to at most 100
            // characters. A short list keeps its trailing separator, and an empty list gives an
            // empty string.
            foreach (PatientICD10Export icd10 in patientDataExport.ICD10s) allIcd10s+= icd10.Title + ", ";
            txtICD10s.Text = allIcd10s.Substring(0, allIcd10s.Length > 100 ? 100 : allIcd10s.Length);
            String allMeds = "";
            foreach (var presc in patientDataExport.Prescriptions) foreach (var med in presc.Medicines) allMeds+= med.CommercialName + ", ";
            txtMeds.Text = allMeds.Substring(0, allMeds.Length > 100 ? 100 : allMeds.Length);
        }
    }
}
