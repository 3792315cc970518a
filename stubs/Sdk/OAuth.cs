// Stand-in for the host's connector SDK: OAuth sessions and token stores. Sign-in is a plain
// stand-in that hands out a new token instead of showing a login window.
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Newtonsoft.Json;
using PriraTor.Connectors.Sdk.Client;
using PriraTor.Connectors.Sdk.Core;

namespace PriraTor.Connectors.Sdk.OAuth
{
    /// <summary>Sends API requests signed with the session's access token.</summary>
    public interface ISession
    {
        Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellation_token = default);
    }

    public class OAuthClient
    {
        public string ClientId { get; set; }

        public string ClientSecret { get; set; }

        public Uri RedirectUri { get; set; }
    }

    public class Token
    {
        public string AccessToken { get; set; }

        public DateTime ExpiresAt { get; set; }
    }

    public static class TokenSerializer
    {
        public static string Serialize(Token token) => JsonConvert.SerializeObject(token);

        public static Token Deserialize(string text) => string.IsNullOrEmpty(text) ? null : JsonConvert.DeserializeObject<Token>(text);
    }

    public class SessionData
    {
        public SessionData(OAuthClient client, Token token = null)
        {
            Client = client;
            Token = token;
        }

        public OAuthClient Client { get; }

        public Token Token { get; set; }
    }

    public interface ITokenStore
    {
        Token LoadToken();

        void SaveToken(Token token);
    }

    /// <summary>Keeps the token serialised in a setting, so it outlives the connector.</summary>
    public class SettingTokenStore : ITokenStore
    {
        private readonly ISetting _setting;

        public SettingTokenStore(IContext context, ISetting setting) => _setting = setting;

        public Token LoadToken() => TokenSerializer.Deserialize(_setting.Value);

        public void SaveToken(Token token) => _setting.Value = TokenSerializer.Serialize(token);
    }

    /// <summary>Keeps the token on the session data only.</summary>
    public class MemoryTokenStore : ITokenStore
    {
        private readonly SessionData _session_data;

        public MemoryTokenStore(IContext context, SessionData session_data) => _session_data = session_data;

        public Token LoadToken() => _session_data.Token;

        public void SaveToken(Token token) => _session_data.Token = token;
    }

    public enum GrantTypes { AuthorizationCode, Implicit }

    public class AuthorizationServer
    {
        public AuthorizationServer(Uri authorization_endpoint, Uri token_endpoint)
        {
            AuthorizationEndpoint = authorization_endpoint;
            TokenEndpoint = token_endpoint;
        }

        public Uri AuthorizationEndpoint { get; }

        public Uri TokenEndpoint { get; }
    }

    public interface IAuthorizationProvider
    {
        GrantTypes GrantType { get; }

        AuthorizationServer Server { get; }
    }

    public static class AuthorizationProviderFactory
    {
        private class Provider : IAuthorizationProvider
        {
            public GrantTypes GrantType { get; set; }

            public AuthorizationServer Server { get; set; }
        }

        public static IAuthorizationProvider Create(GrantTypes grant_type, AuthorizationServer server)
        {
            return new Provider { GrantType = grant_type, Server = server };
        }
    }

    public class SafeWindowHandle : IWin32Window
    {
        public IntPtr Handle { get; private set; }

        public static SafeWindowHandle FromWindow(IWin32Window window)
        {
            return window == null ? null : new SafeWindowHandle { Handle = window.Handle };
        }
    }

    public static class OAuthUtil
    {
        /// <summary>Stand-in sign-in: no window, a new access token valid for an hour.</summary>
        public static Task<Token> ShowLoginWindowAndGetAccessTokenAsync(IContext context, OAuthClient client, IAuthorizationProvider provider, SafeWindowHandle owner, ISetting form_position)
        {
            context.LogDebugMessage(LogLevel.Debug, $"Signing in client '{client.ClientId}' ({provider.GrantType})");
            return Task.FromResult(new Token { AccessToken = Guid.NewGuid().ToString("N"), ExpiresAt = DateTime.UtcNow.AddHours(1) });
        }
    }

    /// <summary>
    /// An interactive client's session: takes the token from its store, signing in when there is
    /// none or it has expired, and invalidates itself when the API refuses the token.
    /// </summary>
    public abstract class ClientSession : ISession
    {
        private static readonly HttpClient _http_client = new HttpClient();

        private readonly IContext _context;
        private readonly OAuthClient _client;
        private readonly ITokenStore _token_store;
        private readonly IAuthorizationProvider _authorisation_provider;
        private readonly SafeWindowHandle _owner_window;
        private readonly ISetting _form_position;

        protected ClientSession(IContext context, OAuthClient client, ITokenStore token_store, IAuthorizationProvider authorisation_provider, SafeWindowHandle owner_window = null, ISetting form_position = null)
        {
            _context = context;
            _client = client;
            _token_store = token_store;
            _authorisation_provider = authorisation_provider;
            _owner_window = owner_window;
            _form_position = form_position;
        }

        public ILogger Logger => _context;

        public virtual void OnInvalidate() { }

        public virtual void OnLogOut() { }

        public async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellation_token = default)
        {
            var token = _token_store.LoadToken();
            if (token == null || token.ExpiresAt <= DateTime.UtcNow)
            {
                token = await OAuthUtil.ShowLoginWindowAndGetAccessTokenAsync(_context, _client, _authorisation_provider, _owner_window, _form_position).ConfigureAwait(false);
                _token_store.SaveToken(token);
            }
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token.AccessToken);
            var response = await _http_client.SendAsync(request, cancellation_token).ConfigureAwait(false);
            if (response.StatusCode == System.Net.HttpStatusCode.Unauthorized) OnInvalidate();
            return response;
        }
    }
}
