/*
 * Reads examination prices. The base repository gets the MDExaminationPrices set, and the kept
 * context serves a full listing and a lookup of one price by examination ID and social-insurance
 * ID.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using eDoctor.Model;

namespace eDoctor.Repositories.MasterData
{
    public class MDExaminationPriceRepository : BaseRepository<MDExaminationPrice>
    {
        private IDataContext _context;

        public MDExaminationPriceRepository(IDataContext context)
            : base(context.MDExaminationPrices)
        {
            if (context == null)
            {
                throw new ArgumentNullException("context");
            }
            _context = context;
        }

        public IList<MDExaminationPrice> GetAll()
        {
            return _context.MDExaminationPrices.Select(mdm => mdm).ToList();

        }


        public MDExaminationPrice GetByExaminationIdAndSocialIncID(int examID, int? socID)
        {

            // Both IDs must match. If several rows match, no ordering decides which one is
            // returned first; null is returned when none match.
            return _context.MDExaminationPrices.Where(mdexpr => mdexpr.ExaminationID == examID && mdexpr.MDSocialInsuranceID == socID).FirstOrDefault();
        }

    }
}
