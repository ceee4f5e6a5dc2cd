using System;
using System.Collections.Generic;
using System.Linq;
using eDoctor.Model;

namespace eDoctor.Repositories
{
    public class DiagnosisRepository : BaseRepository<Diagnosis>
    {
                 /// <summary>
        /// The database context which is wrapped by this repository and allows us to access our entities
        /// </summary>
        private IDataContext _context = null;
        
        /// <summary>
        /// Initializes a new instance of the DiagnosisRepository class by
        /// setting its underlying context.
        /// </summary>		
        /// <param name="context">The context to use for data access</param>
        public DiagnosisRepository(IDataContext context)
            : base(context.Diagnoses)
        {
            if (context == null)
            {
                throw new System.ArgumentNullException("context");
            }

            _context = context;
        }

        /// <summary>
        /// Returns up to topCount distinct (ICD10Id, DiagnosisText) pairs, most frequently recorded
        /// first.
        /// </summary>
        public IList<Diagnosis> FetchTop(int topCount)
        {

            // Grouping on both fields counts the same code with different text as separate
            // entries.
            var diags = from d in _context.Diagnoses
                        group d by new { d.ICD10Id, d.DiagnosisText } into grp
                        orderby grp.Count() descending
                        select grp;

            
            List<Diagnosis> retValues = new List<Diagnosis>();
            foreach (var grp in diags.Take(topCount))
            {
                // One representative Diagnosis per group; which row is picked is not specified by
                // the query.
                retValues.Add(grp.FirstOrDefault());
            }
            return retValues.ToList<Diagnosis>();

        }


    }
}
