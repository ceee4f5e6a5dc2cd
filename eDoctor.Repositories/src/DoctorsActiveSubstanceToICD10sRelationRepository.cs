using System;
using System.Linq;
using eDoctor.Model;

namespace eDoctor.Repositories
{
    /// <summary>
    /// Repository class for the ActiveSubstanceToICD10 entity.
    /// </summary>
    /// <date>29-Aug-2011</date>
    public class DoctorsActiveSubstanceToICD10sRelationRepository : BaseRepository<DoctorsActiveSubstanceToICD10sRelation>
    {
         /// <summary>
        /// The database context which is wrapped by this repository and allows us to access our entities
        /// </summary>
        private IDataContext _context = null;
        
        /// <summary>
        /// Initializes a new instance of the DoctorsActiveSubstanceToICD10sRelationRepository class by
        /// setting its underlying context.
        /// </summary>		
        /// <param name="context">The context to use for data access</param>
        public DoctorsActiveSubstanceToICD10sRelationRepository(IDataContext context)
            : base(context.DoctorsActiveSubstanceToICD10sRelations)
        {
            if (context == null)
            {
                throw new System.ArgumentNullException("context");
            }

            _context = context;
        }

        /// <summary>
        /// Returns the first relation whose ActiveSubstance equals activeSub exactly, or null when
        /// none matches.
        /// </summary>
        public DoctorsActiveSubstanceToICD10sRelation GetActiveSubstanceMatch(string activeSub)
        {
            // Any query failure is swallowed, so callers see null both for "no match" and for an
            // error.
            try
            {
                return _context.DoctorsActiveSubstanceToICD10sRelations.Where(p => p.ActiveSubstance == activeSub).FirstOrDefault<DoctorsActiveSubstanceToICD10sRelation>();
            }
            catch (Exception)
            {

                return null;
            }
        }
      
    }
}
