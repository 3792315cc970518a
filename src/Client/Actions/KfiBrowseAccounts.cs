/*
 * Lets the user search general ledger accounts in a modal search form and returns the chosen
 * account as display and hidden values. ShowBrowseDialog opens a ledger client and the form
 * together. It passes a search callback that fetches up to the form's requested number of accounts
 * matching the filter text. The dialog result and selection are then handed to the shared
 * ReturnSelection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Blackbaud.SkyApi.GeneralLedger;
using PriraTor.Connectors.FinancialEdgeNxt.Forms;
using PriraTor.Connectors.Sdk.Client;
using PriraTor.Connectors.Sdk.Client.Actions;
using PriraTor.Connectors.Sdk.Core;

namespace PriraTor.Connectors.FinancialEdgeNxt.Client.Actions
{
	[ActionDescriptor("KfiBrowseAccounts", "Browse Accounts", Description = "Search for and select a general ledger account.")]
	internal class KfiBrowseAccounts : KfiBrowseBase<Account>
	{
		public KfiBrowseAccounts(Connector connector) : base(connector, "{AccountNumber} - {Description}")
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
				// The client stays open for the whole dialog because the search callback uses it
				// each time the form searches. Both the client and the form are disposed when the
				// dialog returns.
				using (var client = _connector.CreateGeneralLedgerClient(context, connection_settings))
				using (var form = new AccountSearch_Form())
				{
					// The grid binds to an IList, so the page is handed back as a list.
					BaseSearch_Form.SearchDelegate search = (search_field, filter_value, max_results) =>
						client.ListAccountsAsync(filter_value, max_results).GetAwaiter().GetResult().Value.Cast<object>().ToList();

					var dialog_result = form.ShowDialog(context, null, context.OwnerWindow, "Accounts", search, false, null, out Account selection);
					return ReturnSelection(context, kfi_field_settings, dialog_result, selection, display_values, hidden_values);
				}
			});
		}
	}
}
