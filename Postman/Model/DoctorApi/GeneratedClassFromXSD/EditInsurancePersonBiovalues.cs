/*
 * Holds the biometric values returned after an edit, mapped from XML; each item carries the
 * measured text, its catalogue entry (id, description, unit) and the insertion date.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Model.DoctorApi.GeneratedClassFromXSD.EditInsurancePersonBiovalues
{
    /// <summary>
    /// The patient's biometric values after an update.
    /// </summary>
    public class EditInsurancePersonBiovalues
    {
        /// <summary>
        /// XmlElement puts the item elements straight under the root, with no wrapper element.
        /// </summary>
        [XmlElement("item")]
        public List<CollectionItem> item { get; set; }
    }

    public class CollectionItem
    {
        public string bioValue { get; set; }
        public CollectionItemBiometricsPool biometricsPool { get; set; }
        /// <summary>
        /// Kept as text, so no date format is checked while reading.
        /// </summary>
        public string dateInserted { get; set; }
    }

    public class CollectionItemBiometricsPool
    {
        public string id { get; set; }
        public string description { get; set; }
        public string mesUnit { get; set; }
    }
}
