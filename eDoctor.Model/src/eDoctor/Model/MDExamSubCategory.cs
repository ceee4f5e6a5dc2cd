/*
 * Models a subcategory that belongs to one category through ExaminationGroupID and
 * ExaminationGroup, and that owns a collection of examinations. The parent link is kept in step
 * with the category's MDExamSubcategories collection, and the child collection keeps each
 * examination's ExaminationSubCategory pointing here. Reference changes move this object between
 * collections and copy the ID. Key changes clear a reference whose ID differs.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel.DataAnnotations;
using System.Linq;

namespace eDoctor.Model
{
    public class MDExamSubCategory
    {
        #region Primitive Properties
    
    	public virtual long ID
        {
            get;
            set;
        }

        public virtual long ExaminationGroupID
        {
            get { return _examinationGroupID; }
            set
            {
                // A new key that differs from the current ExaminationGroup's ID detaches that
                // group first, removing this subcategory from its collection, and then stores the
                // key. The key itself is not checked against any object.
                if (_examinationGroupID != value)
                {
                    if (ExaminationGroup != null && ExaminationGroup.ID != value)
                    {
                        ExaminationGroup = null;
                    }
                    _examinationGroupID = value;
                }
            }
        }
    
    	public virtual bool Active
        {
            get;
            set;
        }
    
    	public virtual string ExaminationSubgroup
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
    			if (!ReferenceEquals(_examinationGroup, value))
    			{
    				var previousValue = _examinationGroup;
    				_examinationGroup = value;
    				FixupExaminationGroup(previousValue);
    			}
    		}
    	}
    	private ICollection<MDExamination> _mDExaminations;
    	public virtual ICollection<MDExamination> MDExaminations
    	{
    		get
    		{
    			if (_mDExaminations == null)
    			{
    				var newCollection = new FixupCollection<MDExamination>();
    				newCollection.CollectionChanged += FixupMDExaminations;
    				_mDExaminations = newCollection;
    			}
    			return _mDExaminations;
    		}
    		set
    		{
    			// The handler moves only between FixupCollection instances. A plain collection
    			// assigned here gets no back-reference handling.
    			if (!ReferenceEquals(_mDExaminations, value))
    			{
    				var previousValue = _mDExaminations as FixupCollection<MDExamination>;
    				if (previousValue != null)
    				{
    					previousValue.CollectionChanged -= FixupMDExaminations;
    				}
    				_mDExaminations = value;
    				var newValue = value as FixupCollection<MDExamination>;
    				if (newValue != null)
    				{
    					newValue.CollectionChanged += FixupMDExaminations;
    				}
    			}
    		}
    	}

    	#endregion
    
    	#region Association Fixup

    	private long _examinationGroupID;
    
    	/// <summary>
    	/// When the group becomes null, this subcategory is removed from the old group's
    	/// collection, and ExaminationGroupID keeps its last value because the key is non-nullable.
    	/// </summary>
    	private void FixupExaminationGroup(MDExamCategory previousValue)
    	{
    		if (previousValue != null && previousValue.MDExamSubcategories.Contains(this))
    		{
    			previousValue.MDExamSubcategories.Remove(this);
    		}
    
    		if (ExaminationGroup != null)
    		{
    			if (!ExaminationGroup.MDExamSubcategories.Contains(this))
    			{
    				ExaminationGroup.MDExamSubcategories.Add(this);
    			}
    			if (ExaminationGroupID != ExaminationGroup.ID)
    			{
    				ExaminationGroupID = ExaminationGroup.ID;
    			}
    		}
    	}
    	/// <summary>
    	/// Added examinations take this subcategory as ExaminationSubCategory, which on their side
    	/// also copies this ID into ExaminationSubgroupID. Removed ones are cleared only while they
    	/// still point here, and that clear also sets their nullable ExaminationSubgroupID to null.
    	/// </summary>
    	private void FixupMDExaminations(object sender, NotifyCollectionChangedEventArgs e)
    	{
    		if (e.NewItems != null)
    		{
    			foreach (MDExamination item in e.NewItems)
    			{
    				item.ExaminationSubCategory = this;
    			}
    		}
    
    		if (e.OldItems != null)
    		{
    			foreach (MDExamination item in e.OldItems)
    			{
    				if (ReferenceEquals(item.ExaminationSubCategory, this))
    				{
    					item.ExaminationSubCategory = null;
    				}
    			}
    		}
    	}

    	#endregion

    }
}
