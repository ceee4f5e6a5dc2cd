/*
 * Describes an insurance fund: its identity and codes, many eligibility flags, a parent key, and
 * three child collections kept consistent with the back-references on their items. Each collection
 * is built on first read as a FixupCollection whose change handler points added items at this fund
 * and detaches removed items that still point here. MDExamSocialInsurance items link back through
 * SocialInsurance, while MDExaminationSPCFilter and MDExaminationPrice items use
 * MDSocialInsurance. CompareTo lets lists of funds be sorted by name.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
namespace eDoctor.Model
{
    public class MDSocialInsurance : IComparable
    {
        /// <summary>
        /// All three backing fields stay null until the matching property is first read or
        /// assigned.
        /// </summary>
        private ICollection<MDExamSocialInsurance> _mDExamSocialInsurances;
        private ICollection<MDExaminationSPCFilter> _mDExaminationSPCFilter;
        private ICollection<MDExaminationPrice> _mDExaminationPrice;

        public virtual long ID { get; set; }

        public virtual String Name { get; set; }

        public virtual String ShortName { get; set; }

        public virtual bool Active { get; set; }

        /// <summary>
        /// MaxPrescriptionNo and MaxVisitNo are held as text, so any numeric comparison has to
        /// parse them first.
        /// </summary>
        public virtual String MaxPrescriptionNo { get; set; }

        public virtual String Code { get; set; }

        public virtual String MaxVisitNo { get; set; }

        public virtual bool Eopyy { get; set; }

        public virtual bool CanPrescribeExam { get; set; }

        public virtual bool NoInn { get; set; }

        public virtual bool CanExecuteExam { get; set; }

        public virtual bool PrescribedOnlyAtHospital { get; set; }

        public virtual bool ExecutedOnlyAtHospital { get; set; }

        public virtual bool SpcFilterCompiance { get; set; }

        public virtual bool ForEuPatient { get; set; }

        public virtual bool IsPronoia { get; set; }

        public virtual string ParticipationPercentLov { get; set; }

        public virtual bool IsN4368 { get; set; }

        public virtual bool LimitedExecution { get; set; }

        public virtual bool SpcFilterCheckQuantity { get; set; }

        public virtual bool TwoMonthEnabled { get; set; }

        /// <summary>
        /// Key of the parent fund as the service sends it; "" when the fund has no parent.
        /// </summary>
        public virtual String ParentSocialInsuranceID { get; set; }

        public virtual bool CanPrescribeConsumables { get; set; }

        public virtual bool TreatmentProtocolCompliance { get; set; }

        public virtual bool retiredEnabled { get; set; }

        public virtual bool IsMilitary { get; set; }

        public virtual ICollection<MDExamSocialInsurance> MDExamSocialInsurances
        {
            get
            {
                // The handler is attached before the collection is stored, so even the first add
                // through the returned collection sets the item's SocialInsurance.
                if (_mDExamSocialInsurances == null)
                {
                    var newCollection = new FixupCollection<MDExamSocialInsurance>();
                    newCollection.CollectionChanged += FixupMDExamSocialInsurances;
                    _mDExamSocialInsurances = newCollection;
                }
                return _mDExamSocialInsurances;
            }
            set
            {
                // Reassigning the same instance is skipped, which avoids detaching its handler. A
                // collection that is not a FixupCollection is stored without a handler, and items
                // it already holds are not pointed at this fund.
                if (!ReferenceEquals(_mDExamSocialInsurances, value))
                {
                    var previousValue = _mDExamSocialInsurances as FixupCollection<MDExamSocialInsurance>;
                    if (previousValue != null)
                    {
                        previousValue.CollectionChanged -= FixupMDExamSocialInsurances;
                    }
                    _mDExamSocialInsurances = value;
                    var newValue = value as FixupCollection<MDExamSocialInsurance>;
                    if (newValue != null)
                    {
                        newValue.CollectionChanged += FixupMDExamSocialInsurances;
                    }
                }
            }
        }

        public virtual ICollection<MDExaminationSPCFilter> MDExaminationSPCFilter
        {
            get
            {
                // Same lazy pattern: first read builds a FixupCollection wired to
                // FixupMDExaminationSPCFilter, so the getter never returns null.
                if (_mDExaminationSPCFilter == null)
                {
                    var newCollection = new FixupCollection<MDExaminationSPCFilter>();
                    newCollection.CollectionChanged += FixupMDExaminationSPCFilter;
                    _mDExaminationSPCFilter = newCollection;
                }
                return _mDExaminationSPCFilter;
            }
            set
            {
                // Same swap rule as MDExamSocialInsurances: the handler moves to the new
                // collection only if it is a FixupCollection.
                if (!ReferenceEquals(_mDExaminationSPCFilter, value))
                {
                    var previousValue = _mDExaminationSPCFilter as FixupCollection<MDExaminationSPCFilter>;
                    if (previousValue != null)
                    {
                        previousValue.CollectionChanged -= FixupMDExaminationSPCFilter;
                    }
                    _mDExaminationSPCFilter = value;
                    var newValue = value as FixupCollection<MDExaminationSPCFilter>;
                    if (newValue != null)
                    {
                        newValue.CollectionChanged += FixupMDExaminationSPCFilter;
                    }
                }
            }
        }

        public virtual ICollection<MDExaminationPrice> MDExaminationPrice
        {
            get
            {
                // Same lazy pattern, wired to FixupMDExaminationPrice.
                if (_mDExaminationPrice == null)
                {
                    var newCollection = new FixupCollection<MDExaminationPrice>();
                    newCollection.CollectionChanged += FixupMDExaminationPrice;
                    _mDExaminationPrice = newCollection;
                }
                return _mDExaminationPrice;
            }
            set
            {
                // Same swap rule; existing items in the assigned collection keep whatever
                // MDSocialInsurance they had.
                if (!ReferenceEquals(_mDExaminationPrice, value))
                {
                    var previousValue = _mDExaminationPrice as FixupCollection<MDExaminationPrice>;
                    if (previousValue != null)
                    {
                        previousValue.CollectionChanged -= FixupMDExaminationPrice;
                    }
                    _mDExaminationPrice = value;
                    var newValue = value as FixupCollection<MDExaminationPrice>;
                    if (newValue != null)
                    {
                        newValue.CollectionChanged += FixupMDExaminationPrice;
                    }
                }
            }
        }

        /// <summary>
        /// Runs on every change of the MDExamSocialInsurances collection; an add carries only
        /// NewItems and a remove only OldItems, so each list is null-checked.
        /// </summary>
        private void FixupMDExamSocialInsurances(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.NewItems != null)
            {
                foreach (MDExamSocialInsurance item in e.NewItems)
                {
                    item.SocialInsurance = this;
                }
            }

            if (e.OldItems != null)
            {
                foreach (MDExamSocialInsurance item in e.OldItems)
                {
                    // Detaches only rows still pointing at this fund, so a row already moved to
                    // another fund keeps it.
                    if (ReferenceEquals(item.SocialInsurance, this))
                    {
                        item.SocialInsurance = null;
                    }
                }
            }
        }

        /// <summary>
        /// Same fixup for examination filters, but through their MDSocialInsurance property.
        /// </summary>
        private void FixupMDExaminationSPCFilter(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.NewItems != null)
            {
                foreach (MDExaminationSPCFilter item in e.NewItems)
                {
                    item.MDSocialInsurance = this;
                }
            }

            if (e.OldItems != null)
            {
                foreach (MDExaminationSPCFilter item in e.OldItems)
                {
                    // Same ownership check as above, so reassigned filters are left alone.
                    if (ReferenceEquals(item.MDSocialInsurance, this))
                    {
                        item.MDSocialInsurance = null;
                    }
                }
            }
        }

        /// <summary>
        /// Same fixup for examination prices, also through MDSocialInsurance.
        /// </summary>
        private void FixupMDExaminationPrice(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.NewItems != null)
            {
                foreach (MDExaminationPrice item in e.NewItems)
                {
                    item.MDSocialInsurance = this;
                }
            }

            if (e.OldItems != null)
            {
                foreach (MDExaminationPrice item in e.OldItems)
                {
                    // Same ownership check, so a price already moved to another fund keeps that
                    // fund.
                    if (ReferenceEquals(item.MDSocialInsurance, this))
                    {
                        item.MDSocialInsurance = null;
                    }
                }
            }
        }

        /// <summary>
        /// Insurers sort by name, as the search filters list them.
        /// </summary>
        public int CompareTo(object obj)
        {
            // A null or non-insurer argument returns 1, so this fund sorts after it. Names compare
            // by the current culture, so order can change with the thread's culture; a null Name
            // sorts before any non-null name, and "Alpha" against "Beta" gives a negative result.
            MDSocialInsurance other = obj as MDSocialInsurance;
            return other == null ? 1 : string.Compare(Name, other.Name, StringComparison.CurrentCulture);
        }
    }
}
