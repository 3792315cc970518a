/*
 * Connects the host to an accounts payable and general ledger web API over OAuth. RegisterActions
 * exposes browse, lookup and upload actions and passes this connector to each, so they can call
 * CreateAccountsPayableClient or CreateGeneralLedgerClient. Those methods build an OAuth client
 * from the connection settings and reuse or create session data in _sessions. They choose an
 * authorization provider and a token store from the authorisation type and the host mode, then
 * wrap everything in a Session. Load must run before any client is created because it allocates
 * _sessions. Sign-in from the settings panel stores a serialized token in a setting, which
 * background runs later read.
 */
using PriraTor.Connectors.FinancialEdgeNxt.SkyApi;
using PriraTor.Connectors.FinancialEdgeNxt.Client.Actions;
using PriraTor.Connectors.Sdk.Client;
using PriraTor.Connectors.Sdk.Client.Actions;
using PriraTor.Connectors.Sdk.Core;
using PriraTor.Connectors.Sdk.OAuth;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Forms;
using PriraTor.Connectors.Sdk.Cache;

namespace PriraTor.Connectors.FinancialEdgeNxt.Client
{
    public class Connector : IConnector
    {
        public string Id { get; } = "FinancialEdgeNxt";

        public string DisplayName { get; } = "Financial Edge NXT";

        public string Description { get; } = "Financial Edge NXT connector";

        public string DocumentationPath { get; } = "";

        /// <summary>
        /// Choices offered by the Authorisation Type list setting; each must match a case in
        /// AuthorisationProviderFactory, or creating a client throws.
        /// </summary>
        private readonly string[] AUTHORISATION_TYPES = new string[] { AUTHORIZATION_CODE, IMPLICIT };

        /// <summary>
        /// Setting IDs serve as keys both when SettingDefinitions declares the settings and when
        /// the other methods read them back, so the two uses must stay in step.
        /// </summary>
        private const string CLIENT_ID = "ClientId";

        private const string CLIENT_SECRET = "ClientSecret";

        private const string REDIRECT_URI = "RedirectUri";

        private const string AUTHORISATION_TYPE = "AuthorisationType";

        private const string AUTHORISATION_FORM_POSITION = "AuthorisationFormPosition";

        private const string AUTHORISATION_TOKEN = "AuthorisationToken";

        /// <summary>
        /// Values of the Authorisation Type setting, compared verbatim in
        /// AuthorisationProviderFactory.
        /// </summary>
        private const string IMPLICIT = "Implicit";

        private const string AUTHORIZATION_CODE = "Authorization Code";

        private const string SKYAPI_APPLICATIONS_URL = "https://developerapp.sky.blackbaud.com/applications";

        /// <summary>
        /// Keyed by client ID, secret and authorisation type, so clients created with the same
        /// credentials share one session's token and cache. Created in Load and cleared in Unload.
        /// </summary>
        private Dictionary<SessionKey, SessionData> _sessions;

        /// <summary>
        /// Each registration supplies a factory that hands this connector to the new action, which
        /// is how actions reach the client-creation methods.
        /// </summary>
        public void RegisterActions(IContext context, IConnectorActions actions)
        {
            actions.RegsiterType<IKfiBrowse, KfiBrowseAccounts>(()                 => { return new KfiBrowseAccounts(this); });
            actions.RegsiterType<IKfiBrowse, KfiBrowseInvoices>(()                 => { return new KfiBrowseInvoices(this); });
            actions.RegsiterType<IKfiBrowse, KfiBrowseAddresses>(()                => { return new KfiBrowseAddresses(this); });
            actions.RegsiterType<IKfiBrowse, KfiBrowseInvoiceCustomFields>(()      => { return new KfiBrowseInvoiceCustomFields(this); });
            actions.RegsiterType<IKfiBrowse, KfiBrowseInvoiceCustomFieldValues>(() => { return new KfiBrowseInvoiceCustomFieldValues(this); });
            actions.RegsiterType<IKfiBrowse, KfiBrowseProjects>(()                 => { return new KfiBrowseProjects(this); });
            actions.RegsiterType<IKfiBrowse, KfiBrowseTransactionCodes>(()         => { return new KfiBrowseTransactionCodes(this); });
            actions.RegsiterType<IKfiBrowse, KfiBrowseTransactionCodeValues>(()    => { return new KfiBrowseTransactionCodeValues(this); });
            actions.RegsiterType<IKfiBrowse, KfiBrowseVendors>(()                  => { return new KfiBrowseVendors(this); });

            actions.RegsiterType<IKfiBrowse, VendorDefaultBoxNumbersLookup>(()     => { return new VendorDefaultBoxNumbersLookup(this); });
            actions.RegsiterType<IKfiBrowse, VendorInvoiceLookup>(()               => { return new VendorInvoiceLookup(this); });
            
            actions.RegsiterType<IUploadDocument, PurchaseInvoiceUpload>(()        => { return new PurchaseInvoiceUpload(this); });
            actions.RegsiterType<IUploadDocument, PurchaseInvoiceAttachmentUpload>(() => { return new PurchaseInvoiceAttachmentUpload(this); });
        }

        /// <summary>
        /// The sign-in setting gets a browse button handled by OnBrowseSetting, and its value is
        /// the serialized token that TokenStoreFactory later checks for.
        /// </summary>
        public bool SettingDefinitions(IContext context, ISettings connection_settings)
        {            
            connection_settings.AddTextSetting(CLIENT_ID, "Client ID", $"ID for the application registered at {SKYAPI_APPLICATIONS_URL}", ConnectorTextBoxValidations.AlwaysValid, "", "", "");
            connection_settings.AddPasswordSetting(CLIENT_SECRET, "Client Secret", $"Secret for the application registered at {SKYAPI_APPLICATIONS_URL}", "", "", "");
            connection_settings.AddTextSetting(REDIRECT_URI, "Redirect URI", "Redirect URI (localhost only) for the application registered at ID of the application registered at " + SKYAPI_APPLICATIONS_URL, ConnectorTextBoxValidations.AlwaysValid, "", "", "");
            // Defaults to Implicit, and its value is limited to the entries of
            // AUTHORISATION_TYPES.
            connection_settings.AddListSetting(AUTHORISATION_TYPE, "Authorisation Type", $"The OAuth authorisation type to use, default is Implicit. Only use Authorization Code for background tasks (such as Routing) where UI interaction is not possible", ConnectorEditModes.ReadOnly, IMPLICIT, AUTHORISATION_TYPES, "", "");
            connection_settings.AddBrowseSetting(AUTHORISATION_TOKEN, "OAuth Sign-In", $"Sign-in and store authorisation token. User will be prompted to login again once authorisation expires (except for when running PriraTor Server).", ConnectorBrowseButtons.Normal, ConnectorEditModes.Editable, "", "", "");
            // Hidden from the user; handed to the login window code as form_position.
            connection_settings.AddTextSetting(AUTHORISATION_FORM_POSITION, "Authorisation Form Position", "Stores the Authorisation Form size and position", ConnectorTextBoxValidations.AlwaysValid, "", "", "");
            connection_settings[AUTHORISATION_FORM_POSITION].Visible = false;

            connection_settings.SettingBrowsing += OnBrowseSetting;

            return true;
        }

        /// <summary>
        /// Handles only the sign-in setting's button. It reads the current, possibly unsaved,
        /// values from e.ActionSettings, runs the login window and writes the serialized token into
        /// e.NewValue. Any failure is logged and reported to the user, and e.NewValue is then left
        /// unset; for example, an empty or malformed redirect URI makes new Uri throw.
        /// </summary>
        private void OnBrowseSetting(object sender, SettingBrowsingEventArgs e)
        {
            try
            {
                switch (e.CurrentSetting.Id)
                {
                    case AUTHORISATION_TOKEN:
                        {
                            var oauth_client = new OAuthClient()
                            {
                                ClientId = e.ActionSettings[CLIENT_ID].Value,
                                ClientSecret = e.ActionSettings[CLIENT_SECRET].Value,
                                RedirectUri = new Uri(e.ActionSettings[REDIRECT_URI].Value)
                            };

                            var authorisation_type = e.ActionSettings[AUTHORISATION_TYPE].Value;

                            // Throws for Implicit in routing or service mode and for unknown
                            // types; the catch below reports the error.
                            IAuthorizationProvider authorisation_provider = AuthorisationProviderFactory(e.Context, authorisation_type);
                            
                            ITokenStore token_store = new SettingTokenStore(e.Context, e.ActionSettings[AUTHORISATION_TOKEN]);
                            
                            ISetting form_position = e.ActionSettings[AUTHORISATION_FORM_POSITION];                            

                            var owner_window = SafeWindowHandle.FromWindow(e.Context.OwnerWindow);

                            // The async login starts on a thread-pool thread and is then waited
                            // on, so its continuations don't need the calling thread, which stays
                            // blocked here.
                            var access_token = Task.Run(() => OAuthUtil.ShowLoginWindowAndGetAccessTokenAsync(e.Context, oauth_client, authorisation_provider, owner_window, form_position)).GetAwaiter().GetResult();

                            e.NewValue = TokenSerializer.Serialize(access_token);
                            
                            e.Context.LogDebugMessage(LogLevel.DebugLevel_3, "New OAuth Token stored");
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                e.Context.LogException(LogLevel.NormalLevel_1, ex);
                e.Context.LogUserErrorMessage("OnBrowseSetting Ex: " + ex.Message);
            }
        }

        /// <summary>
        /// Maps the authorisation type setting to a grant type against fixed authorization and
        /// token endpoints. Implicit is refused in routing or service mode, Authorization Code is
        /// accepted in every mode, and any other string throws.
        /// </summary>
        private IAuthorizationProvider AuthorisationProviderFactory(IContext context, string authorisation_type)
        {
            var authorization_server = new AuthorizationServer(
                new Uri("https://oauth2.sky.blackbaud.com/authorization"),
                new Uri("https://oauth2.sky.blackbaud.com/token")
            );
            
            switch (authorisation_type)
            {
                case AUTHORIZATION_CODE:
                    return AuthorizationProviderFactory.Create(GrantTypes.AuthorizationCode, authorization_server);

                case IMPLICIT:
                    if (context.RoutingMode || context.RunningAsService)
                    {
                        throw new Exception($"Authorisation type 'Implicit' is not supported when using this connector in a background service, please switch to Authorization Code and sign-in.");
                    }
                    return AuthorizationProviderFactory.Create(GrantTypes.Implicit, authorization_server);

                default:
                    throw new Exception($"Authorisation Type '{authorisation_type}' is not valid");
            }
        }

        /// <summary>
        /// Chooses where the token is kept. A service with no stored token fails at once. Routing
        /// mode, service mode or an existing stored token use the setting, so a token from the
        /// settings panel is read and updated there. Otherwise, for example in interactive use with
        /// an empty token setting, the token is tied to session_data, which Unload drops from
        /// _sessions.
        /// </summary>
        private ITokenStore TokenStoreFactory(IContext context, ISettings connection_settings, SessionData session_data)
        {
            if (context.RunningAsService && string.IsNullOrEmpty(connection_settings[AUTHORISATION_TOKEN].Value))
            {
                throw new Exception("No authorisation token found. OAuth Sign-In must be performed in the connection settings panel before this connector can be used in a background service.");
            }

            if (context.RoutingMode || context.RunningAsService || !string.IsNullOrEmpty(connection_settings[AUTHORISATION_TOKEN].Value))
            {
                context.LogDebugMessage(LogLevel.DebugLevel_7, "Creating SettingTokenStore");
                return new SettingTokenStore(context, connection_settings[AUTHORISATION_TOKEN]);
            }
            else
            {
                context.LogDebugMessage(LogLevel.DebugLevel_7, "Creating MemoryTokenStore");
                return new MemoryTokenStore(context, session_data);
            }
        }

        /// <summary>
        /// Both public factories share CreateClientApi and differ only in which client type wraps
        /// the session.
        /// </summary>
        public AccountsPayableClient CreateAccountsPayableClient(IContext context, ISettings connection_settings)
        {
            return CreateClientApi(context, connection_settings, (session) => { return AccountsPayableClient.CreateFromSession(session); });
        }

        public GeneralLedgerClient CreateGeneralLedgerClient(IContext context, ISettings connection_settings)
        {
            return CreateClientApi(context, connection_settings, (session) => { return GeneralLedgerClient.CreateFromSession(session); });
        }

        /// <summary>
        /// Builds the session behind both client factories. It uses _sessions directly, so Load
        /// must have run first. new Uri throws if the redirect URI setting is empty or not a valid
        /// absolute URI.
        /// </summary>
        private THttpClientApi CreateClientApi<THttpClientApi>(IContext context, ISettings connection_settings, Func<SkyApi.ISession, THttpClientApi> client_factory)
        {            
            var oauth_client = new OAuthClient()
            {
                ClientId = connection_settings[CLIENT_ID].Value,
                ClientSecret = connection_settings[CLIENT_SECRET].Value,
                RedirectUri = new Uri(connection_settings[REDIRECT_URI].Value)
            };

            var authorisation_type = connection_settings[AUTHORISATION_TYPE].Value;
            var authorisation_form_position = connection_settings[AUTHORISATION_FORM_POSITION];

            // The key includes the secret, so changing the ID, secret or type starts new session
            // data, and the earlier entry stays in the dictionary.
            var session_key = new SessionKey(oauth_client, authorisation_type);
            
            if (_sessions.TryGetValue(session_key, out SessionData session_data))
            {
                context.LogDebugMessage(LogLevel.DebugLevel_3, $"Found existing session data: Key='{session_key.Client.ClientId}|{session_key.AuthorisationType}'");
            }
            else
            {
                context.LogDebugMessage(LogLevel.DebugLevel_3, $"Creating new session data: Key='{session_key.Client.ClientId}|{session_key.AuthorisationType}'");
                // New session data starts with a null token.
                session_data = new SessionData(oauth_client, null);
                _sessions.Add(session_key, session_data);
            }

            // Throws for Implicit in routing or service mode, so that setup error surfaces when a
            // client is first created.
            IAuthorizationProvider authorisation_provider = AuthorisationProviderFactory(context, authorisation_type);

            ITokenStore token_store = TokenStoreFactory(context, connection_settings, session_data);
            
            // A window handle is taken only when OwnerWindow is not a Form, or is a Form reached
            // from its own UI thread (InvokeRequired false). From any other thread the session
            // gets a null owner, so the form isn't read across threads.
            SafeWindowHandle owner_window = null;
            if (!(context.OwnerWindow is Form f) || !f.InvokeRequired)
            {
                owner_window = SafeWindowHandle.FromWindow(context.OwnerWindow);
            }

            context.LogDebugMessage(LogLevel.DebugLevel_3, "Creating session: ClientId='" + oauth_client.ClientId + "'");

            var session = new Session(
                context, 
                session_data, 
                token_store,
                authorisation_provider, 
                owner_window, 
                authorisation_form_position);
            
            // The caller's factory wraps the session in the typed API client.
            return client_factory(session);
        }

        #region Heartbeat
        /// <summary>
        /// Always reports OK without contacting the service.
        /// </summary>
        public ActionResult Heartbeat(IContext context)
        {
            return ActionResult.OK;
        }
        #endregion

        #region Load / Unload
        /// <summary>
        /// Creates a fresh session dictionary, discarding any sessions from an earlier load.
        /// </summary>
        public ActionResult Load(IContext context)
        {
            _sessions = new Dictionary<SessionKey, SessionData>();

            return ActionResult.OK;
        }

        /// <summary>
        /// Drops every cached session, with its cache and any in-memory token. The null-conditional
        /// makes this a no-op if Load never ran.
        /// </summary>
        public ActionResult Unload(IContext context)
        {
            _sessions?.Clear();
            return ActionResult.OK;
        }
        #endregion
    }
}
