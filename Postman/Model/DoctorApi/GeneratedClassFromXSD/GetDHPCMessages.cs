/*
 * Maps direct healthcare professional communications read from XML: each entry has a title, a
 * link, a validity range and the medicines it concerns.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Model.DoctorApi.GeneratedClassFromXSD.GetDHPCMessages
{
    /// <summary>
    /// Direct healthcare professional communications about medicines.
    /// </summary>
    public class GetDHPCMessages
    {
        /// <summary>
        /// Read as separate text, so it need not equal contents.Count.
        /// </summary>
        public string totalEntries { get; set; }
        /// <summary>
        /// XmlArrayItem means the list sits inside a contents wrapper of item elements; medicines
        /// follows the same form.
        /// </summary>
        [XmlArrayItem("item")]
        public List<PageItem> contents { get; set; }
    }

    public class PageItem
    {
        public string id { get; set; }
        public string shortTitle { get; set; }
        public string messageUrl { get; set; }
        public string dateFm { get; set; }
        public string dateTo { get; set; }
        [XmlArrayItem("item")]
        public List<PageItemMedicine> medicines { get; set; }
    }

    public class PageItemMedicine
    {
        public string id { get; set; }
        public string medicineGroupId { get; set; }
    }
}
