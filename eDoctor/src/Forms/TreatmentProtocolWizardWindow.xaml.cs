/*
 * Hosts the step control ucStep for one of a patient's treatment protocols and passes the
 * service's wizard answers on to it. With a protocol given, the window shows it at once. Without
 * one, Window_Loaded asks the service for the patient's protocols under the AMKA,
 * setPatientTreatmentProtocols fills cmbProtocols, and the chosen protocol goes to ucStep. Step
 * repeats built by ucStep are sent with this window as caller, and the
 * ISetTreatmentProtocolWizardData methods here forward each answer unchanged to ucStep. A
 * submitted step, or a deactivation from ucStep or from the deactivation window, closes the wizard
 * with true.
 */
using eDoctor.Common;
using Model.DoctorApi.GeneratedClassFromXSD.GetDiagnosisOfTreatmentProtocol;
using Model.DoctorApi.GeneratedClassFromXSD.GetGroupOfActiveSubOfTreatmentProtocolByStepOfPatient;
using Model.DoctorApi.GeneratedClassFromXSD.GetParameterOfTreatmentProtocolsByPatient;
using Model.DoctorApi.GeneratedClassFromXSD.GetStepOfTreatmentProtocolsByPatient;
using Model.DoctorApi.GeneratedClassFromXSD.GetTreatmentProtocolsToBeDeactivated;
using Model.DoctorApi.GeneratedClassFromXSD.GetUsedTreatmentProtocolsAndDiagnosisByDoctor;
using Model.DoctorApi.GeneratedClassFromXSD.GetUsedStepsOfTreatmentProtocolsByPatient;
using Model.DoctorApi.GeneratedClassFromXSD.SearchParametersOfTreatmentProtocols;
using Model.DoctorApi.GeneratedClassFromXSD.SearchTreatmentProtocolParameters;
using Model.DoctorApi.GeneratedClassFromXSD.UpdateTreatmentProtocolDataBeforeFinalSaveForPatient;
using Model.DoctorApi.GeneratedClassFromXSD.UpdateValuesOfTreatmentProtocolsByPatient;
using eDoctor.ViewModel;
using Postman;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using CollectionItem = Model.DoctorApi.GeneratedClassFromXSD.GetUsedTreatmentProtocolsAndDiagnosisByDoctor.CollectionItem;

namespace eDoctor.Forms
{
    /// <summary>
    /// The wizard of a patient's treatment protocol (given, or chosen among the patient's protocols
    /// that the service holds): the doctor picks a step of the protocol
    /// (UCSelectTreatmentProtocolStep) and repeats it at the service, or deactivates the protocol,
    /// or records the patient's intolerances to its substances. The service's answers to the
    /// wizard go to the step choice; a step whose parameters are missing is reported. Closes with
    /// true once a step is repeated or the protocol deactivated.
    /// </summary>
    public partial class TreatmentProtocolWizardWindow : Window, ISetTreatmentProtocolWizardData, IManageTreatmentProtocol
    {
        /// <summary>
        /// Fixed for the window's life; used for the protocol list, the intolerances and the
        /// deactivation window.
        /// </summary>
        private readonly string _patientAMKA;
        /// <summary>
        /// Null until a protocol is shown; Window_Loaded and Intolerances_Click both test it.
        /// </summary>
        private CollectionItem _treatmentProtocol;

        /// <summary>
        /// Runs the other constructor first, which wires the events. The protocol set here is then
        /// in place before Window_Loaded, which consequently asks for nothing.
        /// </summary>
        public TreatmentProtocolWizardWindow(string patientAMKA, CollectionItem treatmentProtocol) : this(patientAMKA)
        {
            ShowProtocol(treatmentProtocol);
        }

        /// <summary>
        /// The patient's protocols are asked of the service on opening, for the doctor to choose.
        /// </summary>
        public TreatmentProtocolWizardWindow(string patientAMKA)
        {
            InitializeComponent();
            _patientAMKA = patientAMKA;
            ucStep.PatientAMKA = patientAMKA;
            // The repeat is sent by the wizard, which hears the service's answer.
            ucStep.RepeatStepEvent += (s, e) =>
            {
                // Overwrites WSCaller on the command ucStep built, then sends it the same way as
                // the window's own requests.
                ucStep.RepeatStepCommand.data["WSCaller"] = this;
                Utils.callWsForSynt(ucStep.RepeatStepCommand, null, false, true);
            };
            // Either outcome closes the dialog with true.
            ucStep.StepSubmitted += (s, e) => DialogResult = true;
            ucStep.ProtocolDeactivated += (s, e) => DialogResult = true;
        }

        private void ShowProtocol(CollectionItem treatmentProtocol)
        {
            _treatmentProtocol = treatmentProtocol;
            // The title follows the chosen protocol.
            Title = treatmentProtocol.treatmentProtocol.description;
            ucStep.setTreatmentProtocol(treatmentProtocol);
            // Enabled only after setTreatmentProtocol, so the step control becomes usable once it
            // has a protocol.
            ucStep.IsEnabled = true;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // A protocol given to the constructor means the list is not needed.
            if (_treatmentProtocol != null)
                return;
            AlvarelWS_CMD cmd = Utils.NewCommand(AlvarelWS_OPERATION.WI_getTreatmentProtocols, this);
            cmd.data["amka"] = _patientAMKA;
            Utils.callWsForSynt(cmd, null, false, true);
        }

        private void cmbProtocols_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The type check skips a null selection.
            if (cmbProtocols.SelectedItem is CollectionItem)
                ShowProtocol((CollectionItem)cmbProtocols.SelectedItem);
        }

        #region IManageTreatmentProtocol

        public void setPatientTreatmentProtocols(GetUsedTreatmentProtocolsAndDiagnosisByDoctor treatmentProtocolsList)
        {
            // A null answer, or one with no protocols, only informs the doctor; cmbProtocols gets
            // no items and ucStep gets no protocol.
            if (treatmentProtocolsList == null || treatmentProtocolsList.item == null || treatmentProtocolsList.item.Count == 0)
            {
                MessageBox.Show(this, "Ο ασθενής δεν έχει θεραπευτικά πρωτόκολλα.", "Ενημέρωση", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }
            cmbProtocols.ItemsSource = treatmentProtocolsList.item;
            cmbProtocols.Visibility = Visibility.Visible;
            // Picks the first protocol so that one is chosen at once.
            cmbProtocols.SelectedIndex = 0;
        }

        // The wizard does not ask for the protocols of the doctor's specialty.
        public void setTreatmentProtocolsByDoctor(List<global::Model.DoctorApi.GeneratedClassFromXSD.SearchTreatmentProtocolsByDoctor.PageItem> treatmentProtocolsByDoctor) { }

        public void PatientTreatmentProtocolsRetrieveError(string strMessage)
        {
            MessageBox.Show(this, strMessage, "Σφάλμα", MessageBoxButton.OK, MessageBoxImage.Error);
        }

        public void TreatmentProtocolsToBeDeactivatedRetrieved(GetTreatmentProtocolsToBeDeactivated getTreatmentProtocolsToBeDeactivated)
        {
            // The deactivation window gets the current protocol and the service's list. If it
            // reports success, the wizard closes with true as well; otherwise the wizard stays
            // open.
            if (new TreatmentProtocolsToBeDeactivatedWindow(_patientAMKA, _treatmentProtocol, getTreatmentProtocolsToBeDeactivated) { Owner = this }.ShowDialog() == true)
                DialogResult = true;
        }

        #endregion

        /// <summary>
        /// The step cannot be repeated: the service's message says which parameters it lacks.
        /// </summary>
        public void MissingParametersAction(string message)
        {
            MessageBox.Show(this, message, "Προειδοποίηση", MessageBoxButton.OK, MessageBoxImage.Warning);
        }

        private void Intolerances_Click(object sender, RoutedEventArgs e)
        {
            // Without a chosen protocol, the button does nothing.
            if (_treatmentProtocol == null)
                return;
            // Modal and owned by the wizard; its result isn't used here.
            TreatmentProtocolIntolerancesWindow frm = new TreatmentProtocolIntolerancesWindow(_patientAMKA, _treatmentProtocol);
            frm.Owner = this;
            frm.ShowDialog();
        }

        #region ISetTreatmentProtocolWizardData

        /// <summary>
        /// Each method in this region passes the service's answer unchanged to the same-named
        /// method of ucStep.
        /// </summary>
        public void setDiagnosisOfTreatmentProtocol(GetDiagnosisOfTreatmentProtocol diagnosis) { ucStep.setDiagnosisOfTreatmentProtocol(diagnosis); }
        public void setPatientTreatmentProtocolSteps(GetUsedStepsOfTreatmentProtocolsByPatient getUsedStepsOfTreatmentProtocolsByPatient) { ucStep.setPatientTreatmentProtocolSteps(getUsedStepsOfTreatmentProtocolsByPatient); }
        public void setPatientTreatmentProtocolParameters(GetParameterOfTreatmentProtocolsByPatient getParameterOfTreatmentProtocolsByPatient) { ucStep.setPatientTreatmentProtocolParameters(getParameterOfTreatmentProtocolsByPatient); }
        public void setTreatmentProtocolSuggestedSteps(GetStepOfTreatmentProtocolsByPatient steps) { ucStep.setTreatmentProtocolSuggestedSteps(steps); }
        public void setUpdateTreatmentProtocolParameters(UpdateValuesOfTreatmentProtocolsByPatient parametersUpdated) { ucStep.setUpdateTreatmentProtocolParameters(parametersUpdated); }
        public void setGroupOfActiveSubstancesInTreatmentProtocolStep(GetGroupOfActiveSubOfTreatmentProtocolByStepOfPatient groupOfActiveSubstances) { ucStep.setGroupOfActiveSubstancesInTreatmentProtocolStep(groupOfActiveSubstances); }
        public void goForFinalSubmit(UpdateTreatmentProtocolDataBeforeFinalSaveForPatient responce) { ucStep.goForFinalSubmit(responce); }
        public void goForFinalRepeatStepSubmit(GetGroupOfActiveSubOfTreatmentProtocolByStepOfPatient groupOfActiveSubstances) { ucStep.goForFinalRepeatStepSubmit(groupOfActiveSubstances); }
        public void treatmentProtocolStepSubmitted(bool bNewStep) { ucStep.treatmentProtocolStepSubmitted(bNewStep); }
        public void setMDTreatmentProtocolParameters(List<SearchTreatmentProtocolParameters> MDTreatmentProtocolParameters) { ucStep.setMDTreatmentProtocolParameters(MDTreatmentProtocolParameters); }
        public void setMDParametersOfTreatmentProtocols(List<SearchParametersOfTreatmentProtocols> MDParametersOfTreatmentProtocols) { ucStep.setMDParametersOfTreatmentProtocols(MDParametersOfTreatmentProtocols); }

        #endregion
    }
}
