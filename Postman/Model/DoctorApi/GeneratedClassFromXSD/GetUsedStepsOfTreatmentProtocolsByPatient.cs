namespace Model.DoctorApi.GeneratedClassFromXSD.GetUsedStepsOfTreatmentProtocolsByPatient
{
    /// <summary>
    /// The steps of treatment protocols a patient has gone through.
    /// </summary>
    public class GetUsedStepsOfTreatmentProtocolsByPatient
    {
    }

    public class CollectionItem
    {
    }
}
