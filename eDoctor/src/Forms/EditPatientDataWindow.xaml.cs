/*
 * Loads the given patient into the form and sends the edited patient as XML in a WI_updatePatient
 * command, keyed by the record's unchanged AMKA. On success, PatientUpdated replaces PatientInfo
 * with the record the service returns. A number of exactly 20 characters marks a European-card
 * patient, which enables the name, county and card fields. Birth date, sex, country and the
 * insurance flags are always copied from the original record.
 */
using eDoctor.Common;
using eDoctor.Entities;
using eDoctor.ViewModel;
using Microsoft.Practices.EnterpriseLibrary.ExceptionHandling;
using Model.DoctorApi.GeneratedClassFromXSD.SearchPatientInfo;
using Postman;
using System;
using System.Windows;

namespace eDoctor.Forms
{
    /// <summary>
    /// Changes a patient's details at the service: the contact details of a patient with an AMKA;
    /// for a patient with a European card (a 20-character number) also the name and the card.
    /// Closes with true and the patient as the service holds them after the change.
    /// </summary>
    public partial class EditPatientDataWindow : Window
    {
        public PatientInfo PatientInfo { get; private set; }

        public EditPatientDataWindow(PatientInfo patientInfo)
        {
            InitializeComponent();
            PatientInfo = patientInfo;
            // An 11-character AMKA gives false here, and a null AMKA gives false instead of
            // throwing on Length.
            bool european = patientInfo.AMKA != null && patientInfo.AMKA.Length == 20;
            txtAMKA.Text = patientInfo.AMKA;
            txtFirstName.Text = patientInfo.FirstName;
            txtLastName.Text = patientInfo.LastName;
            txtAddress.Text = patientInfo.Address;
            txtPostalCode.Text = patientInfo.PostalCode;
            txtCity.Text = patientInfo.City;
            txtCounty.Text = patientInfo.County;
            txtTelephone.Text = patientInfo.Telephone;
            txtEmail.Text = patientInfo.Email;
            txtEuRegistryNo.Text = patientInfo.euRegistryNo;
            dtEuCardStartDate.SelectedDate = patientInfo.euCardStartDate;
            dtEuCardExpiration.SelectedDate = patientInfo.euCardExpiration;
            // Only these go to the service for a patient with an AMKA.
            txtFirstName.IsEnabled = txtLastName.IsEnabled = txtCounty.IsEnabled = european;
            // The card fields follow the same rule; for an AMKA patient they keep the loaded
            // values, which are then sent back unchanged.
            txtEuRegistryNo.IsEnabled = dtEuCardStartDate.IsEnabled = dtEuCardExpiration.IsEnabled = european;
        }

        private void Save_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // A new object is built rather than editing PatientInfo, so a failed or refused
                // save leaves PatientInfo as the record the window opened with.
                PatientInfo changed = new PatientInfo
                {
                    AMKA = PatientInfo.AMKA, FirstName = txtFirstName.Text.Trim(), LastName = txtLastName.Text.Trim(), BirthDate = PatientInfo.BirthDate,
                    Sex = PatientInfo.Sex, Country = PatientInfo.Country, Address = txtAddress.Text.Trim(), PostalCode = txtPostalCode.Text.Trim(),
                    City = txtCity.Text.Trim(), County = txtCounty.Text.Trim(), Telephone = txtTelephone.Text.Trim(), Email = txtEmail.Text.Trim(),
                    euPpa = PatientInfo.euPpa, euInsurance = PatientInfo.euInsurance, euRegistryNo = txtEuRegistryNo.Text.Trim(),
                    euCardStartDate = dtEuCardStartDate.SelectedDate, euCardExpiration = dtEuCardExpiration.SelectedDate
                };
                AlvarelWS_CMD cmd = Utils.NewCommand(AlvarelWS_OPERATION.WI_updatePatient, this);
                // The key is the AMKA from the original record, not the text box, so edits to
                // txtAMKA are never sent.
                cmd.data["amka"] = PatientInfo.AMKA;
                // A separate converter from the one used for creating patients builds the update
                // body.
                cmd.data["body"] = ConvertersFromModelToUIClass.convertPatientInfoForEditToXML(changed);
                Utils.callWsForSynt(cmd, null, false, true);
            }
            catch (Exception ex)
            {
                ExceptionPolicy.HandleException(ex, "UIPolicy");
                MessageBox.Show("Σφάλμα κατά την ενημέρωση των στοιχείων του ασθενή.", "Σφάλμα", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        public void PatientUpdated(SearchPatientInfo searchPatientInfo)
        {
            // The caller gets the record as the service holds it after the change, not the values
            // typed into the form.
            PatientInfo = ConvertersFromModelToUIClass.convertToPatientInfo(searchPatientInfo);
            DialogResult = true;
        }

        public void UpdatePatientError(string strMessage)
        {
            // The window stays open and PatientInfo is unchanged, so the user can retry.
            MessageBox.Show(this, strMessage, "Σφάλμα", MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }
}
