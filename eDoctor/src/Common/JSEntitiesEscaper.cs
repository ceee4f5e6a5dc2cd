/*
 * Walks the JSON-mapped visit, referral, prescription and reference objects and rewrites each
 * chosen free-text field in place through Utils.GetEscapedCharactersString. Each method changes
 * the object it is given and returns that same instance, so the caller's reference and the return
 * value are one object. Nested collections are walked with foreach, so every wrapper and
 * collection touched must be non-null. Otherwise a NullReferenceException stops the pass part way,
 * and the fields already handled stay changed.
 */
using Postman.JsonGeneratedClasses.Prescriptions;
using Postman.JsonGeneratedClasses.Referrals;
using Postman.JsonGeneratedClasses.Visits;
using Postman.JsonGeneratedClasses.References;

namespace eDoctor.Common
{
    /// <summary>
    /// Stateless. Each method covers a fixed set of field names, so a new free-text field on one of
    /// these entities is left as it is until it is added here.
    /// </summary>
    public static class JSEntitiesEscaper
    {
        /// <summary>
        /// Escape fields like ' and " to &#39; and &#34.
        /// </summary>
        /// <param name="JSVisit"></param>
        /// <returns></returns>
        public static JSVisit GetEscapedCharactersJSVisit(JSVisit JSVisit)
        {
            // Each line reads the .value of a wrapper and writes the result back to the same
            // wrapper; a null wrapper throws here.
            JSVisit.patientInsuranceAgencyName_History.value = Utils.GetEscapedCharactersString(JSVisit.patientInsuranceAgencyName_History.value);
            JSVisit.visitCause.value = Utils.GetEscapedCharactersString(JSVisit.visitCause.value);
            JSVisit.visitComments.value = Utils.GetEscapedCharactersString(JSVisit.visitComments.value);

            // The argument itself is returned, so callers may ignore the return value.
            return JSVisit;
        }

        /// <summary>
        /// Escape fields like ' and " to &#39; and &#34.
        /// </summary>
        /// <param name="jsReferral"></param>
        /// <returns></returns>
        public static JSReferral GetEscapedCharactersJSReferral(JSReferral jsReferral)
        {
            jsReferral.patientInsuranceAgencyName_History.value = Utils.GetEscapedCharactersString(jsReferral.patientInsuranceAgencyName_History.value);
            jsReferral.referralCase.value = Utils.GetEscapedCharactersString(jsReferral.referralCase.value);
            jsReferral.referralNotes.value = Utils.GetEscapedCharactersString(jsReferral.referralNotes.value);

            // Every exam entry is handled, and inside it every exception-info entry; an empty
            // exams list skips both loops.
            foreach (Postman.JsonGeneratedClasses.Referrals.Value2 aValue2 in jsReferral.exams.value)
            {
                aValue2.examinationComment.value = Utils.GetEscapedCharactersString(aValue2.examinationComment.value);
                aValue2.examinationTitle.value = Utils.GetEscapedCharactersString(aValue2.examinationTitle.value);
                aValue2.examICD10DiagnosisLabelCauseReference.value = Utils.GetEscapedCharactersString(aValue2.examICD10DiagnosisLabelCauseReference.value);
                // Each exam must hold an examExceptionsInfo.value collection, even an empty one,
                // because foreach over null throws.
                foreach (Postman.JsonGeneratedClasses.Referrals.Value3 aValue3 in aValue2.examExceptionsInfo.value)
                {
                    aValue3.examExceptionJustification.value = Utils.GetEscapedCharactersString(aValue3.examExceptionJustification.value);
                }
            }
            // Referral-level exception justifications are separate from the per-exam ones above
            // and are walked after all exams.
            foreach (Postman.JsonGeneratedClasses.Referrals.Value5 aValue5 in jsReferral.refExceptionsInfo.value)
            {
                aValue5.refExceptionJustification.value = Utils.GetEscapedCharactersString(aValue5.refExceptionJustification.value);
            }

            return jsReferral;
        }

        /// <summary>
        /// Escape fields like ' and " to &#39; and &#34.
        /// </summary>
        /// <param name="JSPrescription"></param>
        /// <returns></returns>
        public static JSPrescription GetEscapedCharactersJSPrescription(JSPrescription JSPrescription)
        {
            JSPrescription.patientInsuranceAgencyName_History.value = Utils.GetEscapedCharactersString(JSPrescription.patientInsuranceAgencyName_History.value);
            JSPrescription.preFreeTextDiagnosis.value = Utils.GetEscapedCharactersString(JSPrescription.preFreeTextDiagnosis.value);
            JSPrescription.prescWithComNameCommentReasonId.value = Utils.GetEscapedCharactersString(JSPrescription.prescWithComNameCommentReasonId.value);

            // The loop types carry their full Prescriptions namespace because the Referrals
            // namespace, also imported, has types with the same short names (Value2, Value3,
            // Value5).
            foreach (Postman.JsonGeneratedClasses.Prescriptions.Value3 aValue3 in JSPrescription.icd10s.value)
            {
                aValue3.preIcd10HandWrittenDiagnosis.value = Utils.GetEscapedCharactersString(aValue3.preIcd10HandWrittenDiagnosis.value);
                aValue3.preIcd10Label.value = Utils.GetEscapedCharactersString(aValue3.preIcd10Label.value);
            }
            // For each medicine, six text fields are escaped first, then its active substances and
            // its own ICD-10 entries in two nested loops.
            foreach (Postman.JsonGeneratedClasses.Prescriptions.Value4 aValue4 in JSPrescription.meds.value)
            {
                aValue4.epsosContainerPackagedMedicineName.value = Utils.GetEscapedCharactersString(aValue4.epsosContainerPackagedMedicineName.value);
                aValue4.epsosContainerPackagedMedicineForm.value = Utils.GetEscapedCharactersString(aValue4.epsosContainerPackagedMedicineForm.value);
                aValue4.medDiseaseDesc.value = Utils.GetEscapedCharactersString(aValue4.medDiseaseDesc.value);
                aValue4.medHighRiskGroupDescr.value = Utils.GetEscapedCharactersString(aValue4.medHighRiskGroupDescr.value);
                aValue4.medName.value = Utils.GetEscapedCharactersString(aValue4.medName.value);
                aValue4.medTreatmentProtocolLabel.value = Utils.GetEscapedCharactersString(aValue4.medTreatmentProtocolLabel.value);

                foreach (Postman.JsonGeneratedClasses.Prescriptions.Value5 aValue5 in aValue4.epsosPrimeActiveSubstances.value)
                {
                    aValue5.epsosPrimeActiveSubstanceCode.value = Utils.GetEscapedCharactersString(aValue5.epsosPrimeActiveSubstanceCode.value);
                    aValue5.epsosPrimeActiveSubstanceName.value = Utils.GetEscapedCharactersString(aValue5.epsosPrimeActiveSubstanceName.value);
                }
                foreach (Postman.JsonGeneratedClasses.Prescriptions.Value7 aValue7 in aValue4.medIcd10s.value)
                {
                    aValue7.medIcd10HandWrittenDiagnosis.value = Utils.GetEscapedCharactersString(aValue7.medIcd10HandWrittenDiagnosis.value);
                    aValue7.medIcd10Label.value = Utils.GetEscapedCharactersString(aValue7.medIcd10Label.value);
                }
            }
            // Prescription references are handled last, and only their itemValue is escaped.
            foreach (Postman.JsonGeneratedClasses.Prescriptions.Value2 aValue2 in JSPrescription.prescriptionReferences.value)
            {
                aValue2.itemValue.value = Utils.GetEscapedCharactersString(aValue2.itemValue.value);
            }

            return JSPrescription;
        }

        /// <summary>
        /// Escape fields with HTML special chars like ' and " to &#39; and &#34.
        /// </summary>
        /// <param name="JSReference"></param>
        /// <returns></returns>
        public static JSReference GetEscapedCharactersJSReference(JSReference JSReference)
        {
            // Only these three free-text fields of a reference go through the escaper; every other
            // field is returned unchanged.
            JSReference.referenceRelatedDiseaseCustomDiagnosis.value = Utils.GetEscapedCharactersString(JSReference.referenceRelatedDiseaseCustomDiagnosis.value);
            JSReference.referenceCustomDiagnosis.value = Utils.GetEscapedCharactersString(JSReference.referenceCustomDiagnosis.value);
            JSReference.referenceComments.value = Utils.GetEscapedCharactersString(JSReference.referenceComments.value);

            return JSReference;
        }
    }
}
