/*
 * Repository for MDSocialInsurance master data; the constructor hands the context's
 * MDSocialInsurances set to BaseRepository and keeps the context, adding no queries.
 */
using System;
using eDoctor.Model;

namespace eDoctor.Repositories.MasterData
{
    public class MDSocialInsuranceRepository : BaseRepository<MDSocialInsurance>
    {
        private IDataContext _context;

        #region Constructors
        public MDSocialInsuranceRepository(IDataContext context)
            : base(context.MDSocialInsurances)
        {
            if (context == null)
                throw new ArgumentNullException("context");
            _context = context;
        }
        #endregion

        
    }
}
