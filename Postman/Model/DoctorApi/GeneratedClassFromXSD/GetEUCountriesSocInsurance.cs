/*
 * Maps other EU countries' social insurances read from XML, each naming the insurance and pointing
 * to its country only by an Id.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Model.DoctorApi.GeneratedClassFromXSD.GetEUCountriesSocInsurance
{
    /// <summary>
    /// Social insurances of other EU countries.
    /// </summary>
    public class GetEUCountriesSocInsurance
    {
        public string totalEntries { get; set; }
        [XmlArrayItem("item")]
        public List<PageItem> contents { get; set; }
    }

    public class PageItem
    {
        public string id { get; set; }
        public string socialInsuranceName { get; set; }
        public string socialInsuranceDescription { get; set; }
        public PageItemCountry country { get; set; }
    }

    public class PageItemCountry
    {
        /// <summary>
        /// Capital Id, unlike the lower-case id elsewhere; XmlSerializer matches element names
        /// case-sensitively, so the element must be named Id.
        /// </summary>
        public string Id { get; set; }
    }
}
