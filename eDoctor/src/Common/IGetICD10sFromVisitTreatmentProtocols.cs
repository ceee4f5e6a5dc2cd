/*
 * Callback contract handing the implementer the ICD-10 codes found in a visit's treatment
 * protocols as one result object.
 */
using Model.DoctorApi.GeneratedClassFromXSD.SearchICD10InVisitTreatmentProtocols;
using Model.DoctorApi.GeneratedClassFromXSD.SearchTreatmentProtocolsByDoctor;
using Postman.JsonGeneratedClasses.Visits;

namespace eDoctor.Common
{
    public interface IGetICD10sFromVisitTreatmentProtocols
    {
        void SetICD10FromVisitTreatmentProtocols(SearchICD10InVisitTreatmentProtocols icd10s);
    }
}
