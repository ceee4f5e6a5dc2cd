/*
 * Maps the treatment-protocol steps of a visit read from XML: item elements sit directly under the
 * root as an array, each linking a visitPastId to a step, an active substance and a content text.
 */
using System.Xml.Serialization;

namespace Model.DoctorApi.GeneratedClassFromXSD.GetVisitStepsTreatmentProtocol
{
    /// <summary>
    /// The treatment-protocol steps of a visit.
    /// </summary>
    public class GetVisitStepsTreatmentProtocol
    {
        [XmlElement("item")]
        public CollectionItem[] item { get; set; }
    }

    public class CollectionItem
    {
        public string visitPastId { get; set; }
        /// <summary>
        /// These nested classes carry only id and description, fewer fields than same-named classes
        /// in other namespaces.
        /// </summary>
        public CollectionItemStep step { get; set; }
        public CollectionItemActiveSubstance activeSubstance { get; set; }
        public string content { get; set; }
    }

    public class CollectionItemStep
    {
        public string id { get; set; }
        public string description { get; set; }
    }

    public class CollectionItemActiveSubstance
    {
        public string id { get; set; }
        public string description { get; set; }
    }
}
