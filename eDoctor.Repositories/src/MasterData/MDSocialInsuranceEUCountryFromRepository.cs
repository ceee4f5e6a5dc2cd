/*
 * Repository for MDSocialInsuranceEUCountry rows, built on the context's
 * MDSocialInsuranceEUCountries set, with one lookup by ID.
 */
using System;
using System.Linq;
using eDoctor.Model;

namespace eDoctor.Repositories.MasterData
{
    public class MDSocialInsuranceEUCountryFromRepository : BaseRepository<MDSocialInsuranceEUCountry>
    {
        private IDataContext _context;

        #region Constructors
        public MDSocialInsuranceEUCountryFromRepository(IDataContext context)
            : base(context.MDSocialInsuranceEUCountries)
        {
            if (context == null)
                throw new ArgumentNullException("context");
            _context = context;
        }
        #endregion

        /// <summary>
        /// Returns the first row whose own ID equals the argument, or null when none matches.
        /// </summary>
        public MDSocialInsuranceEUCountry GetBySocialInsuranceEUID(int ID)
        {
            return _context.MDSocialInsuranceEUCountries.Where(md => md.ID == ID).FirstOrDefault();
        }
    }
}
