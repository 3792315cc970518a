/*
 * Checks the client connector's connection settings and OAuth sign-in, how its clients share
 * cached session data, and the authorisation rules that stop a client from being created. Each
 * test builds its own ClientHost, which fills in the client id, secret, redirect URI and
 * authorisation type before the checks run.
 */
using System;
using System.Linq;
using PriraTor.Connectors.Sdk.OAuth;
using Xunit;

namespace FinancialEdgeNxt.Tests
{
    /// <summary>Jobs 1 and 2: connection settings, OAuth sign-in and the session rules.</summary>
    [Collection("api")]
    public class ConnectorTests
    {
        [Fact]
        public void SignIn_stores_a_new_token_and_a_bad_redirect_uri_keeps_the_old_one()
        {
            var host = new ClientHost();
            // The settings come back in exactly this order, and the form position setting is
            // defined but hidden.
            Assert.Equal(new[] { "ClientId", "ClientSecret", "RedirectUri", "AuthorisationType", "AuthorisationToken", "AuthorisationFormPosition" }, host.ConnectionSettings.Select(s => s.Id));
            Assert.False(host.ConnectionSettings["AuthorisationFormPosition"].Visible);

            // Browsing the token setting runs the sign-in and stores the serialised token as the
            // setting's value.
            host.ConnectionSettings.Browse("AuthorisationToken", host.Context);
            var token = TokenSerializer.Deserialize(host.ConnectionSettings["AuthorisationToken"].Value);
            Assert.False(string.IsNullOrEmpty(token.AccessToken));

            // The value from before a failing sign-in is kept to prove that the failure leaves it
            // untouched. The failure is reported as a user error prefixed "OnBrowseSetting Ex:"
            // rather than thrown.
            var stored = host.ConnectionSettings["AuthorisationToken"].Value;
            host.ConnectionSettings["RedirectUri"].Value = "not a uri";
            host.ConnectionSettings.Browse("AuthorisationToken", host.Context);
            Assert.Equal(stored, host.ConnectionSettings["AuthorisationToken"].Value);
            Assert.Contains(host.Context.UserErrors, e => e.StartsWith("OnBrowseSetting Ex:"));
        }

        [Fact]
        public void Clients_share_one_session_data_per_client_id_secret_and_type()
        {
            var host = new ClientHost();
            var payable = host.Connector.CreateAccountsPayableClient(host.Context, host.ConnectionSettings);
            var ledger = host.Connector.CreateGeneralLedgerClient(host.Context, host.ConnectionSettings);
            // Two clients made from the same settings share one session cache object, compared by
            // reference.
            Assert.Same(payable.Session.Cache, ledger.Session.Cache);

            // Changing only the secret gives a different cache, since the secret is part of what
            // decides sharing.
            host.ConnectionSettings["ClientSecret"].Value = "other secret";
            Assert.NotSame(payable.Session.Cache, host.Connector.CreateAccountsPayableClient(host.Context, host.ConnectionSettings).Session.Cache);

            // After Unload and Load, a new general ledger client is checked against the cache of
            // the one created before them.
            host.Connector.Unload(host.Context);
            host.Connector.Load(host.Context);
            Assert.NotSame(ledger.Session.Cache, host.Connector.CreateGeneralLedgerClient(host.Context, host.ConnectionSettings).Session.Cache);
        }

        [Theory]
        [InlineData("Implicit", true, false, "{}", "Authorisation type 'Implicit' is not supported")]
        [InlineData("Implicit", false, true, "{}", "Authorisation type 'Implicit' is not supported")]
        [InlineData("Password", false, false, "", "Authorisation Type 'Password' is not valid")]
        [InlineData("Authorization Code", false, true, "", "No authorisation token found.")]
        public void Session_rules_refuse(string type, bool routing, bool service, string token, string message)
        {
            // Implicit is refused both in routing mode and as a service. Password is refused as
            // invalid, and Authorization Code as a service fails when no token is stored. In every
            // row creating the client throws, and the message must start with the expected text.
            var host = new ClientHost(type);
            host.Context.RoutingMode = routing;
            host.Context.RunningAsService = service;
            host.ConnectionSettings["AuthorisationToken"].Value = token;
            var error = Assert.ThrowsAny<Exception>(() => host.Connector.CreateAccountsPayableClient(host.Context, host.ConnectionSettings));
            Assert.StartsWith(message, error.Message);
        }
    }
}
