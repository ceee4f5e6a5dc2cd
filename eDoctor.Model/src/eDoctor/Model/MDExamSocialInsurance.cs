/*
 * Links one examination to one social insurance record, carrying a default percent, flags and
 * text, and keeps two foreign-key IDs and two object references in agreement. Setting a reference
 * moves this record between the old and new parent's MDExamSocialInsurances collections and copies
 * the parent's ID into the key. Setting a key to a different value drops a reference whose ID no
 * longer matches. Both keys are non-nullable, so clearing a reference leaves the last key value in
 * place.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;

namespace eDoctor.Model
{
    public class MDExamSocialInsurance
    {
        #region Primitive Properties
    
    	public virtual long ID
        {
            get;
            set;
        }

        public virtual long SocialInsuranceID
        {
            get { return _socialInsuranceID; }
            set
            {
                // Example: SocialInsurance has ID 4 and the key is set to 9. The reference no
                // longer matches and is cleared, which removes this record from that insurance's
                // collection, and then 9 is stored. Setting the same value again returns at once.
                if (_socialInsuranceID != value)
                {
                    if (SocialInsurance != null && SocialInsurance.ID != value)
                    {
                        SocialInsurance = null;
                    }
                    _socialInsuranceID = value;
                }
            }
        }

        public virtual long ExaminationID
        {
            get { return _examinationID; }
            set
            {
                if (_examinationID != value)
                {
                    if (Examination != null && Examination.ID != value)
                    {
                        Examination = null;
                    }
                    _examinationID = value;
                }
            }
        }
    
    	public virtual string Description
        {
            get;
            set;
        }
    
    	public virtual Nullable<decimal> DefaultPercent
        {
            get;
            set;
        }
    
    	public virtual bool IsCompensatable
        {
            get;
            set;
        }
    
    	public virtual bool IsActive
        {
            get;
            set;
        }
    
    	public virtual string InfoMessage
        {
            get;
            set;
        }

        #endregion
    
    	#region Navigation Properties
    
    	private MDSocialInsurance _socialInsurance;
    	public virtual MDSocialInsurance SocialInsurance
    	{
    		get { return _socialInsurance; }
    		set
    		{
    			// The ReferenceEquals guard ends the mutual calls: the parent's collection handler
    			// assigns this same object back, and that assignment is a no-op here.
    			if (!ReferenceEquals(_socialInsurance, value))
    			{
    				var previousValue = _socialInsurance;
    				_socialInsurance = value;
    				FixupSocialInsurance(previousValue);
    			}
    		}
    	}
    	private MDExamination _examination;
    	public virtual MDExamination Examination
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

    	#endregion
    
    	#region Association Fixup

        private long _socialInsuranceID;
    	private long _examinationID;
    
    	/// <summary>
    	/// Removes this record from the previous insurance's collection, adds it to the new one
    	/// unless it is already present, then syncs the key. When the reference is set to null,
    	/// only the removal runs and SocialInsuranceID keeps its value.
    	/// </summary>
    	private void FixupSocialInsurance(MDSocialInsurance previousValue)
    	{
    		if (previousValue != null && previousValue.MDExamSocialInsurances.Contains(this))
    		{
    			previousValue.MDExamSocialInsurances.Remove(this);
    		}
    
    		if (SocialInsurance != null)
    		{
    			if (!SocialInsurance.MDExamSocialInsurances.Contains(this))
    			{
    				SocialInsurance.MDExamSocialInsurances.Add(this);
    			}
    			if (SocialInsuranceID != SocialInsurance.ID)
    			{
    				SocialInsuranceID = SocialInsurance.ID;
    			}
    		}
    	}
    	/// <summary>
    	/// Same steps as FixupSocialInsurance, applied to the examination side and its
    	/// MDExamSocialInsurances collection.
    	/// </summary>
    	private void FixupExamination(MDExamination previousValue)
    	{
    		if (previousValue != null && previousValue.MDExamSocialInsurances.Contains(this))
    		{
    			previousValue.MDExamSocialInsurances.Remove(this);
    		}
    
    		if (Examination != null)
    		{
    			if (!Examination.MDExamSocialInsurances.Contains(this))
    			{
    				Examination.MDExamSocialInsurances.Add(this);
    			}
    			if (ExaminationID != Examination.ID)
    			{
    				ExaminationID = Examination.ID;
    			}
    		}
    	}

    	#endregion

    }
}
