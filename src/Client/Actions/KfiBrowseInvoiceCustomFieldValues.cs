/*
 * Lists the table values of one invoice custom field. The Custom Field Name setting, after
 * placeholder replacement, is matched against the cached invoice custom fields. A field that is
 * not found, or whose type is not Table, is reported as a user error and gives null. Each value
 * string is wrapped in a TableValue so the format placeholders have a Value property to read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Blackbaud.SkyApi.AccountsPayable;
using PriraTor.Connectors.FinancialEdgeNxt.Shared;
using PriraTor.Connectors.Sdk.Client;
using PriraTor.Connectors.Sdk.Core;

namespace PriraTor.Connectors.FinancialEdgeNxt.Client.Actions
{
	[ActionDescriptor("KfiBrowseInvoiceCustomFieldValues", "Browse Invoice Custom Field Values", Description = "Browse the table values of an invoice custom field.")]
	internal class KfiBrowseInvoiceCustomFieldValues : KfiBrowseBase<KfiBrowseInvoiceCustomFieldValues.TableValue>
	{
		private const string CUSTOM_FIELD_NAME = "CustomFieldName";

		public KfiBrowseInvoiceCustomFieldValues(Connector connector) : base(connector, "{Value}")
		{
		}

		public override bool SettingDefinitions(IContext context, ISettings kfi_field_settings)
		{
			kfi_field_settings.AddTextSetting(CUSTOM_FIELD_NAME, "Custom Field Name", "The name of the invoice custom field whose table values are listed");
			return base.SettingDefinitions(context, kfi_field_settings);
		}

		protected override IEnumerable<TableValue> GetItems(IContext context, ISettings connection_settings, ISettings kfi_field_settings)
		{
			var custom_field_name = context.ReplacePlaceholders(kfi_field_settings[CUSTOM_FIELD_NAME].Value);

			using (var client = _connector.CreateAccountsPayableClient(context, connection_settings))
			{
				// The match ignores case under the current culture, and the first match wins.
				// Example: "cost center" finds "Cost Center".
				var custom_field_options = CachedLookups.GetInvoiceCustomFields(client).FirstOrDefault(i => string.Equals(i.Name, custom_field_name, StringComparison.CurrentCultureIgnoreCase));
				if (custom_field_options == null)
					return UserError(context, "Could not find Custom Field '" + custom_field_name + "'.");

				if (custom_field_options.Type != CustomFieldOptionsType.Table)
					return UserError(context, $"Custom Field does not support table values. Type={custom_field_options.Type}");

				// ToList builds the items while the client is still open, before the using block
				// disposes it.
				return custom_field_options.TableValues.Select(value => new TableValue { Value = value }).ToList();
			}
		}

		/// <summary>A table value as an item with a property, for the {Value} placeholder.</summary>
		internal class TableValue
		{
			public string Value { get; set; }
		}
	}
}
