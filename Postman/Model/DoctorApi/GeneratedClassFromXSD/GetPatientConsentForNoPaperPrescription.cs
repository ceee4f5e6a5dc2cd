namespace Model.DoctorApi.GeneratedClassFromXSD.GetPatientConsentForNoPaperPrescription
{
    /// <summary>
    /// Whether the patient consents to prescriptions without paper ("1").
    /// </summary>
    public class GetPatientConsentForNoPaperPrescription
    {
        public string Consent { get; set; }
    }
}
