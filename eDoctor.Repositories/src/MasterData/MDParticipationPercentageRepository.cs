/*
 * Repository for MDParticipationPercentage master data; the constructor gives BaseRepository the
 * context's MDParticipationPercentages set and stores the context for later use.
 */
using System;
using eDoctor.Model;

namespace eDoctor.Repositories.MasterData
{
    public class MDParticipationPercentageRepository : BaseRepository<MDParticipationPercentage>
    {
        private IDataContext _context;

        #region Constructors
        public MDParticipationPercentageRepository(IDataContext context)
            : base(context.MDParticipationPercentages)
        {
            if (context == null)
                throw new ArgumentNullException("context");
            _context = context;
        }
        #endregion

        
    }
}
