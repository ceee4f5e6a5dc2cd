/*
 * Maps a patient's biometric values read from XML. It has the same shape as
 * EditInsurancePersonBiovalues but lives in its own namespace, so the two sets of classes are not
 * interchangeable.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Model.DoctorApi.GeneratedClassFromXSD.GetPatientBiovalues
{
    /// <summary>
    /// The patient's biometric values.
    /// </summary>
    public class GetPatientBiovalues
    {
        /// <summary>
        /// Item elements sit straight under the root with no wrapper.
        /// </summary>
        [XmlElement("item")]
        public List<CollectionItem> item { get; set; }
    }

    public class CollectionItem
    {
        public string bioValue { get; set; }
        public CollectionItemBiometricsPool biometricsPool { get; set; }
        public string dateInserted { get; set; }
    }

    public class CollectionItemBiometricsPool
    {
        public string id { get; set; }
        public string description { get; set; }
        public string mesUnit { get; set; }
    }
}
