using System;
namespace eDoctor.Model
{
    /// <summary>
    /// countryID is a bare key with no navigation object to sync.
    /// </summary>
    public class MDSocialInsuranceEUCountry
    {
        public virtual long ID { get; set; }

        public virtual String socialInsuranceName { get; set; }

        public virtual String socialInsuranceDescription { get; set; }

        public virtual long countryID { get; set; }
    }
}
