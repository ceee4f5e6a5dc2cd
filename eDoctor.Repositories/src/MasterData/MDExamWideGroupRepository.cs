/*
 * Repository for MDExamWideGroup master data; its constructor hands the context's MDExamWideGroups
 * set to BaseRepository and keeps the context, adding no queries.
 */
using System;
using eDoctor.Model;

namespace eDoctor.Repositories.MasterData
{
    public class MDExamWideGroupRepository : BaseRepository<MDExamWideGroup>
    {
        private IDataContext _context;

        #region Constructors
        public MDExamWideGroupRepository(IDataContext context)
            : base(context.MDExamWideGroups)
        {
            if (context == null)
                throw new ArgumentNullException("context");
            _context = context;
        }
        #endregion

        
    }
}
