/*
 * Maps a patient's intolerances in treatment protocols read from XML: item elements sit directly
 * under the root, each naming an active substance, the intolerance and remarks.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Model.DoctorApi.GeneratedClassFromXSD.GetTreatmentProtocolIntolerancesByPatient
{
    /// <summary>
    /// The patient's intolerances recorded in a treatment protocol.
    /// </summary>
    public class GetTreatmentProtocolIntolerancesByPatient
    {
        [XmlElement("item")]
        public List<CollectionItem> item { get; set; }
    }

    public class CollectionItem
    {
        public CollectionItemActiveSubstance activeSubstance { get; set; }
        public CollectionItemSubstanceIntolerance substanceIntolerance { get; set; }
        public string remarks { get; set; }
    }

    public class CollectionItemActiveSubstance
    {
        public string id { get; set; }
        public string code { get; set; }
        public string description { get; set; }
    }

    public class CollectionItemSubstanceIntolerance
    {
        public string id { get; set; }
        public string description { get; set; }
        /// <summary>
        /// Text, so ordering on it compares characters unless parsed: "10" sorts before "9".
        /// </summary>
        public string ordinal { get; set; }
        /// <summary>
        /// Same class as the item's own activeSubstance, so one item can carry a substance in two
        /// places.
        /// </summary>
        public CollectionItemActiveSubstance activeSubstance { get; set; }
    }
}
