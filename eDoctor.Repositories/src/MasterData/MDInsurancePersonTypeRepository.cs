/*
 * Passes the context's MDInsurancePersonTypes set to the base repository and adds no queries of
 * its own, so insurance-person-type access here is whatever the base class offers.
 */
using System;
using eDoctor.Model;
using eDoctor.Repositories.MasterData;

namespace eDoctor.Repositories.MasterData
{
    public class MDInsurancePersonTypeRepository : BaseRepository<MDInsurancePersonType>
    {
        private IDataContext _context;

        public MDInsurancePersonTypeRepository(IDataContext context)
            : base(context.MDInsurancePersonTypes)
        {
            if (context == null)
            {
                throw new ArgumentNullException("context");
            }
            _context = context;
        }
    }
}
