using System;
using System.Collections.Generic;
using System.Linq;
using eDoctor.Model;

namespace eDoctor.Repositories.MasterData
{
    /// <summary>
    /// Repository for the zero-participation cases, reading through the data context it was given.
    /// </summary>
    public class MDNullParticipationCaseRepository : BaseRepository<MDNullParticipationCase>
    {
        /// <summary>
        /// Kept so the queries below can use the same context whose set was passed to the base
        /// class.
        /// </summary>
        private IDataContext _context;

        #region Constructors
        public MDNullParticipationCaseRepository(IDataContext context)
            : base(context.MDNullParticipationCases)
        {
            if (context == null)
                throw new ArgumentNullException("context");
            _context = context;
        }
        #endregion

        //It will get only the active ones
        public IList<MDNullParticipationCase> getActive()
        {
            // ToList runs the query at once, so the caller gets a detached list rather than a live
            // query.
            return _context.MDNullParticipationCases.Where(i => i.Active).ToList();
        }
        //Where: those who are active and for consumables
        //OR
        //the one with ID 12
        //Used for Consumables
        public IList<MDNullParticipationCase> getActiveForConsumable()
        {
            // && binds tighter than ||, so this is (Active && Consumable) || ID == 12; the row
            // with ID 12 comes back even when it is inactive or not a consumable.
            return _context.MDNullParticipationCases.Where(i => i.Active && i.Consumable || i.ID==12).ToList();
        }
    }
}
