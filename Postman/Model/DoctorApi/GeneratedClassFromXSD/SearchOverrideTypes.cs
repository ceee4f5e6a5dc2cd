using System.Collections.Generic;
using System.Xml.Serialization;

namespace Model.DoctorApi.GeneratedClassFromXSD.SearchOverrideTypes
{
    /// <summary>
    /// The kinds of rule a doctor may override, with the reasons to choose from.
    /// </summary>
    public class SearchOverrideTypes
    {
        [XmlArrayItem("item")]
        public List<PageItem> contents { get; set; }
    }

    public class PageItem
    {
        public string id { get; set; }
        public string description { get; set; }
        public bool hasMasterData { get; set; }
        [XmlArrayItem("item")]
        public List<PageItemReason> reasons { get; set; }
    }

    public class PageItemReason
    {
        public string id { get; set; }
        public string description { get; set; }
    }
}
