/*
 * Plain pair of strings: an active substance and its ICD10s value.
 */
namespace eDoctor.Model
{
    public class DoctorsActiveSubstanceToICD10sRelation
    {
        public virtual string ActiveSubstance { get; set; }

        public virtual string ICD10s { get; set; }
    }
}
