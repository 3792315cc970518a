using System;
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
