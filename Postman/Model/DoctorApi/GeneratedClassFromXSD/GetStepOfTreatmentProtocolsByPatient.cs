namespace Model.DoctorApi.GeneratedClassFromXSD.GetStepOfTreatmentProtocolsByPatient
{
    /// <summary>
    /// The steps a treatment protocol suggests for a patient.
    /// </summary>
    public class GetStepOfTreatmentProtocolsByPatient
    {
    }
}
