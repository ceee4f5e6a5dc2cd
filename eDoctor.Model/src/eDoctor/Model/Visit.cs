/*
 * Visit entity that links one patient and one doctor, with an optional status and collections of
 * diagnoses, prescriptions and referrals. A key setter drops a reference whose ID differs from the
 * new number. A reference setter copies the ID into the key, and setting Doctor or Patient also
 * moves the visit between their Visits collections. The three child collections are created on
 * first read with a handler that points each added child at this visit and unlinks each removed
 * one. The _settingFK flag changes behaviour only for StatusId, the one nullable key.
 */
using System;
using System.Security.AccessControl;
using Microsoft.Win32;
using System.Windows;
using System.Security;
using System.Linq;
using System.Collections.Generic;
using System.Data.Objects;
using System.Data.Objects.DataClasses;
using System.Xml.Serialization;

namespace eDoctor.Model
{
    public class Visit
    {
        #region Primitive Properties
    
        public virtual long ID
        {
            get;
            set;
        }
    
        public virtual long PatientId
        {
            get { return _patientId; }
            set
            {
                // PatientId raises _settingFK, but FixupPatient never reads it. Clearing Patient
                // here only removes this visit from that patient's Visits.
                try
                {
                    _settingFK = true;
                    if (_patientId != value)
                    {
                        // With Patient.ID 12, setting 15 drops Patient and leaves PatientId at 15
                        // with no object. Setting 12 again changes nothing.
                        if (this.Patient != null && this.Patient.ID != value)
                        {
                            this.Patient = null;
                        }
                        _patientId = value;
                    }
                }
                finally
                {
                    _settingFK = false;
                }
            }
        }
        private long _patientId;
    
        public virtual long DoctorId
        {
            get { return _doctorId; }
            set
            {
                try
                {
                    _settingFK = true;
                    if (_doctorId != value)
                    {
                        if (this.Doctor != null && this.Doctor.ID != value)
                        {
                            this.Doctor = null;
                        }
                        _doctorId = value;
                    }
                }
                finally
                {
                    _settingFK = false;
                }
            }
        }
        private long _doctorId;
    
        /// <summary>
        /// VisitDate is a non-nullable DateTime, so a visit that was never given a date holds
        /// DateTime.MinValue.
        /// </summary>
        public virtual DateTime VisitDate
        {
            get;
            set;
        }
    
        public virtual bool IsRegisteredEDAPY
        {
            get;
            set;
        }
    
        public virtual bool IsRegisteredDiagnosis
        {
            get;
            set;
        }
    
        public virtual string EDAPYSubitionResult
        {
            get;
            set;
        }
    
        public virtual string VisitNumber
        {
            get;
            set;
        }
    
        public virtual string VisitCause
        {
            get;
            set;
        }
    
        public virtual string VisitComment
        {
            get;
            set;
        }
    
        public virtual Nullable<long> StatusId
        {
            get { return _statusId; }
            set
            {
                try
                {
                    _settingFK = true;
                    if (_statusId != value)
                    {
                        // The comparison is lifted to long?, so setting null while Status.ID is 8
                        // evaluates 8 != null as true and drops Status. The raised flag keeps
                        // FixupStatus from also writing null through this setter.
                        if (Status != null && Status.ID != value)
                        {
                            Status = null;
                        }
                        _statusId = value;
                    }
                }
                finally
                {
                    _settingFK = false;
                }
            }
        }
        private Nullable<long> _statusId;
    
        public virtual string EDAPYSystemNumber
        {
            get;
            set;
        }
    
        public virtual Nullable<System.DateTime> RegisteredToEdapyDate
        {
            get;
            set;
        }
    
        public virtual string PrescriptionsNum
        {
            get;
            set;
        }
    
        public virtual string ReferralsNum
        {
            get;
            set;
        }
    
        public virtual Nullable<System.DateTime> EndDate
        {
            get;
            set;
        }

        #endregion

        #region Navigation Properties
    
        public virtual ICollection<Diagnosis> Diagnoses
        {
            get
            {
                // Built lazily, so reading returns null only if null was assigned. Here and in the
                // setter, the handler is attached only to a FixupCollection.
                if (_diagnoses == null)
                {
                    var newCollection = new FixupCollection<Diagnosis>();
                    newCollection.CollectionChanged += FixupDiagnoses;
                    _diagnoses = newCollection;
                }
                return _diagnoses;
            }
            set
            {
                if (!ReferenceEquals(_diagnoses, value))
                {
                    // Swapping collections moves FixupDiagnoses from the old FixupCollection to
                    // the new one. Items already inside the new collection are not passed through
                    // the handler, so this assignment does not set their Visit.
                    var previousValue = _diagnoses as FixupCollection<Diagnosis>;
                    if (previousValue != null)
                    {
                        previousValue.CollectionChanged -= FixupDiagnoses;
                    }
                    _diagnoses = value;
                    var newValue = value as FixupCollection<Diagnosis>;
                    if (newValue != null)
                    {
                        newValue.CollectionChanged += FixupDiagnoses;
                    }
                }
            }
        }
        private ICollection<Diagnosis> _diagnoses;
    
        public virtual Doctor Doctor
        {
            get { return _doctor; }
            set
            {
                if (!ReferenceEquals(_doctor, value))
                {
                    var previousValue = _doctor;
                    _doctor = value;
                    FixupDoctor(previousValue);
                }
            }
        }
        private Doctor _doctor;
    
        public virtual Patient Patient
        {
            get { return _patient; }
            set
            {
                // Reassigning the same doctor is a no-op. A different doctor runs FixupDoctor with
                // the previous value so the visit can leave that doctor's list.
                if (!ReferenceEquals(_patient, value))
                {
                    var previousValue = _patient;
                    _patient = value;
                    FixupPatient(previousValue);
                }
            }
        }
        private Patient _patient;
    
        public virtual ICollection<Prescription> Prescriptions
        {
            get
            {
                if (_prescriptions == null)
                {
                    var newCollection = new FixupCollection<Prescription>();
                    newCollection.CollectionChanged += FixupPrescriptions;
                    _prescriptions = newCollection;
                }
                return _prescriptions;
            }
            set
            {
                if (!ReferenceEquals(_prescriptions, value))
                {
                    // Prescriptions hands over its handler the same way as Diagnoses, with
                    // FixupPrescriptions.
                    var previousValue = _prescriptions as FixupCollection<Prescription>;
                    if (previousValue != null)
                    {
                        previousValue.CollectionChanged -= FixupPrescriptions;
                    }
                    _prescriptions = value;
                    var newValue = value as FixupCollection<Prescription>;
                    if (newValue != null)
                    {
                        newValue.CollectionChanged += FixupPrescriptions;
                    }
                }
            }
        }
        private ICollection<Prescription> _prescriptions;
    
        public virtual ICollection<Referral> Referrals
        {
            get
            {
                if (_referrals == null)
                {
                    var newCollection = new FixupCollection<Referral>();
                    newCollection.CollectionChanged += FixupReferrals;
                    _referrals = newCollection;
                }
                return _referrals;
            }
            set
            {
                if (!ReferenceEquals(_referrals, value))
                {
                    var previousValue = _referrals as FixupCollection<Referral>;
                    if (previousValue != null)
                    {
                        previousValue.CollectionChanged -= FixupReferrals;
                    }
                    _referrals = value;
                    // After a plain list is assigned here, later adds are not linked back, because
                    // only a FixupCollection receives FixupReferrals.
                    var newValue = value as FixupCollection<Referral>;
                    if (newValue != null)
                    {
                        newValue.CollectionChanged += FixupReferrals;
                    }
                }
            }
        }
        private ICollection<Referral> _referrals;
    
        public virtual LookUp Status
        {
            get { return _status; }
            set
            {
                if (!ReferenceEquals(_status, value))
                {
                    var previousValue = _status;
                    _status = value;
                    FixupStatus(previousValue);
                }
            }
        }
        private LookUp _status;

        #endregion

        #region Associations

        /// <summary>
        /// Raised by all three key setters and lowered in their finally blocks. Only FixupStatus
        /// reads it.
        /// </summary>
        private bool _settingFK;
    
        // Many to 1 Visit_Doctor
        private void FixupDoctor(Doctor previousValue)
        {
            // The visit leaves the old doctor's Visits before joining the new doctor's, and the
            // Contains checks keep it from being listed twice. With Doctor set to null, DoctorId
            // keeps its old number.
            if (previousValue != null && previousValue.Visits.Contains(this))
            {
                previousValue.Visits.Remove(this);
            }
    
            if (Doctor != null)
            {
                if (!Doctor.Visits.Contains(this))
                {
                    Doctor.Visits.Add(this);
                }
                if (DoctorId != Doctor.ID)
                {
                    DoctorId = Doctor.ID;
                }
            }
        }
    
        // Many to 1 Visit_Patient
        private void FixupPatient(Patient previousValue)
        {
            // These are the same steps as FixupDoctor, applied to the patient's Visits. With
            // Patient set to null, PatientId keeps its old number.
            if (previousValue != null && previousValue.Visits.Contains(this))
            {
                previousValue.Visits.Remove(this);
            }
    
            if (Patient != null)
            {
                if (!Patient.Visits.Contains(this))
                {
                    Patient.Visits.Add(this);
                }
                if (PatientId != Patient.ID)
                {
                    PatientId = Patient.ID;
                }
            }
        }
    
        // Many to 1 Visit_Status
        private void FixupStatus(LookUp previousValue)
        {
            if (Status != null)
            {
                if (StatusId != Status.ID)
                {
                    StatusId = Status.ID;
                }
            }
            else if (!_settingFK)
            {
                // This runs only for a direct Status = null. When StatusId's setter dropped
                // Status, the flag skips this step and that setter stores its own value.
                StatusId = null;
            }
        }
    
        // One to Many Visit_Diagnoses
        private void FixupDiagnoses(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // The handler runs for adds and removals alike. When one event carries both, new items
            // are linked before old ones are unlinked.
            if (e.NewItems != null)
            {
                foreach (Diagnosis item in e.NewItems)
                {
                    item.Visit = this;
                }
            }
    
            if (e.OldItems != null)
            {
                foreach (Diagnosis item in e.OldItems)
                {
                    // A removed child is unlinked only if it still points at this visit, so one
                    // already moved to another visit keeps that link.
                    if (ReferenceEquals(item.Visit, this))
                    {
                        item.Visit = null;
                    }
                }
            }
        }
    
        // One to Many Visit_Prescriptions
        private void FixupPrescriptions(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (e.NewItems != null)
            {
                foreach (Prescription item in e.NewItems)
                {
                    item.Visit = this;
                }
            }
    
            if (e.OldItems != null)
            {
                foreach (Prescription item in e.OldItems)
                {
                    if (ReferenceEquals(item.Visit, this))
                    {
                        item.Visit = null;
                    }
                }
            }
        }
    
        // One to Many Visit_Referrals
        private void FixupReferrals(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (e.NewItems != null)
            {
                // Setting Referral.Visit runs Referral.FixupVisit. That removes the referral from
                // its previous visit's Referrals, finds it already in this collection, and copies
                // this ID into its VisitId.
                foreach (Referral item in e.NewItems)
                {
                    item.Visit = this;
                }
            }
    
            if (e.OldItems != null)
            {
                foreach (Referral item in e.OldItems)
                {
                    // Setting Visit to null leaves the referral's VisitId at this visit's ID,
                    // because Referral.FixupVisit has no branch that clears it.
                    if (ReferenceEquals(item.Visit, this))
                    {
                        item.Visit = null;
                    }
                }
            }
        }

        #endregion

    }
}
