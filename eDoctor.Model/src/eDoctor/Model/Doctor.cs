/*
 * Describes a doctor: license and association numbers, registration data, a required
 * medical-association lookup, an optional speciality lookup, a link to personal details and a list
 * of visits. Each foreign key has a setter that drops a loaded object with a different ID. Each
 * navigation setter runs a fixup that copies the object's ID back into the key. PersonalDetail's
 * fixup also moves this doctor between the old and new owner's Doctors collections. Visits is a
 * FixupCollection whose change events point each added visit at this doctor and unlink removed
 * ones.
 */
using System.Collections.Generic;
using System;
using System.Collections.Specialized;

namespace eDoctor.Model
{
    public class Doctor
    {
        #region Primitive properties {AUTO-GENERATED PART - DO NOT MODIFY}

        public virtual long ID { get; set; }
        
        public virtual string LicenseNumber { get; set; }

        private long _medicalAssociationId;
        public virtual long MedicalAssociationId
        {
            get { return _medicalAssociationId; }
            set
            {
                try
                {
                    _settingFK = true;
                    if (_medicalAssociationId != value)
                    {
                        if (MedicalAssociation != null && MedicalAssociation.ID != value)
                        {
                            MedicalAssociation = null;
                        }
                        _medicalAssociationId = value;
                    }
                }
                finally
                {
                    _settingFK = false;
                }
            }
        }
        /// <summary>
        /// All three key setters raise this flag while they run; only FixupSpeciality reads it, so
        /// an ID-driven reset of Speciality does not also wipe SpecialityId.
        /// </summary>
        private bool _settingFK = false;
        
        public virtual string MedicalAssociationAm { get; set; }
        
        public virtual string EtaaAm { get; set; }
        
        public virtual DateTime? EtaaRegistrationDate { get; set; }
        
        public virtual string ADSL { get; set; }

        private long? _specialityId;
        public virtual long? SpecialityId
        {
            get { return _specialityId; }
            set
            {
                try
                {
                    _settingFK = true;
                    if (_specialityId != value)
                    {
                        // Example: Speciality has ID 12 and SpecialityId is set to null. Since 12
                        // differs from null, Speciality is cleared and the key is stored as null.
                        if (Speciality != null && Speciality.ID != value)
                        {
                            Speciality = null;
                        }
                        _specialityId = value;
                    }
                }
                finally
                {
                    _settingFK = false;
                }
            }
        }

        private long _personalDetailsId;
        public virtual long PersonalDetailsId
        {
            get { return _personalDetailsId; }
            set
            {
                try
                {
                    _settingFK = true;
                    if (_personalDetailsId != value)
                    {
                        if (this.PersonalDetail != null && this.PersonalDetail.ID != value)
                        {
                            this.PersonalDetail = null;
                        }
                        _personalDetailsId = value;
                    }
                }
                finally
                {
                    _settingFK = false;
                }
            }
        }
    
        #endregion

        #region Navigation properties {AUTO-GENERATED PART - DO NOT MODIFY}

        private LookUp _medicalAssociation;
        public virtual LookUp MedicalAssociation
        {
            get { return _medicalAssociation; }
            set
            {
                if (!ReferenceEquals(_medicalAssociation, value))
                {
                    var previousValue = _medicalAssociation;
                    _medicalAssociation = value;
                    FixupMedicalAssociation(previousValue);
                }
            }
        }

        private LookUp _speciality;
        public virtual LookUp Speciality
        {
            get { return _speciality; }
            set
            {
                if (!ReferenceEquals(_speciality, value))
                {
                    var previousValue = _speciality;
                    _speciality = value;
                    FixupSpeciality(previousValue);
                }
            }
        }

        private ICollection<Visit> _visits;
        public virtual ICollection<Visit> Visits
        {
            get
            {
                // The collection is created on first read as a FixupCollection already wired to
                // FixupVisits, so callers that never assign Visits get change tracking.
                if (_visits == null)
                {
                    var newCollection = new FixupCollection<Visit>();
                    newCollection.CollectionChanged += FixupVisits;
                    _visits = newCollection;
                }
                return _visits;
            }
            set
            {
                if (!ReferenceEquals(_visits, value))
                {
                    // The old collection is unsubscribed so that later edits to it no longer touch
                    // this doctor's visits.
                    var previousValue = _visits as FixupCollection<Visit>;
                    if (previousValue != null)
                    {
                        previousValue.CollectionChanged -= FixupVisits;
                    }
                    _visits = value;
                    // A replacement that is not a FixupCollection gets no handler, so visits added
                    // to it keep their Doctor unset. Assigning a collection also does not relink
                    // the visits already in it.
                    var newValue = value as FixupCollection<Visit>;
                    if (newValue != null)
                    {
                        newValue.CollectionChanged += FixupVisits;
                    }
                }
            }
        }

        private PersonalDetail _personalDetail;
        public virtual PersonalDetail PersonalDetail
        {
            get { return _personalDetail; }
            set
            {
                if (!ReferenceEquals(_personalDetail, value))
                {
                    var previousValue = _personalDetail;
                    // The field is stored before the fixup so the PersonalDetailsId write inside
                    // it sees a matching ID and keeps the object.
                    _personalDetail = value;
                    FixupPersonalDetail(previousValue);
                }
            }
        }
        
        #endregion

        #region Association Fixup {AUTO-GENERATED PART - DO NOT MODIFY}

        private void FixupMedicalAssociation(LookUp previousValue)
        {
            // MedicalAssociationId is a non-nullable long, so clearing MedicalAssociation leaves
            // the old ID. FixupSpeciality has a null branch because its key is nullable.
            if (MedicalAssociation != null)
            {
                if (MedicalAssociationId != MedicalAssociation.ID)
                {
                    MedicalAssociationId = MedicalAssociation.ID;
                }
            }
        }
        
        private void FixupSpeciality(LookUp previousValue)
        {
            if (Speciality != null)
            {
                if (SpecialityId != Speciality.ID)
                {
                    SpecialityId = Speciality.ID;
                }
            }
            else if (!_settingFK)
            {
                SpecialityId = null;
            }
        }

        private void FixupPersonalDetail(PersonalDetail previousValue)
        {
            // The old owner is left alone if it no longer lists this doctor.
            if (previousValue != null && previousValue.Doctors.Contains(this))
            {
                previousValue.Doctors.Remove(this);
            }
    
            if (this.PersonalDetail != null)
            {
                if (!this.PersonalDetail.Doctors.Contains(this))
                {
                    this.PersonalDetail.Doctors.Add(this);
                }
                if (PersonalDetailsId != this.PersonalDetail.ID)
                {
                    PersonalDetailsId = this.PersonalDetail.ID;
                }
            }
        }
        
        private void FixupVisits(object sender, NotifyCollectionChangedEventArgs e)
        {
            // NewItems covers Add and the new side of Replace, and each of those visits is pointed
            // at this doctor.
            if (e.NewItems != null)
            {
                foreach (Visit item in e.NewItems)
                {
                    item.Doctor = this;
                }
            }

            if (e.OldItems != null)
            {
                foreach (Visit item in e.OldItems)
                {
                    // A removed visit is cleared only if it still points here, so a visit already
                    // moved to another doctor keeps its new link. FixupCollection's ClearItems
                    // removes items one by one, so a clear also arrives here with OldItems.
                    if (ReferenceEquals(item.Doctor, this))
                    {
                        item.Doctor = null;
                    }
                }
            }
        }

        #endregion

    }
}
