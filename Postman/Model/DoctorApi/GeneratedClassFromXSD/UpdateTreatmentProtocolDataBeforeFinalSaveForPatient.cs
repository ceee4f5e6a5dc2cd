namespace Model.DoctorApi.GeneratedClassFromXSD.UpdateTreatmentProtocolDataBeforeFinalSaveForPatient
{
    /// <summary>
    /// The treatment-protocol data checked before the final save.
    /// </summary>
    public class UpdateTreatmentProtocolDataBeforeFinalSaveForPatient
    {
    }
}
