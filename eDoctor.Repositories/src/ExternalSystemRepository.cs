/*
 * Looks up ExternalSystemMapping rows, which pair an internal object id of a given type with a
 * string value, in three ways: type and id to value, type and value to id, and system name, type
 * and id to value. Each lookup queries the context's ExternalSystemMappings and returns null when
 * no row matches. The same set is also passed to BaseRepository.
 */
using System;
using System.Linq;
using eDoctor.Model;

namespace eDoctor.Repositories
{
    public class ExternalSystemRepository : BaseRepository<ExternalSystemMapping>
    {
        #region Properties (1)

        private IDataContext _context;

        #endregion Properties

        #region Constructors (1)

        public ExternalSystemRepository(IDataContext context)
            : base(context.ExternalSystemMappings)
        {
            if (context == null)
            {
                throw new ArgumentNullException("context");
            }

            this._context = context;
        }

        #endregion Constructors

        #region Methods (3)

        // Public Methods (3) 

        public string GetMapping(ExternalSystemMappingType type, long objectId)
        {
            // When several rows share the type and id, FirstOrDefault returns whichever row comes
            // first, since the query sets no order.
            ExternalSystemMapping mapping = _context.ExternalSystemMappings.Where(o => o.TypeId == (int)type && o.ObjectId == objectId).FirstOrDefault();

            if (mapping == null)
            {
                return null;
            }

            return mapping.Value;
        }

        public long? GetMapping(ExternalSystemMappingType type, string value)
        {
            ExternalSystemMapping mapping =
                _context.ExternalSystemMappings.Where(o => o.TypeId == (int)type && o.Value == value).FirstOrDefault();
            if (mapping == null)
            {
                return null;
            }

            return mapping.ObjectId;

        }

        public string GetMapping(string externalSystemName, LookupType typeId, long objectId)
        {
            ExternalSystemMapping mapping = _context.ExternalSystemMappings.Where(o => o.ExternalSystemName == externalSystemName && o.TypeId == (int)typeId && o.ObjectId == objectId).FirstOrDefault();

            if (mapping == null)
            {
                return null;
            }

            return mapping.Value;
        }

        #endregion Methods
    }
}
