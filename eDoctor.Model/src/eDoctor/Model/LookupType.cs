/*
 * Codes for categories of lookup values, followed by alias names that reuse existing codes. Each
 * code from 1 to 39 belongs to exactly one primary member, but the members are not declared in
 * numeric order.
 */
using System;

namespace eDoctor.Model
{
    public enum LookupType
    {
        Sex = 1,
        CommunicationType = 2,
        City = 3,
        PatientHealthFundSyntagographisi = 4,
        /// <summary>
        /// Codes 19 and 20 are declared here beside code 4 rather than after 18, so the next unused
        /// code is 40, not one more than the last line written.
        /// </summary>
        PatientHealthFundDiagnosis = 19,
        PatientHelthFundEDAPY = 20,

        DoctorMedicalAssociation = 5,
        DoctorSpeciality = 6,

        PrescriptionStatus = 7,
        PrescriptionRepetition = 8,
        ZeroPartipationForEntirePrescription = 9,
        PrescriptionMedicineQuantity = 10,
        PrescriptionMedicineParticipation = 11,
        PrescriptionMedicineDose = 12,
        PrescriptionMedicineFrequency = 13,
        PrescriptionMedicineDays = 14,

        ReferralParticipation = 15,
        Examination = 16,
        DiagnosisICD10 = 17,

        //Dose
        DoseQuantity = 18,

        //Referrals
        ReferralStatus = 21,
        ReferralExaminationsCategory = 22,

        //Visit
        VisitStatus = 23,

        //Flags
        CheckForCorruptedDataFlag1 = 24,

        //Texts
        EmptyLookUpTitle = 25,
        PopulateSearchField = 26,
        EDAPYSystemNumber =27,

        CheckForDuplicatesHealthFunds = 28,
        InitializeIcd10Table = 29,
        InitializeFirstLevelIcd10Table = 30,

        //Show Terms and Conditions
        ShowTermsAndConditions = 31,

        CreateAndInitEOPPYmed = 32,

        CheckDBForEmptyParticipation = 33,

        CheckDBForDummyVisitsWithoutData = 34,

        ShowNewFeature = 35,

        ExaminationGroup = 36,

        VersionNumOfNewFeatureDisplayedLast = 37,

        CheckDBForDoubleFakeVisits = 38,
        PrescriptionConsumableDoseUnit=39,

        // The names that the program's callers use, each with the code of the member above that it means.
        PatientSex = Sex,
        PatientCommunicationType = CommunicationType,
        Health_Fund = PatientHealthFundSyntagographisi,
        Specialization = DoctorSpeciality,
        Repetition = PrescriptionRepetition,
        MedicineForm = PrescriptionMedicineQuantity,
        PatientMedicinePricing = PrescriptionMedicineParticipation,
        MedicineDefaultMeasurementUnit = PrescriptionMedicineDose,
        MedicineFrequency = PrescriptionMedicineFrequency,
        MedicineDays = PrescriptionMedicineDays,
        ParticipationTime = ReferralParticipation,
        ReferralExamination = Examination,
        MedicineDose = DoseQuantity,
        StatusField = VisitStatus,
        ConsumableMeasurementUnit = PrescriptionConsumableDoseUnit,
    }
}
