/*
 * Passes the context's MDHighRiskGroups set to the base repository and adds no queries of its own,
 * so high-risk-group access here is whatever the base class offers.
 */
using System;
using eDoctor.Repositories.MasterData;
using eDoctor.Model;

namespace eDoctor.Repositories.MasterData
{
    public class MDHighRiskGroupRepository : BaseRepository<MDHighRiskGroup>
    {
        private IDataContext _context;

        public MDHighRiskGroupRepository(IDataContext context)
            : base(context.MDHighRiskGroups)
        {
            if (context == null)
            {
                throw new ArgumentNullException("context");
            }
            _context = context;
        }
    }
}
