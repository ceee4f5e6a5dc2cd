/*
 * Passes the context's MDMDCs set to the base repository and adds no queries of its own, so access
 * here is whatever the base class offers.
 */
using System;
using eDoctor.Model;
using eDoctor.Repositories.MasterData;

namespace eDoctor.Repositories.MasterData
{
    public class MDMDCRepository: BaseRepository<MDMDC>
    {
        private IDataContext _context;

        public MDMDCRepository(IDataContext context)
            : base(context.MDMDCs)
        {
            if (context == null)
            {
                throw new ArgumentNullException("context");
            }
            _context = context;
        }
    }
}
