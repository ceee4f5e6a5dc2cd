/*
 * Reads SPC filter master data for examinations. One method loads every filter row, and the other
 * finds a single filter by a nullable ID.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using eDoctor.Model;

namespace eDoctor.Repositories.MasterData
{
    public class MDExaminationSPCFilterRepository : BaseRepository<MDExaminationSPCFilter>
    {
        private IDataContext _context;

        public MDExaminationSPCFilterRepository(IDataContext context)
            : base(context.MDExaminationSPCFilters)
        {
            if (context == null)
            {
                throw new ArgumentNullException("context");
            }
            _context = context;
        }

        public IList<MDExaminationSPCFilter> GetAll()
        {
            return _context.MDExaminationSPCFilters.Select(mdmd => mdmd).ToList();

        }


        public MDExaminationSPCFilter GetSPCFilterRequestedByID(int? ID)
        {
            // Returns the first row whose ID equals the argument, or null if there is none.
            return _context.MDExaminationSPCFilters.Where(mdexam => mdexam.ID == ID).FirstOrDefault();
        }


    }
}
