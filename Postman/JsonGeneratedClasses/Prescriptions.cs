/*
 * Declares the JSON shape of a prescription: JSPrescription holds text fields as JSField plus
 * three lists, and the Value classes are the item types of those lists. Value4 itself holds three
 * nested lists of Value5, Value7 and Value8. Every class derives from JSObject, so DeepClone
 * copies a whole prescription by a JSON round trip. ResetFields marks every existing JSField as
 * not set, walking down through the lists and their nested lists. No property has an initializer,
 * so on a new object all of them stay null until deserialization or the caller assigns them.
 */
namespace Postman.JsonGeneratedClasses.Prescriptions
{
    /// <summary>
    /// A prescription of medicines or consumables, as the service sends and takes it in JSON.
    /// </summary>
    public partial class JSPrescription : JSObject
    {
        /// <summary>
        /// ResetFields marks only properties already holding a JSField object; a null one is
        /// skipped, and a JSField assigned after the reset has a null value rather than the not-set
        /// marker.
        /// </summary>
        public JSField visitBarcode { get; set; }
        public JSField visitStartDateTime { get; set; }
        public JSField visitEndDateTime { get; set; }
        public JSField prescribingUnitId { get; set; }
        public JSField internalWsPreId { get; set; }
        public JSField preBarcode { get; set; }
        public JSField preStatusCode { get; set; }
        public JSField preStatusId { get; set; }
        public JSField preStatusLabel { get; set; }
        public JSField prescType { get; set; }
        public JSField repetitionId { get; set; }
        public JSField ifRepetitive_repetitionPeriod { get; set; }
        public JSField preIschronicIllness { get; set; }
        public JSField isMonthlyPresc { get; set; }
        public JSField isTwoMonthPresc { get; set; }
        public JSField isEkasBeneficiary { get; set; }
        public JSField prescStartDate { get; set; }
        public JSField preStartDate { get; set; }
        public JSField prescDeadLineDate { get; set; }
        public JSField preDeadLineDate { get; set; }
        public JSField preIsCopiedFromOtherDoctor { get; set; }
        public JSField preOtherDoctorsName { get; set; }
        public JSField preDateCopiedFromOtherDoctor { get; set; }
        public JSField preNameCopiedFromOtherDoctor { get; set; }
        public JSField preIDCopiedFromOtherDoctor { get; set; }
        public JSField preBarcodeGnomateusis { get; set; }
        public JSField prePatientChoiceForHomeDelivery { get; set; }
        public JSField preAllMedsDeliverable { get; set; }
        public JSField preFreeTextDiagnosis { get; set; }
        public JSField preIsHightCost { get; set; }
        public JSField preVaccineDesensitization { get; set; }
        public JSField prePerformedByByEOPYYpharmacy { get; set; }
        public JSField preContainsDrug { get; set; }
        public JSField preDrugCategoryId { get; set; }
        public JSField preIsOneDose { get; set; }
        public JSField preIsIFET { get; set; }
        public JSField preEoppyApprovalNeeded { get; set; }
        public JSField preOutOfEoppyPharmaceuticalExpenditure { get; set; }
        public JSField containsMedsOfNegativeList { get; set; }
        public JSField prescWithComName { get; set; }
        public JSField prescWithComNameReasonId { get; set; }
        public JSField prescWithComNameCommentReasonId { get; set; }
        public JSField preZeroPartisipationId { get; set; }
        public JSField preNoteReferenceID { get; set; }
        public JSField preHasConsumables { get; set; }
        public JSField doctorId { get; set; }
        public JSField doctorAMKA { get; set; }
        public JSField doctorETAA { get; set; }
        public JSField doctorName { get; set; }
        public JSField doctorSurname { get; set; }
        public JSField doctorSpecialityId { get; set; }
        public JSField doctorSpecialityDescription { get; set; }
        public JSField patientAMKA { get; set; }
        public JSField patientAMA_History { get; set; }
        public JSField patientName { get; set; }
        public JSField patientSurname { get; set; }
        /// <summary>
        /// The name mixes Greek capitals that look like Latin Y and M, so typing it with Latin
        /// letters will not match this property.
        /// </summary>
        public JSField patientBirthΥΥYYΜΜDD { get; set; }
        public JSField patientSexCode { get; set; }
        public JSField patientStreetAddressLine { get; set; }
        public JSField patientCity { get; set; }
        public JSField patientPostalCode { get; set; }
        public JSField patientTelephone { get; set; }
        public JSField patientEmailAndTelephone { get; set; }
        public JSField patientInsuranceAgencyId_History { get; set; }
        public JSField patientInsuranceAgencyName_History { get; set; }
        public JSField patientInsuranceType_History { get; set; }
        /// <summary>
        /// These are the lists ResetFields descends into; a null list is skipped, and an assigned
        /// JSList starts with an empty value list, so a reset touches nothing in it until items are
        /// added.
        /// </summary>
        public JSList<Value3> icd10s { get; set; }
        /// <summary>
        /// DeepClone round-trips through JSON, so a cloned prescription gets new list and field
        /// objects rather than sharing these with the source.
        /// </summary>
        public JSList<Value4> meds { get; set; }
        public JSList<Value2> prescriptionReferences { get; set; }
    }

    /// <summary>
    /// Item of prescriptionReferences; its two fields are reset along with the prescription's own
    /// when ResetFields runs on the prescription.
    /// </summary>
    public class Value2 : JSObject
    {
        public JSField itemID { get; set; }
        public JSField itemValue { get; set; }
    }

    /// <summary>
    /// Item of icd10s; it has the same three-field layout as Value7, which is the item of each
    /// med's medIcd10s.
    /// </summary>
    public class Value3 : JSObject
    {
        public JSField preIcd10Code { get; set; }
        public JSField preIcd10HandWrittenDiagnosis { get; set; }
        public JSField preIcd10Label { get; set; }
    }

    /// <summary>
    /// Item of meds and the only item type here with lists of its own; a reset of a prescription
    /// with two meds, each holding one Value8, reaches both Value8 items.
    /// </summary>
    public class Value4 : JSObject
    {
        public JSField medCodeId { get; set; }
        public JSField barcodeOfMedLine { get; set; }
        public JSField medBarcodeReferenceItemID { get; set; }
        public JSField medCommentsReferenceItemID { get; set; }
        public JSField medName { get; set; }
        public JSField epsosContainerPackagedMedicineName { get; set; }
        public JSField epsosContainerPackagedMedicineForm { get; set; }
        public JSField medEpsosForm { get; set; }
        public JSField medEpsosFormCode { get; set; }
        /// <summary>
        /// Quantities, doses, rates and frequencies are text like every other field, so any
        /// arithmetic on them needs parsing first.
        /// </summary>
        public JSField medQuantity { get; set; }
        public JSField medResidualQuantity { get; set; }
        public JSField medDoseQuantityValue { get; set; }
        public JSField medDoseQuantityUnit { get; set; }
        public JSField medRateQuantityValue { get; set; }
        public JSField medRateQuantityUnit { get; set; }
        public JSField medFrequencyValue { get; set; }
        public JSField medFrequencyUnit { get; set; }
        public JSField medDiseaseId { get; set; }
        public JSField medDiseaseDesc { get; set; }
        public JSField medHighRiskGroupId { get; set; }
        public JSField medHighRiskGroupDescr { get; set; }
        public JSField medHasProposalGeneric { get; set; }
        public JSField medTreatmentProtocolLabel { get; set; }
        public JSField medTreatmentProtocolStepId { get; set; }
        public JSField medConsumableTypeID { get; set; }
        public JSField medConsumableDiseaseID { get; set; }
        public JSField medPercentageParticipation { get; set; }
        public JSField medParticipation { get; set; }
        public JSField medDiaforaAsfalismenou { get; set; }
        /// <summary>
        /// Reset finds lists by the generic type definition JSList&lt;&gt;, so only lists declared
        /// as JSList&lt;T&gt; are descended into.
        /// </summary>
        public JSList<Value5> epsosPrimeActiveSubstances { get; set; }
        public JSList<Value7> medIcd10s { get; set; }
        public JSList<Value8> medsExceptionsInfo { get; set; }
    }

    /// <summary>
    /// Item of each med's epsosPrimeActiveSubstances; it has two fields and no lists, so the reset
    /// stops here.
    /// </summary>
    public class Value5 : JSObject
    {
        public JSField epsosPrimeActiveSubstanceCode { get; set; }
        public JSField epsosPrimeActiveSubstanceName { get; set; }
    }

    public class Value7 : JSObject
    {
        public JSField medIcd10Code { get; set; }
        public JSField medIcd10HandWrittenDiagnosis { get; set; }
        public JSField medIcd10Label { get; set; }
    }

    /// <summary>
    /// Item of each med's medsExceptionsInfo; flags such as medExceptionIsAccepted are JSField text
    /// rather than booleans, so comparisons are made on strings.
    /// </summary>
    public class Value8 : JSObject
    {
        public JSField medExceptionOverrideReasonId { get; set; }
        public JSField medExceptionDescription { get; set; }
        public JSField medExceptionExceededDescription { get; set; }
        public JSField medExceptionJustification { get; set; }
        public JSField medExceptionJustificationId { get; set; }
        public JSField medExceptionIsAccepted { get; set; }
        public JSField medExceptionIsCanceled { get; set; }
    }
}
