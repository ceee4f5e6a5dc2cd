using System;
using System.Collections.Generic;
using System.Linq;
using eDoctor.Model;
using Microsoft.Practices.EnterpriseLibrary.ExceptionHandling;

namespace eDoctor.Repositories
{
	/// <summary>
	/// Contains data-access methods for the Prescription entity.
	/// </summary>
	public class PrescriptionRepository
		: BaseRepository<Prescription>
	{
		#region Private Members
		
		/// <summary>
		/// Data context.
		/// </summary>
		private IDataContext _context;
		
		#endregion;
		
		#region Constructors
		
		/// <summary>
		/// Initializes a new instace of the PrescriptionRepository class 
		/// using the specified data context.
		/// </summary>
		/// <param name="context">Data context.</param>
		public PrescriptionRepository(IDataContext context)
			: base(context.Prescriptions)
		{
			if (context == null)
				throw new ArgumentNullException("context");
			
			this._context = context;
		}
		
		#endregion;

        #region Public Methods

        /// <summary>
		/// Gets a Prescription instance based on his prescription's number
		/// </summary>
		/// <param name="number">An prescription's number.</param>
		/// <returns>A Prescription instance or null if not found.</returns>
		public Prescription GetByPrescriptionNumber(string number)
		{
			var q = _context.Prescriptions.Where(pr => pr.PrescriptionNumber == number);
			
			// If more than one item was found then this is an error.
			if (q.Count() > 1)
				throw new Exception("The search for Prescription with number=" + number + " returned more than one results.");
			
			return q.FirstOrDefault<Prescription>();
		}

        /// <summary>
        /// Collects prescriptions in the inclusive publication-date range whose status title is in
        /// statusArray. A prescription is included if a medicine carries a treatment protocol, or
        /// if HasConsumableTreatmentProtocol reports one.
        /// </summary>
        public IList<Prescription> FetchPrescribed_WithTrtmntProtInfo(DateTime? fromDate, DateTime? toDate ,string[] statusArray)
        {
            var retList = new List<Prescription>();

            // The join yields one row per medicine, so Distinct keeps a prescription with several
            // protocol medicines only once.
            var q = _context.Prescriptions
                .Join(_context.PrescriptionMedicines, pre => pre.ID, prm => prm.PrescriptionId, (pre, prm) => new { pre, prm })
                    .Where(h => h.pre.PublicationDate >= fromDate && h.pre.PublicationDate <= toDate && statusArray.Contains(h.pre.Status.Title) && h.prm.TreatmentProtocol != null)
                        .Select(h => h.pre).Distinct();

            retList.AddRange(q.ToList());
            
            // The consumable check runs in memory after ToList, so it can use
            // HasConsumableTreatmentProtocol. Distinct removes repeats from this part, and a
            // prescription already matched above is not added again.
            var result1 = _context.Prescriptions.Join(_context.PrescriptionConsumables, pre => pre.ID, prcons => prcons.PrescriptionId, (pre, prcons) => new { pre, prcons }).
                Where(pre => pre.pre.PublicationDate >= fromDate && pre.pre.PublicationDate <= toDate && statusArray.Contains(pre.pre.Status.Title)).
                Select(h => h.pre).Distinct().ToList().Where(pre => pre.HasConsumableTreatmentProtocol()).ToList();

            retList.AddRange(result1.Where(p => !retList.Any(r => r.ID == p.ID)).ToList());

            return retList;
        }

        /// <summary>
        /// The stored parts of a 3-month prescription: the patient's prescriptions published on
        /// the same day, with the same number of medicines, whose numbers share the yyMMdd date
        /// prefix of the given number.
        /// </summary>
        public IList<Prescription> FetchAllPartsOfa3Month(DateTime publicationDate, string number, int medsNum, string amka)
        {
            DateTime dayStart = publicationDate.Date;
            DateTime dayEnd = dayStart.AddDays(1);
            string datePrefix = number.Length > 6 ? number.Substring(0, 6) : number;
            return _context.Prescriptions
                .Where(p => p.PublicationDate >= dayStart && p.PublicationDate < dayEnd
                    && p.PrescriptionNumber.StartsWith(datePrefix)
                    && p.Visit.Patient.PersonalDetail.AMKA == amka
                    && p.PrescriptionMedicines.Count() == medsNum)
                .Include("PrescriptionMedicines")
                .ToList();
        }

        /// <summary>
        /// Returns prescriptions in the inclusive publication-date range whose status title
        /// contains the given text. Prescriptions without medicines never appear.
        /// </summary>
        public IList<Prescription> FetchPrescriptionsForMobileExport(DateTime dtFrom, DateTime dtTo)
        {
            var retList = new List<Prescription>();

            // One row per prescribed medicine, so Distinct keeps each prescription only once
            // whatever the number of its medicines.
            var resultq = _context.Prescriptions.Join(_context.PrescriptionMedicines, pre => pre.ID, prm => prm.PrescriptionId, (pre, prm) => new { pre, prm }).
                Where(h => h.pre.PublicationDate >= dtFrom && h.pre.PublicationDate <= dtTo).
                Select(h => h.pre).Distinct().ToList();

            foreach (Prescription pre in resultq)
            {
                // The text match is case- and culture-sensitive. Status must be loaded, or reading
                // Title fails.
                if (pre.Status.Title.Contains("ΕΚΤΕΛΕΣΜΕΝΗ"))
                {
                    retList.Add(pre);
                }
            }

            return retList;
        }

        #endregion
    }
}
