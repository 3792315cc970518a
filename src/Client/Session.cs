/*
 * Client-side session that keeps the CacheManager handed in with SessionData alongside the base
 * ClientSession state. Both invalidation and log-out route through one private method that logs
 * and clears that cache, so cached data does not outlive the session's validity.
 */
using System.Diagnostics;
using System.Net.Http;
using Blackbaud.SkyApi.AccountsPayable;
using PriraTor.Connectors.FinancialEdgeNxt.SkyApi;
using PriraTor.Connectors.Sdk;
using PriraTor.Connectors.Sdk.Cache;
using PriraTor.Connectors.Sdk.Client;
using PriraTor.Connectors.Sdk.Client.Actions.Common;
using PriraTor.Connectors.Sdk.Client.Actions.Upload;
using PriraTor.Connectors.Sdk.Connection;
using PriraTor.Connectors.Sdk.Core;
using PriraTor.Connectors.Sdk.Extensions;
using PriraTor.Connectors.Sdk.OAuth;

namespace PriraTor.Connectors.FinancialEdgeNxt.Client
{
    internal class Session : ClientSession, SkyApi.ISession
    {
        public CacheManager Cache { get; }

        public Session(IContext context, SessionData session_data, ITokenStore token_store, IAuthorizationProvider authorisation_provider, SafeWindowHandle owner_window = null, ISetting form_position = null)
            : base(context, session_data.Client, token_store, authorisation_provider, owner_window, form_position)
        {
            // The cache comes from session_data rather than being created here, so its lifetime is
            // managed by whoever built the SessionData.
            Cache = session_data.Cache;
        }

        /// <summary>
        /// Invalidation and log-out share InvalidateCache so both paths clear the cache the same
        /// way.
        /// </summary>
        public override void OnInvalidate()
        {
            InvalidateCache();
        }

        public override void OnLogOut()
        {
            InvalidateCache();
        }

        private void InvalidateCache()
        {
            Logger.LogDebugMessage(LogLevel.Debug, "Invalidating session cache");

            // Clears the whole cache, not only entries tied to this session.
            Cache.Clear();
        }
    }
}
