/*
 * Describes one examination and keeps its three parent links and three child collections
 * consistent in both directions. Each parent (category, subcategory, wide group) is stored as both
 * a key and an object reference. Setting the reference moves this examination between the parents'
 * MDExaminations collections and copies the parent ID, while setting the key clears a reference
 * whose ID no longer matches. Social-insurance rows, prices and filters live in FixupCollection
 * instances created on first read, whose handlers set or clear each child's link back here. A
 * shared _settingFK flag marks when a key setter is running, so the fixup it triggers does not
 * reset the nullable keys to null.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;

namespace eDoctor.Model
{
    public class MDExamination
    {
        #region Primitive Properties
    
    	public virtual long ID
        {
            get;
            set;
        }

        /// <summary>
        /// The flag is raised for the whole setter, even though FixupExaminationGroup never writes
        /// null into this non-nullable key. The finally block lowers it again even if the fixup
        /// throws.
        /// </summary>
        public virtual long ExaminationGroupID
        {
            get { return _examinationGroupID; }
            set
            {
                try
                {
                    _settingFK = true;
                    if (_examinationGroupID != value)
                    {
                        if (ExaminationGroup != null && ExaminationGroup.ID != value)
                        {
                            ExaminationGroup = null;
                        }
                        _examinationGroupID = value;
                    }
                }
                finally
                {
                    _settingFK = false;
                }
            }
        }

        /// <summary>
        /// Example: the subcategory has ID 5 and the key is set to 7. The flag goes up and the
        /// reference is cleared. FixupExaminationSubCategory then removes this examination from the
        /// old subcategory and, seeing the flag, skips writing null, and 7 is stored. Setting null
        /// while a subcategory is attached also clears the reference, because 5 differs from null.
        /// </summary>
        public virtual Nullable<long> ExaminationSubgroupID
        {
            get { return _examinationSubgroupID; }
            set
            {
                try
                {
                    _settingFK = true;
                    if (_examinationSubgroupID != value)
                    {
                        if (ExaminationSubCategory != null && ExaminationSubCategory.ID != value)
                        {
                            ExaminationSubCategory = null;
                        }
                        _examinationSubgroupID = value;
                    }
                }
                finally
                {
                    _settingFK = false;
                }
            }
        }

        public virtual string Description
        {
            get;
            set;
        }
    
    	public virtual string Keywords
        {
            get;
            set;
        }
    
    	public virtual bool Active
        {
            get;
            set;
        }
    
    	public virtual bool IsTreatment
        {
            get;
            set;
        }
    
    	public virtual string CodeEdapi
        {
            get;
            set;
        }

        public virtual bool Screening
        {
            get;
            set;
        }

        public virtual Nullable<long> DoctorSortOrder
        {
            get;
            set;
        }
    
    	/// <summary>
    	/// Same pattern as ExaminationSubgroupID, applied to the wide group and its nullable key.
    	/// </summary>
    	public virtual Nullable<long> ExaminationWideGroupID
        {
            get { return _examinationWideGroupID; }
            set
            {
                try
                {
                    _settingFK = true;
                    if (_examinationWideGroupID != value)
                    {
                        if (ExaminationWideGroup != null && ExaminationWideGroup.ID != value)
                        {
                            ExaminationWideGroup = null;
                        }
                        _examinationWideGroupID = value;
                    }
                }
                finally
                {
                    _settingFK = false;
                }
            }
        }

        public virtual string InfoExternalLink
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

        public virtual bool IsHighCost
        {
            get;
            set;
        }        

        #endregion
    
    	#region Navigation Properties
    
    	private MDExamCategory _examinationGroup;
    	public virtual MDExamCategory ExaminationGroup
    	{
    		get { return _examinationGroup; }
    		set
    		{
    			// Assigning the same category again is a no-op. This stops recursion when the
    			// category's collection handler assigns this same category back.
    			if (!ReferenceEquals(_examinationGroup, value))
    			{
    				var previousValue = _examinationGroup;
    				_examinationGroup = value;
    				FixupExaminationGroup(previousValue);
    			}
    		}
    	}
    	private MDExamSubCategory _examinationSubCategory;
    	public virtual MDExamSubCategory ExaminationSubCategory
    	{
    		get { return _examinationSubCategory; }
    		set
    		{
    			if (!ReferenceEquals(_examinationSubCategory, value))
    			{
    				var previousValue = _examinationSubCategory;
    				_examinationSubCategory = value;
    				FixupExaminationSubCategory(previousValue);
    			}
    		}
    	}
    	private MDExamWideGroup _examinationWideGroup;
    	public virtual MDExamWideGroup ExaminationWideGroup
    	{
    		get { return _examinationWideGroup; }
    		set
    		{
    			if (!ReferenceEquals(_examinationWideGroup, value))
    			{
    				var previousValue = _examinationWideGroup;
    				_examinationWideGroup = value;
    				FixupExaminationWideGroup(previousValue);
    			}
    		}
    	}
    	/// <summary>
    	/// Created on first read so callers can add items without a null check; the handler is
    	/// wired once per collection instance.
    	/// </summary>
    	private ICollection<MDExamSocialInsurance> _mDExamSocialInsurances;
    	public virtual ICollection<MDExamSocialInsurance> MDExamSocialInsurances
    	{
    		get
    		{
    			if (_mDExamSocialInsurances == null)
    			{
    				var newCollection = new FixupCollection<MDExamSocialInsurance>();
    				newCollection.CollectionChanged += FixupMDExamSocialInsurances;
    				_mDExamSocialInsurances = newCollection;
    			}
    			return _mDExamSocialInsurances;
    		}
    		set
    		{
    			// Only FixupCollection values carry the handler; items in any other ICollection
    			// assigned here get no back-reference updates.
    			if (!ReferenceEquals(_mDExamSocialInsurances, value))
    			{
    				var previousValue = _mDExamSocialInsurances as FixupCollection<MDExamSocialInsurance>;
    				if (previousValue != null)
    				{
    					previousValue.CollectionChanged -= FixupMDExamSocialInsurances;
    				}
    				_mDExamSocialInsurances = value;
    				var newValue = value as FixupCollection<MDExamSocialInsurance>;
    				if (newValue != null)
    				{
    					newValue.CollectionChanged += FixupMDExamSocialInsurances;
    				}
    			}
    		}
    	}
    	private ICollection<MDExaminationPrice> _mDExaminationPrices;
    	public virtual ICollection<MDExaminationPrice> MDExaminationPrices
    	{
    		get
    		{
    			if (_mDExaminationPrices == null)
    			{
    				var newCollection = new FixupCollection<MDExaminationPrice>();
    				newCollection.CollectionChanged += FixupMDExaminationPrices;
    				_mDExaminationPrices = newCollection;
    			}
    			return _mDExaminationPrices;
    		}
    		set
    		{
    			if (!ReferenceEquals(_mDExaminationPrices, value))
    			{
    				var previousValue = _mDExaminationPrices as FixupCollection<MDExaminationPrice>;
    				if (previousValue != null)
    				{
    					previousValue.CollectionChanged -= FixupMDExaminationPrices;
    				}
    				_mDExaminationPrices = value;
    				var newValue = value as FixupCollection<MDExaminationPrice>;
    				if (newValue != null)
    				{
    					newValue.CollectionChanged += FixupMDExaminationPrices;
    				}
    			}
    		}
    	}
    	private ICollection<MDExaminationSPCFilter> _mDExaminationSPCFilter;
    	public virtual ICollection<MDExaminationSPCFilter> MDExaminationSPCFilter
    	{
    		get
    		{
    			if (_mDExaminationSPCFilter == null)
    			{
    				var newCollection = new FixupCollection<MDExaminationSPCFilter>();
    				newCollection.CollectionChanged += FixupMDExaminationSPCFilter;
    				_mDExaminationSPCFilter = newCollection;
    			}
    			return _mDExaminationSPCFilter;
    		}
    		set
    		{
    			if (!ReferenceEquals(_mDExaminationSPCFilter, value))
    			{
    				var previousValue = _mDExaminationSPCFilter as FixupCollection<MDExaminationSPCFilter>;
    				if (previousValue != null)
    				{
    					previousValue.CollectionChanged -= FixupMDExaminationSPCFilter;
    				}
    				_mDExaminationSPCFilter = value;
    				var newValue = value as FixupCollection<MDExaminationSPCFilter>;
    				if (newValue != null)
    				{
    					newValue.CollectionChanged += FixupMDExaminationSPCFilter;
    				}
    			}
    		}
    	}

    	#endregion
    
    	#region Association Fixup

        private long _examinationGroupID;
    	private Nullable<long> _examinationSubgroupID;
    	private Nullable<long> _examinationWideGroupID;
    	/// <summary>
    	/// True only while one of the three key setters runs. The fixup methods read it to tell a
    	/// key-driven clear from a direct clear of the reference.
    	/// </summary>
    	private bool _settingFK = false;
    
    	/// <summary>
    	/// Removes this examination from the old category, adds it to the new one unless it is
    	/// already present, and copies the ID. When the reference becomes null, the non-nullable
    	/// ExaminationGroupID keeps its value.
    	/// </summary>
    	private void FixupExaminationGroup(MDExamCategory previousValue)
    	{
    		if (previousValue != null && previousValue.MDExaminations.Contains(this))
    		{
    			previousValue.MDExaminations.Remove(this);
    		}
    
    		if (ExaminationGroup != null)
    		{
    			if (!ExaminationGroup.MDExaminations.Contains(this))
    			{
    				ExaminationGroup.MDExaminations.Add(this);
    			}
    			if (ExaminationGroupID != ExaminationGroup.ID)
    			{
    				ExaminationGroupID = ExaminationGroup.ID;
    			}
    		}
    	}
    	/// <summary>
    	/// Unlike the category key, the subcategory key is nullable. Clearing the reference
    	/// directly also sets ExaminationSubgroupID to null, but a clear that comes from the key
    	/// setter does not, because that setter stores the new value itself. Example:
    	/// ExaminationSubCategory = null with key 5 leaves the key null, while
    	/// ExaminationSubgroupID = 7 leaves it 7.
    	/// </summary>
    	private void FixupExaminationSubCategory(MDExamSubCategory previousValue)
    	{
    		if (previousValue != null && previousValue.MDExaminations.Contains(this))
    		{
    			previousValue.MDExaminations.Remove(this);
    		}
    
    		if (ExaminationSubCategory != null)
    		{
    			if (!ExaminationSubCategory.MDExaminations.Contains(this))
    			{
    				ExaminationSubCategory.MDExaminations.Add(this);
    			}
    			// The key is compared as a nullable long, so a null key differs from any ID and
    			// attaching a subcategory always fills an empty key.
    			if (ExaminationSubgroupID != ExaminationSubCategory.ID)
    			{
    				ExaminationSubgroupID = ExaminationSubCategory.ID;
    			}
    		}
    		else if (!_settingFK)
    		{
    			ExaminationSubgroupID = null;
    		}
    	}
    	/// <summary>
    	/// Same rules as FixupExaminationSubCategory, applied to the wide group and
    	/// ExaminationWideGroupID.
    	/// </summary>
    	private void FixupExaminationWideGroup(MDExamWideGroup previousValue)
    	{
    		if (previousValue != null && previousValue.MDExaminations.Contains(this))
    		{
    			previousValue.MDExaminations.Remove(this);
    		}
    
    		if (ExaminationWideGroup != null)
    		{
    			if (!ExaminationWideGroup.MDExaminations.Contains(this))
    			{
    				ExaminationWideGroup.MDExaminations.Add(this);
    			}
    			if (ExaminationWideGroupID != ExaminationWideGroup.ID)
    			{
    				ExaminationWideGroupID = ExaminationWideGroup.ID;
    			}
    		}
    		else if (!_settingFK)
    		{
    			ExaminationWideGroupID = null;
    		}
    	}
    	/// <summary>
    	/// Added rows are pointed at this examination. Their own fixup finds them already in this
    	/// collection, so it only copies this ID into their ExaminationID. Removed rows are cleared
    	/// only if they still point here.
    	/// </summary>
    	private void FixupMDExamSocialInsurances(object sender, NotifyCollectionChangedEventArgs e)
    	{
    		if (e.NewItems != null)
    		{
    			foreach (MDExamSocialInsurance item in e.NewItems)
    			{
    				item.Examination = this;
    			}
    		}
    
    		if (e.OldItems != null)
    		{
    			foreach (MDExamSocialInsurance item in e.OldItems)
    			{
    				if (ReferenceEquals(item.Examination, this))
    				{
    					item.Examination = null;
    				}
    			}
    		}
    	}
    	/// <summary>
    	/// Same pairing for prices. A price cleared here keeps its non-nullable ExaminationID.
    	/// </summary>
    	private void FixupMDExaminationPrices(object sender, NotifyCollectionChangedEventArgs e)
    	{
    		if (e.NewItems != null)
    		{
    			foreach (MDExaminationPrice item in e.NewItems)
    			{
    				item.Examination = this;
    			}
    		}
    
    		if (e.OldItems != null)
    		{
    			foreach (MDExaminationPrice item in e.OldItems)
    			{
    				if (ReferenceEquals(item.Examination, this))
    				{
    					item.Examination = null;
    				}
    			}
    		}
    	}
    	/// <summary>
    	/// Same pairing for filters, through their MDExamination reference.
    	/// </summary>
    	private void FixupMDExaminationSPCFilter(object sender, NotifyCollectionChangedEventArgs e)
    	{
    		if (e.NewItems != null)
    		{
    			foreach (MDExaminationSPCFilter item in e.NewItems)
    			{
    				item.MDExamination = this;
    			}
    		}
    
    		if (e.OldItems != null)
    		{
    			foreach (MDExaminationSPCFilter item in e.OldItems)
    			{
    				if (ReferenceEquals(item.MDExamination, this))
    				{
    					item.MDExamination = null;
    				}
    			}
    		}
    	}

    	#endregion

    }
}
