/*
 * Lists the invoice custom fields from the cached lookup for a search-list field, displayed by
 * their Name by default. ToList copies the list while the accounts payable client is still open.
 */
using System.Collections.Generic;
using System.Linq;
using Blackbaud.SkyApi.AccountsPayable;
using PriraTor.Connectors.FinancialEdgeNxt.Shared;
using PriraTor.Connectors.Sdk.Client;
using PriraTor.Connectors.Sdk.Core;

namespace PriraTor.Connectors.FinancialEdgeNxt.Client.Actions
{
	[ActionDescriptor("KfiBrowseInvoiceCustomFields", "Browse Invoice Custom Fields", Description = "Browse the invoice custom fields.")]
	internal class KfiBrowseInvoiceCustomFields : KfiBrowseBase<CustomFieldOptions>
	{
		public KfiBrowseInvoiceCustomFields(Connector connector) : base(connector, "{Name}")
		{
		}

		protected override IEnumerable<CustomFieldOptions> GetItems(IContext context, ISettings connection_settings, ISettings kfi_field_settings)
		{
			using (var client = _connector.CreateAccountsPayableClient(context, connection_settings))
			{
				return CachedLookups.GetInvoiceCustomFields(client).ToList();
			}
		}
	}
}
