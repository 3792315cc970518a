/*
 * Lists one vendor's invoices for a search-list field. The Vendor Id setting must parse as an
 * integer after placeholder replacement, or a user error gives null. The vendor's name is fetched
 * first because invoices are queried by vendor name, page by page, through
 * CollectionUtil.GetAllAsync. The collected invoices are then narrowed to those whose VendorId
 * equals the requested id.
 */
using System.Collections.Generic;
using System.Linq;
using Blackbaud.SkyApi.AccountsPayable;
using PriraTor.Connectors.FinancialEdgeNxt.SkyApi;
using PriraTor.Connectors.Sdk.Client;
using PriraTor.Connectors.Sdk.Core;

namespace PriraTor.Connectors.FinancialEdgeNxt.Client.Actions
{
	[ActionDescriptor("KfiBrowseInvoices", "Browse Invoices", Description = "Browse the invoices of a vendor.")]
	internal class KfiBrowseInvoices : KfiBrowseBase<InvoiceSummary>
	{
		private const string VENDOR_ID = "VendorId";

		public KfiBrowseInvoices(Connector connector) : base(connector, "{InvoiceId} - {InvoiceNumber}")
		{
		}

		public override bool SettingDefinitions(IContext context, ISettings kfi_field_settings)
		{
			kfi_field_settings.AddTextSetting(VENDOR_ID, "Vendor Id", "The ID of the vendor whose invoices are listed");
			return base.SettingDefinitions(context, kfi_field_settings);
		}

		protected override IEnumerable<InvoiceSummary> GetItems(IContext context, ISettings connection_settings, ISettings kfi_field_settings)
		{
			if (!int.TryParse(context.ReplacePlaceholders(kfi_field_settings[VENDOR_ID].Value), out var vendor_id))
				return UserError(context, "A valid Vendor ID is required to browse invoices");

			using (var client = _connector.CreateAccountsPayableClient(context, connection_settings))
			{
				// The invoice query below filters by name, so the name is looked up from the id
				// first.
				var vendor_name = client.GetVendorAsync(vendor_id).GetAwaiter().GetResult().VendorName;

				var invoices = CollectionUtil.GetAllAsync(async (offset, limit) =>
				{
					var results = await client.ListInvoicesAsync(offset, limit, vendorName: vendor_name).ConfigureAwait(false);
					return new PageResult<InvoiceSummary>(results.Count, results.Value);
				}).GetAwaiter().GetResult();

				// Invoices returned for the same name but belonging to another vendor id are
				// dropped here.
				return invoices.Where(invoice => invoice.VendorId == vendor_id).ToList();
			}
		}
	}
}
