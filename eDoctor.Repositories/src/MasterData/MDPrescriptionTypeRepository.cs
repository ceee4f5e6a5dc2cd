/*
 * Repository for MDPrescriptionType rows; the constructor gives BaseRepository the context's
 * MDPrescriptionTypes set and keeps the context, adding nothing else.
 */
using System;
using eDoctor.Model;

namespace eDoctor.Repositories.MasterData
{
    public class MDPrescriptionTypeRepository : BaseRepository<MDPrescriptionType>
    {
        private IDataContext _context;

        #region Constructors
        public MDPrescriptionTypeRepository(IDataContext context)
            : base(context.MDPrescriptionTypes)
        {
            if (context == null)
                throw new ArgumentNullException("context");
            _context = context;
        }
        #endregion
    }
}
