/*
 * Plain record of a medicine entry: a barcode, combined commercial-name, form, content and
 * packaging text, an active substance code, a type, a reference price and an average reference
 * price for alternative medicines. It has no logic.
 */
namespace eDoctor.Model
{
    public class EOPPYmed
    {
        public virtual long ID { get; set; }
        
        public virtual string Barcode { get; set; }

        public virtual string CommercialNameFormContentPackaging { get; set; }

        public virtual string ActiveSubstanceCode { get; set; }

        public virtual string Type { get; set; }
        
        public virtual decimal RefPrice { get; set; }
        
        public virtual decimal AverageRefPriceForAltMeds { get; set; }
    }
}
