/*
 * Keeps a wide examination group and its examinations consistent in memory. The MDExaminations
 * collection is created on first read as a FixupCollection whose change event runs
 * FixupMDExaminations. That handler points each added examination at this group and clears the
 * link of each removed one that still points here. Replacing the collection moves the handler from
 * the old collection to the new one.
 */
using System.Collections.Generic;
using System.Collections.Specialized;

namespace eDoctor.Model
{
    /// <summary>
    /// Wide examination group (master data). Its examinations point back through
    /// ExaminationWideGroup.
    /// </summary>
    public class MDExamWideGroup
    {
        #region Primitive properties

        public virtual long ID { get; set; }

        #endregion

        #region Navigation properties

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
                // Assigning the same instance does nothing. A collection that is not a
                // FixupCollection gets no handler, so adding to it leaves the examinations' group
                // untouched. Examinations already in an assigned collection are not repointed.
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

        private void FixupMDExaminations(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.NewItems != null)
            {
                foreach (MDExamination item in e.NewItems)
                {
                    item.ExaminationWideGroup = this;
                }
            }

            if (e.OldItems != null)
            {
                foreach (MDExamination item in e.OldItems)
                {
                    // The link is cleared only while it is still this group, so an examination
                    // already moved to another group keeps that group.
                    if (ReferenceEquals(item.ExaminationWideGroup, this))
                    {
                        item.ExaminationWideGroup = null;
                    }
                }
            }
        }

        #endregion
    }
}
