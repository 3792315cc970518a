/*
 * Drives invoice uploads end to end through the client and service connectors and reads the
 * results back from the server's tables. Invoice and Split build one full nested invoice, and
 * UploadWithClient and UploadWithService each build the action's field set definition before
 * uploading the same file. AssertInvoiceStored then checks the mapped fields, the box number
 * shares and the attachment. Further tests cover refusals that must leave the invoice count
 * unchanged, console-driven browsing of static field values, and how both connectors number added
 * distributions and splits.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Newtonsoft.Json.Linq;
using PriraTor.Connectors.Sdk.Client;
using PriraTor.Connectors.Sdk.Client.Actions;
using PriraTor.Connectors.Sdk.Core;
using PriraTor.Connectors.Sdk.Host;
using PriraTor.Connectors.Sdk.Service;
using PriraTor.Connectors.Sdk.Service.Actions.Upload;
using PriraTor.Connectors.Sdk.Service.Authorisation;
using Xunit;
using ActionResult = PriraTor.Connectors.Sdk.Client.ActionResult;

namespace FinancialEdgeNxt.Tests
{
    /// <summary>Jobs 14, 15 and 16: the client and service invoice uploads and the attachment upload.</summary>
    [Collection("api")]
    public class UploadTests
    {
        private readonly ApiFixture _api;
        /// <summary>
        /// A fixed path next to the test binaries, rewritten for each test instance and used as the
        /// uploaded document.
        /// </summary>
        private readonly string _document = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "scan.pdf");

        public UploadTests(ApiFixture api)
        {
            _api = api;
            // Writes fixed bytes, including 0x00 and 0xFF, so the base64 round trip in
            // AssertInvoiceStored compares exact binary content.
            File.WriteAllBytes(_document, new byte[] { 0x25, 0x50, 0x44, 0x46, 0x00, 0xFF, 0x0D, 0x0A });
        }

        /// <summary>
        /// One split that carries the whole amount at 100 percent, with a single transaction code
        /// value given by code name and value.
        /// </summary>
        private static Dictionary<string, object> Split(string amount, string project, string code, string value) => Values.Of(
            ("Amount", amount), ("Percent", "100"), ("Project Id", project),
            ("Transaction Code Values", Values.Of(("Transaction Code Value[1]", Values.Of(("Name", code), ("Value", value))))));

        /// <summary>
        /// The first distribution gives account and project as "number - name", while the second
        /// gives bare numbers, so both forms must store the same bare code. The code argument sets
        /// the first split's transaction code name, letting refusal rows swap in an unknown one.
        /// </summary>
        private static Dictionary<string, object> Invoice(string number, string vendor = "1 - Acme Office Supplies", string code = "Fund") => Values.Of(
            ("Amount", "500.05"), ("Invoice Number", number), ("Vendor Id", vendor), ("Description", "Stationery"),
            ("Invoice Date", "2024-05-01"), ("Due Date", "2024-05-31"), ("Post Date", "2024-05-01"), ("Use Default Box Numbers", "true"),
            ("Payment", Values.Of(("Remit To", "2"), ("Payment Method", "Check"), ("Hold Payment", "false"))),
            ("Distributions", Values.Of(
                ("Distribution[1]", Values.Of(("Account Number", "01-5000-00 - Office Supplies Expense"), ("Amount", "300.05"), ("Type Code", "Invoice"),
                    ("Splits", Values.Of(("Split[1]", Split("300.05", "P-100 - Annual Fund", code, "General")))))),
                ("Distribution[2]", Values.Of(("Account Number", "01-5100-00"), ("Amount", "200.00"), ("Type Code", "Invoice"),
                    ("Splits", Values.Of(("Split[1]", Split("200.00", "P-200", "Region", "North")))))))),
            ("Custom Fields", Values.Of(("Custom Field[1]", Values.Of(("Field Name", "Cost Centre"), ("Value", "Operations"))))),
            ("Attachment", Values.Of(("Name", "Scan"), ("Type", "Physical"), ("Media Type", "Invoice"))));

        /// <summary>
        /// Builds the definition from the action's built-in fields, then binds values to it as the
        /// Upload set. Passing fail_on_duplicate sets the FailOnDuplicate action setting.
        /// </summary>
        private (ActionResult Result, DocumentReferences References, ClientHost Host) UploadWithClient(string action_id, Dictionary<string, object> values, bool fail_on_duplicate = false)
        {
            var host = new ClientHost();
            var (action, settings) = host.Create<IUploadDocument>(action_id);
            if (fail_on_duplicate) settings["FailOnDuplicate"].Value = "true";
            var definition = new FieldSetDefinition("Upload");
            action.GetBuiltinUploadFields(host.Context, host.ConnectionSettings, settings, definition);
            var references = new DocumentReferences();
            // The references receive the created record's id on success and stay empty on failure.
            var result = action.UploadDocument(host.Context, host.ConnectionSettings, settings, new FieldSet(definition, "Upload", null, values), _document, null, references, null);
            return (result, references, host);
        }

        /// <summary>
        /// Uses a separate service connector with its own context. Only the access token given here
        /// authorises the calls, and an empty token is used to test the login request.
        /// </summary>
        private (PriraTor.Connectors.Sdk.Service.ActionResult Result, DocumentReferences References) UploadWithService(Dictionary<string, object> values, string access_token, bool fail_on_duplicate = false)
        {
            var context = new HostContext();
            var actions = new ActionRegistry();
            var connector = new PriraTor.Connectors.FinancialEdgeNxt.Service.Connector();
            connector.RegisterActions(context, actions);
            var action = actions.Create<IUpload>("PurchaseInvoice");
            var settings = new Settings();
            action.SettingDefinitions(context, settings);
            if (fail_on_duplicate) settings["FailOnDuplicate"].Value = "true";
            var authorisation = new ClientAuthorisation { AccessToken = access_token };
            var definition = new FieldSetDefinition("Upload");
            // Blocks on the async methods so the test stays synchronous. The upload itself gets an
            // empty Settings as its connection settings.
            action.GetBuiltinUploadFieldsAsync(context, settings, authorisation, settings, definition, CancellationToken.None).Wait();
            var references = new DocumentReferences();
            var result = action.UploadDocumentAsync(context, new Settings(), authorisation, settings, new FieldSet(definition, "Upload", null, values), _document, null, references, CancellationToken.None).Result;
            return (result, references);
        }

        /// <summary>
        /// Single throws unless exactly one row has that id, compared as strings.
        /// </summary>
        private JObject Stored(string table, string id_name, string id) => (JObject)_api.Table(table).Single(item => (string)item[id_name] == id);

        private void AssertInvoiceStored(string record_id, string number)
        {
            var invoice = Stored("invoices", "invoice_id", record_id);
            Assert.Equal(number, (string)invoice["invoice_number"]);
            Assert.Equal(1, (int)invoice["vendor_id"]);
            Assert.Equal(500.05, (double)invoice["amount"]);
            // Remit To "2" is stored as address id 2.
            Assert.Equal(2, (int)invoice["payment_details"]["remit_to"]["address_id"]);
            Assert.Equal("Check", (string)invoice["payment_details"]["payment_method"]);
            // The " - Office Supplies Expense" suffix of the first account is dropped, leaving the
            // bare number.
            Assert.Equal(new[] { "01-5000-00", "01-5100-00" }, invoice["distributions"].Select(d => (string)d["account_number"]));
            var splits = invoice["distributions"].Select(d => d["distribution_splits"].Single()).ToList();
            Assert.Equal(new[] { "P-100", "P-200" }, splits.Select(s => (string)s["ui_project_id"]));
            // Each value is stored with the transaction code's id, its name and the chosen value,
            // checked here as "id:name:value".
            Assert.Equal(new[] { "1:Fund:General", "2:Region:North" }, splits.Select(s => s["transaction_code_values"].Single()).Select(v => $"{v["id"]}:{v["name"]}:{v["value"]}"));
            Assert.Equal("Cost Centre=Operations", string.Join(",", invoice["custom_fields"].Select(f => $"{f["field_name"]}={f["value"]}")));
            // Vendor 1's defaults are 60% and 40%; each share is rounded to cents.
            Assert.Equal(new[] { "7/SC/300.03", "1/NY/200.02" }, invoice["form1099_box_numbers"].Select(b => $"{b["number"]}/{b["state"]}/{b["amount"]}"));

            // The attachment row is found through its parent_id, which is the new invoice id.
            var attachment = _api.Table("attachments").Single(a => (string)a["parent_id"] == record_id);
            // Sent with Type "Physical", the attachment is stored as type "File", with the
            // document's bytes as base64 content.
            Assert.Equal("File", (string)attachment["type"]);
            Assert.Equal("Invoice", (string)attachment["media_type"]);
            Assert.Equal(File.ReadAllBytes(_document), Convert.FromBase64String((string)attachment["content"]));
        }

        [Fact]
        public void Client_upload_creates_the_invoice_and_attaches_the_document()
        {
            var (result, references, _) = UploadWithClient("PurchaseInvoiceUpload", Invoice("T-14"));
            Assert.Equal(ActionResult.OK, result);
            var reference = Assert.Single(references);
            // The single reference is named RECORDID, is a record reference, and its value is the
            // new invoice id.
            Assert.Equal(("RECORDID", DocumentReferenceTypes.Record), (reference.Id, reference.Type));
            AssertInvoiceStored(reference.Value, "T-14");
        }

        /// <summary>
        /// The rows are: a number that vendor 1 already has, with FailOnDuplicate on; the unknown
        /// transaction code Grant; and a vendor id that does not start with the number.
        /// </summary>
        [Theory]
        [InlineData("INV-1001", "1", "Fund", true, "Aborting Upload as duplicate Invoice was found (VendorId: 1, InvoiceNumber: INV-1001)")]
        [InlineData("T-14-B", "1", "Grant", false, "UploadDocument Ex: Could not find transaction code 'Grant'")]
        [InlineData("T-14-C", "Acme - 1", "Fund", false, "UploadDocument Ex: Vendor Id 'Acme - 1' is not a valid vendor id")]
        public void Client_upload_refuses_a_duplicate_an_unknown_transaction_code_and_a_bad_vendor_id(string number, string vendor, string code, bool fail_on_duplicate, string error)
        {
            // Counted before the upload, since the shared server keeps invoices from earlier
            // tests.
            var invoices = _api.Table("invoices").Count;
            var (result, references, host) = UploadWithClient("PurchaseInvoiceUpload", Invoice(number, vendor, code), fail_on_duplicate);
            // Every refusal returns Ex with exactly one user error, no reference and no new
            // invoice.
            Assert.Equal(ActionResult.Ex, result);
            Assert.Equal(new[] { error }, host.Context.UserErrors);
            Assert.Empty(references);
            Assert.Equal(invoices, _api.Table("invoices").Count);
        }

        [Fact]
        public void Attachment_upload_links_an_existing_invoice()
        {
            // A link attachment needs only a record id, a name, the type and the URL; no file
            // content is checked.
            var (result, references, _) = UploadWithClient("PurchaseInvoiceAttachmentUpload", Values.Of(("Record Id", "2"), ("Name", "Web copy"), ("Type", "Link"), ("Link URL", "https://example.org/inv-1002.pdf")));
            Assert.Equal(ActionResult.OK, result);
            Assert.Equal("2", Assert.Single(references).Value);
            // Taken as the last row, so this check relies on the upload appending to the
            // attachments table.
            var attachment = _api.Table("attachments").Last();
            Assert.Equal(("2", "Link", "https://example.org/inv-1002.pdf"), ((string)attachment["parent_id"], (string)attachment["type"], (string)attachment["url"]));
        }

        [Fact]
        public void Service_upload_creates_the_invoice_and_attaches_the_document()
        {
            var (result, references) = UploadWithService(Invoice("T-16"), "service-token");
            // The service reports through a status code instead of the client's ActionResult.
            Assert.Equal(StatusCodes.Success, result.Status);
            AssertInvoiceStored(Assert.Single(references).Value, "T-16");
        }

        /// <summary>
        /// Without an access token the upload returns DisplayLogin; with FailOnDuplicate on, a
        /// duplicate returns Fail. Neither case creates an invoice or a reference.
        /// </summary>
        [Theory]
        [InlineData("T-16-B", "", false, StatusCodes.DisplayLogin)]
        [InlineData("INV-1001", "service-token", true, StatusCodes.Fail)]
        public void Service_upload_asks_for_login_without_a_token_and_fails_on_a_duplicate(string number, string token, bool fail_on_duplicate, StatusCodes status)
        {
            var invoices = _api.Table("invoices").Count;
            var (result, references) = UploadWithService(Invoice(number), token, fail_on_duplicate);
            Assert.Equal(status, result.Status);
            Assert.Empty(references);
            Assert.Equal(invoices, _api.Table("invoices").Count);
        }

        /// <summary>
        /// Each row gives the field set path, the field, the transaction code name, the console
        /// answer, and the expected result and value. Answers count from 1, so "3" on the custom
        /// field values picks Programmes and "1" on the Fund values picks Endowment.
        /// </summary>
        [Theory]
        [InlineData("PurchaseInvoiceUpload", "", "Approval Status", "Fund", "3", ActionResult.Success, "Pending")]
        [InlineData("PurchaseInvoiceUpload", "Attachment", "Media Type", "Fund", "2", ActionResult.Success, "Receipt")]
        [InlineData("PurchaseInvoiceAttachmentUpload", "", "Type", "Fund", "1", ActionResult.Success, "Link")]
        [InlineData("PurchaseInvoiceUpload", "Custom Fields/Custom Field[1]", "Value", "Fund", "3", ActionResult.Success, "Programmes")]
        [InlineData("PurchaseInvoiceUpload", TRANSACTION_CODE_VALUE, "Value", "Fund", "1", ActionResult.Success, "Endowment")]
        [InlineData("PurchaseInvoiceUpload", TRANSACTION_CODE_VALUE, "Value", "", "1", ActionResult.Ex, "General")]
        [InlineData("PurchaseInvoiceUpload", TRANSACTION_CODE_VALUE, "Value", "Grant", "1", ActionResult.Ex, "General")]
        public void Static_browsing_offers_each_list_and_needs_the_code_first(string action_id, string set_path, string field, string code, string choice, ActionResult expected, string value)
        {
            // The choice string becomes the console input that answers the list the action offers.
            var host = new ClientHost(choices: choice);
            var (action, settings) = host.Create<IUploadDocument>(action_id);
            var definition = new FieldSetDefinition("Upload");
            action.GetBuiltinUploadFields(host.Context, host.ConnectionSettings, settings, definition);
            // Attachment uploads get a minimal set, since only their Type field is browsed.
            IFieldSet set = new FieldSet(definition, "Upload", null, action_id == "PurchaseInvoiceUpload" ? Invoice("T-S", code: code) : Values.Of(("Type", "Physical")));
            // Walks one nested field set per path segment; the empty path stays on the top Upload
            // set.
            foreach (var name in set_path.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries)) set = set.FieldSets[name];
            var field_value = set.Fields[field].Value;
            // field_value is passed by ref. On success it holds the chosen entry; on failure it
            // keeps the value from the invoice, General.
            Assert.Equal(expected, action.BrowseStaticFieldValue(host.Context, host.ConnectionSettings, settings, set, field, ref field_value));
            Assert.Equal(value, field_value);
            // A user error is recorded exactly when the browse does not succeed.
            Assert.Equal(expected != ActionResult.Success, host.Context.UserErrors.Any());
        }

        /// <summary>
        /// Path to the single transaction code value of the first split in the first distribution.
        /// </summary>
        private const string TRANSACTION_CODE_VALUE = "Distributions/Distribution[1]/Splits/Split[1]/Transaction Code Values/Transaction Code Value[1]";

        /// <summary>
        /// Client and service actions both add one set per call to the same field sets, each taking
        /// the next index. The client adds Distribution[3] and the service Distribution[4], and
        /// likewise Split[2] and Split[3].
        /// </summary>
        [Fact]
        public void Both_uploads_number_new_distributions_and_splits()
        {
            var host = new ClientHost();
            var (action, settings) = host.Create<IUploadDocument>("PurchaseInvoiceUpload");
            var definition = new FieldSetDefinition("Upload");
            action.GetBuiltinUploadFields(host.Context, host.ConnectionSettings, settings, definition);
            var upload = new FieldSet(definition, "Upload", null, Invoice("T-N"));
            var distributions = (FieldSet)upload.FieldSets["Distributions"];
            var splits = (FieldSet)distributions.FieldSets["Distribution[1]"].FieldSets["Splits"];
            Assert.Equal(ActionResult.OK, action.GetCustomUploadFields(host.Context, host.ConnectionSettings, settings, distributions, distributions));
            Assert.Equal(ActionResult.OK, action.GetCustomUploadFields(host.Context, host.ConnectionSettings, settings, splits, splits));

            var service = new PriraTor.Connectors.FinancialEdgeNxt.Service.Connector();
            var actions = new ActionRegistry();
            service.RegisterActions(host.Context, actions);
            var service_upload = actions.Create<IUpload>("PurchaseInvoice");
            // The service action runs with a null authorisation here and must complete without
            // throwing.
            service_upload.GetCustomUploadFieldsAsync(host.Context, settings, null, settings, distributions, distributions, CancellationToken.None).Wait();
            service_upload.GetCustomUploadFieldsAsync(host.Context, settings, null, settings, splits, splits, CancellationToken.None).Wait();

            Assert.Equal(new[] { "Distribution[1]", "Distribution[2]", "Distribution[3]", "Distribution[4]" }, distributions.FieldSets.Select(s => s.Name));
            Assert.Equal(new[] { "Split[1]", "Split[2]", "Split[3]" }, splits.FieldSets.Select(s => s.Name));
        }
    }
}
