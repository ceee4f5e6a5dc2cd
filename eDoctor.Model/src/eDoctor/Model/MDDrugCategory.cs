/*
 * Drug-category record with a name and description that owns the MDMedicine entries in that
 * category. MDMedicines is a FixupCollection created on first read with FixupMDMedicines attached.
 * That handler sets DrugCategory to this on each added medicine and clears it on removed medicines
 * still pointing here. The setter moves the subscription from the old collection to the new one
 * when the collection is replaced.
 */
using System.Collections.Generic;

namespace eDoctor.Model
{
    public class MDDrugCategory
    {
        #region Primitive properties {AUTO-GENERATED PART - DO NOT MODIFY}

        public virtual long ID { get; set; }

        public virtual string Name { get; set; }

        public virtual string Description { get; set; }
    
        #endregion

        #region Navigation properties {AUTO-GENERATED PART - DO NOT MODIFY}

        private ICollection<MDMedicine> _mDMedicines;
        public virtual ICollection<MDMedicine> MDMedicines
        {
            get
            {
                // The collection is built lazily with the handler attached, so medicines added
                // through this property get their DrugCategory set.
                if (_mDMedicines == null)
                {
                    var newCollection = new FixupCollection<MDMedicine>();
                    newCollection.CollectionChanged += FixupMDMedicines;
                    _mDMedicines = newCollection;
                }
                return _mDMedicines;
            }
            set
            {
                if (!ReferenceEquals(_mDMedicines, value))
                {
                    var previousValue = _mDMedicines as FixupCollection<MDMedicine>;
                    if (previousValue != null)
                    {
                        previousValue.CollectionChanged -= FixupMDMedicines;
                    }
                    _mDMedicines = value;
                    // Replacing with a plain ICollection leaves it unwatched, and medicines
                    // already in either collection are not relinked by the swap.
                    var newValue = value as FixupCollection<MDMedicine>;
                    if (newValue != null)
                    {
                        newValue.CollectionChanged += FixupMDMedicines;
                    }
                }
            }
        }
        
        #endregion

        #region Association Fixup {AUTO-GENERATED PART - DO NOT MODIFY}
        
        private void FixupMDMedicines(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (e.NewItems != null)
            {
                foreach (MDMedicine item in e.NewItems)
                {
                    item.DrugCategory = this;
                }
            }

            if (e.OldItems != null)
            {
                foreach (MDMedicine item in e.OldItems)
                {
                    // Medicines already moved to another category are skipped so their new link
                    // survives.
                    if (ReferenceEquals(item.DrugCategory, this))
                    {
                        item.DrugCategory = null;
                    }
                }
            }
        }
        
        #endregion
    }
}
