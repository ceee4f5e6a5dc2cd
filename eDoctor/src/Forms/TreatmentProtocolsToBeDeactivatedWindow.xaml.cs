/*
 * Shows a yes/no confirmation for deactivating one treatment protocol of a patient. The
 * constructor stores the patient AMKA, the selected protocol and the deactivation data, then binds
 * the window to itself. On Yes it builds a deactivation command from the stored settings and the
 * selected protocol id and hands it to the shared web-service helper, passing the window itself
 * along. The public TreatmentProtocolsDeactivatedSuccessfully sets DialogResult to true, and No
 * sets it to false.
 */
using eDoctor.Common;
using GalaSoft.MvvmLight.Messaging;
using Microsoft.Practices.EnterpriseLibrary.ExceptionHandling;
using System;
using System.Windows;
using System.Windows.Controls;
using Telerik.Windows.Controls;
using eDoctor.ViewModel;
using Postman;
using Model.DoctorApi.GeneratedClassFromXSD.GetTreatmentProtocolsToBeDeactivated;
using Model.DoctorApi.GeneratedClassFromXSD.GetUsedTreatmentProtocolsAndDiagnosisByDoctor;
using CollectionItem = Model.DoctorApi.GeneratedClassFromXSD.GetUsedTreatmentProtocolsAndDiagnosisByDoctor.CollectionItem;

namespace eDoctor.Forms
{
    public partial class TreatmentProtocolsToBeDeactivatedWindow : Window
    {
        private CollectionItem _TreatmentProtocolSelected;
        private GetTreatmentProtocolsToBeDeactivated _GetTreatmentProtocolsToBeDeactivated;

        public string PatientAMKA { get; set; }

        public CollectionItem TreatmentProtocolSelected
        {
            get { return _TreatmentProtocolSelected; }
            set { this._TreatmentProtocolSelected = value; }
        }

        public GetTreatmentProtocolsToBeDeactivated GetTreatmentProtocolsToBeDeactivated
        {
            get { return _GetTreatmentProtocolsToBeDeactivated; }
            set { this._GetTreatmentProtocolsToBeDeactivated = value; }
        }

        public TreatmentProtocolsToBeDeactivatedWindow(string strPatientAMKA, CollectionItem treatmentProtocol, GetTreatmentProtocolsToBeDeactivated getTreatmentProtocolsToBeDeactivated)
        {
            InitializeComponent();
            PatientAMKA = strPatientAMKA;
            TreatmentProtocolSelected = treatmentProtocol;
            GetTreatmentProtocolsToBeDeactivated = getTreatmentProtocolsToBeDeactivated;
            // The window is its own DataContext, so the XAML bindings resolve against the
            // properties above.
            this.DataContext = this;
        }

        public void TreatmentProtocolsDeactivatedSuccessfully()
        {
            // Setting DialogResult on a window opened with ShowDialog closes it and returns true
            // to the opener.
            this.DialogResult = true;
        }

        private void ButtonYes_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Any failure while building or sending the command, such as a null
                // TreatmentProtocolSelected, is caught below.
                AlvarelWS_CMD cmdIsAsfalismeni = new AlvarelWS_CMD();
                cmdIsAsfalismeni.ws_docUsername = eDoctor.ViewModel.MainViewModel._settingsManager.getSetting(SETTINGS_KIND.USERNAME);
                cmdIsAsfalismeni.ws_docPassword = eDoctor.ViewModel.MainViewModel._settingsManager.getSetting(SETTINGS_KIND.PASSWORD);
                cmdIsAsfalismeni.wsOperation = AlvarelWS_OPERATION.DEACTIVATE_TREATMENT_PROTOCOLS;
                // The protocol id comes from the selection passed to the constructor, and the
                // patient is identified by the stored AMKA.
                cmdIsAsfalismeni.data["trProtocolId"] = TreatmentProtocolSelected.treatmentProtocol.id;
                cmdIsAsfalismeni.data["amka"] = PatientAMKA;
                cmdIsAsfalismeni.data["body"] = "";
                // The window puts itself in the command data under "WSCaller", which gives the
                // call path a reference back to this dialog.
                cmdIsAsfalismeni.data["WSCaller"] = this;

                Common.Utils.callWsForSynt(cmdIsAsfalismeni, null, false, true);
            }
            catch (Exception ex)
            {
                // The exception is handled under the "UIPolicy" policy before the user sees a
                // generic error box, and the dialog stays open.
                ExceptionPolicy.HandleException(ex, "UIPolicy");
                MessageBox.Show("Σφάλμα κατά την απενεργοποίηση θεραπευτικού πρωτοκόλλου.", "Σφάλμα", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void ButtonNo_Click(object sender, RoutedEventArgs e)
        {
            // Closes the dialog with a false result and sends no command.
            this.DialogResult = false;
        }

    }

}
