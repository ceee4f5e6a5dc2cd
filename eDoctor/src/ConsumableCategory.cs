/*
 * Holds consumables data as a tree: a category has ICD10 entries and opinion duration strings.
 * Each ICD10 entry has treatment duration strings and materials, and each material carries
 * quantity strings plus the treatment durations it applies to. The category and ICD10 constructors
 * start their lists empty, so items can be added right away, while a material keeps the lists it
 * is handed.
 */
using eDoctor.ViewModel;
using eDoctor.Common;
using System.Collections.Generic;
using System.ServiceModel.Channels;

namespace eDoctor
{
    public class ConsumableCategory
    {
        public string Code { get; set; }
        public string Label { get; set; }
        public List<ICD10ForConsumables> ICD10s { get; set; }
        public List<string> OpinionDurations { get; set; }

        public ConsumableCategory(string Code, string Label)
        {
            this.Code = Code;
            this.Label = Label;
            this.ICD10s = new List<ICD10ForConsumables>();
            this.OpinionDurations = new List<string>();
        }
    }

    public class ICD10ForConsumables
    {
        public string ICD10 { get; set; }
        public string Code { get; set; }
        public string Description { get; set; }
        public List <string> TreatmentDurations { get; set; }
        public List<MaterialForConsumables> Materials { get; set; }

        public ICD10ForConsumables(string strICD10, string strCode, string strDescription)
        {
            this.ICD10 = strICD10;
            this.Code = strCode;
            this.Description = strDescription;
            TreatmentDurations = new List<string>();
            this.Materials = new List<MaterialForConsumables>();          
        }
    }   

    public class MaterialForConsumables
    {
        public string Code { get; set; }
        public string Description { get; set; }
        public List<string> Quantities { get; set; }
        public List<string> TreatmentDurationsValidFor { get; set; }
        /// <summary>
        /// Stores the given list references as they are, so a null argument leaves the property
        /// null and later edits to the caller's lists show through here.
        /// </summary>
        public MaterialForConsumables(string strCode, string strDescription, List<string> quantitiesList, List<string> TreatmentDurationsValidFor)
        {
            this.Code = strCode;
            this.Description = strDescription;
            this.Quantities = quantitiesList;
            this.TreatmentDurationsValidFor = TreatmentDurationsValidFor;
        }
    }

    
}
