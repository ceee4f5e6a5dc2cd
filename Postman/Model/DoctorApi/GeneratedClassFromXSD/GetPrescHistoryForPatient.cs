namespace Model.DoctorApi.GeneratedClassFromXSD.GetPrescHistoryForPatient
{
    /// <summary>
    /// The patient's past prescriptions of a medicine.
    /// </summary>
    public class GetPrescHistoryForPatient
    {
    }
}
