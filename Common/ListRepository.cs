/*
 * In-memory repository whose state is the public List. Adding first removes every item equal to
 * the new one by object.Equals and then appends it; removing drops every equal item. Queries pass
 * the list to the caller's criteria as an IQueryable and copy the results into a new list. The
 * async methods do the same work synchronously and return completed tasks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Common
{
    /// <summary>
    /// Provides a generic repository backed by a <see cref="List{T}"/>. This type is intended for use in unit testing of controllers and data consumption services.
    /// </summary>
    public class ListRepository<T> : IRepository<T>, IReadRepository<T>
    {
        /// <summary>
        /// Gets the underlying <see cref="T:System.Collections.Generic.List`1" />
        /// </summary>
        public List<T> List { get; } = new List<T>();

        /// <inheritdoc />
        public void Add(params T[] entities)
        {
            foreach (var item in entities)
            {
                // Removing equals first keeps at most one copy of each value and moves a re-added
                // item to the end; for example, adding A to [A, B] gives [B, A].
                List.RemoveAll(x => Equals(x, item));
                List.Add(item);
            }
        }


        /// <inheritdoc />
        public Task AddAsync(params T[] entities)
        {
            foreach (var item in entities)
            {
                List.RemoveAll(x => Equals(x, item));
                List.Add(item);
            }

            return Task.CompletedTask;
        }

        /// <inheritdoc />
        public void Remove(params T[] entities)
        {
            // A null array removes every item.
            if (entities == null)
            {
                List.Clear();
                return;
            }

            foreach (var item in entities)
            {
                List.RemoveAll(x => Equals(x, item));
            }
        }

        /// <inheritdoc />
        public Task RemoveAsync(params T[] entities)
        {
            Remove(entities);
            return Task.CompletedTask;
        }

        /// <inheritdoc />
        public IEnumerable<T> GetList(Func<IQueryable<T>, IQueryable<T>> criteria)
        {
            // A null criteria returns the live List itself, so later adds and removes show through
            // it; with criteria the result is a separate copy.
            return criteria == null ? List : criteria?.Invoke(List.AsQueryable()).ToList();
        }

        /// <inheritdoc />
        public Task<IEnumerable<T>> GetListAsync(Func<IQueryable<T>, IQueryable<T>> criteria)
        {
            return criteria == null ? Task.FromResult(List.AsEnumerable()) : Task.FromResult(criteria?.Invoke(List.AsQueryable()).ToList().AsEnumerable());
        }

		/// <inheritdoc />
		public IEnumerable<TProjection> GetProjectedList<TProjection>(Func<IQueryable<T>, IQueryable<TProjection>> criteria)
		{
            if (criteria == null)
            {
                // Projections have no identity default, so a null criteria is rejected rather than
                // returning everything.
                throw new ArgumentNullException(nameof(criteria));
            }

            return criteria?.Invoke(List.AsQueryable()).ToList().AsEnumerable();
        }

		/// <inheritdoc />
		public Task<IEnumerable<TProjection>> GetProjectedListAsync<TProjection>(Func<IQueryable<T>, IQueryable<TProjection>> criteria)
		{
            if (criteria == null)
            {
                // The method is not async, so this throws to the caller directly instead of
                // faulting the returned task.
                throw new ArgumentNullException(nameof(criteria));
            }

            return Task.FromResult(criteria?.Invoke(List.AsQueryable()).ToList().AsEnumerable());
        }
    }
}
