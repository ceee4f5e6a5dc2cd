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
    }
}
