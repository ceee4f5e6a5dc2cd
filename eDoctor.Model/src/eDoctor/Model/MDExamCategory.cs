/*
 * Holds a category with its own fields and two child collections, subcategories and examinations,
 * kept in step with each child's ExaminationGroup reference. Each collection is created on first
 * read as a FixupCollection whose CollectionChanged event is routed to a handler here. Adding a
 * child through that collection points the child back at this category, and removing it clears the
 * link. The child-side setters do the reverse, so either end can be changed and the other follows.
 */
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel.DataAnnotations;

namespace eDoctor.Model
{
    public class MDExamCategory
    {
        #region Primitive Properties
    
    	public virtual long ID
        {
            get;
            set;
        }
    
    	public virtual string Name
        {
            get;
            set;
        }
    
    	public virtual bool Active
        {
            get;
            set;
        }

        public virtual bool ShowWideGroup
        {
            get;
            set;
        }

        #endregion
    
    	#region Navigation Properties
    
    	/// <summary>
    	/// The backing field stays null until the getter first runs, so reading the property never
    	/// returns null.
    	/// </summary>
    	private ICollection<MDExamSubCategory> _mDExamSubcategories;
    	public virtual ICollection<MDExamSubCategory> MDExamSubcategories
    	{
    		get
    		{
    			if (_mDExamSubcategories == null)
    			{
    				var newCollection = new FixupCollection<MDExamSubCategory>();
    				newCollection.CollectionChanged += FixupMDExamSubcategories;
    				_mDExamSubcategories = newCollection;
    			}
    			return _mDExamSubcategories;
    		}
    		set
    		{
    			// Reassigning the same instance does nothing, so the handler is never attached
    			// twice. The handler moves from the old collection to the new one only when each
    			// is a FixupCollection. A plain ICollection gets no handler, and items added to it
    			// do not have their back-reference set.
    			if (!ReferenceEquals(_mDExamSubcategories, value))
    			{
    				var previousValue = _mDExamSubcategories as FixupCollection<MDExamSubCategory>;
    				if (previousValue != null)
    				{
    					previousValue.CollectionChanged -= FixupMDExamSubcategories;
    				}
    				_mDExamSubcategories = value;
    				var newValue = value as FixupCollection<MDExamSubCategory>;
    				if (newValue != null)
    				{
    					newValue.CollectionChanged += FixupMDExamSubcategories;
    				}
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
    
    	/// <summary>
    	/// Runs after items enter or leave the subcategory collection. Old items are cleared only
    	/// while they still point at this category, so a subcategory already moved to another
    	/// category keeps its new parent. Setting ExaminationGroup on the child calls back into
    	/// this collection, but the child's Contains check stops a second add.
    	/// </summary>
    	private void FixupMDExamSubcategories(object sender, NotifyCollectionChangedEventArgs e)
    	{
    		if (e.NewItems != null)
    		{
    			foreach (MDExamSubCategory item in e.NewItems)
    			{
    				item.ExaminationGroup = this;
    			}
    		}
    
    		if (e.OldItems != null)
    		{
    			foreach (MDExamSubCategory item in e.OldItems)
    			{
    				if (ReferenceEquals(item.ExaminationGroup, this))
    				{
    					item.ExaminationGroup = null;
    				}
    			}
    		}
    	}
    	/// <summary>
    	/// Same pairing for examinations: added items take this category as ExaminationGroup, and
    	/// removed ones lose it only if it is still this category.
    	/// </summary>
    	private void FixupMDExaminations(object sender, NotifyCollectionChangedEventArgs e)
    	{
    		if (e.NewItems != null)
    		{
    			foreach (MDExamination item in e.NewItems)
    			{
    				item.ExaminationGroup = this;
    			}
    		}
    
    		if (e.OldItems != null)
    		{
    			foreach (MDExamination item in e.OldItems)
    			{
    				if (ReferenceEquals(item.ExaminationGroup, this))
    				{
    					item.ExaminationGroup = null;
    				}
    			}
    		}
    	}

    	#endregion

    }
}
