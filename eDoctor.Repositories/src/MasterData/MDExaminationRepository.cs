/*
 * Reads examination master data. The full listing eager-loads each examination's prices, group and
 * wide group, so callers can read them after the list is built. The two ID lookups return either
 * the whole examination or only its Description.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using eDoctor.Model;
using System.Data.Entity;

namespace eDoctor.Repositories.MasterData
{
    public class MDExaminationRepository : BaseRepository<MDExamination>
    {
        private IDataContext _context;

        public MDExaminationRepository(IDataContext context)
            : base(context.MDExaminations)
        {
            if (context == null)
            {
                throw new ArgumentNullException("context");
            }
            _context = context;
        }

        public IList<MDExamination> GetAllWithPrices()
        {
            // The Include paths are strings and must match the navigation property names on
            // MDExamination exactly.
            return _context.MDExaminations.Include("MDExaminationPrices").Include("ExaminationGroup").Include("ExaminationWideGroup").Select(mdm => mdm).ToList();

        }

        /// <summary>
        /// Vrne eno izmed masterdata za preiskavo
        /// </summary>
        /// <param name="ID">id izmed masterdata</param>
        /// <returns>MDExamination</returns>
        public MDExamination GetByExaminationId(int ID)
        {

            return _context.MDExaminations.Where(mdm => mdm.ID == ID).FirstOrDefault();
        }

        public String getExaminationTitleById(int ID)
        {

            // Projects only Description, so the result is null when no examination has that ID.
            return _context.MDExaminations.Where(mdm => mdm.ID == ID).Select(mdm => mdm.Description).FirstOrDefault();
        }
    }
}
