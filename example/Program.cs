// The host's part: creates a Financial Edge NXT connector as the document-capture host would,
// runs one action named in a JSON input file and prints what it gets back.
//
//   mono example/bin/Debug/net48/Example.exe input.json [document]
//
// Input: {"connector": "client"|"service", "connection": {setting id: value}, "action": action id
// or "SignIn", "run": "GetFieldValues"|"ShowBrowseDialog"|"BrowseStaticFieldValue"|
// "GetCustomUploadFields"|"UploadDocument", "settings": {action setting id: value},
// "field_set": "path/of/set", "field": "name", "fields": nested values (a string is a field, an
// object a field set), "document": path relative to the input file, "access_token" (service),
// "routing_mode"/"running_as_service": booleans}. The choose-from-list prompt reads stdin.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using PriraTor.Connectors.Sdk.Client;
using PriraTor.Connectors.Sdk.Client.Actions;
using PriraTor.Connectors.Sdk.Core;
using PriraTor.Connectors.Sdk.Host;
using PriraTor.Connectors.Sdk.Service.Actions.Upload;
using PriraTor.Connectors.Sdk.Service.Authorisation;

namespace Example
{
    public static class Program
    {
        /// <summary>
        /// The browse actions open Windows Forms dialogs and the choose-from-list prompt, and these
        /// need the main thread to run as a single-threaded apartment.
        /// </summary>
        [STAThread]
        public static int Main(string[] args)
        {
            // Without an input path the program prints usage and exits with 2. This keeps it apart
            // from 1 for a failed or thrown run and 0 for success.
            if (args.Length < 1)
            {
                Console.Error.WriteLine("usage: Example.exe input.json [document]");
                return 2;
            }
            // The context is created outside the try block so its log can still be printed after
            // loading, parsing or the action throws.
            var context = new HostContext();
            bool ok;
            try
            {
                var input_path = Path.GetFullPath(args[0]);
                var input = JObject.Parse(File.ReadAllText(input_path));
                // A second command-line argument wins. Otherwise the input's "document" is
                // resolved against the input file's directory, not the current one. Without
                // either, the document is null. Example: /tmp/a/input.json with "document":
                // "scan.pdf" gives /tmp/a/scan.pdf.
                var document = args.Length > 1 ? Path.GetFullPath(args[1])
                    : input["document"] != null ? Path.Combine(Path.GetDirectoryName(input_path), (string)input["document"]) : null;
                // Missing or null flags default to false.
                context.RoutingMode = (bool?)input["routing_mode"] ?? false;
                context.RunningAsService = (bool?)input["running_as_service"] ?? false;
                // Any value other than "service", including a missing "connector" key, runs the
                // client connector.
                ok = (string)input["connector"] == "service" ? RunService(input, context, document) : RunClient(input, context, document);
            }
            catch (Exception ex)
            {
                // An exception from parsing, setting lookup or the action itself is printed as one
                // line and becomes exit code 1.
                Console.WriteLine($"error: {ex.GetType().Name}: {ex.Message}");
                ok = false;
            }
            // Log lines come after the result and are printed whether the run succeeded, failed or
            // threw.
            foreach (var line in context.Log) Console.WriteLine("log: " + line);
            return ok ? 0 : 1;
        }

        /// <summary>
        /// Loads the client connector and has it define the connection settings before they are
        /// filled. It then registers the actions and either signs in or runs one browse or upload
        /// method. Unload runs in the finally block, so it also runs when the action throws.
        /// </summary>
        static bool RunClient(JObject input, HostContext context, string document)
        {
            var connector = new PriraTor.Connectors.FinancialEdgeNxt.Client.Connector();
            // The Load result is only printed; the run goes on whatever it returns.
            Console.WriteLine($"Load: {connector.Load(context)}");
            try
            {
                var connection = new Settings();
                // Fill looks up each setting by id, so the connector has to define the connection
                // settings before Fill runs.
                connector.SettingDefinitions(context, connection);
                Fill(connection, input["connection"]);
                var actions = new ActionRegistry();
                connector.RegisterActions(context, actions);

                var id = (string)input["action"];
                // "SignIn" is not a registered action. It browses the AuthorisationToken
                // connection setting and prints the value it ends with. It counts as success only
                // if the browse completed and no user error was logged.
                if (id == "SignIn")
                {
                    var browsed = connection.Browse("AuthorisationToken", context);
                    Console.WriteLine($"SignIn: {(browsed ? "OK" : "Cancel")}");
                    Console.WriteLine($"AuthorisationToken: {connection["AuthorisationToken"].Value}");
                    return browsed && context.UserErrors.Count == 0;
                }

                var run = (string)input["run"];
                var settings = new Settings();
                ActionResult result;
                if (run == "GetFieldValues" || run == "ShowBrowseDialog")
                {
                    // Both browse methods take the same arguments and fill two parallel lists,
                    // display and hidden. The action settings are defined and then filled the same
                    // way as the connection settings.
                    var browse = actions.Create<IKfiBrowse>(id);
                    browse.SettingDefinitions(context, settings);
                    Fill(settings, input["settings"]);
                    var display = new List<string>();
                    var hidden = new List<string>();
                    result = run == "GetFieldValues"
                        ? browse.GetFieldValues(context, connection, settings, display, hidden)
                        : browse.ShowBrowseDialog(context, connection, settings, display, hidden);
                    Console.WriteLine($"{run}: {result}");
                    // The two lists can differ in length. The loop runs to the longer one, and
                    // ElementAtOrDefault gives null for the missing side. Example: 3 display
                    // values and 0 hidden values print three rows with empty hidden parts.
                    for (int i = 0; i < Math.Max(display.Count, hidden.Count); i++)
                        Console.WriteLine($"  display: {display.ElementAtOrDefault(i)} | hidden: {hidden.ElementAtOrDefault(i)}");
                    return result == ActionResult.Success;
                }

                // Any run value other than the two browse methods treats the action as an upload.
                var upload = actions.Create<IUploadDocument>(id);
                upload.SettingDefinitions(context, settings);
                Fill(settings, input["settings"]);
                // The definition is named after the action id. GetBuiltinUploadFields adds its
                // fields to the definition before the field set is built from it.
                var definition = new FieldSetDefinition(id);
                Console.WriteLine($"GetBuiltinUploadFields: {upload.GetBuiltinUploadFields(context, connection, settings, definition)}");
                // Field values come from "fields". Objects become nested sets and other values
                // become text. A missing or non-object value gives an empty field set.
                var fields = new FieldSet(definition, definition.Name, null, Values(input["fields"]) ?? new Dictionary<string, object>());
                switch (run)
                {
                    case "UploadDocument":
                        var references = new DocumentReferences();
                        // No index file and no document info are passed. The references the action
                        // adds are printed after the result.
                        result = upload.UploadDocument(context, connection, settings, fields, document, null, references, null);
                        Console.WriteLine($"UploadDocument: {result}");
                        PrintReferences(references);
                        break;
                    case "BrowseStaticFieldValue":
                        // The field_set path picks a nested set. A missing or empty path means the
                        // top-level set.
                        var set = FindSet(fields, (string)input["field_set"]);
                        var field = (string)input["field"];
                        // The current value is passed by ref so the browse can replace it. The
                        // value printed afterwards is whatever the action left.
                        var value = set.Fields[field].Value;
                        result = upload.BrowseStaticFieldValue(context, connection, settings, set, field, ref value);
                        Console.WriteLine($"BrowseStaticFieldValue: {result}");
                        Console.WriteLine($"  {set.Name}/{field} = {value}");
                        break;
                    case "GetCustomUploadFields":
                        // The set is passed both as the current field set and as the custom fields
                        // target, which needs the concrete FieldSet. The existing sets are copied
                        // first so that Except prints only the sets the action added.
                        var parent = (FieldSet)FindSet(fields, (string)input["field_set"]);
                        var before = parent.FieldSets.ToList();
                        result = upload.GetCustomUploadFields(context, connection, settings, parent, parent);
                        Console.WriteLine($"GetCustomUploadFields: {result}");
                        foreach (var added in parent.FieldSets.Except(before))
                            Console.WriteLine($"  added: {added.Name} (fields: {string.Join(", ", added.Fields.Select(f => f.Name))}; sets: {string.Join(", ", added.FieldSets.Select(s => s.Name))})");
                        break;
                    default:
                        throw new ArgumentException($"Unknown run '{run}'");
                }
                // Upload methods are judged against ActionResult.OK, browse methods against
                // Success.
                return result == ActionResult.OK;
            }
            finally
            {
                // Runs before any exception from the action reaches the catch in Main.
                Console.WriteLine($"Unload: {connector.Unload(context)}");
            }
        }

        /// <summary>
        /// The service connector is used without Load or Unload, and it does not define the
        /// connection settings. Instead, each input connection entry becomes a text setting whose
        /// id and name are both the key. The async methods are waited on with
        /// GetAwaiter().GetResult(), so failures surface as their own exception type in Main. The
        /// authorisation carries only the input's access token.
        /// </summary>
        static bool RunService(JObject input, HostContext context, string document)
        {
            var connector = new PriraTor.Connectors.FinancialEdgeNxt.Service.Connector();
            var connection = new Settings();
            foreach (var pair in (JObject)input["connection"] ?? new JObject())
                connection.AddTextSetting(pair.Key, pair.Key, "", value: Text(pair.Value));
            var actions = new ActionRegistry();
            connector.RegisterActions(context, actions);

            var upload = actions.Create<IUpload>((string)input["action"]);
            var settings = new Settings();
            upload.SettingDefinitions(context, settings);
            Fill(settings, input["settings"]);
            var authorisation = new ClientAuthorisation { AccessToken = (string)input["access_token"] };
            var definition = new FieldSetDefinition((string)input["action"]);
            var builtin = upload.GetBuiltinUploadFieldsAsync(context, connection, authorisation, settings, definition, CancellationToken.None).GetAwaiter().GetResult();
            Console.WriteLine($"GetBuiltinUploadFieldsAsync: {builtin}");
            var fields = new FieldSet(definition, definition.Name, null, Values(input["fields"]) ?? new Dictionary<string, object>());
            var references = new DocumentReferences();
            var result = upload.UploadDocumentAsync(context, connection, authorisation, settings, fields, document, null, references, CancellationToken.None).GetAwaiter().GetResult();
            Console.WriteLine($"UploadDocumentAsync: {result}");
            PrintReferences(references);
            // The service result is judged by its Status, not by an ActionResult.
            return result.Status == PriraTor.Connectors.Sdk.Service.StatusCodes.Success;
        }

        /// <summary>
        /// A missing or null values token leaves the settings as defined. A non-object token makes
        /// the JObject cast throw.
        /// </summary>
        static void Fill(Settings settings, JToken values)
        {
            foreach (var pair in (JObject)values ?? new JObject())
                settings[pair.Key].Value = Text(pair.Value);
        }

        /// <summary>A JSON value as setting or field text: strings as they are, others as JSON ("true", "12.5").</summary>
        static string Text(JToken token) => token.Type == JTokenType.String ? (string)token : token.ToString(Formatting.None);

        /// <summary>Nested values as the host's field sets take them: objects become dictionaries, the rest text.</summary>
        static Dictionary<string, object> Values(JToken token) =>
            (token as JObject)?.Properties().ToDictionary(p => p.Name, p => p.Value is JObject ? (object)Values(p.Value) : Text(p.Value));

        /// <summary>
        /// Splits the path on '/' and drops empty segments, so "a//b/" walks the same as "a/b", and
        /// null or "" returns the root. Example: "Invoice/Lines" gives
        /// root.FieldSets["Invoice"].FieldSets["Lines"].
        /// </summary>
        static IFieldSet FindSet(IFieldSet root, string path)
        {
            var set = root;
            foreach (var name in (path ?? "").Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries))
                set = set.FieldSets[name];
            return set;
        }

        static void PrintReferences(DocumentReferences references)
        {
            // Prints one line per reference the action added.
            foreach (var reference in references)
                Console.WriteLine($"  reference: {reference.Id} ({reference.Name}) = {reference.Value} [{reference.Type}]");
        }
    }
}
