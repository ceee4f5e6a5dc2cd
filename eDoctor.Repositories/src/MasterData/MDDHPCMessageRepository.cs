/*
 * Looks up DHPC message master data. The constructor gives the context's MDDHPCMessages set to the
 * base repository and keeps the context for the lookup below.
 */
using System;
using System.Linq;
using eDoctor.Model;
using eDoctor.Repositories.MasterData;

namespace eDoctor.Repositories.MasterData
{
    public class MDDHPCMessageRepository : BaseRepository<MDDHPCMessage>
    {
        private IDataContext _context;

        public MDDHPCMessageRepository(IDataContext context)
            : base(context.MDDHPCMessages)
        {
            if (context == null)
            {
                throw new ArgumentNullException("context");
            }
            _context = context;
        }


        public MDDHPCMessage GetByDHPCMessage_ID(long diseaseID)
        {
            // The argument is compared with MessageID rather than ID, and the first match, or
            // null, is returned.
            return _context.MDDHPCMessages.Where(mdd => mdd.MessageID == diseaseID).FirstOrDefault();

        }

    }
}
