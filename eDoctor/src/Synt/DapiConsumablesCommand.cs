using System.Collections.Generic;

namespace eDoctor.Synt
{
    /// <summary>
    /// The consumables prescription to fill on the EKPY page: the sign-in, the material category
    /// (CategoryCode "00000" when unknown), the patient, the diagnosis, the durations, the health
    /// structure, the treatment method and the materials.
    /// </summary>
    public class DapiConsumablesCommand
    {
        public string username { get; set; }
        public string password { get; set; }
        public string Category { get; set; }
        public string CategoryCode { get; set; }
        public string AMKA { get; set; }
        public string Telephone { get; set; }
        public SanitaryStructure SanitaryStructure { get; set; }
        public string ICD10Code { get; set; }
        public string ICD10CodeZeroParticipation { get; set; }
        public string OpinionDuration { get; set; }
        public string TreatmentDuration { get; set; }
        public TreatmentMethod TreatmentMethod { get; set; }
        public List<ConsumableMaterialForSite> Materials { get; set; }
    }
}
