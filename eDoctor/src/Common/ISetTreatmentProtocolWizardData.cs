/*
 * Callback contract that feeds a treatment-protocol wizard with data returned by service calls.
 * This data covers the protocol's diagnosis, the patient's used steps and parameters, suggested
 * steps, parameter updates, and the group of active substances for a step, plus master-data
 * parameter lists. goForFinalSubmit and goForFinalRepeatStepSubmit carry the responses that lead
 * to a final submit. treatmentProtocolStepSubmitted then reports completion, with a flag for
 * whether the step was new.
 */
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

namespace eDoctor.Common
{
    public interface ISetTreatmentProtocolWizardData
    {
        void setDiagnosisOfTreatmentProtocol(GetDiagnosisOfTreatmentProtocol diagnosis);
        void setPatientTreatmentProtocolSteps(GetUsedStepsOfTreatmentProtocolsByPatient getUsedStepsOfTreatmentProtocolsByPatient);
        void setPatientTreatmentProtocolParameters(GetParameterOfTreatmentProtocolsByPatient getParameterOfTreatmentProtocolsByPatient); 
        void setTreatmentProtocolSuggestedSteps(GetStepOfTreatmentProtocolsByPatient steps); 
        void setUpdateTreatmentProtocolParameters(UpdateValuesOfTreatmentProtocolsByPatient parametersUpdated);
        void setGroupOfActiveSubstancesInTreatmentProtocolStep(GetGroupOfActiveSubOfTreatmentProtocolByStepOfPatient groupOfActiveSubstances);
        void goForFinalSubmit(UpdateTreatmentProtocolDataBeforeFinalSaveForPatient responce);
        void goForFinalRepeatStepSubmit(GetGroupOfActiveSubOfTreatmentProtocolByStepOfPatient groupOfActiveSubstances);
        void treatmentProtocolStepSubmitted(bool bNewStep);
        /// <summary>
        /// The two MD-prefixed setters take plain lists rather than a single response object,
        /// unlike the other setters here.
        /// </summary>
        void setMDTreatmentProtocolParameters(List<SearchTreatmentProtocolParameters> MDTreatmentProtocolParameters);
        void setMDParametersOfTreatmentProtocols(List<SearchParametersOfTreatmentProtocols> MDParametersOfTreatmentProtocols);
    }
}
