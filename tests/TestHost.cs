/*
 * Supplies the shared test setup. A fixture starts a local API server once for the api collection,
 * and ClientHost loads the client connector, fills its connection settings and creates actions by
 * id. Tests call Create or GetFieldValues on a fresh host, then read its Context for user errors,
 * while server state is read back through ApiFixture.Table. Values.Of builds the nested
 * dictionaries that the upload tests turn into field sets.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using PriraTor.Connectors.Sdk.Client;
using PriraTor.Connectors.Sdk.Core;
using PriraTor.Connectors.Sdk.Host;
using SkyApiStandIn;
using Xunit;

namespace FinancialEdgeNxt.Tests
{
    /// <summary>The stand-in API server, started once for the tests that call the API.</summary>
    public class ApiFixture : IDisposable
    {
        public ApiFixture()
        {
            // The server loads its tables from data.json beside the test binaries.
            Server = new SkyApiServer(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data.json"));
            var port = SkyApiServer.FreePort();
            Server.Start(port);
            // The server's address is published through the SKYAPI_BASE_URL environment variable
            // for the whole process.
            Environment.SetEnvironmentVariable("SKYAPI_BASE_URL", $"http://127.0.0.1:{port}/");
        }

        public SkyApiServer Server { get; }

        /// <summary>A copy of one of the store's tables.</summary>
        public JArray Table(string name)
        {
            // Locks the store while deep-cloning, so the returned copy can be read or changed
            // without touching the server's data.
            lock (Server.Store) return (JArray)Server.Store[name].DeepClone();
        }

        public void Dispose() => Server.Stop();
    }

    /// <summary>
    /// Every class marked [Collection("api")] shares this one ApiFixture instance, created before
    /// the first such test and disposed after the last.
    /// </summary>
    [CollectionDefinition("api")]
    public class ApiCollection : ICollectionFixture<ApiFixture> { }

    /// <summary>Plays the host: loads the client connector with its settings filled, and runs its actions.</summary>
    public class ClientHost
    {
        /// <summary>
        /// Order matters: form tools are set before the connector loads, definitions exist before
        /// values are assigned to them, and actions are registered last. The choices string is
        /// console input that answers form prompts, so "3" picks the third offered item.
        /// </summary>
        public ClientHost(string authorisation_type = "Authorization Code", string choices = "")
        {
            Context.FormTools = new ConsoleFormTools(new StringReader(choices), TextWriter.Null);
            Connector.Load(Context);
            Connector.SettingDefinitions(Context, ConnectionSettings);
            ConnectionSettings["ClientId"].Value = "test-client";
            ConnectionSettings["ClientSecret"].Value = "secret";
            ConnectionSettings["RedirectUri"].Value = "http://localhost:5000/callback";
            ConnectionSettings["AuthorisationType"].Value = authorisation_type;
            Connector.RegisterActions(Context, Actions);
        }

        public PriraTor.Connectors.FinancialEdgeNxt.Client.Connector Connector { get; } = new PriraTor.Connectors.FinancialEdgeNxt.Client.Connector();

        public HostContext Context { get; } = new HostContext();

        public Settings ConnectionSettings { get; } = new Settings();

        public ActionRegistry Actions { get; } = new ActionRegistry();

        /// <summary>Creates the action and its settings, with the given setting values.</summary>
        public (T Action, Settings Settings) Create<T>(string id, params (string Id, string Value)[] values)
        {
            var action = Actions.Create<T>(id);
            var settings = new Settings();
            // Only browse and upload actions define settings here; any other action type gets an
            // empty Settings.
            if (action is PriraTor.Connectors.Sdk.Client.Actions.IKfiBrowse browse) browse.SettingDefinitions(Context, settings);
            if (action is PriraTor.Connectors.Sdk.Client.Actions.IUploadDocument upload) upload.SettingDefinitions(Context, settings);
            // Values are applied after the definitions, so each id must be one that the action
            // defined.
            foreach (var (setting_id, value) in values) settings[setting_id].Value = value;
            return (action, settings);
        }

        /// <summary>Runs a browse action's GetFieldValues.</summary>
        public (ActionResult Result, List<string> Display, List<string> Hidden) GetFieldValues(string id, params (string Id, string Value)[] values)
        {
            var (action, settings) = Create<PriraTor.Connectors.Sdk.Client.Actions.IKfiBrowse>(id, values);
            var display = new List<string>();
            var hidden = new List<string>();
            var result = action.GetFieldValues(Context, ConnectionSettings, settings, display, hidden);
            return (result, display, hidden);
        }
    }

    /// <summary>Nested field values as the host holds them: a string is a field, a dictionary a set.</summary>
    public static class Values
    {
        public static Dictionary<string, object> Of(params (string Name, object Value)[] values)
        {
            // ToDictionary throws on a repeated name, so a name may appear only once per level.
            return values.ToDictionary(v => v.Name, v => v.Value);
        }
    }
}
