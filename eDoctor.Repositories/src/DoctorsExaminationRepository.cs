using System;
using System.Collections.Generic;
using System.Linq;
using eDoctor.Model;

namespace eDoctor.Repositories
{
    /// <summary>
    /// Repository class for the DoctorsExamination entity.
    /// </summary>
    /// <date>27-Dec-2011</date>
    public class DoctorsExaminationRepository : BaseRepository<DoctorsExamination>
    {
         /// <summary>
        /// The database context which is wrapped by this repository and allows us to access our entities
        /// </summary>
        private IDataContext _context = null;
        
        /// <summary>
        /// Initializes a new instance of the DoctorsExaminationRepository class by
        /// setting its underlying context.
        /// </summary>		
        /// <param name="context">The context to use for data access</param>
        public DoctorsExaminationRepository(IDataContext context)
            : base(context.DoctorsExaminations)
        {
            if (context == null)
            {
                throw new System.ArgumentNullException("context");
            }

            _context = context;
        }


        /// <summary>
        /// The ID is the MDExamination ID, not the DoctorsExamination key.
        /// </summary>
        private DoctorsExamination GetByID(long ID)
        {
            return _context.DoctorsExaminations.Where(examination => examination.MDExamination.ID == ID).FirstOrDefault();
        }


        /// <summary>
        /// Counts one more use of the examination with the given MDExamination ID; returns false
        /// when no such examination exists.
        /// </summary>
        public Boolean IncrementExaminationPopularity(long ID)
        {
            DoctorsExamination examination = this.GetByID(ID);

            if (examination == null)
            {
                MDExamination mdexamination = _context.MDExaminations.Where(md => md.ID == ID).FirstOrDefault();
                if (mdexamination == null)
                {
                    return false;
                }

                // First use creates the tracking row at 0 so the shared increment below brings it
                // to 1.
                DoctorsExamination newExamination = new DoctorsExamination();
                newExamination.Count = 0;
                newExamination.MDExamination = mdexamination;
                _context.DoctorsExaminations.AddObject(newExamination);
                examination = newExamination;

            }

            // Changes are only tracked; they persist when the caller saves the context.
            examination.Count++;

            return true;
        }

        /// <summary>
        /// The 20 most used examinations, highest count first.
        /// </summary>
        public IList<DoctorsExamination> getPopulars()
        {
            return _context.DoctorsExaminations.OrderByDescending(i => i.Count).Take(20).ToList<DoctorsExamination>();
        }

    }
}
