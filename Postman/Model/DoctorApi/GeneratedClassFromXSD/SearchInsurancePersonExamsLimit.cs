/*
 * Maps the patient's examination allowances as item elements placed directly under the root, each
 * naming a group and a subgroup by id and description.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Model.DoctorApi.GeneratedClassFromXSD.SearchInsurancePersonExamsLimit
{
    /// <summary>
    /// How many examinations of each group the patient may still have.
    /// </summary>
    public class SearchInsurancePersonExamsLimit
    {
        [XmlElement("item")]
        public List<CollectionItem> item { get; set; }
    }

    public class CollectionItem
    {
        public string examinationGroupId { get; set; }
        public string examinationGroupDescription { get; set; }
        public string examinationSubgroupId { get; set; }
        public string examinationSubgroupDescription { get; set; }
        /// <summary>
        /// limit and actual are kept as text, so a caller comparing the two must parse them first,
        /// and an absent element leaves null.
        /// </summary>
        public string limit { get; set; }
        public string actual { get; set; }
    }
}
