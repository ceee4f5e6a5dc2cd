using eDoctor.Model;
using System;
using System.Collections.Generic;
using DoctorApi = Model.DoctorApi.GeneratedClassFromXSD;

namespace eDoctor.Entities
{
    /// <summary>
    /// An allergy, intolerance or contraindication of the patient, to an active substance or to a
    /// medicine, with the reactions it causes.
    /// </summary>
    public class AllergyIntoleranceItem
    {
        public string ID { get; set; }
        public DoctorApi.SearchAllergiesTypes.ListItem MDAllergyType { get; set; }
        public MDActiveSubstance MDActiveSubstance { get; set; }
        public MDMedicine MDMedicine { get; set; }
        public List<AllergyReactionItem> AllergyReactions { get; set; }
        public string allergyReactionFreeText { get; set; }
        public string comment { get; set; }
        public DateTime? InsertDate { get; set; }
        public DateTime? ExpirationDate { get; set; }
        public bool isCancelled { get; set; }
        public bool isExpired { get; set; }

        public AllergyIntoleranceItem()
        {
            AllergyReactions = new List<AllergyReactionItem>();
        }

        public void setInsertDate(string insertDate) { InsertDate = ServiceDate.Parse(insertDate); }
        public void setExpirationDate(string expirationDate) { ExpirationDate = ServiceDate.Parse(expirationDate); }
    }

    /// <summary>
    /// One reaction of an allergy: the reaction from the service's list and the doctor's text.
    /// </summary>
    public class AllergyReactionItem
    {
        public DoctorApi.SearchAllergiesReactions.PageItem MDAllergyReaction { get; set; }
        public string FreeText { get; set; }
    }
}
