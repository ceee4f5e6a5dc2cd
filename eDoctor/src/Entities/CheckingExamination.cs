using eDoctor.Model;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace eDoctor.Entities
{
    /// <summary>
    /// An examination offered for a referral, which the doctor checks (and sets how many times it
    /// is prescribed), with what the list shows about it: its category, its price for the
    /// patient's insurance, how often the doctor prescribes it and whether the patient had it
    /// recently.
    /// </summary>
    public class CheckingExamination : INotifyPropertyChanged, IComparable<CheckingExamination>
    {
        public MDExamination examination { get; set; }
        public MDExamCategory examCategory { get; set; }
        public int PopularityCount { get; set; }
        public bool RecentForPatient { get; set; }
        /// <summary>
        /// The price in force today for the patient's insurance (or for its parent fund); with
        /// none, the price that names no insurance; null when there is neither.
        /// </summary>
        public decimal? Price { get; private set; }

        public long? DoctorSortOrder
        {
            get { return examination.DoctorSortOrder; }
        }

        private bool _check;
        public bool check
        {
            get { return _check; }
            set { _check = value; RaisePropertyChanged("check"); }
        }

        private int _Quantity;
        public int Quantity
        {
            get { return _Quantity; }
            set { _Quantity = value; RaisePropertyChanged("Quantity"); }
        }

        public CheckingExamination(MDExamination examination, MDExamCategory examCategory, int popularityCount, SocialInsurance socialInsurance)
        {
            this.examination = examination;
            this.examCategory = examCategory;
            this.PopularityCount = popularityCount;

            DateTime today = DateTime.Today;
            IEnumerable<MDExaminationPrice> current = examination.MDExaminationPrices
                .Where(p => p.StartDate.Date <= today && (p.ExpiryDate == null || p.ExpiryDate.Value.Date >= today));
            MDExaminationPrice price = null;
            if (socialInsurance != null)
                price = current.FirstOrDefault(p => p.MDSocialInsuranceID != null && (p.MDSocialInsuranceID.ToString() == socialInsurance.ID
                    || (socialInsurance.ParentSocialInsuranceID != "" && p.MDSocialInsuranceID.ToString() == socialInsurance.ParentSocialInsuranceID)));
            if (price == null)
                price = current.FirstOrDefault(p => p.MDSocialInsuranceID == null);
            Price = price == null ? null : price.Price;
        }

        /// <summary>
        /// The list's order: the checked examinations, then those the patient had recently, then
        /// the rest by how often the doctor prescribes them, each group by description.
        /// </summary>
        public int CompareTo(CheckingExamination other)
        {
            int result = other.check.CompareTo(check);
            if (result == 0)
                result = other.RecentForPatient.CompareTo(RecentForPatient);
            if (result == 0)
                result = other.PopularityCount.CompareTo(PopularityCount);
            if (result == 0)
                result = string.Compare(examination.Description, other.examination.Description, StringComparison.CurrentCulture);
            return result;
        }

        public event PropertyChangedEventHandler PropertyChanged;
        private void RaisePropertyChanged(string p)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(p));
        }
    }

    /// <summary>
    /// Orders examinations by the doctor's own sort order; those without one come last, by
    /// description.
    /// </summary>
    public class SortByDoctorSortOrder : IComparer<CheckingExamination>
    {
        public int Compare(CheckingExamination x, CheckingExamination y)
        {
            long? a = x.DoctorSortOrder, b = y.DoctorSortOrder;
            if (a != b)
                return a == null ? 1 : b == null ? -1 : a.Value.CompareTo(b.Value);
            return string.Compare(x.examination.Description, y.examination.Description, StringComparison.CurrentCulture);
        }
    }
}
