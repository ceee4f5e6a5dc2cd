using System.Collections.Generic;
using System.Xml.Serialization;

namespace Model.DoctorApi.GeneratedClassFromXSD.SearchPreHistoryFromAnotherDoctor
{
    /// <summary>
    /// Barcodes of the patient's prescriptions by other doctors.
    /// </summary>
    public class SearchPreHistoryFromAnotherDoctor
    {
        [XmlArrayItem("item")]
        public List<string> contents { get; set; }
    }
}
