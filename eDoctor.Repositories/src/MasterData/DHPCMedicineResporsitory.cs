/*
 * Looks up DHPCMedicine rows through the injected data context, on top of BaseRepository, which
 * receives the context's DHPCMedicines set.
 */
using System;
using System.Linq;
using eDoctor.Model;

namespace eDoctor.Repositories.MasterData
{
    public class DHPCMedicineResporsitory: BaseRepository<DHPCMedicine>
    {
        IDataContext _context;

        public DHPCMedicineResporsitory(IDataContext context) : base(context.DHPCMedicines)
        {
            if (context == null)
                throw new ArgumentNullException("context");
            this._context = context;
        }

        public DHPCMedicine GetByDiseaseID(long diseaseID) 
        {
            // Matches the argument against the row's own ID; FirstOrDefault gives null when no row
            // has it.
            return _context.DHPCMedicines.Where(mdd => mdd.ID == diseaseID).FirstOrDefault();
        }
    }
}
