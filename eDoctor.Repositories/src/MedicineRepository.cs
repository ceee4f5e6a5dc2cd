/*
 * Queries medicines by name prefix or barcode and ranks medicines by how often prescription lines
 * reference them. Both ranking methods group PrescriptionMedicine rows by MedicineId and keep the
 * most frequent groups. From each group they pick one representative row, preferring one that has
 * a TreatmentProtocol. The newer ranking counts only lines from the 1000 most recent
 * prescriptions.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.EntityClient;
using System.Data.Objects;
using System.Linq;
using eDoctor.Model;

namespace eDoctor.Repositories
{
    public class MedicineRepository : BaseRepository<Medicine>
    {
        IDataContext _context;

        public MedicineRepository(IDataContext context)
            : base(context.Medicines)
        {
            if (context == null)
            {
                throw new ArgumentNullException("context");
            }

            _context = context;
        }

        public IList<Medicine> GetByName(string name)
        {
            // Prefix match on CommercialName, so "Asp" matches "Aspirin".
            return _context.Medicines.Where(m => m.CommercialName.StartsWith(name)).ToList();
        }

        public Medicine GetByBarcode(string barcode)
        {
            // Exact barcode match; returns null when none is found.
            return _context.Medicines.Where(m => m.Barcode == barcode).FirstOrDefault();
        }

        public IList<PrescriptionMedicine> FetchTopPrescribedOBSOLETE(int topCount)
        {
            var grpQry = _context.PrescriptionMedicines.GroupBy(prm => prm.MedicineId)
                                                        .OrderByDescending(grp => grp.Count());

            IList<PrescriptionMedicine> result = new List<PrescriptionMedicine>();

            // Ties in group size have no defined order, so which groups make the cut among equal
            // counts can vary.
            foreach (var grp in grpQry.Take(topCount))
            {
                PrescriptionMedicine prm = grp.Where(p => p.TreatmentProtocol != null).FirstOrDefault();
                // Falls back to any row when no line in the group has a TreatmentProtocol.
                if (prm == null) prm = grp.FirstOrDefault();
                result.Add(prm);
            }

            // Drops rows whose medicine name is an empty string, so fewer than topCount rows may
            // come back. For example, with topCount 10 and two unnamed medicines in the top
            // groups, 8 rows are returned.
            return result.Where(q => q.Medicine.CommercialName != "").ToList();
        }

        public IList<PrescriptionMedicine> FetchTopPrescribed(int topCount)
        {
            // Newest 1000 prescriptions by ExecutionDate; the join below restricts counting to
            // lines from these.
            IQueryable<Prescription> lastPresSet = _context.Prescriptions.OrderByDescending(presc => presc.ExecutionDate).Take(1000);

            var grpQry = from prm in _context.PrescriptionMedicines
                         join pres in lastPresSet on prm.PrescriptionId equals pres.ID  
                         group prm by prm.MedicineId into grp
                         orderby grp.Count() descending
                         select grp;

            IList<PrescriptionMedicine> result = new List<PrescriptionMedicine>();

            // Each group yields one representative line, preferring one that has a
            // TreatmentProtocol.
            foreach (var grp in grpQry.Take(topCount))
            {
                PrescriptionMedicine prm = grp.Where(p => p.TreatmentProtocol != null).FirstOrDefault();
                if (prm == null) prm = grp.FirstOrDefault();
                result.Add(prm);
            }

            // As in the older version, unnamed medicines are removed after ranking, which can
            // shrink the result below topCount.
            return result.Where(q => q.Medicine.CommercialName != "").ToList();
        }
    }
}
