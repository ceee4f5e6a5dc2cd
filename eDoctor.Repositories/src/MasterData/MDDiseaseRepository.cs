/*
 * Provides disease master data. The base repository gets the context's MDDiseases set, and the
 * kept context serves a lookup by ID.
 */
using System;
using System.Linq;
using eDoctor.Model;
using eDoctor.Repositories.MasterData;

namespace eDoctor.Repositories.MasterData
{
    public class MDDiseaseRepository : BaseRepository<MDDisease>
    {
        private IDataContext _context;

        public MDDiseaseRepository(IDataContext context)
            : base(context.MDDiseases)
        {
            if (context == null)
            {
                throw new ArgumentNullException("context");
            }
            _context = context;
        }


        public MDDisease GetByDiseaseID(long diseaseID)
        {
            // Returns the first disease with that ID, or null if none exists.
            return _context.MDDiseases.Where(mdd => mdd.ID == diseaseID).FirstOrDefault();

        }


    }
}
