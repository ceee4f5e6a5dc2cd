/*
 * Medicine entity with barcode, name and packaging text, plus PrescriptionMedicines and
 * PrescriptionConsumables, two collections whose items point back through their Medicine property.
 * Each collection is built on first read as a FixupCollection with a change handler. The handler
 * sets Medicine on added items and clears it on removed items that still reference this medicine.
 * Assigning a new collection moves the handler subscription from the old FixupCollection to the
 * new one.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;

namespace eDoctor.Model {
    public class Medicine {
        private ICollection<PrescriptionMedicine> _prescriptionMedicines;
        private ICollection<PrescriptionConsumable> _prescriptionConsumables;

        public virtual long ID { get; set; }

        public virtual String Barcode { get; set; }

        public virtual String CommercialName { get; set; }

        public virtual String Form { get; set; }

        public virtual String Comprehensiveness { get; set; }

        public virtual String Packaging { get; set; }

        public virtual String ATC { get; set; }

        public virtual String PG { get; set; }

        public virtual ICollection<PrescriptionMedicine> PrescriptionMedicines {
            get {
                // Lazy creation means the getter never returns null, even after null has been
                // assigned.
                if (_prescriptionMedicines == null) {
                    FixupCollection<PrescriptionMedicine> newCollection = new FixupCollection<PrescriptionMedicine>();
                    newCollection.CollectionChanged += FixupPrescriptionMedicines;
                    _prescriptionMedicines = newCollection;
                }
                return _prescriptionMedicines;
            }
            set {
                // Reassigning the same instance is skipped. A collection that is not a
                // FixupCollection is stored without a handler, and items already in the assigned
                // collection are not pointed at this medicine.
                if (!ReferenceEquals(_prescriptionMedicines, value)) {
                    FixupCollection<PrescriptionMedicine> previousValue = _prescriptionMedicines as FixupCollection<PrescriptionMedicine>;
                    if (previousValue != null) {
                        previousValue.CollectionChanged -= FixupPrescriptionMedicines;
                    }
                    _prescriptionMedicines = value;
                    FixupCollection<PrescriptionMedicine> newValue = value as FixupCollection<PrescriptionMedicine>;
                    if (newValue != null) {
                        newValue.CollectionChanged += FixupPrescriptionMedicines;
                    }
                }
            }
        }

        public virtual ICollection<PrescriptionConsumable> PrescriptionConsumables {
            get {
                // Same lazy pattern for consumables, wired to FixupPrescriptionConsumables.
                if (_prescriptionConsumables == null) {
                    FixupCollection<PrescriptionConsumable> newCollection = new FixupCollection<PrescriptionConsumable>();
                    newCollection.CollectionChanged += FixupPrescriptionConsumables;
                    _prescriptionConsumables = newCollection;
                }
                return _prescriptionConsumables;
            }
            set {
                // Same swap rule as PrescriptionMedicines.
                if (!ReferenceEquals(_prescriptionConsumables, value)) {
                    FixupCollection<PrescriptionConsumable> previousValue = _prescriptionConsumables as FixupCollection<PrescriptionConsumable>;
                    if (previousValue != null) {
                        previousValue.CollectionChanged -= FixupPrescriptionConsumables;
                    }
                    _prescriptionConsumables = value;
                    FixupCollection<PrescriptionConsumable> newValue = value as FixupCollection<PrescriptionConsumable>;
                    if (newValue != null) {
                        newValue.CollectionChanged += FixupPrescriptionConsumables;
                    }
                }
            }
        }

        /// <summary>
        /// NewItems and OldItems are each null-checked, since a single change may carry only one of
        /// them.
        /// </summary>
        private void FixupPrescriptionMedicines(object sender, NotifyCollectionChangedEventArgs e) {
            if (e.NewItems != null) {
                foreach (PrescriptionMedicine item in e.NewItems) {
                    item.Medicine = this;
                }
            }

            if (e.OldItems != null) {
                foreach (PrescriptionMedicine item in e.OldItems) {
                    // Clears only items still pointing here, so a line already moved to another
                    // medicine keeps that medicine.
                    if (ReferenceEquals(item.Medicine, this)) {
                        item.Medicine = null;
                    }
                }
            }
        }

        /// <summary>
        /// Same fixup as for prescription medicines, applied to consumable items through the same
        /// Medicine property.
        /// </summary>
        private void FixupPrescriptionConsumables(object sender, NotifyCollectionChangedEventArgs e) {
            if (e.NewItems != null) {
                foreach (PrescriptionConsumable item in e.NewItems) {
                    item.Medicine = this;
                }
            }

            if (e.OldItems != null) {
                foreach (PrescriptionConsumable item in e.OldItems) {
                    // Same ownership check, so a reassigned consumable is left alone.
                    if (ReferenceEquals(item.Medicine, this)) {
                        item.Medicine = null;
                    }
                }
            }
        }
    }
}
