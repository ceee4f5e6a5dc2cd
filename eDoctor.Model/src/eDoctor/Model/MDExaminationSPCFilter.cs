/*
 * Describes a filter row attached to one examination. It holds AgeFrom and AgeTo values, a
 * SpecialtyID, optional links to MDICD10 and MDSex records, and a required social insurance. Each
 * link is a key and a reference kept in agreement: the key setters clear a reference whose ID
 * differs, and the reference setters copy the new ID into the key through a Fixup method. Only the
 * examination and social insurance sides have collections on the other end. The MDICD10 and MDSex
 * links only sync their key. The shared _settingFK flag keeps nullable keys from being reset to
 * null while a key setter clears a stale reference.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;

namespace eDoctor.Model
{
    public class MDExaminationSPCFilter
    {
        #region Primitive Properties
    
    	public virtual long ID
        {
            get;
            set;
        }

        public virtual long MDExaminationID
        {
            get { return _mDExaminationID; }
            set
            {
                try
                {
                    // FixupMDExamination never reads the flag, and MDExaminationID keeps its value
                    // when the reference is cleared.
                    _settingFK = true;
                    if (_mDExaminationID != value)
                    {
                        if (MDExamination != null && MDExamination.ID != value)
                        {
                            MDExamination = null;
                        }
                        _mDExaminationID = value;
                    }
                }
                finally
                {
                    _settingFK = false;
                }
            }
        }

        public virtual Nullable<long> MDICD10ID
        {
            get { return _mDICD10ID; }
            set
            {
                try
                {
                    _settingFK = true;
                    // Example: MDICD10 has ID 12 and the key is set to 15. The reference is
                    // cleared, FixupMDICD10 sees the flag and skips writing null, and then 15 is
                    // stored.
                    if (_mDICD10ID != value)
                    {
                        if (MDICD10 != null && MDICD10.ID != value)
                        {
                            MDICD10 = null;
                        }
                        _mDICD10ID = value;
                    }
                }
                finally
                {
                    _settingFK = false;
                }
            }
        }

        public virtual Nullable<long> MDSexID
        {
            get { return _mDSexID; }
            set
            {
                try
                {
                    _settingFK = true;
                    // Same pattern for MDSex. Setting null while an MDSex is attached clears it,
                    // because its ID differs from null.
                    if (_mDSexID != value)
                    {
                        if (MDSex != null && MDSex.ID != value)
                        {
                            MDSex = null;
                        }
                        _mDSexID = value;
                    }
                }
                finally
                {
                    _settingFK = false;
                }
            }
        }
    
    	public virtual Nullable<long> AgeFrom
        {
            get;
            set;
        }
    
    	public virtual Nullable<long> AgeTo
        {
            get;
            set;
        }
    
    	public virtual System.DateTime InsertDate
        {
            get;
            set;
        }
    
    	public virtual Nullable<System.DateTime> UpdateDate
        {
            get;
            set;
        }

        /// <summary>
        /// This key is non-nullable. FixupMDSocialInsurance has no null branch, so clearing the
        /// reference leaves this value in place.
        /// </summary>
        public virtual long MDSocialInsuranceID
        {
            get { return _mDSocialInsuranceID; }
            set
            {
                try
                {
                    _settingFK = true;
                    if (_mDSocialInsuranceID != value)
                    {
                        if (MDSocialInsurance != null && MDSocialInsurance.ID != value)
                        {
                            MDSocialInsurance = null;
                        }
                        _mDSocialInsuranceID = value;
                    }
                }
                finally
                {
                    _settingFK = false;
                }
            }
        }
    
    	public virtual Nullable<long> SpecialtyID
        {
            get;
            set;
        }

        #endregion
    
    	#region Navigation Properties
    
    	private MDExamination _mDExamination;
    	public virtual MDExamination MDExamination
    	{
    		get { return _mDExamination; }
    		set
    		{
    			// Assigning the same instance is a no-op. This ends the loop when the
    			// examination's collection handler assigns this examination back.
    			if (!ReferenceEquals(_mDExamination, value))
    			{
    				var previousValue = _mDExamination;
    				_mDExamination = value;
    				FixupMDExamination(previousValue);
    			}
    		}
    	}
    	private MDICD10 _mDICD10;
    	public virtual MDICD10 MDICD10
    	{
    		get { return _mDICD10; }
    		set
    		{
    			if (!ReferenceEquals(_mDICD10, value))
    			{
    				var previousValue = _mDICD10;
    				_mDICD10 = value;
    				FixupMDICD10(previousValue);
    			}
    		}
    	}
    	private MDSex _mDSex;
    	public virtual MDSex MDSex
    	{
    		get { return _mDSex; }
    		set
    		{
    			if (!ReferenceEquals(_mDSex, value))
    			{
    				var previousValue = _mDSex;
    				_mDSex = value;
    				FixupMDSex(previousValue);
    			}
    		}
    	}
    	private MDSocialInsurance _mDSocialInsurance;
    	public virtual MDSocialInsurance MDSocialInsurance
    	{
    		get { return _mDSocialInsurance; }
    		set
    		{
    			if (!ReferenceEquals(_mDSocialInsurance, value))
    			{
    				var previousValue = _mDSocialInsurance;
    				_mDSocialInsurance = value;
    				FixupMDSocialInsurance(previousValue);
    			}
    		}
    	}

    	#endregion
    
    	#region Association Fixup

        private long _mDExaminationID;
    	private Nullable<long> _mDICD10ID;
    	private Nullable<long> _mDSexID;
    	private long _mDSocialInsuranceID;
    	/// <summary>
    	/// One flag is shared by all four key setters. Each setter's finally block lowers it, so it
    	/// is not left raised after a throw.
    	/// </summary>
    	private bool _settingFK = false;
    
    	/// <summary>
    	/// Moves this filter between the examinations' MDExaminationSPCFilter collections and syncs
    	/// MDExaminationID. When the reference becomes null, only the removal happens.
    	/// </summary>
    	private void FixupMDExamination(MDExamination previousValue)
    	{
    		if (previousValue != null && previousValue.MDExaminationSPCFilter.Contains(this))
    		{
    			previousValue.MDExaminationSPCFilter.Remove(this);
    		}
    
    		if (MDExamination != null)
    		{
    			if (!MDExamination.MDExaminationSPCFilter.Contains(this))
    			{
    				MDExamination.MDExaminationSPCFilter.Add(this);
    			}
    			if (MDExaminationID != MDExamination.ID)
    			{
    				MDExaminationID = MDExamination.ID;
    			}
    		}
    	}
    	/// <summary>
    	/// No collection on the MDICD10 side is updated; only the key follows the reference. A
    	/// direct clear also sets MDICD10ID to null, while a clear from the key setter leaves the
    	/// key to that setter.
    	/// </summary>
    	private void FixupMDICD10(MDICD10 previousValue)
    	{
    		if (MDICD10 != null)
    		{
    			if (MDICD10ID != MDICD10.ID)
    			{
    				MDICD10ID = MDICD10.ID;
    			}
    		}
    		else if (!_settingFK)
    		{
    			MDICD10ID = null;
    		}
    	}
    	/// <summary>
    	/// Same as FixupMDICD10, applied to MDSex and MDSexID.
    	/// </summary>
    	private void FixupMDSex(MDSex previousValue)
    	{
    		if (MDSex != null)
    		{
    			if (MDSexID != MDSex.ID)
    			{
    				MDSexID = MDSex.ID;
    			}
    		}
    		else if (!_settingFK)
    		{
    			MDSexID = null;
    		}
    	}
    	/// <summary>
    	/// Moves this filter between the social insurance records' MDExaminationSPCFilter
    	/// collections and copies the ID. If the reference becomes null, only the removal runs.
    	/// </summary>
    	private void FixupMDSocialInsurance(MDSocialInsurance previousValue)
    	{
    		if (previousValue != null && previousValue.MDExaminationSPCFilter.Contains(this))
    		{
    			previousValue.MDExaminationSPCFilter.Remove(this);
    		}
    
    		if (MDSocialInsurance != null)
    		{
    			if (!MDSocialInsurance.MDExaminationSPCFilter.Contains(this))
    			{
    				MDSocialInsurance.MDExaminationSPCFilter.Add(this);
    			}
    			if (MDSocialInsuranceID != MDSocialInsurance.ID)
    			{
    				MDSocialInsuranceID = MDSocialInsurance.ID;
    			}
    		}
    	}

    	#endregion

    }
}
