/*
 * Pages a sequence by zero-based page number: Page 2 with PageSize 10 skips 20 items and takes 10,
 * while a PageSize of zero or less returns everything.
 */
using System.Collections.Generic;
using System.Linq;

namespace Common.Queries
{
    public class PagedQuery
    {
        public int Page { get; set; }

        public int PageSize { get; set; }

        public virtual IEnumerable<T> Apply<T>(IEnumerable<T> list)
        {
            var query = list.AsQueryable();

            if (Take() > 0)
            {
                query = query.Skip(Skip()).Take(Take());
            }

            return query;
        }
        
        public int Skip() => PageSize * Page;

        public int Take() => PageSize;
    }
}
