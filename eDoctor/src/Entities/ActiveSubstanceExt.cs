using Model.DoctorApi.GeneratedClassFromXSD.GetGroupOfActiveSubOfTreatmentProtocolByStepOfPatient;

namespace eDoctor.Common.Controls.UCGroupOfActiveSubstancesInTPStep
{
    /// <summary>
    /// An active substance of a treatment protocol step, with the description of the group of
    /// substances that lists it (empty when no group does).
    /// </summary>
    public class ActiveSubstanceExt
    {
        public ProtocolResultSetGroupProtocolGroupSubstance activeSubstance { get; set; }
        public string groupDescription { get; set; }
    }
}
