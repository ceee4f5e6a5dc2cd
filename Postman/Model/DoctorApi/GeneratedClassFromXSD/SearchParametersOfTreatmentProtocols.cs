namespace Model.DoctorApi.GeneratedClassFromXSD.SearchParametersOfTreatmentProtocols
{
    /// <summary>
    /// The parameters each treatment protocol asks for.
    /// </summary>
    public class SearchParametersOfTreatmentProtocols
    {
    }
}
