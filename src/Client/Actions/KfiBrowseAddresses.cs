/*
 * Lists the addresses of one vendor for a search-list field. The Vendor Id setting, after
 * placeholder replacement, must parse as an integer. Otherwise a user error is reported and null
 * is returned, which the base turns into Failure. With a valid id, all addresses the accounts
 * payable client returns for that vendor are listed.
 */
using System.Collections.Generic;
using Blackbaud.SkyApi.AccountsPayable;
using PriraTor.Connectors.Sdk.Client;
using PriraTor.Connectors.Sdk.Core;

namespace PriraTor.Connectors.FinancialEdgeNxt.Client.Actions
{
	[ActionDescriptor("KfiBrowseAddresses", "Browse Addresses", Description = "Browse the addresses of a vendor.")]
	internal class KfiBrowseAddresses : KfiBrowseBase<VendorAddress>
	{
		private const string VENDOR_ID = "VendorId";

		public KfiBrowseAddresses(Connector connector) : base(connector, "{AddressId} - {AddressLines}, {City}")
		{
		}

		public override bool SettingDefinitions(IContext context, ISettings kfi_field_settings)
		{
			kfi_field_settings.AddTextSetting(VENDOR_ID, "Vendor Id", "The ID of the vendor whose addresses are listed");
			return base.SettingDefinitions(context, kfi_field_settings);
		}

		protected override IEnumerable<VendorAddress> GetItems(IContext context, ISettings connection_settings, ISettings kfi_field_settings)
		{
			// Placeholders are replaced before parsing. An empty or non-numeric result fails the
			// parse.
			if (!int.TryParse(context.ReplacePlaceholders(kfi_field_settings[VENDOR_ID].Value), out var vendor_id))
				return UserError(context, "A valid Vendor ID is required to browse addresses");

			using (var client = _connector.CreateAccountsPayableClient(context, connection_settings))
			{
				return client.ListVendorAddressesAsync(vendor_id).GetAwaiter().GetResult().Value;
			}
		}
	}
}
