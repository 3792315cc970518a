/*
 * Lists the transaction codes from the cached lookup for a search-list field, displayed by their
 * Name by default. ToList copies the list while the accounts payable client is still open.
 */
using System.Collections.Generic;
using System.Linq;
using Blackbaud.SkyApi.AccountsPayable;
using PriraTor.Connectors.FinancialEdgeNxt.Shared;
using PriraTor.Connectors.Sdk.Client;
using PriraTor.Connectors.Sdk.Core;

namespace PriraTor.Connectors.FinancialEdgeNxt.Client.Actions
{
	[ActionDescriptor("KfiBrowseTransactionCodes", "Browse Transaction Codes", Description = "Browse the transaction codes.")]
	internal class KfiBrowseTransactionCodes : KfiBrowseBase<TransactionCode>
	{
		public KfiBrowseTransactionCodes(Connector connector) : base(connector, "{Name}")
		{
		}

		protected override IEnumerable<TransactionCode> GetItems(IContext context, ISettings connection_settings, ISettings kfi_field_settings)
		{
			using (var client = _connector.CreateAccountsPayableClient(context, connection_settings))
			{
				return CachedLookups.GetTransactionCodes(client).ToList();
			}
		}
	}
}
