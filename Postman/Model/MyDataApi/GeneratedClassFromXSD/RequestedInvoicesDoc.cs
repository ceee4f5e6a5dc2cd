using System.Xml.Serialization;
using Model.MyDataApi.GeneratedClassFromXSD.InvoicesDoc;

namespace Model.MyDataApi.GeneratedClassFromXSD.RequestedInvoicesDoc
{
    /// <summary>
    /// The invoices the tax authority's invoice service (myDATA) holds for the issuer.
    /// </summary>
    [XmlRoot("RequestedDoc")]
    public class RequestedDoc
    {
        public RequestedDocInvoicesDoc invoicesDoc { get; set; }
    }

    public class RequestedDocInvoicesDoc
    {
        [XmlElement("invoice")]
        public AadeBookInvoiceType[] invoice { get; set; }
    }

    /// <summary>
    /// A sent invoice with the number (mark) the service gave it, and the mark of the invoice that
    /// cancelled it, if any.
    /// </summary>
    public class AadeBookInvoiceType
    {
        public string uid { get; set; }
        public long mark { get; set; }
        public long cancelledByMark { get; set; }
        [XmlIgnore]
        public bool cancelledByMarkSpecified { get; set; }
        public PartyType issuer { get; set; }
        public InvoiceHeaderType invoiceHeader { get; set; }
        [XmlArrayItem("paymentMethodDetails")]
        public PaymentMethodDetailType[] paymentMethods { get; set; }
        public InvoiceSummaryType invoiceSummary { get; set; }
    }
}
