using System;
using System.Collections.Generic;
using System.Linq;
using eDoctor.Model;

namespace eDoctor.Repositories
{
    /// <summary>
    /// Repository class for the DoctorsReferralCategory entity.
    /// </summary>
    /// <date>02-Jan-2012</date>
    public class DoctorsReferralCategoryRepository : BaseRepository<DoctorsReferralCategory>
    {
         /// <summary>
        /// The database context which is wrapped by this repository and allows us to access our entities
        /// </summary>
        private IDataContext _context = null;
        
        /// <summary>
        /// Initializes a new instance of the DoctorsReferralCategoryRepository class by
        /// setting its underlying context.
        /// </summary>		
        /// <param name="context">The context to use for data access</param>
        public DoctorsReferralCategoryRepository(IDataContext context)
            : base(context.DoctorsReferralCategories)
        {
            if (context == null)
            {
                throw new System.ArgumentNullException("context");
            }

            _context = context;
        }


        /// <summary>
        /// The ID is the MDExamCategory ID.
        /// </summary>
        private DoctorsReferralCategory GetByID(long ID)
        {
            return _context.DoctorsReferralCategories.Where(examCategory => examCategory.MDExamCategory.ID == ID).FirstOrDefault();
        }


        /// <summary>
        /// Counts one more referral to the category; returns false when the category does not
        /// exist.
        /// </summary>
        public Boolean IncrementReferralCategoryPopularity(long ID)
        {
            DoctorsReferralCategory examCategory = this.GetByID(ID);

            if (examCategory == null)
            {
                MDExamCategory mdexamcategory = _context.MDExamCategories.Where(md => md.ID == ID).FirstOrDefault();
                if (mdexamcategory == null)
                {
                    return false;
                }

                // New rows start at 0 so the increment below yields 1.
                DoctorsReferralCategory newCategory = new DoctorsReferralCategory();
                newCategory.Count = 0;
                newCategory.MDExamCategory = mdexamcategory;
                _context.DoctorsReferralCategories.AddObject(newCategory);
                examCategory = newCategory;

            }

            // Persisted only when the caller saves the context.
            examCategory.Count++;

            return true;
        }

        /// <summary>
        /// The 10 most used referral categories, highest count first.
        /// </summary>
        public IList<DoctorsReferralCategory> getPopulars()
        {
            return _context.DoctorsReferralCategories.OrderByDescending(i => i.Count).Take(10).ToList<DoctorsReferralCategory>();
        }

    }
}
