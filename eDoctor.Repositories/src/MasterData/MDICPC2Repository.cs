/*
 * Reads ICPC2 master data by ID, returning either the whole row or only its Code.
 */
using System;
using System.Linq;
using eDoctor.Model;

namespace eDoctor.Repositories.MasterData
{
    public class MDICPC2Repository : BaseRepository<MDICPC2>
    {
        private IDataContext _context;

        public MDICPC2Repository(IDataContext context)
            : base(context.MDICPC2s)
        {
            if (context == null)
            {
                throw new ArgumentNullException("context");
            }
            _context = context;
        }
        public MDICPC2 GetByICPC2Id(int ID)
        {

            return _context.MDICPC2s.Where(mdm => mdm.ID == ID).FirstOrDefault();
        }

        public String GetCodeByICPC2Id(int ID)
        {

            // Projects just Code, so the result is null when no row has that ID.
            return _context.MDICPC2s.Where(mdm => mdm.ID == ID).Select(mdm => mdm.Code).FirstOrDefault();
        }
    }
}
