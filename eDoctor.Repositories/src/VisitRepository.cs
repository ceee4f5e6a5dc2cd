/*
 * Queries visits through the data context for submission, monthly counts, recent activity, date
 * ranges, a patient's current month and mobile export. The month-based methods anchor on the first
 * day of the current month and step back whole months. The range methods widen their bounds toward
 * whole days. A private comparer keyed on PatientId lets GetLatestVisits keep one visit per
 * patient.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using eDoctor.Model;
using System.Data.Objects;

namespace eDoctor.Repositories
{
    public class VisitRepository : BaseRepository<Visit> 
    {
        IDataContext _context;
        public VisitRepository(IDataContext context) : base(context.Visits)
        {
            if (context == null)
                throw new ArgumentNullException("context");
            this._context = context;
        }

        public IList<Visit> GetVisitsForSubmition()
        {
            // Starts at the first day of the current month and steps back three months. Run on any
            // day of month 6, it covers visits from the first day of month 3 onward, with no upper
            // bound.
            var fromDate = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1);
            fromDate = fromDate.AddMonths(-3);
            // The Include paths load each visit's patient with personal details, its prescriptions
            // and its referrals in the same query.
            return     _context.Visits
                           .Where(v => v.VisitDate >= fromDate)
                           .Include("Patient.PersonalDetail")
                           .Include("Prescriptions")
                           .Include("Referrals")
                           .ToList<Visit>();
        }

        private class ExtPrescribedICD10
        {
            public Diagnosis PrescribedDiagnosis { get; set; }
            public DateTime VisitDate { get; set; }
        }

        public int GetRegisteredToEDapyVisitCount(DateTime date)
        {
            int month = date.Month;
            int year = date.Year;
            // Counts visits flagged IsRegisteredEDAPY in the calendar month and year of date; its
            // day and time are ignored.
            return _context.Visits.Where(v => v.IsRegisteredEDAPY && v.VisitDate.Month == month && v.VisitDate.Year == year).Count();        
        }

        public IList<Visit> GetVisitsByMonth(DateTime date)
        {
            int month = date.Month;
            int year = date.Year;
            // Month and year are matched separately, so the whole calendar month of date is
            // returned whatever its day.
            return _context.Visits
                           .Where(v => v.VisitDate.Month == month && v.VisitDate.Year == year)
                           .ToList();
        }

        public IList<Visit> GetRegisteredToEDapyVisits(int monthsBack)
        {
            // A monthsBack of 0 starts at the first of the current month, 1 adds the previous
            // month, and so on. Later visits are not excluded.
            var fromDate = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1);
            fromDate = fromDate.AddMonths(-monthsBack);
            return _context.Visits.Where(v => v.IsRegisteredEDAPY && v.VisitDate >= fromDate).ToList();
        }

        public IList<Visit> GetLatestVisits(int count)
        {
            // Take runs in the query; Distinct then runs in memory and keeps each patient's first,
            // most recent visit. Fewer than count can come back: with count 5 and two of those
            // visits by one patient, four are returned.
            return _context.Visits.Select(v => v).OrderByDescending(v => v.VisitDate)
                           .Take(count).ToList().Distinct(new VisitPatEqualityComparer()).ToList();
        }


        public IList<Visit> FetchByIds(List<long> idsArray)
        {
            // Contains over the list becomes a set filter in the query; ids with no visit are
            // simply absent from the result.
            return _context.Visits.Where(v => idsArray.Contains(v.ID)).ToList();
        }

        public Visit GetByVisitNumber(string number)
        {
            var q = _context.Visits.Where(v => v.VisitNumber == number);
            // Count runs as its own query before FirstOrDefault. Zero matches give null, and more
            // than one throws.
            if (q.Count() > 1) throw new Exception("The search for visit with number=" + number + " returned more than one results.");
            return q.FirstOrDefault();
        }

        /// <summary>
        /// Equality and hash use only PatientId, so any two visits of one patient count as
        /// duplicates.
        /// </summary>
        private class VisitPatEqualityComparer : IEqualityComparer<Visit>
        {
            public bool Equals(Visit x, Visit y)
            {
                return x.PatientId == y.PatientId;
            }

            public int GetHashCode(Visit obj)
            {
                return (int)obj.PatientId;
            }
        }

        public IList<Visit> FetchByDateRange(DateTime? fromDateTime, DateTime? toDateTime)
        {
            // Uses the same widening as in the referral lookup: from is cut to midnight and to
            // gets a day less one tick added. Both must have values.
            var fromDate = new DateTime?(new DateTime(fromDateTime.Value.Year, fromDateTime.Value.Month, fromDateTime.Value.Day, 0, 0, 0)); //να είναι την ίδια ημέρα
            var toDate = new DateTime?(toDateTime.Value.AddDays(1).AddTicks(-1));
            // Besides the range, a visit needs a non-blank VisitNumber, PrescriptionsNum and
            // ReferralsNum other than "-1", and a status title other than the listed one.
            // Prescriptions and referrals load with it.
            return _context.Visits
                            .Where(visit => (visit.VisitDate >= fromDate) &&
                                            (visit.VisitDate <= toDate) &&
                                            (visit.VisitNumber.Trim() != "") &&
                                            (visit.PrescriptionsNum != "-1") &&
                                            (visit.ReferralsNum != "-1")  &&
                                            (visit.Status.Title != "Σε Εκκρεμότητα"))
                            .Include("Prescriptions")
                            .Include("Referrals")
                            .ToList();
        }

        public IList<Visit> GetPatientVisitsInCurrentMonth(string strAMKA)
        {
            try
            {
                // The window runs from midnight on the first of this month to 23:59:59 today; a
                // visit within today's final second falls outside it.
                DateTime startOfMonth = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1);
                DateTime currentDate = new DateTime(DateTime.Today.Year, DateTime.Today.Month, DateTime.Today.Day, 23, 59, 59);

                // Joins visits to patients to filter on the patient's AMKA, keeping only visits
                // whose status title equals the listed one.
                var waitingListItems = _context.Visits.Join(_context.Patients,
                                         v => v.PatientId,
                                         p => p.ID,
                                         (v, p) => new { v, p })
                                   .Where(h__TransparentIdentifier0 => h__TransparentIdentifier0.p.PersonalDetail.AMKA == strAMKA 
                                       && h__TransparentIdentifier0.v.VisitDate >= startOfMonth 
                                       && h__TransparentIdentifier0.v.VisitDate <= currentDate
                                       && h__TransparentIdentifier0.v.Status.Title == "Ολοκληρωμένη")
                                   .Select(h__TransparentIdentifier0 => h__TransparentIdentifier0.v)
                                   .ToList();

                return waitingListItems;
            }
            catch (Exception)
            {
                
            }
            
            // Any exception from the query ends here, so callers get null instead of a list and
            // must check for it.
            return null;
        }

        public IList<Visit> FetchVisitsForMobileExport(DateTime dtFrom, DateTime dtTo)
        {
            var result = new List<Visit>();

            // The date filter runs in the query with the bounds used as given, without day
            // widening. The status check then runs in memory on each loaded visit's Status.
            foreach (var vis in _context.Visits.Where(vis => vis.VisitDate >= dtFrom && vis.VisitDate <= dtTo).ToList())
            {
                if (vis.Status.Title == "Ολοκληρωμένη")
                    result.Add(vis);
            }
            return result;
        }

    }
}
