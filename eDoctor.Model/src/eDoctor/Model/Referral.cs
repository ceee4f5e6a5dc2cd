/*
 * Referral entity that keeps each foreign-key number in step with its navigation reference, and
 * keeps its examinations and its visit's Referrals pointing back at it. A key setter drops a
 * reference whose ID differs from the new number. A reference setter copies the ID into the key,
 * and setting Visit also moves the referral from the old visit's Referrals to the new one's.
 * ReferralExaminations is built lazily, and its changes set or clear each examination's Referral.
 * The _settingFK flag stops a nullable key from being written to null while that key's own setter
 * is clearing the reference.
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
    public class Referral
    {
        #region Primitive Properties
    
        public virtual long ID
        {
            get;
            set;
        }
    
        public virtual long ParticipationId
        {
            get { return _participationId; }
            set
            {
                try
                {
                    _settingFK = true;
                    // With Participation.ID 7, setting 9 leaves Participation null and the key 9.
                    // Setting the number already held does nothing.
                    if (_participationId != value)
                    {
                        if (Participation != null && Participation.ID != value)
                        {
                            Participation = null;
                        }
                        _participationId = value;
                    }
                }
                finally
                {
                    _settingFK = false;
                }
            }
        }
        private long _participationId;
    
        public virtual string ReferralCause
        {
            get;
            set;
        }
    
        public virtual long VisitId
        {
            get { return _visitId; }
            set
            {
                try
                {
                    _settingFK = true;
                    if (_visitId != value)
                    {
                        // Dropping Visit runs FixupVisit, which removes this referral from the old
                        // visit's Referrals but does not touch the key, so VisitId then holds the
                        // new number with no Visit object.
                        if (this.Visit != null && this.Visit.ID != value)
                        {
                            this.Visit = null;
                        }
                        _visitId = value;
                    }
                }
                finally
                {
                    _settingFK = false;
                }
            }
        }
        private long _visitId;
    
        public virtual string ReferralNumber
        {
            get;
            set;
        }
    
        public virtual string ReferralNotes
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
                        // The comparison is lifted to long?, so setting StatusId to null while
                        // Status.ID is 3 evaluates 3 != null as true and drops Status. FixupStatus
                        // sees _settingFK raised and does not write null back before the
                        // assignment below.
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
    
        public virtual Nullable<long> ExaminationsCategoryId
        {
            get { return _examinationsCategoryId; }
            set
            {
                try
                {
                    _settingFK = true;
                    if (_examinationsCategoryId != value)
                    {
                        if (ExaminationsCategory != null && ExaminationsCategory.ID != value)
                        {
                            ExaminationsCategory = null;
                        }
                        _examinationsCategoryId = value;
                    }
                }
                finally
                {
                    _settingFK = false;
                }
            }
        }
        private Nullable<long> _examinationsCategoryId;

        #endregion

        #region Navigation Properties
    
        public virtual LookUp Participation
        {
            get { return _participation; }
            set
            {
                // The reference check makes reassigning the same object a no-op, so a fixup runs
                // only on a real change and always receives the old value.
                if (!ReferenceEquals(_participation, value))
                {
                    var previousValue = _participation;
                    _participation = value;
                    FixupParticipation(previousValue);
                }
            }
        }
        private LookUp _participation;
    
        public virtual ICollection<ReferralExamination> ReferralExaminations
        {
            get
            {
                // Created on first read, so the getter returns null only if null was assigned.
                // FixupReferralExaminations is attached only to this lazily built collection or to
                // an assigned FixupCollection.
                if (_referralExaminations == null)
                {
                    var newCollection = new FixupCollection<ReferralExamination>();
                    newCollection.CollectionChanged += FixupReferralExaminations;
                    _referralExaminations = newCollection;
                }
                return _referralExaminations;
            }
            set
            {
                if (!ReferenceEquals(_referralExaminations, value))
                {
                    // The handler moves from the old collection to the new one only when each is a
                    // FixupCollection. Any other ICollection is stored without it, so adding to
                    // that collection does not set the items' Referral. Items already in a newly
                    // assigned collection are not linked by this assignment either.
                    var previousValue = _referralExaminations as FixupCollection<ReferralExamination>;
                    if (previousValue != null)
                    {
                        previousValue.CollectionChanged -= FixupReferralExaminations;
                    }
                    _referralExaminations = value;
                    var newValue = value as FixupCollection<ReferralExamination>;
                    if (newValue != null)
                    {
                        newValue.CollectionChanged += FixupReferralExaminations;
                    }
                }
            }
        }
        private ICollection<ReferralExamination> _referralExaminations;
    
        public virtual Visit Visit
        {
            get { return _visit; }
            set
            {
                if (!ReferenceEquals(_visit, value))
                {
                    var previousValue = _visit;
                    _visit = value;
                    FixupVisit(previousValue);
                }
            }
        }
        private Visit _visit;
    
        public virtual LookUp ExaminationsCategory
        {
            get { return _examinationsCategory; }
            set
            {
                if (!ReferenceEquals(_examinationsCategory, value))
                {
                    var previousValue = _examinationsCategory;
                    _examinationsCategory = value;
                    FixupExaminationsCategory(previousValue);
                }
            }
        }
        private LookUp _examinationsCategory;
    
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
        /// One flag shared by all four key setters. Each setter raises it and lowers it in its
        /// finally block, and only FixupStatus and FixupExaminationsCategory read it.
        /// </summary>
        private bool _settingFK;
    
        // Many to 1 Referral_Participation
        private void FixupParticipation(LookUp previousValue)
        {
            // Setting Participation to null does nothing here, so ParticipationId keeps its last
            // number.
            if (Participation != null)
            {
                if (ParticipationId != Participation.ID)
                {
                    ParticipationId = Participation.ID;
                }
            }
        }
    
        // Many to 1 Referral_Visit
        private void FixupVisit(Visit previousValue)
        {
            // The referral leaves the old visit before joining the new one. The Contains checks
            // keep it from being listed twice. When the visit's collection handler sets Visit back
            // to this same object, the reference check in the setter turns that into a no-op.
            if (previousValue != null && previousValue.Referrals.Contains(this))
            {
                previousValue.Referrals.Remove(this);
            }
    
            if (Visit != null)
            {
                if (!Visit.Referrals.Contains(this))
                {
                    Visit.Referrals.Add(this);
                }
                // VisitId's setter keeps Visit here because the IDs now match.
                if (VisitId != Visit.ID)
                {
                    VisitId = Visit.ID;
                }
            }
        }
    
        // Many to 1 Referral_ExaminationsCategory
        private void FixupExaminationsCategory(LookUp previousValue)
        {
            if (ExaminationsCategory != null)
            {
                if (ExaminationsCategoryId != ExaminationsCategory.ID)
                {
                    ExaminationsCategoryId = ExaminationsCategory.ID;
                }
            }
            else if (!_settingFK)
            {
                // This runs only when ExaminationsCategory is set to null directly, and the key
                // then becomes null. When ExaminationsCategoryId's setter is the one clearing the
                // reference, _settingFK skips this step so that setter stores its own value.
                ExaminationsCategoryId = null;
            }
        }
    
        // Many to 1 Referral_Status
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
                StatusId = null;
            }
        }
    
        // One to Many Referral_ReferralExaminations
        private void FixupReferralExaminations(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (e.NewItems != null)
            {
                // Setting each added item's Referral runs ReferralExamination.FixupReferral. That
                // removes the item from any previous referral, finds it already in this
                // collection, and copies this ID into its ReferralId.
                foreach (ReferralExamination item in e.NewItems)
                {
                    item.Referral = this;
                }
            }
    
            if (e.OldItems != null)
            {
                foreach (ReferralExamination item in e.OldItems)
                {
                    // An item is cleared only if it still points here, so one already moved to
                    // another referral stays linked there. Clearing it leaves its ReferralId
                    // unchanged.
                    if (ReferenceEquals(item.Referral, this))
                    {
                        item.Referral = null;
                    }
                }
            }
        }

        #endregion

    }
}
