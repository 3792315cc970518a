/*
 * Extends the OAuth session data with a CacheManager created in the constructor, so cached lookups
 * live as long as the session entry holding them.
 */
using PriraTor.Connectors.Sdk.Cache;
using PriraTor.Connectors.Sdk.OAuth;

namespace PriraTor.Connectors.FinancialEdgeNxt.Client
{
    internal class SessionData : PriraTor.Connectors.Sdk.OAuth.SessionData
    {
        public CacheManager Cache
        {
            get;
        }

        public SessionData(OAuthClient client, PriraTor.Connectors.Sdk.OAuth.Token token = null) : base(client, token)
        {
            this.Cache = new CacheManager();
        }
    }
}
