/*
 * Records a price for one examination, with start and expiry dates, a lock flag and an optional
 * social insurance. The examination link is required and the insurance link is optional. Each link
 * is held as a key and a reference, and both are kept consistent with the parents'
 * MDExaminationPrices and MDExaminationPrice collections. A _settingFK flag lets the key setters
 * clear a stale reference without the fixup nulling the key they are about to write.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;

namespace eDoctor.Model
{
    public class MDExaminationPrice
    {
        #region Primitive Properties
    
    	public virtual long ID
        {
            get;
            set;
        }

        public virtual long ExaminationID
        {
            get { return _examinationID; }
            set
            {
                // The flag is raised here too, though FixupExamination has no branch that reads
                // it.
                try
                {
                    _settingFK = true;
                    if (_examinationID != value)
                    {
                        if (Examination != null && Examination.ID != value)
                        {
                            Examination = null;
                        }
                        _examinationID = value;
                    }
                }
                finally
                {
                    _settingFK = false;
                }
            }
        }
    
    	public virtual System.DateTime StartDate
        {
            get;
            set;
        }
    
    	public virtual Nullable<System.DateTime> ExpiryDate
        {
            get;
            set;
        }
    
    	public virtual Nullable<decimal> Price
        {
            get;
            set;
        }
    
    	public virtual Nullable<System.DateTime> UpdateDate
        {
            get;
            set;
        }
    
    	public virtual System.DateTime InsertDate
        {
            get;
            set;
        }
    
    	public virtual bool PriceLock
        {
            get;
            set;
        }

        public virtual Nullable<long> MDSocialInsuranceID
        {
            get { return _mDSocialInsuranceID; }
            set
            {
                try
                {
                    _settingFK = true;
                    // Example: MDSocialInsurance has ID 3 and the key is set to null. Because null
                    // differs from 3, the reference is cleared. FixupMDSocialInsurance removes
                    // this price from the insurance's collection and, with the flag set, leaves
                    // the key alone, and then null is stored.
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

        #endregion
    
    	#region Navigation Properties
    
    	private MDExamination _examination;
    	public virtual MDExamination Examination
    	{
    		get { return _examination; }
    		set
    		{
    			// Assigning the same instance returns at once. The examination's collection
    			// handler relies on this when it assigns this examination back.
    			if (!ReferenceEquals(_examination, value))
    			{
    				var previousValue = _examination;
    				_examination = value;
    				FixupExamination(previousValue);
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

        private long _examinationID;
    	private Nullable<long> _mDSocialInsuranceID;
    	private bool _settingFK = false;
    
    	/// <summary>
    	/// Moves this price from the old examination's MDExaminationPrices to the new one and
    	/// copies the ID. Clearing the reference keeps ExaminationID.
    	/// </summary>
    	private void FixupExamination(MDExamination previousValue)
    	{
    		if (previousValue != null && previousValue.MDExaminationPrices.Contains(this))
    		{
    			previousValue.MDExaminationPrices.Remove(this);
    		}
    
    		if (Examination != null)
    		{
    			if (!Examination.MDExaminationPrices.Contains(this))
    			{
    				Examination.MDExaminationPrices.Add(this);
    			}
    			if (ExaminationID != Examination.ID)
    			{
    				ExaminationID = Examination.ID;
    			}
    		}
    	}
    	/// <summary>
    	/// The insurance side uses that record's MDExaminationPrice collection. Clearing the
    	/// reference directly also sets MDSocialInsuranceID to null. A clear caused by the key
    	/// setter does not, since that setter stores the new key next.
    	/// </summary>
    	private void FixupMDSocialInsurance(MDSocialInsurance previousValue)
    	{
    		if (previousValue != null && previousValue.MDExaminationPrice.Contains(this))
    		{
    			previousValue.MDExaminationPrice.Remove(this);
    		}
    
    		if (MDSocialInsurance != null)
    		{
    			if (!MDSocialInsurance.MDExaminationPrice.Contains(this))
    			{
    				MDSocialInsurance.MDExaminationPrice.Add(this);
    			}
    			if (MDSocialInsuranceID != MDSocialInsurance.ID)
    			{
    				MDSocialInsuranceID = MDSocialInsurance.ID;
    			}
    		}
    		else if (!_settingFK)
    		{
    			MDSocialInsuranceID = null;
    		}
    	}

    	#endregion

    }
}
