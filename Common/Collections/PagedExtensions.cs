/*
 * Turns sequences and repository queries into Paged pages, handing the skip/take itself to
 * PagedQuery.Apply. Methods come in pairs: the plain variant also counts every matching item for
 * the total, while the "Tail" variant skips that count and builds Paged without a total.
 * Repository variants give GetList or GetProjectedList a callback that applies the criteria,
 * stores the count in a captured local and pages the query. So the total is only known once the
 * repository has run that callback. An optional postProcess sees each loaded page before it is
 * wrapped, and obsolete overloads turn a predicate expression into a criteria function.
 */
namespace Common.Collections
{
    using LinqKit;
    using LinqKit.Core;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Linq.Expressions;
    using System.Threading.Tasks;
    using Queries;

    /// <summary>
    /// Paged extensions.
    /// </summary>
    public static class PagedExtensions
    {
        /// <summary>
        /// Every paging method in this class goes through here, so a page is whatever
        /// PagedQuery.Apply returns for the given sequence.
        /// </summary>
        public static IEnumerable<T> ApplyPaging<T>(this IEnumerable<T> items, PagedQuery query)
            =>
                query.Apply(items);


        /// <summary>
        /// This method uses IEnumerable to wrap the items into an object that can be converted into JSON.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="items"></param>
        /// <param name="query"></param>
        /// <param name="totalCount"></param>
        /// <returns></returns>
        static Paged<T> AsPaged<T>(this IEnumerable<T> items, PagedQuery query, int? totalCount = null)
            => new Paged<T>(items, totalCount, query.PageSize, query.Page);



        /// <summary>
        /// Enumerates the source twice, first for Count and then for the page, so a lazily built
        /// sequence is evaluated twice and must yield the same items both times. postProcess
        /// receives the materialized page list before it is wrapped.
        /// </summary>
        public static Paged<T> GetPaged<T>(this IEnumerable<T> enumerable, PagedQuery query, Action<IEnumerable<T>> postProcess = null)
        {
            // Counts the whole source, not the page: 95 source items give a count of 95 however
            // many items the page holds.
            var count = enumerable.Count();
            var list = enumerable
                .ApplyPaging(query)
                .ToList();

            postProcess?.Invoke(list);

            return new Paged<T>(list, count, query.PageSize, query.Page);
        }



        /// <summary>
        /// Same as GetPaged but with no Count, so the source is enumerated only once and Paged is
        /// built without a total.
        /// </summary>
        public static Paged<T> GetPagedTail<T>(this IEnumerable<T> enumerable, PagedQuery query, Action<IEnumerable<T>> postProcess = null)
        {
            var list = enumerable
                .ApplyPaging(query)
                .ToList();

            postProcess?.Invoke(list);

            return new Paged<T>(list, query.PageSize, query.Page);
        }



        /// <summary>
        /// Async form of GetPaged: postProcess is awaited before the page is wrapped, so its work
        /// has finished when the returned task completes.
        /// </summary>
        public static async Task<Paged<T>> GetPagedAsync<T>(this IEnumerable<T> enumerable, PagedQuery query, Func<IEnumerable<T>, Task> postProcess = null)
        {
            var count = enumerable.Count();
            var list = enumerable
                .ApplyPaging(query)
                .ToList();

            // A null postProcess is skipped, since awaiting a null task would throw.
            if (postProcess != null)
                await postProcess?.Invoke(list);

            return new Paged<T>(list, count, query.PageSize, query.Page);
        }



        /// <summary>
        /// Async form of GetPagedTail: no total is counted, and postProcess is awaited before
        /// wrapping.
        /// </summary>
        public static async Task<Paged<T>> GetPagedTailAsync<T>(this IEnumerable<T> enumerable, PagedQuery query, Func<IEnumerable<T>, Task> postProcess = null)
        {
            var list = enumerable
                .ApplyPaging(query)
                .ToList();

            if (postProcess != null)
                await postProcess?.Invoke(list);

            return new Paged<T>(list, query.PageSize, query.Page);
        }



        /// <summary>
        /// Pages the source first, then projects only the page's items through LinqKit's
        /// AsExpandable. AsExpandable expands calls to other expressions inside the projection
        /// before it runs over the in-memory items. postProcess receives the paged source items and
        /// the projected array, and the total is counted last.
        /// </summary>
        public static Paged<TDestination> GetPaged<TSource, TDestination>(
            this IEnumerable<TSource> enumerable,
            PagedQuery query,
            Expression<Func<TSource, TDestination>> projection,
            Action<IEnumerable<TSource>, IEnumerable<TDestination>> postProcess = null)
        {
            // items is whatever ApplyPaging returned, not copied into a list, so if it is lazy,
            // enumerating it again in postProcess re-runs the paging over the source.
            var items = enumerable.ApplyPaging(query);
            var projected = items
                .AsQueryable()
                .AsExpandable()
                .Select(projection)
                .ToArray();

            postProcess?.Invoke(items, projected);

            // This Count enumerates the full source again, after projection and postProcess have
            // run.
            return new Paged<TDestination>(projected, enumerable.Count(), query.PageSize, query.Page);
        }



        /// <summary>
        /// Same as the projecting GetPaged without the final Count; the source is enumerated by the
        /// projection and again by any enumeration of items inside postProcess.
        /// </summary>
        public static Paged<TDestination> GetPagedTail<TSource, TDestination>(
            this IEnumerable<TSource> enumerable,
            PagedQuery query,
            Expression<Func<TSource, TDestination>> projection,
            Action<IEnumerable<TSource>, IEnumerable<TDestination>> postProcess = null)
        {
            var items = enumerable.ApplyPaging(query);
            var projected = items
                .AsQueryable()
                .AsExpandable()
                .Select(projection)
                .ToArray();

            postProcess?.Invoke(items, projected);

            return new Paged<TDestination>(projected, query.PageSize, query.Page);
        }




        /// <summary>
        /// Async form of the projecting GetPaged: postProcess is awaited before the full source is
        /// counted for the total.
        /// </summary>
        public static async Task<Paged<TDestination>> GetPagedAsync<TSource, TDestination>(
            this IEnumerable<TSource> enumerable,
            PagedQuery query,
            Expression<Func<TSource, TDestination>> projection,
            Func<IEnumerable<TSource>, IEnumerable<TDestination>, Task> postProcess = null)
        {
            var items = enumerable.ApplyPaging(query);
            var projected = items
                .AsQueryable()
                .AsExpandable()
                .Select(projection)
                .ToArray();

            // Skips a null postProcess, because awaiting a null task would throw.
            if (postProcess != null)
                await postProcess?.Invoke(items, projected);

            return new Paged<TDestination>(projected, enumerable.Count(), query.PageSize, query.Page);
        }



        /// <summary>
        /// Async projecting Tail variant: no total is counted, and postProcess is awaited before
        /// wrapping.
        /// </summary>
        public static async Task<Paged<TDestination>> GetPagedTailAsync<TSource, TDestination>(
            this IEnumerable<TSource> enumerable,
            PagedQuery query,
            Expression<Func<TSource, TDestination>> projection,
            Func<IEnumerable<TSource>, IEnumerable<TDestination>, Task> postProcess = null)
        {
            var items = enumerable.ApplyPaging(query);
            var projected = items
                .AsQueryable()
                .AsExpandable()
                .Select(projection)
                .ToArray();

            if (postProcess != null)
                await postProcess?.Invoke(items, projected);

            return new Paged<TDestination>(projected, query.PageSize, query.Page);
        }



        /// <summary>
        /// Get paged list. Please use GetPagedCriteria instead.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="repository"></param>
        /// <param name="query"></param>
        /// <param name="criteria"></param>
        /// <param name="postProcess"></param>
        /// <returns></returns>
        [Obsolete("Please use GetPagedCriteria")]
        public static Paged<T> GetPaged<T>(
            this IRepository<T> repository,
            PagedQuery query,
            Expression<Func<T, bool>> criteria = null,
            Action<IEnumerable<T>> postProcess = null)
        =>
            repository.GetPagedCriteria(query, q => q.Where(criteria ?? (x => true)), postProcess);



        /// <summary>
        /// Get paged list.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="repository"></param>
        /// <param name="query"></param>
        /// <param name="criteria"></param>
        /// <param name="postProcess"></param>
        /// <returns></returns>
        public static Paged<T> GetPagedCriteria<T>(
            this IRepository<T> repository,
            PagedQuery query,
            Func<IQueryable<T>, IQueryable<T>> criteria = null,
            Action<IEnumerable<T>> postProcess = null)
        {
            // Set inside the callback and read only after GetList returns, so the count is correct
            // only if the repository runs the callback before returning; otherwise it stays 0.
            var totalCount = 0;
            var list = 
                repository
                    .GetList(q =>
                    {
                        // A null criteria leaves the repository's query unfiltered, which matches
                        // what the obsolete overloads produce from x => true.
                        if (criteria != null)
                            q = criteria(q);

                        // Counts after filtering but before paging, so the total covers every
                        // match, not just the page; with a queryable source this runs as its own
                        // count query.
                        totalCount = q.Count();

                        // ApplyPaging takes IEnumerable<T>, so Apply receives q through that type;
                        // AsQueryable wraps the paged result back into the IQueryable the callback
                        // must return.
                        q = q.ApplyPaging(query).AsQueryable();

                        return q;
                    });

            // postProcess sees the loaded page entities before they are wrapped together with the
            // total.
            postProcess?.Invoke(list);

            return list.AsPaged(query, totalCount);
        }



        /// <summary>
        /// Get paged list from tail. Please use GetPagedTailcriteria.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="repository"></param>
        /// <param name="query"></param>
        /// <param name="criteria"></param>
        /// <param name="postProcess"></param>
        /// <returns></returns>
        [Obsolete("Please use GetPagedTailCriteria")]
        public static Paged<T> GetPagedTail<T>(
            this IRepository<T> repository,
            PagedQuery query,
            Expression<Func<T, bool>> criteria = null,
            Action<IEnumerable<T>> postProcess = null)
        =>
            repository.GetPagedTailCriteria(query, q => q.Where(criteria ?? (x => true)), postProcess);



        /// <summary>
        /// Get paged list from tail.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="repository"></param>
        /// <param name="query"></param>
        /// <param name="criteria"></param>
        /// <param name="postProcess"></param>
        /// <returns></returns>
        public static Paged<T> GetPagedTailCriteria<T>(
            this IRepository<T> repository,
            PagedQuery query,
            Func<IQueryable<T>, IQueryable<T>> criteria = null,
            Action<IEnumerable<T>> postProcess = null)
        {
            // Same flow as GetPagedCriteria without the count query, so AsPaged gets no total.
            var list =
                repository
                    .GetList(q =>
                    {
                        if (criteria != null)
                            q = criteria(q);

                        // Paging goes through the IEnumerable overload and is wrapped back with
                        // AsQueryable, as in GetPagedCriteria.
                        q = q.ApplyPaging(query).AsQueryable();

                        return q;
                    });

            postProcess?.Invoke(list);

            return list.AsPaged(query);
        }



        /// <summary>
        /// Get paged list asynchronously. Please use GetPagedCriteria.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="repository"></param>
        /// <param name="query"></param>
        /// <param name="criteria"></param>
        /// <param name="postProcess"></param>
        /// <returns></returns>
        [Obsolete("Please use GetPagedCriteriaAsync")]
        public static Task<Paged<T>> GetPagedAsync<T>(
            this IRepository<T> repository,
            PagedQuery query,
            Expression<Func<T, bool>> criteria = null,
            Func<IEnumerable<T>, Task> postProcess = null)
        =>
            repository.GetPagedCriteriaAsync(query, q => q.Where(criteria ?? (x => true)), postProcess);



        /// <summary>
        /// Get paged list asynchronously.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="repository"></param>
        /// <param name="query"></param>
        /// <param name="criteria"></param>
        /// <param name="postProcess"></param>
        /// <returns></returns>
        public static async Task<Paged<T>> GetPagedCriteriaAsync<T>(
            this IRepository<T> repository,
            PagedQuery query,
            Func<IQueryable<T>, IQueryable<T>> criteria = null,
            Func<IEnumerable<T>, Task> postProcess = null)
        {
            // Read only after the awaited GetListAsync completes, so it holds the count only if
            // the repository invoked the callback before its task finished.
            var totalCount = 0;
            var list =
                await
                repository
                    .GetListAsync(q =>
                    {
                        if (criteria != null)
                            q = criteria(q);

                        // Counts the filtered query before paging, so the total covers every match
                        // across all pages.
                        totalCount = q.Count();

                        q = q.ApplyPaging(query).AsQueryable();

                        return q;
                    });

            // postProcess is awaited before wrapping, so it can finish asynchronous work on the
            // page entities first.
            if (postProcess != null)
                await postProcess.Invoke(list);

            return list.AsPaged(query, totalCount);
        }



        /// <summary>
        /// Get paged list from tail asynchronously. Please use GetPagedTailCriteriaAsync.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="repository"></param>
        /// <param name="query"></param>
        /// <param name="criteria"></param>
        /// <param name="postProcess"></param>
        /// <returns></returns>
        [Obsolete("Please use GetPagedTailCriteriaAsync")]
        public static Task<Paged<T>> GetPagedTailAsync<T>(
            this IRepository<T> repository,
            PagedQuery query,
            Expression<Func<T, bool>> criteria = null,
            Func<IEnumerable<T>, Task> postProcess = null)
        =>
            repository.GetPagedTailCriteriaAsync(query, q => q.Where(criteria ?? (x => true)), postProcess);
 


        /// <summary>
        /// Get paged list from tail asynchronously.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="repository"></param>
        /// <param name="query"></param>
        /// <param name="criteria"></param>
        /// <param name="postProcess"></param>
        /// <returns></returns>
        public static async Task<Paged<T>> GetPagedTailCriteriaAsync<T>(
            this IRepository<T> repository,
            PagedQuery query,
            Func<IQueryable<T>, IQueryable<T>> criteria = null,
            Func<IEnumerable<T>, Task> postProcess = null)
        {
            // Mirrors GetPagedTailCriteria: it awaits the repository, then postProcess, and builds
            // a page without a total.
            var list =
                await
                repository
                    .GetListAsync(q =>
                    {
                        if (criteria != null)
                            q = criteria(q);

                        q = q.ApplyPaging(query).AsQueryable();

                        return q;
                    });

            if (postProcess != null)
                await postProcess.Invoke(list);

            return list.AsPaged(query);
        }



        /// <summary>
        /// Get projected list of paged items. Please use GetPagedCriteriaProjection instead.
        /// </summary>
        /// <typeparam name="TSource"></typeparam>
        /// <typeparam name="TDestination"></typeparam>
        /// <param name="repository"></param>
        /// <param name="query"></param>
        /// <param name="projection"></param>
        /// <param name="criteria"></param>
        /// <param name="postProcess"></param>
        /// <returns></returns>
        [Obsolete("Please use GetPagedCriteriaProjection")]
        public static Paged<TDestination> GetPagedProjection<TSource, TDestination>(
            this IRepository<TSource> repository,
            PagedQuery query,
            Expression<Func<TSource, TDestination>> projection,
            Expression <Func<TSource, bool>> criteria = null,
            Action<IEnumerable<TSource>, IEnumerable<TDestination>> postProcess = null)
        =>
            repository.GetPagedCriteriaProjection(query, projection, q => q.Where(criteria ?? (x => true)), postProcess);



        /// <summary>
        /// Get projected list of paged items.
        /// </summary>
        /// <typeparam name="TSource"></typeparam>
        /// <typeparam name="TDestination"></typeparam>
        /// <param name="repository"></param>
        /// <param name="query"></param>
        /// <param name="projection"></param>
        /// <param name="criteria"></param>
        /// <param name="postProcess"></param>
        /// <returns></returns>
        public static Paged<TDestination> GetPagedCriteriaProjection<TSource, TDestination>(
            this IRepository<TSource> repository,
            PagedQuery query,
            Expression<Func<TSource, TDestination>> projection,
            Func<IQueryable<TSource>, IQueryable<TSource>> criteria = null,
            Action<IEnumerable<TSource>, IEnumerable<TDestination>> postProcess = null)
        {
            // Stays 0 unless GetProjectedList runs the callback before it returns.
            var totalCount = 0;
            // Holds the page's source entities for postProcess; it stays null, and postProcess
            // receives null, if the callback never runs.
            IEnumerable<TSource> initialList = null;
            var list =
                repository
                    .GetProjectedList(q =>
                    {
                        if (criteria != null)
                            q = criteria(q);

                        // Counts the filtered query before paging, so the total covers every
                        // match.
                        totalCount = q.Count();

                        q = q.ApplyPaging(query).AsQueryable();
                        // ToArray runs the paged source query right here inside the callback. The
                        // entities are loaded apart from the projected query that is handed back
                        // to the repository.
                        initialList = q.ToArray();

                        // The projection is applied after paging, so only the page's items are
                        // projected.
                        return q.Select(projection);
                    });

            // postProcess receives both the page's entities and the projected list returned by the
            // repository.
            postProcess?.Invoke(initialList, list);

            return list.AsPaged(query, totalCount);
        }



        /// <summary>
        /// Get projected list of paged items from tail. Please use GetPagedTailCriteriaProjection.
        /// </summary>
        /// <typeparam name="TSource"></typeparam>
        /// <typeparam name="TDestination"></typeparam>
        /// <param name="repository"></param>
        /// <param name="query"></param>
        /// <param name="projection"></param>
        /// <param name="criteria"></param>
        /// <param name="postProcess"></param>
        /// <returns></returns>
        [Obsolete("Please use GetPagedTailCriteriaProjection")]
        public static Paged<TDestination> GetPagedTailProjection<TSource, TDestination>(
            this IRepository<TSource> repository,
            PagedQuery query,
            Expression<Func<TSource, TDestination>> projection,
            Expression<Func<TSource, bool>> criteria = null,
            Action<IEnumerable<TSource>, IEnumerable<TDestination>> postProcess = null)
        =>
            repository.GetPagedTailCriteriaProjection(query, projection, q => q.Where(criteria ?? (x => true)), postProcess);



        /// <summary>
        /// Get projected list of paged items from tail.
        /// </summary>
        /// <typeparam name="TSource"></typeparam>
        /// <typeparam name="TDestination"></typeparam>
        /// <param name="repository"></param>
        /// <param name="query"></param>
        /// <param name="projection"></param>
        /// <param name="criteria"></param>
        /// <param name="postProcess"></param>
        /// <returns></returns>
        public static Paged<TDestination> GetPagedTailCriteriaProjection<TSource, TDestination>(
            this IRepository<TSource> repository,
            PagedQuery query,
            Expression<Func<TSource, TDestination>> projection,
            Func<IQueryable<TSource>, IQueryable<TSource>> criteria = null,
            Action<IEnumerable<TSource>, IEnumerable<TDestination>> postProcess = null)
        {
            // Same two-step load of entities and projections as GetPagedCriteriaProjection, but
            // with no count, so AsPaged gets no total.
            IEnumerable<TSource> initialList = null;
            var list =
                repository
                    .GetProjectedList(q =>
                    {
                        if (criteria != null)
                            q = criteria(q);

                        q = q.ApplyPaging(query).AsQueryable();
                        // Loads the page's entities for postProcess before the projected query is
                        // returned.
                        initialList = q.ToArray();

                        return q.Select(projection);
                    });

            postProcess?.Invoke(initialList, list);

            return list.AsPaged(query);
        }



        /// <summary>
        /// Get paged list asynchronously. Please use GetPagedCriteriaProjectionAsync.
        /// </summary>
        /// <typeparam name="TSource"></typeparam>
        /// <typeparam name="TDestination"></typeparam>
        /// <param name="repository"></param>
        /// <param name="query"></param>
        /// <param name="projection"></param>
        /// <param name="criteria"></param>
        /// <param name="postProcess"></param>
        /// <returns></returns>
        [Obsolete("Please use GetPagedCriteriaProjectionAsync")]
        public static Task<Paged<TDestination>> GetPagedProjectionAsync<TSource, TDestination>(
            this IRepository<TSource> repository,
            PagedQuery query,
            Expression<Func<TSource, TDestination>> projection,
            Expression<Func<TSource, bool>> criteria = null,
            Func<IEnumerable<TSource>, IEnumerable<TDestination>, Task> postProcess = null)
        =>
            repository.GetPagedCriteriaProjectionAsync(query, projection, q => q.Where(criteria ?? (x => true)), postProcess);



        /// <summary>
        /// Get paged list asynchronously.
        /// </summary>
        /// <typeparam name="TSource"></typeparam>
        /// <typeparam name="TDestination"></typeparam>
        /// <param name="repository"></param>
        /// <param name="query"></param>
        /// <param name="projection"></param>
        /// <param name="criteria"></param>
        /// <param name="postProcess"></param>
        /// <returns></returns>
        public static async Task<Paged<TDestination>> GetPagedCriteriaProjectionAsync<TSource, TDestination>(
            this IRepository<TSource> repository,
            PagedQuery query,
            Expression<Func<TSource, TDestination>> projection,
            Func<IQueryable<TSource>, IQueryable<TSource>> criteria = null,
            Func<IEnumerable<TSource>, IEnumerable<TDestination>, Task> postProcess = null)
        {
            // Read only after GetProjectedListAsync completes, so it is 0 if the callback did not
            // run before that task finished.
            var totalCount = 0;
            IEnumerable<TSource> initialList = null;
            var list =
                await
                repository
                    .GetProjectedListAsync(q =>
                    {
                        if (criteria != null)
                            q = criteria(q);

                        totalCount = q.Count();

                        q = q.ApplyPaging(query).AsQueryable();
                        // Runs the paged source query for the entities inside the callback, apart
                        // from the projected query returned below.
                        initialList = q.ToArray();

                        return q.Select(projection);
                    });

            // postProcess is awaited with the entities and projections before the page and total
            // are wrapped.
            if (postProcess != null)
                await postProcess.Invoke(initialList, list);

            return list.AsPaged(query, totalCount);
        }



        /// <summary>
        /// Get paged list from tail asynchronously. Please user GetPagedTailCriteriaProjectionAsync.
        /// </summary>
        /// <typeparam name="TSource"></typeparam>
        /// <typeparam name="TDestination"></typeparam>
        /// <param name="repository"></param>
        /// <param name="query"></param>
        /// <param name="projection"></param>
        /// <param name="criteria"></param>
        /// <param name="postProcess"></param>
        /// <returns></returns>
        [Obsolete("Please use GetPagedTailCriteriaProjectionAsync")]
        public static Task<Paged<TDestination>> GetPagedTailProjectionAsync<TSource, TDestination>(
            this IRepository<TSource> repository,
            PagedQuery query,
            Expression<Func<TSource, TDestination>> projection,
            Expression<Func<TSource, bool>> criteria = null,
            Func<IEnumerable<TSource>, IEnumerable<TDestination>, Task> postProcess = null)
        =>
            repository.GetPagedTailCriteriaProjectionAsync(query, projection, q => q.Where(criteria ?? (x => true)), postProcess);



        /// <summary>
        /// Get paged list from tail asynchronously.
        /// </summary>
        /// <typeparam name="TSource"></typeparam>
        /// <typeparam name="TDestination"></typeparam>
        /// <param name="repository"></param>
        /// <param name="query"></param>
        /// <param name="projection"></param>
        /// <param name="criteria"></param>
        /// <param name="postProcess"></param>
        /// <returns></returns>
        public static async Task<Paged<TDestination>> GetPagedTailCriteriaProjectionAsync<TSource, TDestination>(
            this IRepository<TSource> repository,
            PagedQuery query,
            Expression<Func<TSource, TDestination>> projection,
            Func<IQueryable<TSource>, IQueryable<TSource>> criteria = null,
            Func<IEnumerable<TSource>, IEnumerable<TDestination>, Task> postProcess = null)
        {
            // Stays null, and postProcess then receives null, if the repository does not run the
            // callback.
            IEnumerable<TSource> initialList = null;
            var list =
                await
                repository
                    .GetProjectedListAsync(q =>
                    {
                        if (criteria != null)
                            q = criteria(q);

                        q = q.ApplyPaging(query).AsQueryable();
                        // Loads the page's entities for postProcess, apart from the projected
                        // query returned below.
                        initialList = q.ToArray();

                        return q.Select(projection);
                    });

            // postProcess is awaited before the page is wrapped without a total.
            if (postProcess != null)
                await postProcess.Invoke(initialList, list);

            return list.AsPaged(query);
        }
    }
}
