using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.Objects;
using System.Linq.Expressions;

namespace eDoctor.Repositories
{
    /// <summary>
    /// Base for entity repositories; T must expose a property named "ID" of type long, because
    /// GetById and GetPage build expressions against it by name.
    /// </summary>
    public abstract class BaseRepository<T> : IEntityRepository<T> where T : class
    {
        private IObjectSet<T> _set;
        
        public BaseRepository(IObjectSet<T> objectSet)
        {
            _set = objectSet;
        }

        /// <summary>
        /// Get an entity by its ID
        /// </summary>
        /// <param name="id">The ID to look for</param>
        /// <returns>An instance of T</returns>
        public T GetById(long id)
        {
            // Builds the predicate x => x.ID == id at run time, since T is only known to be a
            // class.
            ParameterExpression param = Expression.Parameter(typeof(T));
            var memberPredicate = Expression.Equal(Expression.Property(param, "ID"), Expression.Constant(id));
            Expression<Func<T, bool>> exp = Expression.Lambda<Func<T, bool>>(memberPredicate, param);
            // Returns null when no entity has the given ID.
            return _set.Where(exp.Compile()).FirstOrDefault();
        }

        /// <summary>
        /// Add an entity
        /// </summary>
        /// <param name="entity">The instance of the entity to add</param>
        public void Add(T entity)
        {
            _set.AddObject(entity);
        }

        /// <summary>
        /// Delete an entity
        /// </summary>
        /// <param name="entity">The instance of the entity to delete</param>
        public void Delete(T entity)
        {
            _set.DeleteObject(entity);
        }

        /// <summary>
        /// Count the entities in the repository
        /// </summary>
        /// <returns>The number of entities</returns>
        public int Count()
        {
            return _set.Count();
        }

        /// <summary>
        /// Fetch all entities
        /// </summary>
        /// <returns>A list of entities</returns>
        public IList<T> All()
        {
            // Loads every entity of the set into a new list.
            return _set.ToList();
        }

        /// <summary>
        /// Fetch a page of entities
        /// </summary>
        /// <param name="page">The 
        ///number of the page, starting from 0</param>
        /// <param name="pageSize">The number of results per page</param>
        /// <returns>A list of entities</returns>
        public IList<T> GetPage(int page, int pageSize)
        {
            // Ordering by ID keeps pages stable between calls; Skip and Take need a fixed order.
            ParameterExpression param = Expression.Parameter(typeof(T));
            Expression<Func<T, long>> exp = Expression.Lambda<Func<T, long>>(Expression.Property(param, "ID"), param);
            // Page 2 with pageSize 20 skips 40 entities and returns up to the next 20; a page past
            // the end yields an empty list.
            return _set.OrderBy(exp.Compile()).Skip(page * pageSize).Take(pageSize).ToList();
        }
        
    }
}
