using System.Xml.Serialization;

namespace Model.MyDataApi.GeneratedClassFromXSD.Response
{
    /// <summary>
    /// The answer of the tax authority's invoice service (myDATA): one response per invoice sent.
    /// </summary>
    [XmlRoot("ResponseDoc")]
    public class ResponseDoc
    {
        [XmlElement("response")]
        public ResponseType[] response { get; set; }
    }

    /// <summary>
    /// For an accepted invoice, Items holds its uid, its mark and the address of its QR code, in
    /// that order; for a refused one, the errors.
    /// </summary>
    public class ResponseType
    {
        public int index { get; set; }

        [XmlElement("invoiceUid", typeof(string))]
        [XmlElement("invoiceMark", typeof(long))]
        [XmlElement("qrUrl", typeof(string))]
        [XmlElement("errors", typeof(ResponseTypeErrors))]
        [XmlChoiceIdentifier("ItemsElementName")]
        public object[] Items { get; set; }

        [XmlElement("ItemsElementName")]
        [XmlIgnore]
        public ItemsChoiceType[] ItemsElementName { get; set; }

        /// <summary>"Success", or the kind of failure.</summary>
        public string statusCode { get; set; }
    }

    public class ResponseTypeErrors
    {
        [XmlElement("error")]
        public ErrorType[] error { get; set; }
    }

    public class ErrorType
    {
        public string message { get; set; }
        public int code { get; set; }
    }

    [XmlType(IncludeInSchema = false)]
    public enum ItemsChoiceType
    {
        invoiceUid,
        invoiceMark,
        qrUrl,
        errors
    }
}
