/*
 * Paging helpers that turn a PagedQuery into skip/take over a sequence and wrap one page plus the
 * full item count into Paged results. Skip and Take derive the offset and page length from a
 * zero-based Page and PageSize, and Apply uses them. AsPaged and both GetPaged overloads count the
 * whole sequence first and then page it. ProjectablePageable holds a source and a query and runs
 * the projection only when Select is called. Small null/default helpers and a
 * repository-to-queryable shim sit alongside.
 */
namespace Common.Handlers
{
    using Collections;
    using Common.Queries;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Linq.Expressions;

    public static class Extensions
    {
        public static IEnumerable<T> Apply<T>(this PagedQuery query, IEnumerable<T> list)
        {
            IQueryable<T> collection = list.AsQueryable();

            // A PageSize of zero or less skips paging and returns the whole sequence; otherwise
            // Page 2 with PageSize 10 skips 20 items and takes 10.
            if (query.Take() > 0)
                collection = collection
                    .Skip(query.Skip())
                    .Take(query.Take());

            return collection;
        }

        public static Paged<TModel> AsPaged<TModel>(this IQueryable<TModel> list, PagedQuery query)
        {
            // Total is counted over the unpaged source, so it reflects every matching item rather
            // than just the page; the page itself is then materialized with ToList.
            var total = list.AsQueryable().Count();
            var paged = query.Apply(list).ToList().AsQueryable();

            return new Paged<TModel>(paged, total, query.PageSize, query.Page);
        }

        public static ProjectablePageable<TModel> AsPagedProjection<TModel>(this IQueryable<TModel> list, PagedQuery query)
        {
            return new ProjectablePageable<TModel>(list, query);
        }

        public static Paged<T> GetPaged<T>(this PagedQuery query, IEnumerable<T> list)
        {
            var total = list.AsQueryable().Count();

            return new Paged<T>(query.Apply(list), total, query.PageSize, query.Page);
        }

        public static Paged<TViewModel> GetPaged<TModel, TViewModel>(this PagedQuery query, IEnumerable<TModel> list, Expression<Func<TModel, TViewModel>> projection)
        {
            var collection = list.AsQueryable();
            var total = collection.Count();

            // The projection runs after Skip/Take, so only the items on the page are projected,
            // and ToList materializes them before the Paged result is built.
            return new Paged<TViewModel>(
                query.Apply(collection).AsQueryable().Select(projection).ToList(), total, query.PageSize, query.Page);
        }

        public static int Skip(this PagedQuery query)
        {
            // Page is zero-based: page 0 starts at item 0, page 1 at item PageSize.
            return query.PageSize * query.Page;
        }

        public static int Take(this PagedQuery query)
        {
            return query.PageSize;
        }

        public static string EmptyIfNull(this string s)
        {
            return s ?? string.Empty;
        }

        public static T ValueOrDefault<T>(this T s, T defaultValue)
        {
            // The value is compared with default(T), so 0, false or null all yield defaultValue;
            // any other value is returned as is.
            if (!Equals(default(T), s))
                return s;

            return defaultValue;
        }

        internal static IQueryable<T> Select<T>(this IReadRepository<T> queryable)
        {
            return queryable.AsQueryable();
        }

        public sealed class ProjectablePageable<TSource>
        {
            private readonly PagedQuery _query;
            private readonly IQueryable<TSource> _source;

            public ProjectablePageable(IQueryable<TSource> source, PagedQuery query)
            {
                _source = source;
                _query = query;
            }

            public IPaged<TViewModel> Select<TViewModel>(Expression<Func<TSource, TViewModel>> projection,
                Action<TViewModel> each = null)
            {
                var result = _query.GetPaged(_source, projection);

                // The optional callback runs once for each projected item of the page, after
                // paging and before the result is returned.
                if (each != null)
                    result.Items.AsQueryable().ToList().ForEach(each);

                return result;
            }
        }
    }
}
