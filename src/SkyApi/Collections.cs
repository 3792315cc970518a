using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace PriraTor.Connectors.FinancialEdgeNxt.SkyApi
{
/// <summary>
/// Delegate defining method for synchronous service request for fetching a single page
/// </summary>
/// <typeparam name="T">PageResult item</typeparam>
/// <param name="offset">Offset of first item for page</param>
/// <param name="limit">Limit of total number of items for page</param>
/// <returns><see cref="PageResult{T}"/></returns>
internal delegate PageResult<T> FetchPageDelegate<T>(int offset, int limit);

/// <summary>
/// Delegate defining method for asynchronous service request for fetching a single page
/// </summary>
/// <typeparam name="T">PageResult item</typeparam>
/// <param name="offset">Offset of first item for page</param>
/// <param name="limit">Limit of total number of items for page</param>
/// <returns><see cref="Task{TResult}"/> representing value returned from awaiting the async operation</returns>
internal delegate Task<PageResult<T>> FetchPageAsyncDelegate<T>(int offset, int limit);
}

namespace PriraTor.Connectors.FinancialEdgeNxt.SkyApi
{
/// <summary>
/// One page of a list, and the count of the whole list
/// </summary>
internal class PageResult<T> {
	public PageResult(int total_count, IEnumerable<T> items) {
		TotalCount = total_count;
		Items = items ?? Enumerable.Empty<T>();
	}

	public int TotalCount { get; }

	public IEnumerable<T> Items { get; }
}

/// <summary>
/// Fetches page after page until the count is reached or a page comes back short
/// </summary>
internal static class CollectionUtil {
	public const int DEFAULT_PAGE_SIZE = 100;

	public static List<T> GetAll<T>(FetchPageDelegate<T> fetch_page, int page_size = DEFAULT_PAGE_SIZE) {
		return GetAllAsync<T>((offset, limit) => Task.FromResult(fetch_page(offset, limit)), page_size).GetAwaiter().GetResult();
	}

	public static async Task<List<T>> GetAllAsync<T>(FetchPageAsyncDelegate<T> fetch_page, int page_size = DEFAULT_PAGE_SIZE) {
		var items = new List<T>();
		while (true) {
			var page = await fetch_page(items.Count, page_size).ConfigureAwait(false);
			var page_items = page.Items.ToList();
			items.AddRange(page_items);
			if (page_items.Count < page_size || items.Count >= page.TotalCount)
				return items;
		}
	}
}
}
