/*
 * Reads SPC filter master data for medicines. One method loads every filter row, and the other
 * finds a single filter by a nullable ID.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using eDoctor.Model;

namespace eDoctor.Repositories.MasterData
{
    public class MDMedicineSPCFilterRepository : BaseRepository<MDMedicineSPCFilter>
    {
        private IDataContext _context;

        public MDMedicineSPCFilterRepository(IDataContext context)
            : base(context.MDMedicineSPCFilters)
        {
            if (context == null)
            {
                throw new ArgumentNullException("context");
            }
            _context = context;
        }

        public IList<MDMedicineSPCFilter> GetAll()
        {
            // The identity Select changes nothing, and ToList loads every row.
            return _context.MDMedicineSPCFilters.Select(mdmd => mdmd).ToList();

        }


        public MDMedicineSPCFilter GetSPCFilterRequestedByID(int? ID)
        {
            var q = _context.MDMedicineSPCFilters.Where(mdmd => mdmd.ID == ID);
            // Count runs the query once and FirstOrDefault runs it again. More than one match only
            // prints a console warning, and the first row is still returned.
            if (q.Count() > 1) { Console.WriteLine("More than one spc filters found!" );}
            return q.FirstOrDefault();
        }


    }
}
