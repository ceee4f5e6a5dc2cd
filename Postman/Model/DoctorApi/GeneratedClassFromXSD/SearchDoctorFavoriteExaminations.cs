using System.Collections.Generic;
using System.Xml.Serialization;

namespace Model.DoctorApi.GeneratedClassFromXSD.SearchDoctorFavoriteExaminations
{
    /// <summary>
    /// The examinations the doctor has marked as favourites.
    /// </summary>
    public class SearchDoctorFavoriteExaminations
    {
        [XmlArrayItem("item")]
        public List<PageItem> contents { get; set; }
    }

    public class PageItem
    {
        public string id { get; set; }
    }
}
