// Stand-in for the Financial Edge NXT (SKY API) web API, written for tests and the example host.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace SkyApiStandIn
{
    /// <summary>An HTTP server on 127.0.0.1 that answers the SKY API calls of the connector over an in-memory store.</summary>
    public class SkyApiServer : IDisposable
    {
        readonly List<Route> _routes = new List<Route>();
        HttpListener _listener;
        Thread _thread;

        /// <summary>The in-memory store (the data file's content plus everything posted). The server locks on it while handling a request; lock on it too when reading while the server runs.</summary>
        public JObject Store { get; }

        public SkyApiServer(string data_file_path)
        {
            Store = (JObject)Parse(File.ReadAllText(data_file_path));
            foreach (var key in new[] { "vendors", "invoices", "transaction_codes", "invoice_custom_fields", "media_types", "accounts", "projects", "attachments" })
                if (!(Store[key] is JArray)) Store[key] = new JArray();

            const string ap = "^/accountspayable/v1/", gl = "^/generalledger/v1/";
            Add("GET", ap + "vendors$", ListVendors);
            Add("POST", ap + "vendors$", PostVendor);
            Add("GET", ap + @"vendors/([^/]+)$", m => Pick(Vendor(m.Groups[1].Value), "vendor_id", "vendor_name", "ui_defined_id", "customer_number", "balance_due"));
            Add("GET", ap + @"vendors/([^/]+)/addresses$", ListAddresses);
            Add("GET", ap + @"vendors/([^/]+)/1099information$", m =>
            {
                var vendor = Vendor(m.Groups[1].Value);
                return new JObject { ["vendor_id"] = vendor["vendor_id"], ["default_box_numbers"] = vendor["default_box_numbers"] ?? new JArray() };
            });
            Add("GET", ap + "invoices$", ListInvoices);
            Add("POST", ap + "invoices$", PostInvoice);
            Add("GET", ap + "invoices/customfields$", m =>
                Page(Table("invoice_custom_fields").Select(f => new JObject { ["name"] = f["name"], ["type"] = f["type"], ["table_values"] = f["table_values"] ?? new JArray() })));
            Add("POST", ap + "invoices/attachments$", PostAttachment);
            Add("GET", ap + "attachmentmediatypes$", m => new JObject { ["results"] = new JArray(Table("media_types").Select(t => Pick(t, "id", "value"))) });
            Add("GET", ap + "transactioncodes$", m => Page(Table("transaction_codes").Select(t => Pick(t, "transaction_code_id", "name"))));
            Add("GET", ap + @"transactioncodes/([^/]+)/values$", m =>
            {
                var code = Find("transaction_codes", "transaction_code_id", m.Groups[1].Value, "transaction code");
                return Page((code["values"] as JArray ?? new JArray()).Select(v => Pick(v, "id", "value")));
            });
            Add("GET", gl + "accounts$", m => Page(Table("accounts")
                .Where(a => Contains(a["account_number"], Query("search_text")) || Contains(a["description"], Query("search_text")))
                .Select(a => Pick(a, "account_id", "account_number", "description"))));
            Add("GET", gl + "projects$", m => Page(Table("projects")
                .Where(p => Contains(p["ui_defined_id"], Query("search_text")) || Contains(p["description"], Query("search_text")))
                .Select(p => Pick(p, "project_id", "ui_defined_id", "description", "department", "location", "status"))));
        }

        /// <summary>A TCP port that is free at the moment of asking.</summary>
        public static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            try { return ((IPEndPoint)listener.LocalEndpoint).Port; }
            finally { listener.Stop(); }
        }

        public void Start(int port)
        {
            if (_listener != null) throw new InvalidOperationException("The server is already running.");
            var listener = new HttpListener();
            // The server listens over plain HTTP on the loopback address only, whereas the SKY API
            // is reached over HTTPS.
            listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            listener.Start();
            _listener = listener;
            _thread = new Thread(() => Serve(listener)) { IsBackground = true, Name = "SkyApiServer" };
            _thread.Start();
        }

        public void Stop()
        {
            var listener = _listener;
            _listener = null;
            if (listener == null) return;
            try { listener.Stop(); listener.Close(); } catch (ObjectDisposedException) { }
            _thread?.Join(2000);
        }

        public void Dispose() => Stop();

        // ---- request handling ----

        sealed class Route { public string Method; public Regex Path; public Func<Match, JToken> Handler; }

        sealed class ApiException : Exception
        {
            public readonly int Status;
            public ApiException(int status, string message) : base(message) { Status = status; }
        }

        sealed class Part { public string Name, FileName, ContentType; public byte[] Data; }

        // The request being handled (only ever touched under the lock on Store).
        HttpListenerRequest _request;
        byte[] _body;

        void Add(string method, string pattern, Func<Match, JToken> handler) =>
            _routes.Add(new Route { Method = method, Path = new Regex(pattern, RegexOptions.IgnoreCase), Handler = handler });

        void Serve(HttpListener listener)
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try { context = listener.GetContext(); }
                catch (Exception) { break; } // stopped
                try { Handle(context); }
                catch (Exception e) { Console.Error.WriteLine($"SkyApiServer: {e.Message}"); try { context.Response.Abort(); } catch (Exception) { } }
            }
        }

        void Handle(HttpListenerContext context)
        {
            var request = context.Request;
            int status = 200;
            JToken result;
            byte[] body;
            using (var buffer = new MemoryStream()) { request.InputStream.CopyTo(buffer); body = buffer.ToArray(); }
            try
            {
                var auth = request.Headers["Authorization"] ?? "";
                // Any Authorization value of "Bearer " followed by non-blank text is accepted here
                // and no subscription-key header is checked, whereas the SKY API answers 401 to a
                // request whose access token is not valid or that lacks its
                // Bb-Api-Subscription-Key header.
                if (!auth.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase) || auth.Substring(7).Trim().Length == 0)
                    throw new ApiException(401, "Access denied due to missing or invalid bearer token.");
                var path = request.Url.AbsolutePath.TrimEnd('/');
                Route route = null;
                Match match = null;
                foreach (var r in _routes)
                    if (r.Method == request.HttpMethod && (match = r.Path.Match(path)).Success) { route = r; break; }
                if (route == null) throw new ApiException(404, $"Resource not found: {request.HttpMethod} {path}");
                lock (Store)
                {
                    _request = request;
                    _body = body;
                    try { result = route.Handler(match); }
                    finally { _request = null; _body = null; }
                }
            }
            catch (ApiException e) { status = e.Status; result = new JObject { ["message"] = e.Message }; }
            catch (Exception e) { status = 500; result = new JObject { ["message"] = e.Message }; }

            var bytes = new UTF8Encoding(false).GetBytes(result.ToString(Formatting.None));
            var response = context.Response;
            response.StatusCode = status;
            response.ContentType = "application/json; charset=utf-8";
            response.ContentLength64 = bytes.Length;
            response.OutputStream.Write(bytes, 0, bytes.Length);
            response.OutputStream.Close();
        }

        // ---- accounts payable ----

        JToken ListVendors(Match m)
        {
            var ui_defined_id = Query("ui_defined_id");
            return Page(Table("vendors")
                .Where(v => Contains(v["vendor_name"], Query("search_text")))
                .Where(v => string.IsNullOrEmpty(ui_defined_id) || (string)v["ui_defined_id"] == ui_defined_id)
                .Select(v => Pick(v, "vendor_id", "vendor_name", "customer_number", "ui_defined_id", "balance_due")));
        }

        JToken PostVendor(Match m)
        {
            var body = JsonBody();
            var name = (string)body["vendor_name"];
            if (string.IsNullOrWhiteSpace(name)) throw new ApiException(400, "vendor_name is required.");
            var id = NextId("vendors", "vendor_id");
            var ui_defined_id = (string)body["ui_defined_id"];
            Table("vendors").Add(new JObject
            {
                ["vendor_id"] = id,
                ["vendor_name"] = name,
                ["ui_defined_id"] = string.IsNullOrWhiteSpace(ui_defined_id) ? "V" + id : ui_defined_id,
                ["customer_number"] = body["customer_number"] ?? JValue.CreateNull(),
                ["balance_due"] = 0,
                ["addresses"] = new JArray(),
                ["default_box_numbers"] = new JArray(),
            });
            return Created(id);
        }

        JToken ListAddresses(Match m)
        {
            var vendor = Vendor(m.Groups[1].Value);
            return Page((vendor["addresses"] as JArray ?? new JArray()).Select(a =>
            {
                var address = Pick(a, "address_id", "vendor_id", "address_lines", "city", "state", "post_code", "country", "default_address");
                address["vendor_id"] = vendor["vendor_id"];
                return address;
            }));
        }

        JToken ListInvoices(Match m)
        {
            string vendor_name = Query("vendor_name"), invoice_number = Query("invoice_number");
            return Page(Table("invoices")
                .Select(i =>
                {
                    var summary = Pick(i, "invoice_id", "vendor_id", "vendor_name", "invoice_number", "invoice_date", "due_date", "amount", "balance", "description");
                    summary["vendor_name"] = Table("vendors").FirstOrDefault(v => SameId(v["vendor_id"], (string)i["vendor_id"]))?["vendor_name"] ?? JValue.CreateNull();
                    return summary;
                })
                .Where(i => string.IsNullOrEmpty(vendor_name) || string.Equals((string)i["vendor_name"], vendor_name, StringComparison.OrdinalIgnoreCase))
                .Where(i => string.IsNullOrEmpty(invoice_number) || string.Equals((string)i["invoice_number"], invoice_number, StringComparison.OrdinalIgnoreCase)));
        }

        JToken PostInvoice(Match m)
        {
            var invoice = JsonBody();
            var vendor_id = (string)invoice["vendor_id"];
            if (string.IsNullOrEmpty(vendor_id)) throw new ApiException(400, "vendor_id is required.");
            if (!Table("vendors").Any(v => SameId(v["vendor_id"], vendor_id))) throw new ApiException(400, $"Vendor {vendor_id} does not exist.");
            if (string.IsNullOrWhiteSpace((string)invoice["invoice_number"])) throw new ApiException(400, "invoice_number is required.");
            var id = NextId("invoices", "invoice_id");
            invoice["invoice_id"] = id;
            invoice["balance"] = invoice["amount"]?.DeepClone() ?? 0;
            Table("invoices").Add(invoice);
            return Created(id);
        }

        JToken PostAttachment(Match m)
        {
            var parts = ParseMultipart(_body, _request.ContentType);
            var json = parts.FirstOrDefault(p => p.Name == "attachment");
            if (json == null) throw new ApiException(400, "The attachment part is missing.");
            JObject attachment;
            try { attachment = (JObject)Parse(Encoding.UTF8.GetString(json.Data)); }
            catch (Exception) { throw new ApiException(400, "The attachment part is not a JSON object."); }
            var parent_id = (string)attachment["parent_id"];
            if (string.IsNullOrEmpty(parent_id)) throw new ApiException(400, "parent_id is required.");
            Find("invoices", "invoice_id", parent_id, "invoice");
            var type = (string)attachment["type"];
            if (!string.Equals(type, "Link", StringComparison.OrdinalIgnoreCase) && !string.Equals(type, "File", StringComparison.OrdinalIgnoreCase))
                throw new ApiException(400, "type must be Link or File.");
            if (string.Equals(type, "File", StringComparison.OrdinalIgnoreCase))
            {
                var file = parts.FirstOrDefault(p => p.Name == "file");
                if (file == null) throw new ApiException(400, "A File attachment needs a file part.");
                attachment["content"] = Convert.ToBase64String(file.Data);
            }
            var id = NextId("attachments", "attachment_id");
            attachment["attachment_id"] = id;
            Table("attachments").Add(attachment);
            return Created(id);
        }

        // ---- helpers ----

        static JToken Parse(string json)
        {
            using (var reader = new JsonTextReader(new StringReader(json)) { DateParseHandling = DateParseHandling.None, FloatParseHandling = FloatParseHandling.Decimal })
                return JToken.ReadFrom(reader);
        }

        JObject JsonBody()
        {
            try { return Parse(Encoding.UTF8.GetString(_body)) as JObject ?? throw new ApiException(400, "The body must be a JSON object."); }
            catch (JsonException e) { throw new ApiException(400, "The body is not valid JSON: " + e.Message); }
        }

        string Query(string name) => _request.QueryString[name];

        JArray Table(string name) => (JArray)Store[name];

        static bool SameId(JToken id, string wanted) => id != null && id.Type != JTokenType.Null && (string)id == wanted;

        static bool Contains(JToken value, string text) =>
            string.IsNullOrEmpty(text) || ((string)value ?? "").IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0;

        JToken Find(string table, string key, string id, string what) =>
            Table(table).FirstOrDefault(x => SameId(x[key], id)) ?? throw new ApiException(404, $"No {what} with id {id}.");

        JToken Vendor(string id) => Find("vendors", "vendor_id", id, "vendor");

        int NextId(string table, string key) => Table(table).Select(x => (int?)x[key] ?? 0).DefaultIfEmpty(0).Max() + 1;

        JObject Created(int id)
        {
            Console.WriteLine($"POST {_request.Url.AbsolutePath} -> record_id {id}");
            return new JObject { ["record_id"] = id };
        }

        static JObject Pick(JToken source, params string[] names)
        {
            var result = new JObject();
            foreach (var name in names) result[name] = source[name]?.DeepClone() ?? JValue.CreateNull();
            return result;
        }

        JObject Page(IEnumerable<JToken> items)
        {
            var list = items.ToList();
            int offset = Number("offset", 0), limit = Number("limit", 500);
            return new JObject { ["count"] = list.Count, ["value"] = new JArray(list.Skip(offset).Take(limit)) };
        }

        int Number(string name, int fallback)
        {
            var text = Query(name);
            if (string.IsNullOrEmpty(text)) return fallback;
            if (!int.TryParse(text, out var value) || value < 0) throw new ApiException(400, $"{name} must be a non-negative whole number.");
            return value;
        }

        static List<Part> ParseMultipart(byte[] body, string content_type)
        {
            var m = Regex.Match(content_type ?? "", @"multipart/form-data.*;\s*boundary=(?:""([^""]+)""|([^;\s]+))", RegexOptions.IgnoreCase);
            if (!m.Success) throw new ApiException(400, "Expected a multipart/form-data body with a boundary.");
            var boundary = m.Groups[1].Success ? m.Groups[1].Value : m.Groups[2].Value;
            byte[] first = Encoding.ASCII.GetBytes("--" + boundary), next = Encoding.ASCII.GetBytes("\r\n--" + boundary), blank = Encoding.ASCII.GetBytes("\r\n\r\n");
            var parts = new List<Part>();
            int pos = IndexOf(body, first, 0);
            if (pos < 0) throw new ApiException(400, "The multipart body has no parts.");
            pos += first.Length;
            while (pos + 1 < body.Length && !(body[pos] == '-' && body[pos + 1] == '-'))
            {
                while (pos < body.Length && body[pos] != '\n') pos++; // rest of the boundary line
                int start = pos + 1, end = IndexOf(body, next, start), header_end = IndexOf(body, blank, start - 2);
                if (end < 0) throw new ApiException(400, "The multipart body is not closed.");
                if (header_end < 0 || header_end + 4 > end) throw new ApiException(400, "A multipart part has no blank line after its headers.");
                var headers = Encoding.UTF8.GetString(body, start, Math.Max(0, header_end - start));
                var data = new byte[end - (header_end + 4)];
                Array.Copy(body, header_end + 4, data, 0, data.Length);
                parts.Add(new Part
                {
                    Name = Header(headers, @"content-disposition:[^\r\n]*?;\s*name=(?:""([^""]*)""|([^;\r\n]*))"),
                    FileName = Header(headers, @"content-disposition:[^\r\n]*?;\s*filename=(?:""([^""]*)""|([^;\r\n]*))"),
                    ContentType = Header(headers, @"content-type:\s*([^\r\n]*)"),
                    Data = data,
                });
                pos = end + next.Length;
            }
            return parts;
        }

        static string Header(string headers, string pattern)
        {
            var m = Regex.Match(headers, pattern, RegexOptions.IgnoreCase);
            if (!m.Success) return null;
            return (m.Groups[1].Success ? m.Groups[1].Value : m.Groups[m.Groups.Count - 1].Value).Trim(); // quoted or bare value
        }

        static int IndexOf(byte[] haystack, byte[] needle, int start)
        {
            for (int i = Math.Max(0, start); i <= haystack.Length - needle.Length; i++)
            {
                int j = 0;
                while (j < needle.Length && haystack[i + j] == needle[j]) j++;
                if (j == needle.Length) return i;
            }
            return -1;
        }
    }
}
