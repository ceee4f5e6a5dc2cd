using eDoctor.Model;
using System;

namespace eDoctor.Entities
{
    /// <summary>
    /// A diagnosis on a prescription or a referral: the master-data ICD10 and the label it had
    /// when it was chosen.
    /// </summary>
    public class MyICD10
    {
        public MDICD10 ModelICD10 { get; set; }
        public string Icd10CurrentLabel { get; set; }

        /// <summary>
        /// Whether the ICD10 is in force today: it has started and has not ended, the same rule by
        /// which MDICD10Repository.GetActiveICD10ByCode finds the code's current entry.
        /// </summary>
        public bool isActive()
        {
            DateTime today = DateTime.Now.Date;
            return ModelICD10.StartDate <= today && (ModelICD10.EndDate == null || ModelICD10.EndDate > today);
        }
    }

    /// <summary>
    /// A diagnosis in ICPC-2 coding on a reference: the master-data entry and the label it had
    /// when it was chosen.
    /// </summary>
    public class MyICPC2
    {
        public MDICPC2 ModelICPC2 { get; set; }
        public string Icpc2CurrentLabel { get; set; }
    }
}
