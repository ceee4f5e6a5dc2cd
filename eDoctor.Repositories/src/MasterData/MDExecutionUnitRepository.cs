/*
 * Passes the context's MDExecutionUnits set to the base repository and adds no queries of its own,
 * so execution-unit access here is whatever the base class offers.
 */
using System;
using eDoctor.Model;
using eDoctor.Repositories.MasterData;

namespace eDoctor.Repositories.MasterData
{
    public class MDExecutionUnitRepository : BaseRepository<MDExecutionUnit>
    {
        private IDataContext _context;

        public MDExecutionUnitRepository(IDataContext context)
            : base(context.MDExecutionUnits)
        {
            if (context == null)
            {
                throw new ArgumentNullException("context");
            }
            _context = context;
        }
    }
}
