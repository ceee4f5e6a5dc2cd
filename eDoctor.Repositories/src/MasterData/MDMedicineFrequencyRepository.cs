/*
 * Passes the context's MDMedicineFrequencies set to the base repository and adds no queries of its
 * own, so medicine-frequency access here is whatever the base class offers.
 */
using System;
using eDoctor.Model;
using eDoctor.Repositories.MasterData;

namespace eDoctor.Repositories.MasterData
{
    public class MDMedicineFrequencyRepository : BaseRepository<MDMedicineFrequency>
    {
        private IDataContext _context;

        public MDMedicineFrequencyRepository(IDataContext context)
            : base(context.MDMedicineFrequencies)
        {
            if (context == null)
            {
                throw new ArgumentNullException("context");
            }
            _context = context;
        }
    }
}
