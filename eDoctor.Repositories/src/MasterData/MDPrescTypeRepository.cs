/*
 * Repository for MDPrescType rows; the constructor passes the context's MDPrescTypes set to
 * BaseRepository and keeps the context.
 */
using System;
using eDoctor.Model;

namespace eDoctor.Repositories.MasterData
{
    public class MDPrescTypeRepository : BaseRepository<MDPrescType>
    {
        private IDataContext _context;

        #region Constructors
        public MDPrescTypeRepository(IDataContext context)
            : base(context.MDPrescTypes)
        {
            if (context == null)
                throw new ArgumentNullException("context");
            _context = context;
        }
        #endregion
    }
}
