namespace Model.DoctorApi.GeneratedClassFromXSD.SearchBiometricData
{
    /// <summary>
    /// The catalogue of biometric measurements.
    /// </summary>
    public class SearchBiometricData
    {
    }
}
