/*
 * Lists the values of one transaction code for a search-list field. The Transaction Code Name
 * setting, after placeholder replacement, is matched against the cached transaction codes,
 * ignoring case under the current culture. The first match wins, and no match is reported as a
 * user error with a null result. The cached values for the matched code's id are then returned as
 * the items.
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
	[ActionDescriptor("KfiBrowseTransactionCodeValues", "Browse Transaction Code Values", Description = "Browse the values of a transaction code.")]
	internal class KfiBrowseTransactionCodeValues : KfiBrowseBase<TransactionCodeTableValue>
	{
		private const string TRANSACTION_CODE_NAME = "TransactionCodeName";

		public KfiBrowseTransactionCodeValues(Connector connector) : base(connector, "{Value}")
		{
		}

		public override bool SettingDefinitions(IContext context, ISettings kfi_field_settings)
		{
			kfi_field_settings.AddTextSetting(TRANSACTION_CODE_NAME, "Transaction Code Name", "The name of the transaction code whose values are listed");
			return base.SettingDefinitions(context, kfi_field_settings);
		}

		protected override IEnumerable<TransactionCodeTableValue> GetItems(IContext context, ISettings connection_settings, ISettings kfi_field_settings)
		{
			var transaction_code_name = context.ReplacePlaceholders(kfi_field_settings[TRANSACTION_CODE_NAME].Value);

			using (var client = _connector.CreateAccountsPayableClient(context, connection_settings))
			{
				var transaction_code = CachedLookups.GetTransactionCodes(client).FirstOrDefault(i => string.Equals(i.Name, transaction_code_name, StringComparison.CurrentCultureIgnoreCase));
				if (transaction_code == null)
					return UserError(context, "Could not find Transaction Code '" + transaction_code_name + "'.");

				// A matched code with no id is looked up as id 0. ToList builds the items before
				// the client is disposed.
				return CachedLookups.GetTransactionCodeValues(transaction_code.TransactionCodeId ?? 0, client).ToList();
			}
		}
	}
}
