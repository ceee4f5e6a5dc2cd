using System;
using System.Collections.Generic;
using System.Linq;
using eDoctor.Model;

namespace eDoctor.Repositories
{
    /// <summary>
    /// Repository class for the DoctorsICD10 entity.
    /// </summary>
    /// <date>19-Sep-2010</date>
    public class DoctorsICD10Repository : BaseRepository<DoctorsICD10>
    {
         /// <summary>
        /// The database context which is wrapped by this repository and allows us to access our entities
        /// </summary>
        private IDataContext _context = null;
        
        /// <summary>
        /// Initializes a new instance of the DoctorsICD10Repository class by
        /// setting its underlying context.
        /// </summary>		
        /// <param name="context">The context to use for data access</param>
        public DoctorsICD10Repository(IDataContext context)
            : base(context.DoctorsICD10s)
        {
            if (context == null)
            {
                throw new System.ArgumentNullException("context");
            }

            _context = context;
        }


        /// <summary>
        /// Looks up by the MDICD10 ID; returns null when the code has not been used yet.
        /// </summary>
        public DoctorsICD10 GetByICD10ID(long ID)
        {
            return _context.DoctorsICD10s.Where(icd10 => icd10.MDICD10.ID == ID).FirstOrDefault();
        }

        /// <summary>
        /// Counts one more use of the ICD10 code; returns false when the code is not in MDICD10s.
        /// </summary>
        public Boolean IncrementICD10Popularity(long ID)
        {
            DoctorsICD10 icd10 = this.GetByICD10ID(ID);

            if (icd10 == null)
            {
                MDICD10 mdicd10 = _context.MDICD10s.Where(md => md.ID == ID).FirstOrDefault();
                if (mdicd10 == null)
                {
                    return false;
                }

                // A new row starts at 0 so both paths reach the same increment.
                DoctorsICD10 newIdc10 = new DoctorsICD10();
                newIdc10.Count = 0;
                newIdc10.MDICD10 = mdicd10;
                _context.DoctorsICD10s.AddObject(newIdc10);
                icd10 = newIdc10;
                  
            }

            // Takes effect on the database only after the caller saves the context.
            icd10.Count ++;

            return true;
        }


        /// <summary>
        /// The 20 most used codes, highest count first.
        /// </summary>
        public IList<DoctorsICD10> getPopulars()
        {
            return _context.DoctorsICD10s.OrderByDescending(i => i.Count).Take(20).ToList<DoctorsICD10>();
        }

    }
}
