using System.Collections.Generic;
using System.ComponentModel;
using OverrideTypes = Model.DoctorApi.GeneratedClassFromXSD.SearchOverrideTypes;

namespace eDoctor.Entities
{
    /// <summary>
    /// A rule of the service that a visit, prescription or referral breaks, which the doctor may
    /// override by checking it and giving a reason: one of the override type's Reasons
    /// (WSPresOverrideReason) or a text of their own (Reason).
    /// </summary>
    public abstract class RuleOverride : INotifyPropertyChanged
    {
        public string OverrideTypeID { get; set; }
        /// <summary>
        /// The service's description of the breach.
        /// </summary>
        public string Description { get; set; }
        /// <summary>
        /// The description of the override type.
        /// </summary>
        public string Exception { get; set; }
        /// <summary>
        /// "True" when the override type has its own list of reasons.
        /// </summary>
        public string hasMasterData { get; set; }
        public List<OverrideTypes.PageItemReason> Reasons { get; set; }
        public OverrideTypes.PageItemReason WSPresOverrideReason { get; set; }
        public string Reason { get; set; }

        private bool _IsChecked;
        public bool IsChecked
        {
            get { return _IsChecked; }
            set { _IsChecked = value; RaisePropertyChanged("IsChecked"); }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        private void RaisePropertyChanged(string p)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(p));
        }
    }

    public class VisitRuleOverride : RuleOverride
    {
    }

    /// <summary>
    /// LineNumber is the barcode of the medicine the rule concerns.
    /// </summary>
    public class PrescriptionRuleOverride : RuleOverride
    {
        public string PrescriptionID { get; set; }
        public string LineNumber { get; set; }
        public string MedicineCommercialName { get; set; }
    }

    /// <summary>
    /// A rule broken by a line (an examination, for a diagnosis) of a referral. Checkable is false
    /// for rules that cannot be overridden.
    /// </summary>
    public class ReferralRuleOverride : RuleOverride
    {
        public string ExaminationID { get; set; }
        public string LineNumber { get; set; }
        public string Icd10ID { get; set; }
        public bool Checkable { get; set; }
        public bool ExceedsLimit { get; set; }
    }
}
