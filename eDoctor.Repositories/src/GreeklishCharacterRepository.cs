/*
 * Hands the context's GreeklishCharacters set to BaseRepository and keeps the context it was
 * given; it defines no queries beyond those of the base class.
 */
using System;
using eDoctor.Model;

namespace eDoctor.Repositories
{
    public class GreeklishCharacterRepository : BaseRepository<GreeklishCharacter>
    {
        #region Properties (1)

        private IDataContext _context;

        #endregion Properties

        #region Constructors (1)

        public GreeklishCharacterRepository(IDataContext context)
            : base(context.GreeklishCharacters)
        {
            if (context == null)
            {
                throw new ArgumentNullException("context");
            }

            this._context = context;

        }

        #endregion Constructors
    }
}
