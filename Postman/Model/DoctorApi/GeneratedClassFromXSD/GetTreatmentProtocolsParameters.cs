/*
 * Maps measured treatment-protocol parameters read from XML, each with label, extra label, value
 * and measurement date, inside a contents wrapper of item elements; value and date stay text.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Model.DoctorApi.GeneratedClassFromXSD.GetTreatmentProtocolsParameters
{
    /// <summary>
    /// Measured parameters of a treatment protocol.
    /// </summary>
    public class GetTreatmentProtocolsParameters
    {
        [XmlArrayItem("item")]
        public List<PageItem> contents { get; set; }
    }

    public class PageItem
    {
        public string paramLabel { get; set; }
        public string paramExtraLabel { get; set; }
        public string paramValue { get; set; }
        public string dateMeasured { get; set; }
    }
}
