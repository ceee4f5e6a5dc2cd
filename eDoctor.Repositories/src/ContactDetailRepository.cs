using System;
using eDoctor.Model;

namespace eDoctor.Repositories
{
    /// <summary>
    /// Repository class for the ContactDetail entity.
    /// </summary>
    /// <date>19-Sep-2010</date>
    public class ContactDetailRepository : BaseRepository<ContactDetail>
    {
         /// <summary>
        /// The database context which is wrapped by this repository and allows us to access our entities
        /// </summary>
        private IDataContext _context = null;
        
        /// <summary>
        /// Initializes a new instance of the ContactDetailRepository class by
        /// setting its underlying context.
        /// </summary>		
        /// <param name="context">The context to use for data access</param>
        public ContactDetailRepository(IDataContext context)
            : base(context.ContactDetails)
        {
            if (context == null)
            {
                throw new System.ArgumentNullException("context");
            }

            // Kept for later queries beyond the base set operations.
            _context = context;
        }
         
    }
}
