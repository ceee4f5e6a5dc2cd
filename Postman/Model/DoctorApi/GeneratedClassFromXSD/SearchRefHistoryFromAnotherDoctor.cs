using System.Collections.Generic;
using System.Xml.Serialization;

namespace Model.DoctorApi.GeneratedClassFromXSD.SearchRefHistoryFromAnotherDoctor
{
    /// <summary>
    /// Barcodes of the patient's referrals by other doctors.
    /// </summary>
    public class SearchRefHistoryFromAnotherDoctor
    {
        [XmlArrayItem("item")]
        public List<string> contents { get; set; }
    }
}
