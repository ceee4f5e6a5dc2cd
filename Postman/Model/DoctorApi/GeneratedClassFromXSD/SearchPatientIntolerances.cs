/*
 * Maps a patient's intolerances in which each item gives activeSubstance and treatmentProtocol as
 * plain text, not as nested objects with ids.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Model.DoctorApi.GeneratedClassFromXSD.SearchPatientIntolerances
{
    /// <summary>
    /// The patient's intolerances recorded in treatment protocols.
    /// </summary>
    public class SearchPatientIntolerances
    {
        [XmlArrayItem("item")]
        public List<PageItem> contents { get; set; }
    }

    public class PageItem
    {
        public string activeSubstance { get; set; }
        public string intolerance { get; set; }
        public string remarks { get; set; }
        public string treatmentProtocol { get; set; }
    }
}
