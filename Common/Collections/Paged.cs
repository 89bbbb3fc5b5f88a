/*
 * Holds one page of a sequence with its position, and derives the page count and the first, last
 * and next flags from PageSize, PageIndex and the optional TotalItems. With a total, Pages is the
 * ceiling of TotalItems over PageSize and the flags compare against it. Without one, the flags
 * compare the count of Items with PageSize. Enumerating the object enumerates Items.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections;
using Newtonsoft.Json;

namespace Common.Collections
{
    [JsonObject]
    public sealed class Paged<T> : IPaged<T>
    {
        #region Fields

        int _pageSize;

        #endregion Fields

        #region Constructors

        public Paged(IEnumerable<T> enumerable, int? totalCount, int pageSize, int pageIndex)
        {
            this.Items = enumerable;
            this.TotalItems = totalCount;
            _pageSize = pageSize;
            this.PageIndex = pageIndex;
        }

        public Paged(IEnumerable<T> enumerable, int pageSize, int pageIndex)
        {
            this.Items = enumerable;
            this.TotalItems = null;
            _pageSize = pageSize;
            this.PageIndex = pageIndex;
        }

        /// <summary>
        /// PageSize and PageIndex stay 0, so Pages is 1 and this page counts as both first and
        /// last.
        /// </summary>
        public Paged(IEnumerable<T> enumerable)
        {
            this.Items = enumerable;
        }

        /// <summary>
        /// Items keeps the empty list from its initializer until deserialization sets it.
        /// </summary>
        [JsonConstructor]
        public Paged()
        {
        }

        #endregion Constructors

        #region Properties

        public bool HasNextPage
        {
            get
            {
                // With TotalItems 45 and PageSize 10, Pages is 5, so PageIndex 3 has a next page
                // and PageIndex 4 does not.
                if (this.TotalItems.HasValue)
                    return this.Pages > (this.PageIndex + 1);
                // Without a total, a full page is taken to mean more may follow; PageSize 0 is one page.
                return this.PageSize != 0 && this.Items.Count() == this.PageSize;
            }
        }

        public bool HasPreviousPage
        {
            get
            {
                return (this.PageIndex > 0);
            }
        }

        public bool IsFirstPage
        {
            get
            {
                return this.PageIndex == 0;
            }
        }

        public bool IsLastPage
        {
            get
            {
                if (this.TotalItems.HasValue)
                    // A total of 0 gives 0 pages, and the only (empty) page is then the last.
                    return (this.PageIndex + 1) >= this.Pages;
                // Items.Count() enumerates the sequence on every read; PageSize 0 is one page.
                return this.PageSize == 0 || this.Items.Count() < this.PageSize;
            }
        }

        public IEnumerable<T> Items { get; set; } = new List<T>();

        public int PageIndex { get; set; }

        public int Pages
        {
            get
            {
                // Checked first, because dividing by a zero PageSize gives infinity, which
                // Convert.ToInt32 rejects.
                if (this.PageSize == 0)
                    return 1;

                // Without a total, the page count is unknown and reported as 0.
                if (!this.TotalItems.HasValue)
                    return 0;

                // Dividing as a double keeps the fraction so Ceiling rounds up: 45 / 10.0 = 4.5
                // gives 5.
                var division = this.TotalItems.Value / Convert.ToDouble(this.PageSize);
                return Convert.ToInt32(Math.Ceiling(division));
            }
        }

        public int PageSize
        {
            get
            {
                return _pageSize;
            }
            set
            {
                _pageSize = value;
            }
        }

        public int? TotalItems { get; set; }

        #endregion Properties

        #region "Interfaces"

        IEnumerator<T> IEnumerable<T>.GetEnumerator()
        {
            return Items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return Items.GetEnumerator();
        }

        #endregion
    }
}
