namespace eDoctor.Common.Controls.UCTreatmentProtocolICD10s
{
    /// <summary>
    /// One diagnosis of a treatment protocol, as the protocol's ICD10 list shows it: the service's
    /// id, the ICD10 code and its title.
    /// </summary>
    public class TreatmentProtocolICD10
    {
        public string id { get; set; }
        public string code { get; set; }
        public string title { get; set; }
    }
}
