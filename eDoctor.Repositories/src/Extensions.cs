using System.Linq;
using System.Data.Objects;

namespace eDoctor.Repositories
{
    /// <summary>
    /// Extensions for the EDoctorContext only (not base on ObjectContext)
    /// </summary>
    public static class Extensions
    {
        /// <summary>
        /// Makes Include usable on a plain IQueryable. For an ObjectQuery it adds the eager-load
        /// path. For any other source the query is returned unchanged, so the path is silently
        /// ignored.
        /// </summary>
        public static IQueryable<TSource> Include<TSource>(this IQueryable<TSource> source, string path)
        {
            var objectQuery = source as ObjectQuery<TSource>;
            if (objectQuery != null)
            {
                return objectQuery.Include(path);
            }
            return source;
        }
    }
}
