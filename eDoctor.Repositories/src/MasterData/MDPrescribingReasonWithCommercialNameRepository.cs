/*
 * Repository for MDPrescribingReasonWithCommercialName master data; the constructor hands the
 * context's MDPrescribingReasonsWithCommercialName set to BaseRepository and stores the context,
 * with no extra queries defined.
 */
using System;
using eDoctor.Model;

namespace eDoctor.Repositories.MasterData
{
    public class MDPrescribingReasonWithCommercialNameRepository : BaseRepository<MDPrescribingReasonWithCommercialName>
    {
        private IDataContext _context;

        #region Constructors
        public MDPrescribingReasonWithCommercialNameRepository(IDataContext context)
            : base(context.MDPrescribingReasonsWithCommercialName)
        {
            if (context == null)
                throw new ArgumentNullException("context");
            _context = context;
        }
        #endregion
    }
}
