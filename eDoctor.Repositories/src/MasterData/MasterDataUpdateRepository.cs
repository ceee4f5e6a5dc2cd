/*
 * Reads the MasterDataUpdates rows, either all of them or the single row recorded for a named
 * master-data table.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using eDoctor.Model;
using eDoctor.Repositories.MasterData;

namespace eDoctor.Repositories.MasterData
{
    public class MasterDataUpdateRepository : BaseRepository<MasterDataUpdate>
    {
        private IDataContext _context;

        public MasterDataUpdateRepository(IDataContext context)
            : base(context.MasterDataUpdates)
        {
            if (context == null)
            {
                throw new ArgumentNullException("context");
            }
            _context = context;
        }


        public IList<MasterDataUpdate> GetAllMasterDataUpdates()
        {
            // Loads every update row at once.
            return _context.MasterDataUpdates.Select(mdu => mdu).ToList();
        }

        public MasterDataUpdate GetMasterDataUpdate(string strTableName)
        {
            // Matches MasterDataTable exactly through Equals and returns the first row for that
            // name, or null when the table has none.
            return _context.MasterDataUpdates.Where(mdu => mdu.MasterDataTable.Equals(strTableName)).FirstOrDefault();
        }

    }


}
