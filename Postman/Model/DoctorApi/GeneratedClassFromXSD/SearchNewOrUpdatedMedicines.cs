/*
 * Maps medicines changed since a date. Each item under contents becomes a PageItem that holds
 * every scalar attribute as text, so flags, prices, doses and dates arrive unparsed and an absent
 * element leaves null. Nested types take the parts that the service sends as sub-elements: active
 * substances in their own item list, an execution unit with id and name, and a default frequency
 * referenced by id.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Model.DoctorApi.GeneratedClassFromXSD.SearchNewOrUpdatedMedicines
{
    /// <summary>
    /// Medicines added or changed since a date.
    /// </summary>
    public class SearchNewOrUpdatedMedicines
    {
        public string totalEntries { get; set; }
        [XmlArrayItem("item")]
        public List<PageItem> contents { get; set; }
    }

    public class PageItem
    {
        /// <summary>
        /// activeSubstances has its own wrapper element with item children, and each child pairs a
        /// substance with a mainActiveSubstance value.
        /// </summary>
        [XmlArrayItem("item")]
        public List<PageItemActiveSubstance> activeSubstances { get; set; }
        public string atcCode { get; set; }
        public string barcode { get; set; }
        public string clusterCode { get; set; }
        public string commercialName { get; set; }
        public string content { get; set; }
        public string contentInternal { get; set; }
        public string dailyDose { get; set; }
        public string defaultDosageRequired { get; set; }
        public string defaultDoseDaysNo { get; set; }
        public string defaultDoseUnitNo { get; set; }
        /// <summary>
        /// Only the frequency's id is read; XmlSerializer by default ignores any other child
        /// elements of defaultMedicineFrequency.
        /// </summary>
        public PageItemReference defaultMedicineFrequency { get; set; }
        public string defaultPercentage { get; set; }
        public string defaultQuantityPrescribed { get; set; }
        public string desensitizationVaccine { get; set; }
        public string dosePerPackage { get; set; }
        public string doseUnit { get; set; }
        public string drug { get; set; }
        public string drugCategoryId { get; set; }
        public string ePresEnabled { get; set; }
        public string eofCode { get; set; }
        public string eopyyPreapproval { get; set; }
        public string executedAtIka { get; set; }
        /// <summary>
        /// The execution unit is read as a nested id and name, while limitedExecutionUnitId is a
        /// separate flat id string.
        /// </summary>
        public PageItemExecutionUnit executionUnit { get; set; }
        public string formCode { get; set; }
        public string groupInfo { get; set; }
        public string highCost { get; set; }
        public string hospitalMedicine { get; set; }
        public string hospitalPrice { get; set; }
        public string id { get; set; }
        public string ifet { get; set; }
        public string inCirculation { get; set; }
        public string inClusterWithGeneric { get; set; }
        public string infoPopUp { get; set; }
        public string insertDate { get; set; }
        public string isAntibiotic { get; set; }
        public string isConsumable { get; set; }
        public string isDeliverable { get; set; }
        public string isFluantiviral { get; set; }
        public string ivf { get; set; }
        public string limitedExecution { get; set; }
        public string limitedExecutionUnitId { get; set; }
        public string medOpinionRequired { get; set; }
        public string medicineGroupId { get; set; }
        public string medicineType { get; set; }
        public string medicineTypeAll { get; set; }
        public string n3816 { get; set; }
        public string noInn { get; set; }
        public string nonPrescriptable { get; set; }
        public string notAllowedInRepeated { get; set; }
        public string notInPharCost { get; set; }
        public string onlyByProtocol { get; set; }
        public string onlyByProtocolAgeLimit { get; set; }
        public string overdoseMessageType { get; set; }
        public string packageForm { get; set; }
        public string participationPercentage { get; set; }
        public string piecesPerPackage { get; set; }
        public string producer { get; set; }
        public string referencePrice { get; set; }
        public string referenceReducedPrice { get; set; }
        /// <summary>
        /// The reference, retail, hospital and wholesale prices are all text, so comparing or
        /// summing them needs parsing first.
        /// </summary>
        public string retailPrice { get; set; }
        public string retailReducedPrice { get; set; }
        public string specialAntibiotics { get; set; }
        public string typeOException { get; set; }
        public string underdoseMessageType { get; set; }
        public string uninsuredAllowed { get; set; }
        public string updateDate { get; set; }
        public string vaccine { get; set; }
        /// <summary>
        /// The overdose and underdose thresholds are text beside their message types, so any dose
        /// check must parse them first.
        /// </summary>
        public string valOverdoseThres { get; set; }
        public string valUnderdoseThres { get; set; }
        public string wholesalePrice { get; set; }
        public string withdrawn { get; set; }
    }

    /// <summary>
    /// Nests the substance one level deeper, so the XML path is item, then activeSubstance, then
    /// id, code and description.
    /// </summary>
    public class PageItemActiveSubstance
    {
        public PageItemActiveSubstanceActiveSubstance activeSubstance { get; set; }
        public string mainActiveSubstance { get; set; }
    }

    /// <summary>
    /// Innermost substance record, with its id, code and description kept as text.
    /// </summary>
    public class PageItemActiveSubstanceActiveSubstance
    {
        public string id { get; set; }
        public string code { get; set; }
        public string description { get; set; }
    }

    public class PageItemExecutionUnit
    {
        public string id { get; set; }
        public string name { get; set; }
    }

    /// <summary>
    /// Holds only an id; in this file it is used for defaultMedicineFrequency.
    /// </summary>
    public class PageItemReference
    {
        public string id { get; set; }
    }
}
