namespace Model.DoctorApi.GeneratedClassFromXSD.GetTreatmentProtocolsToBeDeactivated
{
    /// <summary>
    /// The patient's treatment protocols that must be deactivated.
    /// </summary>
    public class GetTreatmentProtocolsToBeDeactivated
    {
    }
}
