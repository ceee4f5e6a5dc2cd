/*
 * Lookup entry with a name that owns a MDMedicineDiseases collection, kept consistent with each
 * disease row's ParticipationPercentage reference. The collection is built on first read as a
 * FixupCollection whose change handler sets the back-reference on added items and clears it on
 * removed ones. Replacing the collection moves that handler from the old FixupCollection to the
 * new one.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
namespace eDoctor.Model
{
    public class MDParticipationPercentage
    {
        private ICollection<MDMedicineDisease> _mDMedicineDiseases;

        public virtual long ID { get; set; }

        public virtual String Name { get; set; }

        public virtual ICollection<MDMedicineDisease> MDMedicineDiseases
        {
            get
            {
                // The getter never returns null: after null is assigned through the setter, the
                // next read builds a fresh empty collection.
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
                    // Only a FixupCollection gets the handler. Any other collection is stored
                    // without one, and items already in an assigned collection are not pointed at
                    // this entry.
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

        private void FixupMDMedicineDiseases(object sender, NotifyCollectionChangedEventArgs e)
        {
            // NewItems and OldItems can each be null for a given change, so both are checked
            // separately.
            if (e.NewItems != null)
            {
                foreach (MDMedicineDisease item in e.NewItems)
                {
                    item.ParticipationPercentage = this;
                }
            }

            if (e.OldItems != null)
            {
                foreach (MDMedicineDisease item in e.OldItems)
                {
                    // Clears only items still pointing here, so a row already moved to another
                    // entry keeps its new owner.
                    if (ReferenceEquals(item.ParticipationPercentage, this))
                    {
                        item.ParticipationPercentage = null;
                    }
                }
            }
        }
    }
}
