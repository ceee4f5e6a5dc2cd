using System.Text.RegularExpressions;
using System.Windows;
using eDoctor.Common;
using eDoctor.ViewModel;
using Model.DoctorApi.GeneratedClassFromXSD.SearchPatientInfo;
using Postman;

namespace eDoctor
{
    /// <summary>
    /// An opinion for the consumables of a patient, prescribed through the e-prescription service
    /// (WS_OPERATION_DAPI_CONSUMABLES_PRESCRIBE) for the AMKA given; a refused AMKA comes back to
    /// ErrorAMKAGiven, the patient's details to setPatientInfo.
    /// </summary>
    public partial class EKPYConsumablesWindow : Window
    {
        /// <summary>
        /// The page that opened the window.
        /// </summary>
        public string NavigatedFrom { get; set; }

        public EKPYConsumablesWindow(string amka, object caller)
        {
            InitializeComponent();
            txtAMKA.Text = amka;
        }

        private void cmdPrescribe_Click(object sender, RoutedEventArgs e)
        {
            if (!Regex.IsMatch(txtAMKA.Text.Trim(), "^[0-9]{11}$"))
            {
                ErrorAMKAGiven();
                return;
            }
            AlvarelWS_CMD cmd = new AlvarelWS_CMD();
            cmd.ws_docUsername = MainViewModel._settingsManager.getSetting(SETTINGS_KIND.USERNAME);
            cmd.ws_docPassword = MainViewModel._settingsManager.getSetting(SETTINGS_KIND.PASSWORD);
            cmd.wsOperation = AlvarelWS_OPERATION.WS_OPERATION_DAPI_CONSUMABLES_PRESCRIBE;
            cmd.data["amka"] = txtAMKA.Text.Trim();
            cmd.data["WSCaller"] = this;
            // RunWS shows the service's answer; a refused AMKA comes back to ErrorAMKAGiven.
            Utilities.Utils.CallAsync(state => Utils.RunWS((AlvarelWS_CMD)state, true, true), cmd);
        }

        public void ErrorAMKAGiven()
        {
            MessageBox.Show(this, "Ο ΑΜΚΑ του ασθενή δεν είναι έγκυρος.", "Ενημέρωση", MessageBoxButton.OK, MessageBoxImage.Warning);
            txtAMKA.Focus();
        }

        public void setPatientInfo(SearchPatientInfo patient)
        {
            txtPatient.Text = patient.lastName + " " + patient.firstName;
            txtTelephone.Text = patient.telephone;
        }
    }
}
