/*
 * Patient record linking to a health-fund LookUp and a PersonalDetail, each by id and by
 * reference, and owning a Visits collection. Assigning a reference copies its ID into the id
 * property, and assigning an id that differs from the loaded reference's ID drops that reference.
 * PersonalDetail also keeps this patient in that record's Patients collection, while HelathFund
 * updates only the id. Visits is built lazily as a FixupCollection whose handler sets or clears
 * each visit's Patient.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;

namespace eDoctor.Model {
    public class Patient {
        private long _healthFundId;
        private long _personalDetailsId;
        private LookUp _helathFund;
        private ICollection<Visit> _visits;
        private PersonalDetail _personalDetail;

        public virtual long ID { get; set; }

        /// <summary>
        /// The id is non-nullable, so clearing HelathFund never resets it; it keeps its last value.
        /// </summary>
        public virtual long HealthFundId {
            get { return _healthFundId; }
            set {
                if (_healthFundId != value) {
                    // Example: HealthFundId = 3 while HelathFund.ID is 2 drops the reference and
                    // stores 3; with no reference loaded, the id is simply stored.
                    if (HelathFund != null && HelathFund.ID != value) {
                        HelathFund = null;
                    }
                    _healthFundId = value;
                }
            }
        }

        public virtual bool? IsDirectlyInsured { get; set; }

        public virtual String AM { get; set; }

        public virtual bool? IsEkas { get; set; }

        public virtual long PersonalDetailsId {
            get { return _personalDetailsId; }
            set {
                if (_personalDetailsId != value) {
                    // Same rule as HealthFundId: a PersonalDetail with a different ID is dropped,
                    // which also removes this patient from its Patients collection through
                    // FixupPersonalDetail.
                    if (PersonalDetail != null && PersonalDetail.ID != value) {
                        PersonalDetail = null;
                    }
                    _personalDetailsId = value;
                }
            }
        }

        public virtual String FreeText { get; set; }

        public virtual String AlertQuestionnaireType { get; set; }

        public virtual String AlertQuestionnaireID { get; set; }

        public virtual bool IsAlert { get; set; }

        public virtual LookUp HelathFund {
            get { return _helathFund; }
            set {
                // Assigning the instance already held does nothing, so no fixup runs.
                if (!ReferenceEquals(_helathFund, value)) {
                    LookUp previousValue = _helathFund;
                    _helathFund = value;
                    FixupHelathFund(previousValue);
                }
            }
        }

        public virtual ICollection<Visit> Visits {
            get {
                // Lazy creation means the getter never returns null.
                if (_visits == null) {
                    FixupCollection<Visit> newCollection = new FixupCollection<Visit>();
                    newCollection.CollectionChanged += FixupVisits;
                    _visits = newCollection;
                }
                return _visits;
            }
            set {
                // Same swap rule as the other collections: only a FixupCollection gets the
                // FixupVisits handler, and existing items are not pointed at this patient.
                if (!ReferenceEquals(_visits, value)) {
                    FixupCollection<Visit> previousValue = _visits as FixupCollection<Visit>;
                    if (previousValue != null) {
                        previousValue.CollectionChanged -= FixupVisits;
                    }
                    _visits = value;
                    FixupCollection<Visit> newValue = value as FixupCollection<Visit>;
                    if (newValue != null) {
                        newValue.CollectionChanged += FixupVisits;
                    }
                }
            }
        }

        public virtual PersonalDetail PersonalDetail {
            get { return _personalDetail; }
            set {
                if (!ReferenceEquals(_personalDetail, value)) {
                    PersonalDetail previousValue = _personalDetail;
                    _personalDetail = value;
                    FixupPersonalDetail(previousValue);
                }
            }
        }

        /// <summary>
        /// Only copies the ID; clearing the reference leaves HealthFundId unchanged and touches no
        /// collection on LookUp.
        /// </summary>
        private void FixupHelathFund(LookUp previousValue) {
            if (HelathFund != null) {
                if (HealthFundId != HelathFund.ID) {
                    // The id setter keeps the reference because its ID now matches.
                    HealthFundId = HelathFund.ID;
                }
            }
        }

        private void FixupPersonalDetail(PersonalDetail previousValue) {
            // Removing from the old record before adding to the new one keeps the patient in one
            // PersonalDetail's Patients list through this path.
            if (previousValue != null && previousValue.Patients.Contains(this)) {
                previousValue.Patients.Remove(this);
            }

            if (PersonalDetail != null) {
                // The Contains check prevents the patient from being listed twice.
                if (!PersonalDetail.Patients.Contains(this)) {
                    PersonalDetail.Patients.Add(this);
                }
                if (PersonalDetailsId != PersonalDetail.ID) {
                    PersonalDetailsId = PersonalDetail.ID;
                }
            }
        }

        private void FixupVisits(object sender, NotifyCollectionChangedEventArgs e) {
            if (e.NewItems != null) {
                foreach (Visit item in e.NewItems) {
                    item.Patient = this;
                }
            }

            if (e.OldItems != null) {
                foreach (Visit item in e.OldItems) {
                    // Clears only visits still pointing here, so a visit already moved to another
                    // patient keeps it.
                    if (ReferenceEquals(item.Patient, this)) {
                        item.Patient = null;
                    }
                }
            }
        }
    }
}
