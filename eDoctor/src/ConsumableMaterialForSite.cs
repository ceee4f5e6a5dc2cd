/*
 * Serializable record of one consumable material chosen for a site, with quantity kept as text.
 */
using System;

namespace eDoctor
{
    [Serializable]
    public class ConsumableMaterialForSite
    {
        public string Code { get; set; }
        public string Quantity { get; set; }
        public string Comments { get; set; }
        public string Description { get; set; }
    }
}
