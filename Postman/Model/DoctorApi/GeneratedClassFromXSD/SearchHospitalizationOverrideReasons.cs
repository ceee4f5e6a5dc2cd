namespace Model.DoctorApi.GeneratedClassFromXSD.SearchHospitalizationOverrideReasons
{
    /// <summary>
    /// Reasons a doctor may give to override the rules of a hospitalisation.
    /// </summary>
    public class SearchHospitalizationOverrideReasons
    {
    }
}
