/*
 * Describes one page of results, giving its position, size and optional total count; the generic
 * form also enumerates the page's items.
 */
using System.Collections.Generic;

namespace Common.Collections
{
	public interface IPaged
	{
		bool HasNextPage { get; }
		bool HasPreviousPage { get; }
		bool IsFirstPage { get; }
		bool IsLastPage { get; }
		int PageIndex { get; set; }
		int Pages { get; }
		int PageSize { get; set; }
		/// <summary>
		/// Nullable, so the total item count may be unknown.
		/// </summary>
		int? TotalItems { get; set; }
	}

	public interface IPaged<T> : IPaged, IEnumerable<T>
	{
		IEnumerable<T> Items { get; set; }
	}
}
