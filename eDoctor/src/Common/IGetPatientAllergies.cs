/*
 * Callback contract delivering a patient's allergies as one result object.
 */
using Model.DoctorApi.GeneratedClassFromXSD.GetPatientAllergies;

namespace eDoctor.Common
{
    public interface IGetPatientAllergies
    {
        void PatientAllergiesRetrieved(GetPatientAllergies getPatientAllergies);
    }
}
