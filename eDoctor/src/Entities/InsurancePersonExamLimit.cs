namespace eDoctor.Entities
{
    /// <summary>
    /// How many examinations of a group (and subgroup) the patient has had (actual) and may have
    /// (limit) in the period, as the service counts them.
    /// </summary>
    public class InsurancePersonExamLimit
    {
        public string examinationGroupId { get; set; }
        public string examinationGroupDescription { get; set; }
        public string examinationSubgroupId { get; set; }
        public string examinationSubgroupDescription { get; set; }
        public string actual { get; set; }
        public string limit { get; set; }
    }
}
