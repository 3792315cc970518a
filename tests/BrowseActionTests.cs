/*
 * Exercises the connector's browse actions in two ways. GetFieldValues calls fill the display and
 * hidden lists straight from the API. Browse dialogs are driven by a Windows Forms timer that
 * clicks through each open form as a user would. Expected lists come from literals or from a copy
 * of the server's tables, and failures are checked through the user errors left in the host
 * context. Each test builds its own ClientHost, so settings and errors do not carry over between
 * tests, while the server data is shared through the api collection fixture.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using PriraTor.Connectors.Sdk.Client;
using PriraTor.Connectors.Sdk.Client.Actions;
using PriraTor.Connectors.Sdk.Common;
using Xunit;

namespace FinancialEdgeNxt.Tests
{
    /// <summary>
    /// Joining the api collection gives the class the shared ApiFixture and keeps it from running
    /// in parallel with the other API test classes.
    /// </summary>
    [Collection("api")]
    public class BrowseActionTests
    {
        private readonly ApiFixture _api;

        public BrowseActionTests(ApiFixture api) => _api = api;

        [Fact]
        public void Invoices_lists_the_vendors_invoices_with_placeholders_replaced()
        {
            var host = new ClientHost();
            // The %Vendor% placeholder in the VendorId setting is resolved from this entry, so the
            // action queries vendor 2.
            host.Context.Placeholders["Vendor"] = "2";
            var (result, display, _) = host.GetFieldValues("KfiBrowseInvoices", ("VendorId", "%Vendor%"));
            // Builds the expected list from the server's own invoice data, formatted as "id -
            // number" and ordered with NaturalComparer, the order the action must match.
            var expected = _api.Table("invoices").Where(i => (int)i["vendor_id"] == 2).Select(i => $"{i["invoice_id"]} - {i["invoice_number"]}").OrderBy(s => s, new NaturalComparer());
            Assert.Equal(ActionResult.Success, result);
            Assert.Equal(expected, display);
            // Pins one known row, so the test still fails if the expected list and the result both
            // come back empty.
            Assert.Contains("3 - INV-1001", display);
        }

        [Fact]
        public void Addresses_lists_the_vendors_addresses()
        {
            var (result, display, _) = new ClientHost().GetFieldValues("KfiBrowseAddresses", ("VendorId", "1"));
            Assert.Equal(ActionResult.Success, result);
            // An address that spans several lines keeps its line break inside the display text.
            Assert.Equal(new[] { "1 - 100 Main Street\nSuite 4, Charleston", "2 - 25 Warehouse Road, Albany" }, display);
        }

        [Fact]
        public void InvoiceCustomFields_lists_the_names()
        {
            var (result, display, _) = new ClientHost().GetFieldValues("KfiBrowseInvoiceCustomFields");
            Assert.Equal(ActionResult.Success, result);
            Assert.Equal(new[] { "Cost Centre", "Received", "Reference" }, display);
        }

        [Fact]
        public void InvoiceCustomFieldValues_lists_the_table_values()
        {
            // The lowercase "cost centre" still finds "Cost Centre", so the name match ignores
            // case.
            var (result, display, _) = new ClientHost().GetFieldValues("KfiBrowseInvoiceCustomFieldValues", ("CustomFieldName", "cost centre"));
            Assert.Equal(ActionResult.Success, result);
            Assert.Equal(new[] { "Administration", "Operations", "Programmes" }, display);
        }

        [Fact]
        public void TransactionCodes_lists_the_names()
        {
            var (result, display, _) = new ClientHost().GetFieldValues("KfiBrowseTransactionCodes");
            Assert.Equal(ActionResult.Success, result);
            Assert.Equal(new[] { "Fund", "Region" }, display);
        }

        [Fact]
        public void TransactionCodeValues_lists_values_with_hidden_ids()
        {
            // With HiddenValueFormat "{Id}", each hidden entry is the id of the value at the same
            // position in display: Endowment is 13, General 11 and Restricted 12.
            var (result, display, hidden) = new ClientHost().GetFieldValues("KfiBrowseTransactionCodeValues", ("TransactionCodeName", "Fund"), ("HiddenValueFormat", "{Id}"));
            Assert.Equal(ActionResult.Success, result);
            Assert.Equal(new[] { "Endowment", "General", "Restricted" }, display);
            Assert.Equal(new[] { "13", "11", "12" }, hidden);
        }

        /// <summary>
        /// The rows cover an empty id, a non-numeric id and a placeholder the context never
        /// defines.
        /// </summary>
        [Theory]
        [InlineData("KfiBrowseInvoices", "")]
        [InlineData("KfiBrowseInvoices", "V1")]
        [InlineData("KfiBrowseAddresses", "%Missing%")]
        public void A_bad_vendor_id_is_a_user_error(string action, string vendor_id)
        {
            var host = new ClientHost();
            var (result, display, _) = host.GetFieldValues(action, ("VendorId", vendor_id));
            Assert.Equal(ActionResult.Failure, result);
            Assert.Empty(display);
            // Exactly one user error is expected, and it only has to start with the shared prefix.
            Assert.StartsWith("A valid Vendor ID is required", Assert.Single(host.Context.UserErrors));
        }

        /// <summary>
        /// Each row pairs a setting value with the exact, whole user error text it must produce.
        /// </summary>
        [Theory]
        [InlineData("KfiBrowseInvoiceCustomFieldValues", "CustomFieldName", "Nope", "Could not find Custom Field 'Nope'.")]
        [InlineData("KfiBrowseInvoiceCustomFieldValues", "CustomFieldName", "Reference", "Custom Field does not support table values. Type=Text")]
        [InlineData("KfiBrowseTransactionCodeValues", "TransactionCodeName", "Nope", "Could not find Transaction Code 'Nope'.")]
        public void An_unknown_or_unsupported_name_is_a_user_error(string action, string setting, string value, string message)
        {
            var host = new ClientHost();
            var (result, _, _) = host.GetFieldValues(action, (setting, value));
            Assert.Equal(ActionResult.Failure, result);
            Assert.Equal(message, Assert.Single(host.Context.UserErrors));
        }

        [Fact]
        public void Accounts_dialog_returns_the_chosen_account()
        {
            // The account's hidden value is its AccountId, 4, because Browse sets
            // HiddenValueFormat to "{AccountId}" for this action only.
            var (result, display, hidden) = Browse("KfiBrowseAccounts", Search("5000"));
            Assert.Equal(ActionResult.Success, result);
            Assert.Equal(new[] { "01-5000-00 - Office Supplies Expense" }, display);
            Assert.Equal(new[] { "4" }, hidden);
        }

        [Fact]
        public void Projects_dialog_returns_the_chosen_project()
        {
            var (result, display, _) = Browse("KfiBrowseProjects", Search("Renovation"));
            Assert.Equal(ActionResult.Success, result);
            Assert.Equal(new[] { "P-200 - Building Renovation" }, display);
        }

        [Fact]
        public void Vendors_dialog_returns_the_chosen_vendor_or_cancels()
        {
            Assert.Equal(new[] { "2 - Brightwater Utilities" }, Browse("KfiBrowseVendors", Search("Bright")).Display);
            // Pressing Cancel ends the dialog with ActionResult.Cancel rather than Success or
            // Failure.
            Assert.Equal(ActionResult.Cancel, Browse("KfiBrowseVendors", form => Click(form, "Cancel_Button")).Result);
        }

        [Fact]
        public void Vendors_dialog_adds_a_vendor_and_returns_it()
        {
            string empty_name_message = null;
            // Three steps run, one per timer tick. Add on the vendor browser opens the add form,
            // the middle step runs on that add form, and the last step confirms the browser with
            // the new vendor selected.
            var (result, display, _) = Browse("KfiBrowseVendors",
                form => Click(form, "Add_Button"),
                form =>
                {
                    // OK with an empty name keeps the add form open and shows the validation
                    // message. The message is read before the fields are filled and OK is pressed
                    // again.
                    Click(form, "OK_Button");
                    empty_name_message = form.Controls.Find("Message_Label", true)[0].Text;
                    form.Controls.Find("VendorName_TextBox", true)[0].Text = "Harbour Stationers";
                    form.Controls.Find("CustomerNumber_TextBox", true)[0].Text = "C-0099";
                    Click(form, "OK_Button");
                },
                form => Click(form, "OK_Button"));
            // Assert.Single proves the save created exactly one vendor with this name.
            var vendor = Assert.Single(_api.Table("vendors"), v => (string)v["vendor_name"] == "Harbour Stationers");
            Assert.Equal("Vendor Name is required.", empty_name_message);
            Assert.Equal(ActionResult.Success, result);
            Assert.Equal("C-0099", (string)vendor["customer_number"]);
            Assert.Equal(new[] { $"{vendor["vendor_id"]} - Harbour Stationers" }, display);
        }

        /// <summary>
        /// Returns a single step that fills SearchValue_TextBox, runs the search and confirms the
        /// dialog, all on the same form.
        /// </summary>
        private static Action<Form> Search(string text) => form =>
        {
            form.Controls.Find("SearchValue_TextBox", true)[0].Text = text;
            Click(form, "Search_Button");
            Click(form, "OK_Button");
        };

        /// <summary>
        /// Controls.Find searches child controls recursively, so a button nested inside panels is
        /// still found. PerformClick raises the button's Click handler as a user click would.
        /// </summary>
        private static void Click(Form form, string name) => ((Button)form.Controls.Find(name, true)[0]).PerformClick();

        /// <summary>
        /// Runs the action's browse dialog while a timer plays the user: each tick posts the next
        /// step to the top open, enabled form; a form still open after the last step is closed.
        /// </summary>
        private static (ActionResult Result, List<string> Display, List<string> Hidden) Browse(string id, params Action<Form>[] steps)
        {
            var host = new ClientHost();
            // Only the accounts browser gets a HiddenValueFormat, so only that test can check
            // hidden values.
            var (action, settings) = host.Create<IKfiBrowse>(id, ("HiddenValueFormat", id == "KfiBrowseAccounts" ? "{AccountId}" : ""));
            var (display, hidden) = (new List<string>(), new List<string>());
            // Shared with the tick handler. It advances only on a tick that finds a form, so each
            // step runs once and in order.
            var step = 0;
            // The Windows Forms timer ticks every 100 milliseconds on the UI thread, through the
            // message loop of the modal dialog. Disposing it when Browse returns stops any further
            // ticks.
            using (var timer = new Timer { Interval = 100 })
            {
                // Once the steps run out, each tick closes the top form, so a dialog left open
                // still ends instead of blocking the test.
                timer.Tick += (sender, e) =>
                {
                    // While a modal child is open its owner is disabled, so the last visible,
                    // enabled form is the one the user would be looking at.
                    var form = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Visible && f.Enabled);
                    // On early ticks no form may be shown yet, and no step is used up until one
                    // is.
                    if (form == null) return;
                    // Posted, so a step that opens a dialog does not hold up the next tick.
                    var next = step < steps.Length ? steps[step++] : f => f.Close();
                    form.BeginInvoke(new Action(() => next(form)));
                };
                timer.Start();
                // Blocks in the dialog's modal loop, which is what lets the ticks run. It returns
                // once the steps close the dialog, with display and hidden filled by the action.
                var result = action.ShowBrowseDialog(host.Context, host.ConnectionSettings, settings, display, hidden);
                return (result, display, hidden);
            }
        }
    }
}
