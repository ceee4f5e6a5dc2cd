namespace Model.DoctorApi.GeneratedClassFromXSD.GetPatientConsentForNoPaperExpres
{
    /// <summary>
    /// Whether the patient consents to referrals without paper ("1").
    /// </summary>
    public class GetPatientConsentForNoPaperExpres
    {
        public string Consent { get; set; }
    }
}
