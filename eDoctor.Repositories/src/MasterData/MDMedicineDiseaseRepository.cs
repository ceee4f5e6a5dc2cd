/*
 * Reads the rows that link medicines and diseases. The base repository gets the MDMedicineDiseases
 * set, and the kept context serves a full listing and a lookup by ID.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using eDoctor.Model;
using eDoctor.Repositories.MasterData;

namespace eDoctor.Repositories.MasterData
{
    public class MDMedicineDiseaseRepository : BaseRepository<MDMedicineDisease>
    {
        private IDataContext _context;

        public MDMedicineDiseaseRepository(IDataContext context)
            : base(context.MDMedicineDiseases)
        {
            if (context == null)
            {
                throw new ArgumentNullException("context");
            }
            _context = context;
        }

        public IList<MDMedicineDisease> GetAll()
        {
            // The identity Select changes nothing, and ToList loads every row at once.
            return _context.MDMedicineDiseases.Select(mdmd => mdmd).ToList();

        }

        public MDMedicineDisease GetByMedicineDiseaseID(int MedicineDiseaseID)
        {

            // Returns the first row with that ID, or null when none matches.
            return _context.MDMedicineDiseases.Where(mdmd => mdmd.ID == MedicineDiseaseID).FirstOrDefault();
        }


    }
}
