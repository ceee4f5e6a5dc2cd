/*
 * Maps a patient's treatment-protocol parameters read from XML. Each item pairs the current and
 * previous measured values with the parameter's definition from its pool, such as label, data
 * type, control and allowed range.
 */
using System.Xml.Serialization;

namespace Model.DoctorApi.GeneratedClassFromXSD.GetParameterOfTreatmentProtocolsByPatient
{
    /// <summary>
    /// The parameters of a patient's treatment protocol.
    /// </summary>
    public class GetParameterOfTreatmentProtocolsByPatient
    {
        /// <summary>
        /// An array rather than a List, yet still read from a collection wrapper of item elements.
        /// </summary>
        [XmlArrayItem("item")]
        public ProtocolParameterDTOItem[] collection { get; set; }
    }

    public class ProtocolParameterDTOItem
    {
        public string amka { get; set; }
        public string value { get; set; }
        public string previousValue { get; set; }
        public string previousDate { get; set; }
        public string measuredDate { get; set; }
        /// <summary>
        /// As a bool, the element must hold true, false, 1 or 0, or XmlSerializer throws; a missing
        /// element leaves false.
        /// </summary>
        public bool readOnly { get; set; }
        public ProtocolParameterDTOItemProtocolParamPool protocolParamPool { get; set; }
    }

    public class ProtocolParameterDTOItemProtocolParamPool
    {
        public string id { get; set; }
        public string label { get; set; }
        public string extraLabel { get; set; }
        public string dataType { get; set; }
        public string control { get; set; }
        public string data { get; set; }
        public string source { get; set; }
        public string style { get; set; }
        /// <summary>
        /// minValue and maxValue stay text, so any range check has to parse them first.
        /// </summary>
        public string minValue { get; set; }
        public string maxValue { get; set; }
        public string inPatientHistory { get; set; }
    }
}
