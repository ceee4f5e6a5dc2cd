/*
 * Disease record with a name that owns the MDMedicineDisease entries linked to it.
 * MDMedicineDiseases is a FixupCollection created on first read with FixupMDMedicineDiseases
 * attached. That handler sets Disease to this on every added entry and clears it on removed
 * entries still pointing here. The setter moves the subscription when the collection is swapped.
 */
using System.Collections.Generic;

namespace eDoctor.Model
{
    public class MDDisease
    {
        #region Primitive properties {AUTO-GENERATED PART - DO NOT MODIFY}

        public virtual long ID { get; set; }

        public virtual string Name { get; set; }
    
        #endregion

        #region Navigation properties {AUTO-GENERATED PART - DO NOT MODIFY}

        private ICollection<MDMedicineDisease> _mDMedicineDiseases;
        public virtual ICollection<MDMedicineDisease> MDMedicineDiseases
        {
            get
            {
                if (_mDMedicineDiseases == null)
                {
                    var newCollection = new FixupCollection<MDMedicineDisease>();
                    newCollection.CollectionChanged += FixupMDMedicineDiseases;
                    _mDMedicineDiseases = newCollection;
                }
                return _mDMedicineDiseases;
            }
            set
            {
                if (!ReferenceEquals(_mDMedicineDiseases, value))
                {
                    // Detaching from the old collection stops its later edits from changing any
                    // entry's Disease.
                    var previousValue = _mDMedicineDiseases as FixupCollection<MDMedicineDisease>;
                    if (previousValue != null)
                    {
                        previousValue.CollectionChanged -= FixupMDMedicineDiseases;
                    }
                    _mDMedicineDiseases = value;
                    var newValue = value as FixupCollection<MDMedicineDisease>;
                    if (newValue != null)
                    {
                        newValue.CollectionChanged += FixupMDMedicineDiseases;
                    }
                }
            }
        }

        #endregion

        #region Association Fixup {AUTO-GENERATED PART - DO NOT MODIFY}

        private void FixupMDMedicineDiseases(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // Replace events carry both lists, so the new entry is linked first and the replaced
            // one is unlinked after.
            if (e.NewItems != null)
            {
                foreach (MDMedicineDisease item in e.NewItems)
                {
                    item.Disease = this;
                }
            }

            if (e.OldItems != null)
            {
                foreach (MDMedicineDisease item in e.OldItems)
                {
                    // Clearing the collection reaches this loop item by item through
                    // FixupCollection.ClearItems, and entries already moved to another disease are
                    // left alone.
                    if (ReferenceEquals(item.Disease, this))
                    {
                        item.Disease = null;
                    }
                }
            }
        }
        
        #endregion
    }
}
