/*
 * Maps the updated parameters of a patient's treatment protocol; each item pairs a value with its
 * parameter's data and style from the pool.
 */
using System.Xml.Serialization;

namespace Model.DoctorApi.GeneratedClassFromXSD.UpdateValuesOfTreatmentProtocolsByPatient
{
    /// <summary>
    /// The parameters of a patient's treatment protocol after an update.
    /// </summary>
    public class UpdateValuesOfTreatmentProtocolsByPatient
    {
        /// <summary>
        /// This is an array rather than a List, but the XML shape is the same: a collection wrapper
        /// with item children.
        /// </summary>
        [XmlArrayItem("item")]
        public ProtocolParameterDTOItem[] collection { get; set; }
    }

    public class ProtocolParameterDTOItem
    {
        public string value { get; set; }
        public ProtocolParameterDTOItemProtocolParamPool protocolParamPool { get; set; }
    }

    public class ProtocolParameterDTOItemProtocolParamPool
    {
        public string data { get; set; }
        public string style { get; set; }
    }
}
