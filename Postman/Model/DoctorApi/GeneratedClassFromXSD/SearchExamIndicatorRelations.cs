using System.Collections.Generic;
using System.Xml.Serialization;

namespace Model.DoctorApi.GeneratedClassFromXSD.SearchExamIndicatorRelations
{
    /// <summary>
    /// The indicators measured by each examination.
    /// </summary>
    public class SearchExamIndicatorRelations
    {
        [XmlArrayItem("item")]
        public List<PageItem> contents { get; set; }
    }

    /// <summary>
    /// One indicator of an examination, with its description, unit and normal range.
    /// </summary>
    public class PageItem
    {
        public string id { get; set; }
        public PageItemExamIndicator examIndicator { get; set; }
    }

    public class PageItemExamIndicator
    {
        public string description { get; set; }
        public string unitOfMeasure { get; set; }
        public string valueFrom { get; set; }
        public string valueTo { get; set; }
    }
}
