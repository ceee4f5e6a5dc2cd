/*
 * Maps the substance groups of a treatment-protocol step read from XML: a message and a list of
 * groups, each group holding a description and its substances with id, ATC code, description and
 * display text. Both lists use a wrapper element with item children.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Model.DoctorApi.GeneratedClassFromXSD.GetGroupOfActiveSubOfTreatmentProtocolByStepOfPatient
{
    /// <summary>
    /// The groups of active substances of a treatment-protocol step.
    /// </summary>
    public class GetGroupOfActiveSubOfTreatmentProtocolByStepOfPatient
    {
        public string message { get; set; }
        [XmlArrayItem("item")]
        public List<ProtocolResultSetGroup> groups { get; set; }
    }

    public class ProtocolResultSetGroup
    {
        public string description { get; set; }
        [XmlArrayItem("item")]
        public List<ProtocolResultSetGroupProtocolGroupSubstance> protocolGroupSubstances { get; set; }
    }

    public class ProtocolResultSetGroupProtocolGroupSubstance
    {
        public string id { get; set; }
        public string atcCode { get; set; }
        public string description { get; set; }
        public string displayContent { get; set; }
    }
}
