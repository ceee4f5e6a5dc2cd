/*
 * Carries a set of display values as settable properties with no behavior. All but the one flag
 * are strings, so quantities, percentages and amounts arrive already as text, and nothing here
 * parses, checks or derives them.
 */
#region Using Directives
using System.ServiceModel;
#endregion

namespace eDoctor.Common.Controls
{
    public class DisplayMed
    {
        public bool GenericSuggested { get; set; }
        public string TreatmentProtocol { get; set; }
        public string Barcode { get; set; }
        public string ActiveSubstances { get; set; }
        public string Description { get; set; }
        public string DoseQuantityUnit { get; set; }
        /// <summary>
        /// The dose amount and its unit are kept in separate strings, and nothing here joins them.
        /// </summary>
        public string DoseQuantity { get; set; }
        public string Frequency { get; set; }
        public string RateQuantity { get; set; }
        public string Quantity { get; set; }
        public string ResidualQuantity { get; set; }
        /// <summary>
        /// Both percent and amount are text, so any range or sum is up to the code that reads them.
        /// </summary>
        public string ParticipationPercent { get; set; }
        public string Participation { get; set; }
        public string InsurancePersonDiff { get; set; }
        public string ICD10RelationsDescription { get; set; }

        public string ConsumableGroup { get; set; }

        public string ConsumableDisease { get; set; }
    }
}
