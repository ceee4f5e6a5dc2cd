/*
 * Holds one exam-check record as plain data. ExamscheckData carries the patient, visit, doctor and
 * issue fields, all as strings, plus an exams_data list of ExamsData entries with per-exam fields.
 * Neither class has logic, so parsing and null checks fall to callers.
 */
using System.Collections.Generic;

namespace eDoctor.Common
{
    public class ExamsData
    {
        public string NextReferralDate { get; set; }
        public string examinationid { get; set; }
        public string CODE_EDAPI { get; set; }
        public string description { get; set; }
        public string RepetitionIndex { get; set; }
    }

    public class ExamscheckData
    {
        public string PatientAMKA { get; set; }
        public string episkepsiid { get; set; }
        public string MATRIXNO { get; set; }
        public string ISSUEDATE { get; set; }
        public string DoctorAMKA { get; set; }
        public string doctorlastname { get; set; }
        public string doctorfirstname { get; set; }
        public string sex { get; set; }
        public string age { get; set; }
        public List<ExamsData> exams_data { get; set; }
    }

}
