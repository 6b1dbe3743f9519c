/*
 * Generic data-access contract for entity classes. It covers single and bulk insert, update,
 * delete by entity or by predicate, and predicate-based single and list lookups. Being disposable,
 * each repository releases its store at the end of the controllers' using blocks.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Web;
using System.Data.Entity;
namespace CloudJourneyApi.Data
{
    public interface IRepository<T> : IDisposable where T : class
    {
        #region Methods

        T Insert(T entity);

        List<T> BulkInsert(List<T> collection);

        bool Update(T entity);

        bool Delete(T entity);

        bool Delete(Expression<Func<T, bool>> query);

        T Find(Expression<Func<T, bool>> query);

        List<T> Where(Expression<Func<T, bool>> query);

        #endregion
    }

}
