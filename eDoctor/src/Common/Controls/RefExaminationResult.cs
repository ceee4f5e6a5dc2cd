using System;

namespace eDoctor.Common.Controls
{
    /// <summary>
    /// One result of an examination of a referral, as a row of the referral's display: the value
    /// (or range) measured, its unit and normal range, and when it was measured.
    /// </summary>
    public class RefExaminationResult
    {
        public string ExaminationPrescribedID { get; set; }
        public string ExaminationPrescribedDescription { get; set; }
        public string ExamIndicatorRelationID { get; set; }
        public string UnitOfMeasure { get; set; }
        public string ValueFrom { get; set; }
        public string ValueTo { get; set; }
        public string NormalValueFrom { get; set; }
        public string NormalValueTo { get; set; }
        public string Comments { get; set; }
        public string DoctorAMKA { get; set; }
        public DateTime? ResultDate { get; set; }
    }
}
