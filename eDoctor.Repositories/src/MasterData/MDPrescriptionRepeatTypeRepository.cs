/*
 * Repository for MDPrescriptionRepeatType master data; the constructor passes the context's
 * MDPrescriptionRepeatTypes set to BaseRepository and keeps the context for later queries.
 */
using System;
using eDoctor.Model;

namespace eDoctor.Repositories.MasterData
{
    public class MDPrescriptionRepeatTypeRepository : BaseRepository<MDPrescriptionRepeatType>
    {
        private IDataContext _context;

        #region Constructors
        public MDPrescriptionRepeatTypeRepository(IDataContext context)
            : base(context.MDPrescriptionRepeatTypes)
        {
            if (context == null)
                throw new ArgumentNullException("context");
            _context = context;
        }
        #endregion
    }
}
