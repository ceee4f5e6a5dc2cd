/*
 * Reads prescribed-medicine lines for the PrescriptionMedicine repository. Two methods join
 * prescriptions to their medicine lines and keep the lines whose prescription falls in a
 * publication-date or execution-date range. A third loads lines by ID together with their related
 * entities. Nested classes pair a line with a visit date, compare such pairs by medicine, and
 * describe a medicine history entry as text.
 */
using eDoctor.Model;
using System;
using System.Collections.Generic;
using System.Linq;

namespace eDoctor.Repositories
{
    public class PrescriptionMedicineRepository : BaseRepository<PrescriptionMedicine>
    {
        #region Private Members

        /// <summary>
        /// Data context.
        /// </summary>
        private IDataContext _context;

        #endregion;

        #region Constructors

        /// <summary>
        /// Initializes a new instace of the PrescriptionMedicineRepository class 
        /// using the specified data context.
        /// </summary>
        /// <param name="context">Data context.</param>
        public PrescriptionMedicineRepository(IDataContext context)
            : base(context.PrescriptionMedicines)
        {
            if (context == null)
                throw new ArgumentNullException("context");

            this._context = context;
        }

        #endregion;

        #region Public Methods

        public IList<PrescriptionMedicine> FetchPrescribed(DateTime? fromDate, DateTime? toDate)
        {
            // The join gives one row per medicine line, and only the lines are returned. Both
            // bounds are inclusive, so a toDate at midnight leaves out later times that day. A
            // null bound compares as false, so it matches no row.
            var result = _context.Prescriptions.Join(_context.PrescriptionMedicines, pre => pre.ID, preMed => preMed.PrescriptionId, (pre, preMed) => new { pre, preMed }).
              Where(h => h.pre.PublicationDate >= fromDate && h.pre.PublicationDate <= toDate).
              Select(h => h.preMed).ToList();

            return result;
        }

        public IList<PrescriptionMedicine> FetchPrescribedByExecutionDate(DateTime? fromDate, DateTime? toDate)
        {
            // Works like FetchPrescribed but filters on the prescription's ExecutionDate instead
            // of its PublicationDate.
            var result = _context.Prescriptions.Join(_context.PrescriptionMedicines, pre => pre.ID, preMed => preMed.PrescriptionId, (pre, preMed) => new { pre, preMed}).
                Where(h => h.pre.ExecutionDate >= fromDate && h.pre.ExecutionDate <= toDate).
                Select(h=>h.preMed).ToList();

            return result;
        }

        /// <summary>
        /// Pairs a medicine line with a visit date; PRMEqualityComparer compares these pairs.
        /// </summary>
        private class ExtPrescribedMedicine
        { 
            public PrescriptionMedicine PrescribedMedicine { get; set; }
            public DateTime VisitDate { get; set; }
        }

        public class MedHistoryItem
        {
            public MDMedicine mdMedicine { get; set; }
            public PrescriptionMedicine medInPresc { get; set; }
            public DateTime dtExecuted { get; set; }
            public override string ToString()
            {
                // Formats the date as day-month-year, followed by the barcode and the medicine's
                // descriptive fields separated by spaces.
                return (dtExecuted.ToString("dd-MM-yyyy") + ": " + 
                    mdMedicine.Barcode + " --> " +
                    mdMedicine.CommercialName + " " +
                    mdMedicine.FormCode + " " +
                    mdMedicine.Content + " " +
                    mdMedicine.PackageForm);
            }
        }

        public IList<PrescriptionMedicine> FetchByIds(List<long> idsArray)
        { 
            // Contains becomes an ID membership test, so an empty list returns an empty result.
            var q = _context.PrescriptionMedicines.Where(prem
                => idsArray.Contains(prem.ID));
            // The Include paths are property names given as strings, so a renamed navigation
            // property fails only when the query runs.
            q = q.Include("Frequency");
            q = q.Include("Participation");
            q = q.Include("Quantity");
            q = q.Include("Days");
            q = q.Include("Dose");
            q = q.Include("DoseQuantity");
            q = q.Include("Medicine");

            return q.ToList<PrescriptionMedicine>();
        }

        #endregion

        #region Private Classes

        private class PRMEqualityComparer : IEqualityComparer<ExtPrescribedMedicine>
        {
            public bool Equals(ExtPrescribedMedicine x, ExtPrescribedMedicine y)
            { 
                // Two pairs are equal when they share a MedicineId, whatever their visit dates.
                return x.PrescribedMedicine.MedicineId == y.PrescribedMedicine.MedicineId;
            }

            public int GetHashCode(ExtPrescribedMedicine obj)
            {
                // Equal MedicineIds give equal hashes, as Equals requires. An ID beyond int range
                // is truncated, which can cause more hash collisions but still gives correct
                // results.
                return (int)obj.PrescribedMedicine.MedicineId;
            }
        }

        #endregion
    }
}
