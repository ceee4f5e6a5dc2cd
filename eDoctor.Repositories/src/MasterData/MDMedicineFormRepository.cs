/*
 * Passes the context's MDMedicineForms set to the base repository and adds no queries of its own,
 * so medicine-form access here is whatever the base class offers.
 */
using System;
using eDoctor.Repositories.MasterData;
using eDoctor.Model;

namespace eDoctor.Repositories.MasterData
{
    public class MDMedicineFormRepository : BaseRepository<MDMedicineForm>
    {
        private IDataContext _context;

        public MDMedicineFormRepository(IDataContext context)
            : base(context.MDMedicineForms)
        {
            if (context == null)
            {
                throw new ArgumentNullException("context");
            }
            _context = context;
        }
    }
}
