using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace CloudJourneyApi.Data
{
    /// <summary>
    /// Implementation of the IRepository interface using Entity Framework.
    /// </summary>
    public class Repository<T> : IRepository<T>, IDisposable where T : class
    {
        #region Member Variables
        private CloudJourneyEntities dbContext;
        private bool disposed;
        #endregion

        #region ctor
        public Repository()
        {
            // Each repository owns its own context; dispose the repository to release it.
            dbContext = new CloudJourneyEntities();
            // With proxies off, entities are plain T instances, so navigation properties are never
            // lazy-loaded.
            dbContext.Configuration.ProxyCreationEnabled = false;
        }
        #endregion

        #region Properties
        private System.Data.Entity.DbSet<T> EntitySet
        {
            get
            {
                return dbContext.Set<T>();
            }
        }

        /// <summary>
        /// Insert a single entity.
        /// </summary>
        public T Insert(T entity)
        {
            // Every write saves at once; changes are not batched across calls.
            EntitySet.Add(entity);
            dbContext.SaveChanges();
            return entity;
        }

        /// <summary>
        /// Insert a collection of entities.
        /// </summary>
        public List<T> BulkInsert(List<T> collection)
        {
            EntitySet.AddRange(collection);
            dbContext.SaveChanges();
            return collection;
        }

        /// <summary>
        /// Update a single entity.
        /// </summary>
        public bool Update(T entity)
        {
            // T must expose an Id property, resolved at runtime through dynamic binding.
            var current_entity = dbContext.Set<T>().Find(((dynamic)entity).Id);
            if (current_entity == null)
                return false;
            // Copies scalar values onto the tracked entity; returns false when SaveChanges writes
            // no rows.
            dbContext.Entry(current_entity).CurrentValues.SetValues(entity);
            return dbContext.SaveChanges() > 0;
        }

        /// <summary>
        /// Update a collection of entities.
        /// </summary>
        public bool BulkUpdate(List<T> collection)
        {
            // Null or empty input returns false without touching the database.
            if (collection != null && collection.Any())
            {
                collection.ForEach(entity => {
                    // Each Id must already exist; all changes are written in one SaveChanges call.
                    var current_entity = dbContext.Set<T>().Find(((dynamic)entity).Id);
                    dbContext.Entry(current_entity).CurrentValues.SetValues(entity);
                });
                return dbContext.SaveChanges() > 0;
            }
            return false;
        }

        /// <summary>
        /// Delete a single entity.
        /// </summary>
        public bool Delete(T entity)
        {
            // Attach throws if the context already tracks another instance with the same key.
            EntitySet.Attach(entity);
            EntitySet.Remove(entity);
            return dbContext.SaveChanges() > 0;
        }

        /// <summary>
        /// Delete a single entity based on a filter query expression.
        /// </summary>
        public bool Delete(Expression<Func<T, bool>> query)
        {
            var entity = Find(query);
            if (entity != null)
            {
                // The entity was loaded by this context, so Attach leaves it as it is.
                EntitySet.Attach(entity);
                EntitySet.Remove(entity);
                return dbContext.SaveChanges() > 0;
            }
            return false;
        }

        /// <summary>
        /// Returns the first entity that matches the query.
        /// </summary>
        public T Find(Expression<Func<T, bool>> query)
        {
            // Returns null when nothing matches.
            return EntitySet.FirstOrDefault(query);
        }

        /// <summary>
        /// Returns a list of entities that match the query.
        /// </summary>
        public List<T> Where(Expression<Func<T, bool>> query = null)
        {
            // A null query returns the whole table.
            if (query == null)
                return EntitySet.ToList();
            return EntitySet.Where(query).ToList();
        }

        /// <summary>
        /// Returns a list of all entities.
        /// </summary>
        public List<T> FindAll<TKey>(Expression<Func<T, TKey>> orderBy)
        {
            // A null orderBy returns every row in unspecified order.
            if (orderBy == null)
                return EntitySet.ToList();
            return EntitySet.OrderBy(orderBy).ToList();
        }
        #endregion

        #region IDisposable implementation
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only the context is released; a second call does nothing.
        /// </summary>
        protected virtual void Dispose(Boolean disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {
                    if (dbContext != null)
                        dbContext.Dispose();
                }
                disposed = true;
            }
        }
        #endregion
    }
}
