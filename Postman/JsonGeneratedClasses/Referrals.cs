/*
 * Describes a referral for examinations as nested JSON shapes. JSReferral holds its visit, doctor
 * and patient values as JSField properties, its exams as a list of Value2 items and its
 * referral-level exception justifications as a list of Value5 items. Each Value2 exam carries its
 * own list of Value3 justifications. Justifications therefore sit at two levels: one list for the
 * whole referral and one list for each exam. JSReferral is partial, so more of its members can
 * live in another file.
 */
namespace Postman.JsonGeneratedClasses.Referrals
{
    /// <summary>
    /// A referral for examinations, as the service sends and takes it in JSON.
    /// </summary>
    public partial class JSReferral : JSObject
    {
        public JSField visitBarcode { get; set; }
        public JSField referralBarcode { get; set; }
        public JSField refStatusLabel { get; set; }
        public JSField referralStartDateTime { get; set; }
        public JSField referralExecDateTime { get; set; }
        public JSField referralCase { get; set; }
        public JSField referralNotes { get; set; }
        public JSField categoryExamId { get; set; }
        public JSField doctorAMKA { get; set; }
        public JSField doctorName { get; set; }
        public JSField doctorSurname { get; set; }
        public JSField patientAMKA { get; set; }
        public JSField patientName { get; set; }
        public JSField patientSurname { get; set; }
        public JSField patientTelephone { get; set; }
        public JSField patientInsuranceAgencyId_History { get; set; }
        public JSField patientInsuranceAgencyName_History { get; set; }
        /// <summary>
        /// This Value2 is the exam shape of this namespace and has no fields in common with the
        /// Value2 of the References namespace; mixing the two needs qualified names.
        /// </summary>
        public JSList<Value2> exams { get; set; }
        public JSList<Value5> refExceptionsInfo { get; set; }
    }

    public class Value2 : JSObject
    {
        public JSField examinationId { get; set; }
        public JSField examinationTitle { get; set; }
        public JSField examPerfomerDoctorAMKA { get; set; }
        public JSField examinationComment { get; set; }
        public JSField examICD10DiagnosisLabelCauseReference { get; set; }
        public JSList<Value3> examExceptionsInfo { get; set; }
    }

    public class Value3 : JSObject
    {
        public JSField examExceptionJustification { get; set; }
    }

    public class Value5 : JSObject
    {
        public JSField refExceptionJustification { get; set; }
    }
}
