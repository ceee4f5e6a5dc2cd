/*
 * Examination line of a referral, with two non-nullable keys kept in step with their referenced
 * objects. Setting a key to a number that differs from the referenced object's ID drops the
 * reference. Setting a reference copies its ID into the key, and setting Referral also moves the
 * item from the old referral's ReferralExaminations into the new one's. There is no _settingFK
 * flag here, and clearing either reference leaves its key unchanged.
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
    public class ReferralExamination
    {
        #region Primitive Properties
    
        public virtual long ID
        {
            get;
            set;
        }
    
        public virtual long ReferralId
        {
            get { return _referralId; }
            set
            {
                if (_referralId != value)
                {
                    // With Referral.ID 4, setting ReferralId to 6 sets Referral to null, which
                    // removes this item from referral 4's collection. The key then reads 6.
                    if (this.Referral != null && this.Referral.ID != value)
                    {
                        this.Referral = null;
                    }
                    _referralId = value;
                }
            }
        }
        private long _referralId;
    
        public virtual long ExaminationId
        {
            get { return _examinationId; }
            set
            {
                if (_examinationId != value)
                {
                    if (Examination != null && Examination.ID != value)
                    {
                        Examination = null;
                    }
                    _examinationId = value;
                }
            }
        }
        private long _examinationId;
    
        public virtual string Comments
        {
            get;
            set;
        }

        #endregion

        #region Navigation Properties

        public virtual LookUp Examination
        {
            get { return _examination; }
            set
            {
                if (!ReferenceEquals(_examination, value))
                {
                    var previousValue = _examination;
                    _examination = value;
                    FixupExamination(previousValue);
                }
            }
        }
        private LookUp _examination;
    
        public virtual Referral Referral
        {
            get { return _referral; }
            set
            {
                if (!ReferenceEquals(_referral, value))
                {
                    var previousValue = _referral;
                    _referral = value;
                    FixupReferral(previousValue);
                }
            }
        }
        private Referral _referral;

        #endregion

        #region Associations
    
        // Many to 1 ReferralExamination_Examination
        private void FixupExamination(LookUp previousValue)
        {
            // Examination = null does not touch ExaminationId.
            if (Examination != null)
            {
                if (ExaminationId != Examination.ID)
                {
                    ExaminationId = Examination.ID;
                }
            }
        }
    
        // Many to 1 ReferralExamination_Referral
        private void FixupReferral(Referral previousValue)
        {
            // The item is removed only if it is still listed and added only if it is absent. When
            // the referral's collection handler sets Referral back to this same object, the setter
            // ignores the unchanged reference, so neither side duplicates the entry or re-enters
            // this method.
            if (previousValue != null && previousValue.ReferralExaminations.Contains(this))
            {
                previousValue.ReferralExaminations.Remove(this);
            }
    
            if (Referral != null)
            {
                if (!Referral.ReferralExaminations.Contains(this))
                {
                    Referral.ReferralExaminations.Add(this);
                }
                if (ReferralId != Referral.ID)
                {
                    ReferralId = Referral.ID;
                }
            }
        }

        #endregion

    }
}
