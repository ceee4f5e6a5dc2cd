/*
 * Reads active-substance master data. The constructor hands the context's MDActiveSubstances set
 * to the base repository and keeps the context so the lookup methods can query that set directly.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using eDoctor.Model;
using eDoctor.Repositories.MasterData;

namespace eDoctor.Repositories.MasterData
{
    public class MDActiveSubstanceRepository : BaseRepository<MDActiveSubstance>
    {
        private IDataContext _context;

        public MDActiveSubstanceRepository(IDataContext context)
            : base(context.MDActiveSubstances)
        {
            if (context == null)
            {
                throw new ArgumentNullException("context");
            }
            _context = context;
        }


        public MDActiveSubstance GetByActiveSubstanceID(long ID)
        {
            // Returns the first substance with that ID, or null when none matches.
            return _context.MDActiveSubstances.Where(mdd => mdd.ID == ID).FirstOrDefault();

        }


        public IList<MDActiveSubstance> GetAllAlphabetically()
        {
            // ToList runs the query at once, so callers get every row already sorted by
            // Description.
            return _context.MDActiveSubstances.OrderBy(mdas => mdas.Description).ToList();

        }


    }
}
