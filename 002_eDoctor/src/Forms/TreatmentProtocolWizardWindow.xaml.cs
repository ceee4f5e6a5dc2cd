using eDoctor.Common;
using Model.DoctorApi.GeneratedClassFromXSD.GetDiagnosisOfTreatmentProtocol;
using Model.DoctorApi.GeneratedClassFromXSD.GetGroupOfActiveSubOfTreatmentProtocolByStepOfPatient;
using Model.DoctorApi.GeneratedClassFromXSD.GetParameterOfTreatmentProtocolsByPatient;
using Model.DoctorApi.GeneratedClassFromXSD.GetStepOfTreatmentProtocolsByPatient;
using Model.DoctorApi.GeneratedClassFromXSD.GetUsedStepsOfTreatmentProtocolsByPatient;
using Model.DoctorApi.GeneratedClassFromXSD.SearchParametersOfTreatmentProtocols;
using Model.DoctorApi.GeneratedClassFromXSD.SearchTreatmentProtocolParameters;
using Model.DoctorApi.GeneratedClassFromXSD.UpdateTreatmentProtocolDataBeforeFinalSaveForPatient;
using Model.DoctorApi.GeneratedClassFromXSD.UpdateValuesOfTreatmentProtocolsByPatient;
using System.Collections.Generic;
using System.Windows;
using CollectionItem = Model.DoctorApi.GeneratedClassFromXSD.GetUsedTreatmentProtocolsAndDiagnosisByDoctor.CollectionItem;

namespace eDoctor.Forms
{
    /// <summary>
    /// The wizard of a patient's treatment protocol: the doctor picks a step of the protocol
    /// (UCSelectTreatmentProtocolStep) and repeats it at the service, or deactivates the protocol,
    /// or records the patient's intolerances to its substances. The service's answers to the
    /// wizard go to the step choice; a step whose parameters are missing is reported. Closes with
    /// true once a step is repeated or the protocol deactivated.
    /// </summary>
    public partial class TreatmentProtocolWizardWindow : Window, ISetTreatmentProtocolWizardData
    {
        private readonly string _patientAMKA;
        private readonly CollectionItem _treatmentProtocol;

        public TreatmentProtocolWizardWindow(string patientAMKA, CollectionItem treatmentProtocol)
        {
            InitializeComponent();
            _patientAMKA = patientAMKA;
            _treatmentProtocol = treatmentProtocol;
            Title = treatmentProtocol.treatmentProtocol.description;
            ucStep.PatientAMKA = patientAMKA;
            ucStep.setTreatmentProtocol(treatmentProtocol);
            // The repeat is sent by the wizard, which hears the service's answer.
            ucStep.RepeatStepEvent += (s, e) =>
            {
                ucStep.RepeatStepCommand.data["WSCaller"] = this;
                Utils.callWsForSynt(ucStep.RepeatStepCommand, null, false, true);
            };
            ucStep.StepSubmitted += (s, e) => DialogResult = true;
            ucStep.ProtocolDeactivated += (s, e) => DialogResult = true;
        }

        /// <summary>
        /// The step cannot be repeated: the service's message says which parameters it lacks.
        /// </summary>
        public void MissingParametersAction(string message)
        {
            MessageBox.Show(this, message, "Προειδοποίηση", MessageBoxButton.OK, MessageBoxImage.Warning);
        }

        private void Intolerances_Click(object sender, RoutedEventArgs e)
        {
            TreatmentProtocolIntolerancesWindow frm = new TreatmentProtocolIntolerancesWindow(_patientAMKA, _treatmentProtocol);
            frm.Owner = this;
            frm.ShowDialog();
        }

        #region ISetTreatmentProtocolWizardData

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
