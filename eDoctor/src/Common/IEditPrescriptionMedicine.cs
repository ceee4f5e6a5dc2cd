/*
 * Callback contract delivering a patient's prescription medicine history as one result object.
 */
using global::Model.DoctorApi.GeneratedClassFromXSD.GetPrescHistoryForPatient;

namespace eDoctor.Common
{
    public interface IEditPrescriptionMedicine
    {
        void PrescriptionMedsHistoryForPatientRetrieved(GetPrescHistoryForPatient getPrescHistoryForPatients);
    }
}
