/*
 * Maps a patient's allergies read from XML: item elements sit straight under the root, each giving
 * the substance or medicine, the allergy type, its reactions, free text, dates and two status
 * flags.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Model.DoctorApi.GeneratedClassFromXSD.GetPatientAllergies
{
    /// <summary>
    /// The patient's allergies and intolerances.
    /// </summary>
    public class GetPatientAllergies
    {
        [XmlElement("item")]
        public List<CollectionItem> item { get; set; }
    }

    public class CollectionItem
    {
        public string id { get; set; }
        public string activeSubstanceId { get; set; }
        public string medicineId { get; set; }
        public string allergyType { get; set; }
        /// <summary>
        /// Read from a patientAllergyReactions wrapper of item elements; each reaction pairs a
        /// catalogue reaction with free text.
        /// </summary>
        [XmlArrayItem("item")]
        public List<CollectionItemPatientAllergyReaction> patientAllergyReactions { get; set; }
        public string allergyReactionFreeText { get; set; }
        public string comment { get; set; }
        public string insertDate { get; set; }
        public string expirationDate { get; set; }
        /// <summary>
        /// Both flags must hold true, false, 1 or 0, or reading throws. A missing element reads as
        /// false, which is the same as an allergy that is neither cancelled nor expired.
        /// </summary>
        public bool isCancelled { get; set; }
        public bool isExpired { get; set; }
    }

    public class CollectionItemPatientAllergyReaction
    {
        public CollectionItemPatientAllergyReactionAllergyReaction allergyReaction { get; set; }
        public string freeText { get; set; }
    }

    public class CollectionItemPatientAllergyReactionAllergyReaction
    {
        public string id { get; set; }
        public string allergyType { get; set; }
        public string description { get; set; }
    }
}
