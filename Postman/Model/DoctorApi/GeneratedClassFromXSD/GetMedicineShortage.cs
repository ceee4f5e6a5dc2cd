/*
 * Maps medicines in shortage read from XML; each entry links a medicineId to an info message valid
 * between two dates.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Model.DoctorApi.GeneratedClassFromXSD.GetMedicineShortage
{
    /// <summary>
    /// Medicines in shortage.
    /// </summary>
    public class GetMedicineShortage
    {
        public string totalEntries { get; set; }
        [XmlArrayItem("item")]
        public List<PageItem> contents { get; set; }
    }

    public class PageItem
    {
        public string id { get; set; }
        public string medicineId { get; set; }
        public string infoMessage { get; set; }
        /// <summary>
        /// Both dates stay as text, so no date format is checked while reading.
        /// </summary>
        public string effectiveFrom { get; set; }
        public string effectiveTo { get; set; }
    }
}
