/*
 * Reads medicine-shortage master data. The base repository gets the MDMedicinesInShortage set, and
 * the kept context serves a lookup by ID.
 */
using System;
using System.Linq;
using eDoctor.Model;

namespace eDoctor.Repositories.MasterData
{
    public class MDMedicineInShortageRepository : BaseRepository<MDMedicineInShortage>
    {
        private IDataContext _context;

        public MDMedicineInShortageRepository(IDataContext context)
            : base(context.MDMedicinesInShortage)
        {
            if (context == null)
            {
                throw new ArgumentNullException("context");
            }
            _context = context;
        }
        public MDMedicineInShortage GetMDMedicineInShortageBy_ID(long shortageID)
        {
            // Returns the first shortage row with that ID, or null when none matches.
            return _context.MDMedicinesInShortage.Where(mdd => mdd.ID == shortageID).FirstOrDefault();

        }

    }
}
