/*
 * Satisfies the repository contracts while storing nothing: writes are discarded and every read
 * yields an empty sequence, with the asynchronous versions returning already-completed tasks.
 */
namespace Common.Data
{
    using Common.Collections;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;

    /// <summary>
    /// No Operation repository.
    /// </summary>
    /// <typeparam name="T">Type of entity to manage.</typeparam>
    public sealed class NoOpRepository<T> : IRepository<T>, IReadRepository<T>
    {
        /// <summary>
        /// Accepts any array, including an empty or null one, and ignores it.
        /// </summary>
        public void Add(params T[] entities)
        {
        }

        public Task AddAsync(params T[] entities)
        {
            return Task.CompletedTask;
        }

        /// <summary>
        /// The criteria function is never invoked, so no query is built or checked.
        /// </summary>
        public IEnumerable<T> GetList(Func<IQueryable<T>, IQueryable<T>> criteria)
        {
            return Enumerable.Empty<T>();
        }

        public Task<IEnumerable<T>> GetListAsync(Func<IQueryable<T>, IQueryable<T>> criteria)
        {
            // Wraps the synchronous result in a completed task rather than running any work
            // asynchronously.
            return Task.FromResult(GetList(criteria));
        }

        public IEnumerable<TProjection> GetProjectedList<TProjection>(
            Func<IQueryable<T>, IQueryable<TProjection>> criteria)
        {
            return Enumerable.Empty<TProjection>();
        }

        public Task<IEnumerable<TProjection>> GetProjectedListAsync<TProjection>(
            Func<IQueryable<T>, IQueryable<TProjection>> criteria)
        {
            // Same as GetListAsync: the projection criteria are ignored.
            return Task.FromResult(GetProjectedList(criteria));
        }

        public void Remove(params T[] entities)
        {
        }

        public Task RemoveAsync(params T[] entities)
        {
            return Task.CompletedTask;
        }
    }
}
