/*
 * Each read takes a function that turns the repository's IQueryable<T> into the query to run, and
 * returns either entities or, for the projected methods, another element type.
 */
namespace Common
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Linq.Expressions;
    using System.Threading.Tasks;

    /// <summary>
    /// IReadRepository interface.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public interface IReadRepository<T>
    {
        IEnumerable<T> GetList(Func<IQueryable<T>, IQueryable<T>> criteria);
        IEnumerable<TProjection> GetProjectedList<TProjection>(Func<IQueryable<T>, IQueryable<TProjection>> criteria);

        /// <summary>
        /// Same contract as the synchronous methods, returned as a task.
        /// </summary>
        Task<IEnumerable<T>> GetListAsync(Func<IQueryable<T>, IQueryable<T>> criteria);
        Task<IEnumerable<TProjection>> GetProjectedListAsync<TProjection>(Func<IQueryable<T>, IQueryable<TProjection>> criteria);
    }
}
