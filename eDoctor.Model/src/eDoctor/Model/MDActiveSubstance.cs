/*
 * Active-substance record with a code and description that owns a collection of
 * MDMedicineActiveSubstance links. The collection is a FixupCollection created on first read. Its
 * CollectionChanged handler sets each added link's ActiveSubstance to this substance and clears it
 * on removed links that still point here. Keeping both sides in step depends on the handler
 * staying attached, which the setter manages when the collection is replaced.
 */
using System.Collections.Generic;

namespace eDoctor.Model
{
    public class MDActiveSubstance
    {
        #region Primitive properties {AUTO-GENERATED PART - DO NOT MODIFY}

        public virtual long ID { get; set; }

        public virtual string Code { get; set; }

        public virtual string Description { get; set; }
    
        #endregion

        #region Navigation properties {AUTO-GENERATED PART - DO NOT MODIFY}

        private ICollection<MDMedicineActiveSubstance> _mDMedicineActiveSubstances;
        public virtual ICollection<MDMedicineActiveSubstance> MDMedicineActiveSubstances
        {
            get
            {
                // Because creation is lazy, an entity that never reads this property never
                // allocates the collection, and the handler is attached before the collection is
                // exposed.
                if (_mDMedicineActiveSubstances == null)
                {
                    var newCollection = new FixupCollection<MDMedicineActiveSubstance>();
                    newCollection.CollectionChanged += FixupMDMedicineActiveSubstances;
                    _mDMedicineActiveSubstances = newCollection;
                }
                return _mDMedicineActiveSubstances;
            }
            set
            {
                if (!ReferenceEquals(_mDMedicineActiveSubstances, value))
                {
                    var previousValue = _mDMedicineActiveSubstances as FixupCollection<MDMedicineActiveSubstance>;
                    if (previousValue != null)
                    {
                        previousValue.CollectionChanged -= FixupMDMedicineActiveSubstances;
                    }
                    _mDMedicineActiveSubstances = value;
                    // Only a FixupCollection gets the handler; any other ICollection is stored as
                    // is, and its edits do not update the links' ActiveSubstance.
                    var newValue = value as FixupCollection<MDMedicineActiveSubstance>;
                    if (newValue != null)
                    {
                        newValue.CollectionChanged += FixupMDMedicineActiveSubstances;
                    }
                }
            }
        }

        #endregion

        #region Association Fixup {AUTO-GENERATED PART - DO NOT MODIFY}

        private void FixupMDMedicineActiveSubstances(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (e.NewItems != null)
            {
                foreach (MDMedicineActiveSubstance item in e.NewItems)
                {
                    item.ActiveSubstance = this;
                }
            }

            if (e.OldItems != null)
            {
                foreach (MDMedicineActiveSubstance item in e.OldItems)
                {
                    // A link already moved to another substance keeps that substance rather than
                    // being nulled.
                    if (ReferenceEquals(item.ActiveSubstance, this))
                    {
                        item.ActiveSubstance = null;
                    }
                }
            }
        }

        #endregion
    }
}
