/*
 * Maps the treatment protocols a doctor has used for a patient, read from XML. Item elements
 * directly under the root each hold a protocol and its steps. Each step record carries its own id,
 * comment and dates, the step it refers to and the substances chosen for it.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Model.DoctorApi.GeneratedClassFromXSD.GetUsedTreatmentProtocolsAndDiagnosisByDoctor
{
    /// <summary>
    /// The treatment protocols a doctor has used for a patient, with their steps.
    /// </summary>
    public class GetUsedTreatmentProtocolsAndDiagnosisByDoctor
    {
        [XmlElement("item")]
        public List<CollectionItem> item { get; set; }
    }

    public class CollectionItem
    {
        public CollectionItemTreatmentProtocol treatmentProtocol { get; set; }
        /// <summary>
        /// An array read from a steps wrapper of item elements; stepSubstances below is a List in
        /// the same wrapper form.
        /// </summary>
        [XmlArrayItem("item")]
        public CollectionItemStep[] steps { get; set; }
    }

    public class CollectionItemTreatmentProtocol
    {
        public string id { get; set; }
        public string description { get; set; }
    }

    public class CollectionItemStep
    {
        public string id { get; set; }
        public string comment { get; set; }
        public string insertDate { get; set; }
        public string lastUsedDate { get; set; }
        /// <summary>
        /// CollectionItemStep has its own id and also this nested step with another id; code
        /// looking up a step must choose which of the two it means.
        /// </summary>
        public CollectionItemStepStep step { get; set; }
        [XmlArrayItem("item")]
        public List<CollectionItemStepStepSubstance> stepSubstances { get; set; }
    }

    public class CollectionItemStepStep
    {
        public string id { get; set; }
        public string description { get; set; }
    }

    public class CollectionItemStepStepSubstance
    {
        public string id { get; set; }
        public string atcCode { get; set; }
        public string description { get; set; }
        public string displayContent { get; set; }
    }
}
