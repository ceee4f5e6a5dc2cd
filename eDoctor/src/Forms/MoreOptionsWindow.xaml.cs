using eDoctor.Common;
using eDoctor.ViewModel;
using Postman;
using System;
using System.Windows;

namespace eDoctor.Forms
{
    /// <summary>
    /// More options for the current patient (MainViewModel.PatientAMKA): bind the patient to the
    /// doctor's e-prescription user (WS_OPERATION_I_PRESCRIPTION_ACTIVE_USER_BIND), and convert a
    /// prescription to one sent to the patient without paper. Once bound, each prescription number
    /// the options are given is converted (RunWS subscribes Convert_Click to the view model).
    /// </summary>
    public partial class MoreOptionsWindow : Window
    {
        public MoreOptionsWindow()
        {
            InitializeComponent();
            DataContext = MoreOptionsWindowViewModel.viewModel;
            txtPatient.Text = "ΑΜΚΑ ασθενή: " + MainViewModel.PatientAMKA;
        }

        /// <summary>
        /// Sent on this thread: RunWS answers the window directly.
        /// </summary>
        private void Bind_Click(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(MainViewModel.PatientAMKA))
                return;
            AlvarelWS_CMD cmd = Utils.NewCommand(AlvarelWS_OPERATION.WS_OPERATION_I_PRESCRIPTION_ACTIVE_USER_BIND, this);
            cmd.data["amka"] = MainViewModel.PatientAMKA;
            Utils.RunWS(cmd, true, true);
        }

        /// <summary>
        /// Sends the prescription the view model holds to the patient without paper: from the
        /// button, and on each change of the view model once the patient is bound.
        /// </summary>
        public void Convert_Click(object sender, EventArgs e)
        {
            string barcode = MoreOptionsWindowViewModel.viewModel.PrescriptionBarcode;
            if (string.IsNullOrWhiteSpace(barcode))
                return;
            AlvarelWS_CMD cmd = Utils.NewCommand(AlvarelWS_OPERATION.NO_PAPER_PRESCRIPTION, this);
            cmd.data["preBarcode"] = barcode.Trim();
            Utils.callWsForSynt(cmd, null, false, true);
        }
    }
}
