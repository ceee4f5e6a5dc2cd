/*
 * Queries medicine master data. It finds single medicines by ID or barcode, checks whether a
 * medicine's group holds an available generic, and lists the medicines that share a group. It also
 * offers full listings that eager-load active substances and, optionally, diseases, and it fetches
 * an execution unit by ID and a medicine's Content by barcode.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.Entity;
using eDoctor.Repositories.MasterData;
using eDoctor.Model;

namespace eDoctor.Repositories.MasterData
{
    public class MDMedicineRepository : BaseRepository<MDMedicine>
    {
        private IDataContext _context;

        public MDMedicineRepository(IDataContext context)
            : base(context.MDMedicines)
        {
            if (context == null)
            {
                throw new ArgumentNullException("context");
            }
            _context = context;
        }

        public MDMedicine GetByMedicineId(int id)
        {

            return _context.MDMedicines.Where(mdm => mdm.ID == id).FirstOrDefault();
        }


        public MDMedicine GetByBarcode(string barcode)
        {

            return _context.MDMedicines.Where(mdm => mdm.Barcode == barcode).FirstOrDefault();
        }

        public Boolean ContainsGenericsInSameMedicineGroup(MDMedicine medicine)
        {
            // Counts group members whose MedicineTypeAll is "G", or "O" with TypeOException set,
            // that are on PositiveList, SpecialImport or Ifet, in circulation and not withdrawn.
            // The passed medicine itself counts if it qualifies.
            return _context.MDMedicines.Where(mdm => mdm.MedicineGroupID == medicine.MedicineGroupID && (mdm.MedicineTypeAll == "G" || (mdm.MedicineTypeAll == "O" && mdm.TypeOException == true))).Where(genMed => (genMed.PositiveList || genMed.SpecialImport || genMed.Ifet) && genMed.InCirculation && !genMed.Withdrawn).Count() > 0;
        }

        public IList<MDMedicine> GetEquivalentMedicines(MDMedicine medicine)
        {
            // Returns every medicine with the same MedicineGroupID, including the given one when
            // it is stored.
            return _context.MDMedicines.Where(mdm => mdm.MedicineGroupID == medicine.MedicineGroupID).ToList();
        }

        public IList<MDMedicine> GetAllWithActiveSubstances()
        {
            return _context.MDMedicines.Include("MDMedicineActiveSubstances.ActiveSubstance").Select(mdm => mdm).ToList();
        }

        public IList<MDMedicine> GetAllWithActiveSubstancesAndDiseases()
        {
            // The dotted paths also load the nested ActiveSubstance, Disease and
            // ParticipationPercentage of each link row.
            return _context.MDMedicines.Include("MDMedicineActiveSubstances.ActiveSubstance").Include("MDMedicineDiseases.Disease").Include("MDMedicineDiseases.ParticipationPercentage").Select(mdm => mdm).ToList();
        }

        public MDExecutionUnit GetExecutionUnitId(long id)
        {

            // Reads MDExecutionUnits, not medicines, and returns null when no unit has that ID.
            return _context.MDExecutionUnits.Where(mdex => mdex.ID == id).FirstOrDefault();
        }

        public String GetContentByBarcode(String barcode)
        {
            MDMedicine medicine = _context.MDMedicines.Where(mdm => mdm.Barcode == barcode).FirstOrDefault();
            // Returns null both when no medicine has the barcode and when that medicine's Content
            // is null.
            return medicine != null ? medicine.Content : null;
        }

    }
}
