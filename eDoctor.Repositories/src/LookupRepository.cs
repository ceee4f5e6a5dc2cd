/*
 * Fetches LookUp rows by type, with or without a title. The LookupType enum is cast to int and
 * compared with TypeId.
 */
using System;
using System.Linq;
using eDoctor.Model;
using System.Data.Objects;
using System.Data.EntityClient;
using System.Data.Common;

namespace eDoctor.Repositories
{
    public class LookupRepository : BaseRepository<LookUp>
    {
        /// <summary>
        /// Kept so the methods below can query LookUps directly.
        /// </summary>
        IDataContext _context;

        public LookupRepository(IDataContext context)
            : base(context.LookUps)
        {
            if (context == null)
            {
                throw new ArgumentNullException("context");
            }
            _context = context;
        }

        public LookUp GetLookupByTitle(LookupType type, string title)
        {
            // Needs both the type and an exact Title to match; returns null when nothing matches.
            return _context.LookUps.Where(l => l.TypeId == (int)type && l.Title == title).FirstOrDefault();
        }

        public LookUp GetFirstLookupByType(LookupType type)
        {
            // No ordering is applied, so which row of the type comes back depends on the source's
            // order.
            return _context.LookUps.Where(l => l.TypeId == (int)type).FirstOrDefault();
        }
    }
}
