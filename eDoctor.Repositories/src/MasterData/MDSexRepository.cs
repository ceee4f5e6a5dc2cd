/*
 * Repository for MDSex master data; the constructor passes the context's MDSexes set to
 * BaseRepository and stores the context.
 */
using System;
using eDoctor.Model;

namespace eDoctor.Repositories.MasterData
{
    public class MDSexRepository : BaseRepository<MDSex>
    {
        private IDataContext _context;

        #region Constructors
        public MDSexRepository(IDataContext context)
            : base(context.MDSexes)
        {
            if (context == null)
                throw new ArgumentNullException("context");
            _context = context;
        }
        #endregion

       
    }
}
