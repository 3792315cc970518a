/*
 * Lets the user search vendors in a modal search form and returns the chosen vendor as display and
 * hidden values. ShowBrowseDialog opens an accounts payable client and the form together. The
 * search callback passes the form's maximum count as top and its filter as search text. Unlike the
 * account and project dialogs, the vendor form is also handed the open client. The dialog result
 * and selection go to the shared ReturnSelection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Blackbaud.SkyApi.AccountsPayable;
using PriraTor.Connectors.FinancialEdgeNxt.Forms;
using PriraTor.Connectors.Sdk.Client;
using PriraTor.Connectors.Sdk.Client.Actions;
using PriraTor.Connectors.Sdk.Core;

namespace PriraTor.Connectors.FinancialEdgeNxt.Client.Actions
{
	[ActionDescriptor("KfiBrowseVendors", "Browse Vendors", Description = "Search for and select a vendor, or add a new one.")]
	internal class KfiBrowseVendors : KfiBrowseBase<VendorSummary>
	{
		public KfiBrowseVendors(Connector connector) : base(connector, "{VendorId} - {VendorName}")
		{
		}

		protected override KfiFieldTypes FieldType => KfiFieldTypes.Dialog;

		public override ActionResult GetFieldValues(IContext context, ISettings connection_settings, ISettings kfi_field_settings, List<string> display_values, List<string> hidden_values)
		{
			// This is a Dialog field, filled only through ShowBrowseDialog, so the list method is
			// not supported.
			throw new NotSupportedException();
		}

		public override ActionResult ShowBrowseDialog(IContext context, ISettings connection_settings, ISettings kfi_field_settings, List<string> display_values, List<string> hidden_values)
		{
			return Run(context, "ShowBrowseDialog", () =>
			{
				// The client stays open for the whole dialog because both the form and the search
				// callback use it. It is disposed when the dialog returns.
				using (var client = _connector.CreateAccountsPayableClient(context, connection_settings))
				using (var form = new VendorSearch_Form())
				{
					// The grid binds to an IList, so the page is handed back as a list.
					BaseSearch_Form.SearchDelegate search = (search_field, filter_value, max_results) =>
						client.ListVendorsAsync(top: max_results, searchtext: filter_value).GetAwaiter().GetResult().Value.Cast<object>().ToList();

					var dialog_result = form.ShowDialog(context, client, null, context.OwnerWindow, "Vendors", search, false, null, out VendorSummary selection);
					return ReturnSelection(context, kfi_field_settings, dialog_result, selection, display_values, hidden_values);
				}
			});
		}
	}
}
