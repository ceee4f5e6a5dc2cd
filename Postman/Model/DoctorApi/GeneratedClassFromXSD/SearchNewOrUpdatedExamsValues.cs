/*
 * Maps examination prices changed since a date: each PageItem pairs an examination and a social
 * insurance, both referenced by id only, with a price and its validity and change dates.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Model.DoctorApi.GeneratedClassFromXSD.SearchNewOrUpdatedExamsValues
{
    /// <summary>
    /// Prices of examinations added or changed since a date.
    /// </summary>
    public class SearchNewOrUpdatedExamsValues
    {
        public string totalEntries { get; set; }
        [XmlArrayItem("item")]
        public List<PageItem> contents { get; set; }
    }

    public class PageItem
    {
        public PageItemReference examination { get; set; }
        public PageItemReference socialInsurance { get; set; }
        public string price { get; set; }
        /// <summary>
        /// priceLock is a bool, so the serializer accepts only true, false, 1 or 0 here and throws
        /// on other text, while price is kept as raw text.
        /// </summary>
        public bool priceLock { get; set; }
        public string startDate { get; set; }
        public string expiryDate { get; set; }
        public string insertDate { get; set; }
        public string updateDate { get; set; }
    }

    public class PageItemReference
    {
        public string id { get; set; }
    }
}
