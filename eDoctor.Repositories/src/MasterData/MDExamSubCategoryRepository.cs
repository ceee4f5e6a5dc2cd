/*
 * Passes the context's MDExamSubCategories set to the base repository and adds no queries of its
 * own, so exam-subcategory access here is whatever the base class offers.
 */
using System;
using eDoctor.Model;
using eDoctor.Repositories.MasterData;

namespace eDoctor.Repositories.MasterData
{
    public class MDExamSubCategoryRepository : BaseRepository<MDExamSubCategory>
    {
        private IDataContext _context;

        public MDExamSubCategoryRepository(IDataContext context)
            : base(context.MDExamSubCategories)
        {
            if (context == null)
            {
                throw new ArgumentNullException("context");
            }
            _context = context;
        }
    }
}
