/*
 * Queries referred examinations through the data context in three ways: the latest ones for a
 * patient identified by AMKA, a search on examination title text, and the most often referred
 * examinations. FetchLatestByAMKA pairs each row with its visit date in a private wrapper and
 * collapses repeats with a comparer keyed on ExaminationId. Its sorting and de-duplication run in
 * memory after the database query has been materialised.
 */
using eDoctor.Model;
using System;
using System.Collections.Generic;
using System.Linq;

namespace eDoctor.Repositories
{
    public class ReferralExaminationRepository : BaseRepository<ReferralExamination>
    {
        IDataContext _context;
        public ReferralExaminationRepository(IDataContext context) : base(context.ReferralExaminations)
        {
            if (context == null)
                throw new ArgumentNullException("context");
            this._context = context;
        }

        /// <summary>
        /// Carries the visit date next to the examination so rows can still be sorted by it once
        /// they are in memory.
        /// </summary>
        private class ExtReferralExamination
        {
            public ReferralExamination ReferralExamination { get; set; }
            public DateTime VisitDate { get; set; }
        }

        /// <summary>
        /// Two wrapped rows are equal when they point to the same examination, whatever their
        /// referral or visit. The hash is ExaminationId narrowed to int; collisions only slow
        /// lookups, since Equals decides.
        /// </summary>
        private class RFEEqualityComparer : IEqualityComparer<ExtReferralExamination>
        {
            public bool Equals(ExtReferralExamination x, ExtReferralExamination y)
            {
                return x.ReferralExamination.ExaminationId == y.ReferralExamination.ExaminationId;
            }

            public int GetHashCode(ExtReferralExamination obj)
            {
                return (int)obj.ReferralExamination.ExaminationId;
            }
        }

        /// <summary>
        /// The patient's latest referred examinations, one row per examination (the one of the
        /// latest visit), newest first, at most count of them.
        /// </summary>
        public IList<ReferralExamination> FetchLatestByAMKA(string amka, int count)
        {
            // The first ToList runs the filtered query, so ordering and Distinct work in memory
            // over all of the patient's rows. Distinct keeps the first row of each examination in
            // the sorted sequence, which is the one from the latest visit: examination 7 on an
            // older and a newer visit keeps the newer row. Take applies after de-duplication, so
            // count limits distinct examinations.
            return _context.ReferralExaminations
                .Where(re => re.Referral.Visit.Patient.PersonalDetail.AMKA == amka)
                .Select(re => new ExtReferralExamination { ReferralExamination = re, VisitDate = re.Referral.Visit.VisitDate })
                .ToList()
                .OrderByDescending(ext => ext.VisitDate)
                .Distinct(new RFEEqualityComparer())
                .Take(count)
                .Select(ext => ext.ReferralExamination)
                .ToList();
        }

        /// <summary>
        /// Referred examinations whose examination title contains the text.
        /// </summary>
        public IList<ReferralExamination> SearchExaminations(string text)
        {
            // Include loads each row's Examination in the same query, so callers can read its
            // title without another round trip.
            return _context.ReferralExaminations
                .Where(re => re.Examination.Title.Contains(text))
                .Include("Examination")
                .ToList();
        }

        public IList<ReferralExamination> FetchTopExaminations(int topCount)
        {
            // Joins each referred examination to its referral and keeps those whose referral has
            // an examination category and a visit after a fixed cutoff. It then groups by
            // ExaminationId and orders the groups by size, largest first, keeping topCount groups.
            var x = _context.ReferralExaminations
                                       .Join(_context.Referrals,
                                                       refex => refex.ReferralId,
                                                       refer => refer.ID,
                                                      (refex, refer) => new { refex, refer })
                                     .Where(prm => prm.refer.ExaminationsCategoryId != null && prm.refer.Visit.VisitDate > new DateTime(2017, 5, 17))
                                     .GroupBy(h__TransparentIdentifier0 => h__TransparentIdentifier0.refex.ExaminationId, h__TransparentIdentifier0 => h__TransparentIdentifier0.refex)
                                     .OrderByDescending(grp => grp.Count())
                                     .Take(topCount);

            IList<ReferralExamination> result = new List<ReferralExamination>();

            // Enumerating x runs the query. A group is never empty, so FirstOrDefault returns one
            // sample row standing for that examination, in descending count order.
            foreach (var item in x)
            {
                result.Add(item.FirstOrDefault());
            }

            // The caller receives a new List of at most topCount rows.
            return result.ToList();
        }
    }
}
