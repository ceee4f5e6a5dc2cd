/*
 * Passes the context's MDMeasurementUnits set to the base repository and adds no queries of its
 * own, so measurement-unit access here is whatever the base class offers.
 */
using System;
using eDoctor.Model;
using eDoctor.Repositories.MasterData;


namespace eDoctor.Repositories.MasterData
{
    public class MDMeasurementUnitRepository : BaseRepository<MDMeasurementUnit>
    {
        private IDataContext _context;

        public MDMeasurementUnitRepository(IDataContext context)
            : base(context.MDMeasurementUnits)
        {
            if (context == null)
            {
                throw new ArgumentNullException("context");
            }
            _context = context;
        }
    }
}
