using System.Collections.Generic;
using System.Xml.Serialization;

namespace Model.DoctorApi.GeneratedClassFromXSD.GetDiagnosisOfTreatmentProtocol
{
    /// <summary>
    /// The ICD-10 diagnoses a treatment protocol covers.
    /// </summary>
    public class GetDiagnosisOfTreatmentProtocol
    {
        [XmlArrayItem("item")]
        public List<CollectionItem> collection { get; set; }
    }

    public class CollectionItem
    {
        public string code { get; set; }
    }
}
