/*
 * Callback contract that hands treatment-protocol data fetched elsewhere to an implementer. It
 * carries the used protocols and diagnoses, a page of a doctor's protocol search, the protocols
 * due for deactivation, or an error message string.
 */
using System.Collections.Generic;
using Model.DoctorApi.GeneratedClassFromXSD.SearchTreatmentProtocolsByDoctor;
using Model.DoctorApi.GeneratedClassFromXSD.GetUsedTreatmentProtocolsAndDiagnosisByDoctor;
using Model.DoctorApi.GeneratedClassFromXSD.GetTreatmentProtocolsToBeDeactivated;

namespace eDoctor.Common
{
    public interface IManageTreatmentProtocol
    {
        void setPatientTreatmentProtocols(GetUsedTreatmentProtocolsAndDiagnosisByDoctor treatmentProtocolsList);
        void setTreatmentProtocolsByDoctor(List<global::Model.DoctorApi.GeneratedClassFromXSD.SearchTreatmentProtocolsByDoctor.PageItem> treatmentProtocolsByDoctor);
        void PatientTreatmentProtocolsRetrieveError(string strMessage);
        void TreatmentProtocolsToBeDeactivatedRetrieved(GetTreatmentProtocolsToBeDeactivated getTreatmentProtocolsToBeDeactivated);
    }
}
