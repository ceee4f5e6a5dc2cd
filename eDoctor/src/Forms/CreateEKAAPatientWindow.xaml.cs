/*
 * Collects the details of a patient insured in another EU country, checks the required fields, and
 * sends them as XML in a WI_createPatient command built for this window. On load it sends a
 * WI_getPatientData command. The gender and country lists are supplied through the SearchGenders
 * and SearchCountries properties, whose setters also fill the two combo boxes. PatientInfo is set
 * before the command is sent, so it holds the entered values even if the service then refuses
 * them. EKAAPatientCreated and SaveEKAAPatientError handle the two outcomes.
 */
using eDoctor.Common;
using eDoctor.Entities;
using eDoctor.ViewModel;
using Microsoft.Practices.EnterpriseLibrary.ExceptionHandling;
using Model.DoctorApi.GeneratedClassFromXSD.SearchCountries;
using Model.DoctorApi.GeneratedClassFromXSD.SearchGenders;
using Postman;
using System;
using System.Windows;

namespace eDoctor.Forms
{
    /// <summary>
    /// Enters at the service a patient insured in another EU country, who holds a European Health
    /// Insurance Card (EKAA) and has a 20-character number instead of an AMKA. The genders and
    /// countries of the form come from the service. Closes with true once the patient is entered;
    /// PatientInfo then holds what was entered.
    /// </summary>
    public partial class CreateEKAAPatientWindow : Window
    {
        /// <summary>
        /// Backing field; the setter below keeps cmbSex in step with it.
        /// </summary>
        private SearchGenders _searchGenders;
        private SearchCountries _searchCountries;

        public PatientInfo PatientInfo { get; private set; }

        public SearchGenders SearchGenders
        {
            get { return _searchGenders; }
            set
            {
                _searchGenders = value;
                // A null value clears the combo box instead of throwing; otherwise its item list
                // becomes the choices.
                cmbSex.ItemsSource = value == null ? null : value.item;
            }
        }

        public SearchCountries SearchCountries
        {
            get { return _searchCountries; }
            set
            {
                _searchCountries = value;
                // Countries come from the contents list, so setting null likewise empties
                // cmbCountry.
                cmbCountry.ItemsSource = value == null ? null : value.contents;
            }
        }

        public CreateEKAAPatientWindow()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The command carries only the window and no data.
            Utils.callWsForSynt(Utils.NewCommand(AlvarelWS_OPERATION.WI_getPatientData, this), null, false, true);
        }

        private void Save_Click(object sender, RoutedEventArgs e)
        {
            // The number must be exactly 20 characters after trimming, so a 19-character entry is
            // refused. Address, postal code, city, telephone, email, registry number and card
            // start date may be left empty.
            if (txtAMKA.Text.Trim().Length != 20 || txtFirstName.Text.Trim() == "" || txtLastName.Text.Trim() == "" || !dtBirthDate.SelectedDate.HasValue
                || cmbSex.SelectedItem == null || cmbCountry.SelectedItem == null || txtEuSocialInsurance.Text.Trim() == "" || !dtEuCardExpiration.SelectedDate.HasValue)
            {
                MessageBox.Show(this, "Συμπληρώστε τον αριθμό (20 χαρακτήρες), το ονοματεπώνυμο, την ημερομηνία γέννησης, το φύλο, τη χώρα, τον φορέα και τη λήξη της κάρτας.", "Προειδοποίηση", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            try
            {
                // euPpa is set to true for every patient entered here. The selected items are cast
                // to ListItem and PageItem, the element types of the two lists.
                PatientInfo = new PatientInfo
                {
                    AMKA = txtAMKA.Text.Trim(), FirstName = txtFirstName.Text.Trim(), LastName = txtLastName.Text.Trim(), BirthDate = dtBirthDate.SelectedDate,
                    Sex = (ListItem)cmbSex.SelectedItem, Country = (PageItem)cmbCountry.SelectedItem, Address = txtAddress.Text.Trim(),
                    PostalCode = txtPostalCode.Text.Trim(), City = txtCity.Text.Trim(), Telephone = txtTelephone.Text.Trim(), Email = txtEmail.Text.Trim(),
                    euPpa = true, euSocialInsurance = txtEuSocialInsurance.Text.Trim(), euRegistryNo = txtEuRegistryNo.Text.Trim(),
                    euCardStartDate = dtEuCardStartDate.SelectedDate, euCardExpiration = dtEuCardExpiration.SelectedDate
                };
                AlvarelWS_CMD cmd = Utils.NewCommand(AlvarelWS_OPERATION.WI_createPatient, this);
                // The body is the XML form of the same PatientInfo the caller will read.
                cmd.data["body"] = ConvertersFromModelToUIClass.convertPatientInfoToXML(PatientInfo);
                Utils.callWsForSynt(cmd, null, false, true);
            }
            catch (Exception ex)
            {
                // Anything thrown while building or sending the command goes to the "UIPolicy"
                // exception policy, and the user sees a generic error.
                ExceptionPolicy.HandleException(ex, "UIPolicy");
                MessageBox.Show("Σφάλμα κατά την καταχώρηση του ασθενή.", "Σφάλμα", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        public void EKAAPatientCreated()
        {
            // Setting DialogResult closes a window opened with ShowDialog and makes that call
            // return true; the caller then reads PatientInfo.
            DialogResult = true;
        }

        public void SaveEKAAPatientError(string strMessage)
        {
            // The window stays open, so the user can correct the fields and save again.
            MessageBox.Show(this, strMessage, "Σφάλμα", MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }
}
