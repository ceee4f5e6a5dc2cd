/*
 * Reads referrals from the data context: by referral number, by the date of their visit, with
 * examinations loaded, and for a mobile export. The export filters by a date encoded in the
 * referral number and by status title. The visit-date query widens its bounds toward whole days,
 * while the export walks every referral from the base class's All in memory.
 */
using eDoctor.Model;
using System;
using System.Collections.Generic;
using System.Data.Objects;
using System.Globalization;
using System.Linq;
namespace eDoctor.Repositories
{
    public class ReferralRepository : BaseRepository<Referral> 
    {
        IDataContext _context;
        public ReferralRepository(IDataContext context) : base(context.Referrals)
        {
            if (context == null)
                throw new ArgumentNullException("context");
            this._context = context;
        }

        public Referral GetByReferralNumber(string number)
        {
            // Returns null when no referral has this number; if several match, the first one the
            // query yields is returned.
            return _context.Referrals.Where(r => r.ReferralNumber == number).FirstOrDefault();        
        }

        public IList<Referral> FetchReferralsByVisitDate(DateTime? fromDateTime, DateTime? toDateTime)
        {
            // The start is cut to midnight of its day. The end gets one day minus one tick added:
            // a to value at midnight becomes 23:59:59.9999999 of that day, and one at 14:00
            // reaches 13:59:59.9999999 of the next day. Both arguments must have a value, or Value
            // throws InvalidOperationException.
            var fromDate = new DateTime?(new DateTime(fromDateTime.Value.Year, fromDateTime.Value.Month, fromDateTime.Value.Day, 0, 0, 0)); //να είναι την ίδια ημέρα
            var toDate = new DateTime?(toDateTime.Value.AddDays(1).AddTicks(-1));

            // Joins visits to their referrals on VisitId, keeps referrals whose visit falls in the
            // widened range and loads each one's Status.
            return _context.Visits.Join(_context.Referrals,
                                                    v => v.ID,
                                                    rfr => rfr.VisitId,
                                                    (v, rfr) => new { v, rfr })
                                        .Where(h__TransparentIdentifier0 => (h__TransparentIdentifier0.v.VisitDate >= fromDate) && (h__TransparentIdentifier0.v.VisitDate <= toDate))
                                        .Select(h__TransparentIdentifier0 => h__TransparentIdentifier0.rfr)
                                        .Include("Status")
                                        .Distinct()
                                    .ToList();
        }

        public IList<Referral> FetchAllRefWithExams() //all referral with examinations
        {
            // Include loads every referral's ReferralExaminations collection in the same query.
            return _context.Referrals.Select(rfr => rfr).Include("ReferralExaminations").ToList();
        }

        public IList<Referral> FetchReferralsForMobileExport(DateTime dtFrom, DateTime dtTo)
        {
            var result = new List<Referral>();

            // Every referral from All() is checked here in memory.
            foreach (var rfr in All())
            {
                DateTime refDate;
                // The first six characters of the referral number are read as yyMMdd with "20"
                // prefixed, giving yyyyMMdd. Numbers that do not parse are skipped. The parsed
                // date is at midnight, so a dtFrom later than midnight excludes that day.
                if (   DateTime.TryParseExact("20" + rfr.ReferralNumber.Substring(0, 6), "yyyyMMdd", CultureInfo.InvariantCulture, DateTimeStyles.None, out refDate)
                    && refDate >= dtFrom && refDate <= dtTo)
                {
                    // Only referrals whose status title equals one of the three listed titles are
                    // exported.
                    if (rfr.Status.Title == "ΣΥΝΤΑΓΟΓΡΑΦΗΜΕΝΟ" || rfr.Status.Title == "ΕΚΤΕΛΕΣΜΕΝΟ" || rfr.Status.Title == "ΜΕΡΙΚΩΣ ΕΚΤΕΛΕΣΜΕΝΟ")
                        result.Add(rfr);
                }

            }
            return result;
        }
    }
}
