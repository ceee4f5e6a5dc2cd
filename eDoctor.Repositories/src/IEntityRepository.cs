/*
 * Generic repository contract: get by long id, add, delete, count and list all T.
 */
using System.Collections.Generic;

namespace eDoctor.Repositories
{
    public interface IEntityRepository<T> where T : class
    {
        T GetById(long id);

        void Add(T entity);

        void Delete(T entity);

        int Count();

        IList<T> All();
    }
}
