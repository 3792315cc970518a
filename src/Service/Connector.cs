using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using PriraTor.Connectors.FinancialEdgeNxt.Service.Actions;
using PriraTor.Connectors.FinancialEdgeNxt.SkyApi;
using PriraTor.Connectors.Sdk.Cache;
using PriraTor.Connectors.Sdk.Core;
using PriraTor.Connectors.Sdk.Service;
using PriraTor.Connectors.Sdk.Service.Actions.Upload;
using PriraTor.Connectors.Sdk.Service.Authorisation;

namespace PriraTor.Connectors.FinancialEdgeNxt.Service
{
    /// <summary>
    /// Connector entry point for the host's background service; the service signs the user in
    /// and hands each call the authorisation to use.
    /// </summary>
    public class Connector : IConnector
    {
        public string Id { get; } = "FinancialEdgeNxt";

        public string DisplayName { get; } = "Financial Edge NXT";

        public void RegisterActions(IContext context, IConnectorActions actions)
        {
            actions.RegsiterType<IUpload, PurchaseInvoiceUpload>(() => { return new PurchaseInvoiceUpload(this); });
        }

        public AccountsPayableClient CreateAccountsPayableClient(IContext context, ISettings connection_settings, ClientAuthorisation client_authorisation)
        {
            return AccountsPayableClient.CreateFromSession(new Session(client_authorisation));
        }

        /// <summary>
        /// Sends each request with the access token the service handed in, and none when it
        /// handed in none.
        /// </summary>
        private class Session : SkyApi.ISession
        {
            private static readonly HttpClient _httpClient = new HttpClient();

            private readonly ClientAuthorisation _clientAuthorisation;

            public Session(ClientAuthorisation client_authorisation)
            {
                _clientAuthorisation = client_authorisation;
            }

            public CacheManager Cache { get; } = new CacheManager();

            public Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellation_token = default)
            {
                if (!string.IsNullOrEmpty(_clientAuthorisation?.AccessToken))
                {
                    request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", _clientAuthorisation.AccessToken);
                }

                return _httpClient.SendAsync(request, cancellation_token);
            }
        }
    }
}
