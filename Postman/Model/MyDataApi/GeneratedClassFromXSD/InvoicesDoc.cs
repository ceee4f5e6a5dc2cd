/*
 * These types describe the invoice document sent to the myDATA service, laid out for
 * XmlSerializer. The InvoicesDoc root holds one element per invoice, and each invoice carries its
 * issuer, header, payment methods, rows and summary. The XmlIgnore'd *Specified flags decide
 * whether the serializer writes their optional partner value. XmlEnum texts replace member names
 * in the XML.
 */
using System;
using System.ComponentModel;
using System.Xml.Serialization;

namespace Model.MyDataApi.GeneratedClassFromXSD.InvoicesDoc
{
    /// <summary>
    /// Invoices sent to the tax authority's invoice service (myDATA).
    /// </summary>
    [XmlRoot("InvoicesDoc")]
    public class InvoicesDoc
    {
        /// <summary>
        /// XmlElement on an array writes each invoice as its own invoice element directly under the
        /// root, with no wrapper element.
        /// </summary>
        [XmlElement("invoice")]
        public AadeBookInvoiceType[] invoice { get; set; }
    }

    public class AadeBookInvoiceType
    {
        public PartyType issuer { get; set; }
        public InvoiceHeaderType invoiceHeader { get; set; }
        /// <summary>
        /// XmlArrayItem nests the items inside a paymentMethods wrapper as paymentMethodDetails
        /// elements, unlike invoiceDetails below, which is written unwrapped.
        /// </summary>
        [XmlArrayItem("paymentMethodDetails")]
        public PaymentMethodDetailType[] paymentMethods { get; set; }
        [XmlElement("invoiceDetails")]
        public InvoiceRowType[] invoiceDetails { get; set; }
        public InvoiceSummaryType invoiceSummary { get; set; }
    }

    public class PartyType
    {
        public string vatNumber { get; set; }
        public CountryType country { get; set; }
        public int branch { get; set; }
    }

    public class InvoiceHeaderType
    {
        public string series { get; set; }
        public string aa { get; set; }
        /// <summary>
        /// The date type writes only yyyy-MM-dd, so any time part of the value is dropped.
        /// </summary>
        [XmlElement(DataType = "date")]
        public DateTime issueDate { get; set; }
        public InvoiceType invoiceType { get; set; }
        public CurrencyType currency { get; set; }
        /// <summary>
        /// XmlSerializer writes currency only while this is true, so set it whenever currency is
        /// assigned.
        /// </summary>
        [XmlIgnore]
        public bool currencySpecified { get; set; }
    }

    public class PaymentMethodDetailType
    {
        /// <summary>The kind of payment (cash, card...), as the service numbers them.</summary>
        public int type { get; set; }
        public decimal amount { get; set; }
    }

    public class InvoiceRowType
    {
        public int lineNumber { get; set; }
        public decimal netValue { get; set; }
        /// <summary>The VAT category, as the service numbers them (7: no VAT).</summary>
        public int vatCategory { get; set; }
        public decimal vatAmount { get; set; }
        public int vatExemptionCategory { get; set; }
        /// <summary>
        /// While this is false, vatExemptionCategory is left out of the XML. Otherwise its value, 0
        /// when unset, would be written.
        /// </summary>
        [XmlIgnore]
        public bool vatExemptionCategorySpecified { get; set; }
        [XmlElement("incomeClassification")]
        public IncomeClassificationType[] incomeClassification { get; set; }
    }

    public class IncomeClassificationType
    {
        public IncomeClassificationValueType classificationType { get; set; }
        public IncomeClassificationCategoryType classificationCategory { get; set; }
        public decimal amount { get; set; }
        /// <summary>
        /// Written as an id attribute of the incomeClassification element, not as a child element.
        /// </summary>
        [XmlAttribute]
        public int id { get; set; }
    }

    public class InvoiceSummaryType
    {
        public decimal totalNetValue { get; set; }
        public decimal totalVatAmount { get; set; }
        public decimal totalWithheldAmount { get; set; }
        public decimal totalFeesAmount { get; set; }
        public decimal totalStampDutyAmount { get; set; }
        public decimal totalOtherTaxesAmount { get; set; }
        public decimal totalDeductionsAmount { get; set; }
        public decimal totalGrossValue { get; set; }
        /// <summary>
        /// Unwrapped like the rows' classifications, so each entry sits directly inside
        /// invoiceSummary.
        /// </summary>
        [XmlElement("incomeClassification")]
        public IncomeClassificationType[] incomeClassification { get; set; }
    }

    public enum InvoiceType
    {
        /// <summary>
        /// The XML carries "11.1", not the member name, and Description holds the label for
        /// display.
        /// </summary>
        [XmlEnum("11.1")]
        [Description("Απόδειξη Λιανικής Πώλησης")]
        Item11_1,
        [XmlEnum("11.2")]
        [Description("Απόδειξη Παροχής Υπηρεσιών")]
        Item11_2
    }

    public enum CountryType
    {
        GR
    }

    public enum CurrencyType
    {
        EUR
    }

    public enum IncomeClassificationValueType
    {
        Item82
    }

    public enum IncomeClassificationCategoryType
    {
        Item1,
        category11
    }
}
