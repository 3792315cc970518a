/*
 * Defines a client that exposes its session, and a session that extends the SDK's OAuth session
 * with a cache.
 */
using PriraTor.Connectors.Sdk.OAuth;
using PriraTor.Connectors.Sdk.Cache;

namespace PriraTor.Connectors.FinancialEdgeNxt.SkyApi
{
public interface IApiClient {
	ISession Session { get; }
}

/// <summary>
/// The base is fully qualified because this interface reuses the SDK's ISession name.
/// </summary>
public interface ISession : PriraTor.Connectors.Sdk.OAuth.ISession {
	CacheManager Cache { get; }
}
}
