/*
 * Holds a Count against one exam category, keeping CategoryID in step with the MDExamCategory
 * object. Setting MDExamCategory copies its ID into CategoryID, and setting a different CategoryID
 * drops a loaded category whose ID no longer matches. No collection on the category side is
 * updated.
 */
namespace eDoctor.Model
{
    public class DoctorsReferralCategory
    {
        #region Primitive properties {AUTO-GENERATED PART - DO NOT MODIFY}

        public virtual long ID { get; set; }

        private long _categoryID;
        public virtual long CategoryID
        {
            get { return _categoryID; }
            set
            {
                if (_categoryID != value)
                {
                    // Example: MDExamCategory has ID 2 and CategoryID is set to 5, so the category
                    // is cleared and 5 is stored.
                    if (this.MDExamCategory != null && this.MDExamCategory.ID != value)
                    {
                        this.MDExamCategory = null;
                    }
                    _categoryID = value;
                }
            }
        }
    
        public virtual long Count { get; set; }

        #endregion

        #region Navigation properties {AUTO-GENERATED PART - DO NOT MODIFY}

        private MDExamCategory _mDExamCategory;
        public virtual MDExamCategory MDExamCategory
        {
            get { return _mDExamCategory; }
            set
            {
                if (!ReferenceEquals(_mDExamCategory, value))
                {
                    var previousValue = _mDExamCategory;
                    // The field is written before the fixup so the ID write keeps the new object.
                    _mDExamCategory = value;
                    FixupMDExamCategory(previousValue);
                }
            }
        }

        #endregion

        #region Association Fixup {AUTO-GENERATED PART - DO NOT MODIFY}

        private void FixupMDExamCategory(MDExamCategory previousValue)
        {
            if (MDExamCategory != null)
            {
                // Assigning null leaves CategoryID at its previous value.
                if (CategoryID != MDExamCategory.ID)
                {
                    CategoryID = MDExamCategory.ID;
                }
            }
        }

        #endregion
    }
}
