/*
 * Gives the base repository the context's MDDrugCategories set and adds no queries of its own, so
 * drug-category access here is whatever the base class offers.
 */
using System;
using eDoctor.Model;
using eDoctor.Repositories.MasterData;

namespace eDoctor.Repositories.MasterData
{
    public class MDDrugCategoryRepository : BaseRepository<MDDrugCategory>
    {
        private IDataContext _context;

        public MDDrugCategoryRepository(IDataContext context)
            : base(context.MDDrugCategories)
        {
            if (context == null)
            {
                throw new ArgumentNullException("context");
            }
            _context = context;
        }
    }
}
