/*
 * Maps the catalogue of biometric measurements read from XML, each with id, description and unit,
 * inside a contents wrapper of item elements.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Model.DoctorApi.GeneratedClassFromXSD.SearchBiometricData
{
    /// <summary>
    /// The catalogue of biometric measurements.
    /// </summary>
    public class SearchBiometricData
    {
        [XmlArrayItem("item")]
        public List<PageItem> contents { get; set; }
    }

    public class PageItem
    {
        public string id { get; set; }
        public string description { get; set; }
        public string mesUnit { get; set; }
    }
}
