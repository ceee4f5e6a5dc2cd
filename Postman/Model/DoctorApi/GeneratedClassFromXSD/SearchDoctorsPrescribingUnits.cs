/*
 * Maps the units where the doctor prescribes, read from XML: a contents wrapper of item elements,
 * each a unit with validity dates and its health-care unit, whose unit type holds five flags.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Model.DoctorApi.GeneratedClassFromXSD.SearchDoctorsPrescribingUnits
{
    /// <summary>
    /// The units (practices, hospitals) in which the doctor prescribes.
    /// </summary>
    public class SearchDoctorsPrescribingUnits
    {
        [XmlArrayItem("item")]
        public List<ListItem> contents { get; set; }
    }

    public class ListItem
    {
        public string id { get; set; }
        public string description { get; set; }
        public string startDate { get; set; }
        public string expiryDate { get; set; }
        public ListItemHealthCareUnit healthCareUnit { get; set; }
    }

    public class ListItemHealthCareUnit
    {
        public string id { get; set; }
        public string description { get; set; }
        public ListItemHealthCareUnitUnitType unitType { get; set; }
    }

    public class ListItemHealthCareUnitUnitType
    {
        /// <summary>
        /// These flags are strings, not bools, so the service's text is kept unchanged and each
        /// caller must compare it to the value it expects.
        /// </summary>
        public string publicHealthProvider { get; set; }
        public string canPrescribeUninsured { get; set; }
        public string validateException { get; set; }
        public string isMilitary { get; set; }
        public string isEmergency { get; set; }
    }
}
