/*
 * Serves exam categories for selection lists. Both list methods load only active categories sorted
 * by Name. One of them first puts the categories doctors refer to most at the front and then
 * appends the other active ones alphabetically. A third method fetches a single category by ID.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using eDoctor.Model;
using eDoctor.Repositories.MasterData;

namespace eDoctor.Repositories.MasterData
{
    public class MDExamCategoryRepository : BaseRepository<MDExamCategory>
    {
        private IDataContext _context;

        public MDExamCategoryRepository(IDataContext context)
            : base(context.MDExamCategories)
        {
            if (context == null)
            {
                throw new ArgumentNullException("context");
            }
            _context = context;
        }

        public IList<MDExamCategory> GetActiveSorted()
        {
            // Inactive categories are dropped before the list is sorted by Name.
            return _context.MDExamCategories.Where(examCategory => examCategory.Active).OrderBy(examCategory => examCategory.Name).ToList();
        }

        public IList<MDExamCategory> GetActiveSortedWithDoctorFavorites()
        {
            // Takes the ten referral rows with the highest Count, or fewer if the table holds
            // fewer than ten.
            IList<DoctorsReferralCategory> popularCategories =  _context.DoctorsReferralCategories.OrderByDescending(i => i.Count).Take(10).ToList();
            IList<MDExamCategory> allActiveCategories = _context.MDExamCategories.Where(examCategory => examCategory.Active).OrderBy(examCategory => examCategory.Name).ToList();

            IList<MDExamCategory> retval = new List<MDExamCategory>();
            foreach (DoctorsReferralCategory dc in popularCategories)
            {
                // An inactive favourite is left out here, and it is not in allActiveCategories
                // either, so it never reaches the result.
                if (dc.MDExamCategory.Active)
                {
                    retval.Add(dc.MDExamCategory);
                }
            }

            foreach (MDExamCategory allCategory in allActiveCategories)
            {
                // Contains, using the category type's equality, keeps a favourite from appearing
                // again in the alphabetical part; for example, favourite [X-ray] and active
                // [Blood, X-ray] give [X-ray, Blood].
                if (!retval.Contains(allCategory)) 
                {
                    retval.Add(allCategory);
                }
            }
            return retval;
        }

        public MDExamCategory GetMDExaminationCategoryBy_ID(int itemID)
        {
            return _context.MDExamCategories.Where(item => item.ID == itemID).FirstOrDefault();

        }
    }
}
