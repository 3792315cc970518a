/*
 * Provides a button-type lookup that finds a vendor's invoices by vendor ID and invoice number and
 * turns each into a display value and a hidden value. GetFieldValues reads the four settings
 * declared in SettingDefinitions and resolves placeholders in the two search settings.
 * FindInvoicesAsync then resolves the vendor's name, pages through the name-and-number search and
 * keeps exact matches. Each match is rendered by substituting its properties into the {Property}
 * tokens of the two format settings, and the pairs are sorted into the output lists. A browse
 * handler helps build the format settings by appending chosen property tokens.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using PriraTor.Connectors.FinancialEdgeNxt.SkyApi;
using PriraTor.Connectors.Sdk.Client;
using PriraTor.Connectors.Sdk.Client.Actions;
using PriraTor.Connectors.Sdk.Common;
using PriraTor.Connectors.Sdk.Core;

namespace PriraTor.Connectors.FinancialEdgeNxt.Client.Actions
{
	[ActionDescriptor("VendorInvoiceLookup", "Lookup Vendor Invoice", Description = "Lookup a vendor invoice.")]
	class VendorInvoiceLookup : IKfiBrowse, IActionProvider
	{
		/// <summary>
		/// Setting ids shared by the declarations, the reads in GetFieldValues and
		/// FieldReturnsHiddenData, and the browse handler's check.
		/// </summary>
		private const string VENDOR_ID = "VendorId";
		private const string INVOICE_NUMBER = "InvoiceNumber";
		private const string DISPLAY_VALUE_FORMAT = "DisplayValueFormat";
		private const string HIDDEN_VALUE_FORMAT = "HiddenValueFormat";

		private readonly Connector _connector;

		public VendorInvoiceLookup(Connector connector)
		{
			_connector = connector;
		}

		public bool SettingDefinitions(IContext context, ISettings kfi_field_settings)
		{
			kfi_field_settings.AddTextSetting(VENDOR_ID, "Vendor Id", "The ID of the vendor to search for invoices");
			kfi_field_settings.AddTextSetting(INVOICE_NUMBER, "Invoice Number", "Specify the invoice number to match");
			kfi_field_settings.AddBrowseSetting(DISPLAY_VALUE_FORMAT, "Display Value Format", "Specify the format to use for the display value returned from the selected item (ie. \"{InvoiceId}\")", default(ConnectorBrowseButtons), default(ConnectorEditModes), "{InvoiceId}", "", "");
			kfi_field_settings.AddBrowseSetting(HIDDEN_VALUE_FORMAT, "Hidden Value Format", "Specify the format to use for the output value returned from the selected item (ie. \"{InvoiceId}\")");

			// Browsing either format setting is routed to OnBrowseKfiFieldSetting; other settings
			// pass through it untouched.
			kfi_field_settings.SettingBrowsing += OnBrowseKfiFieldSetting;

			return true;
		}

		/// <summary>
		/// Offers the sorted public property names of InvoiceSummary for selection and appends the
		/// chosen ones as tokens joined by "||"; choosing InvoiceId and InvoiceNumber appends
		/// "{InvoiceId}||{InvoiceNumber}". Cancelling the chooser, or any exception, cancels the
		/// edit.
		/// </summary>
		void OnBrowseKfiFieldSetting(object sender, SettingBrowsingEventArgs e)
		{
			try
			{
				var setting_id = e.CurrentSetting.Id;

				if (setting_id == DISPLAY_VALUE_FORMAT || setting_id == HIDDEN_VALUE_FORMAT)
				{
					e.Context.LogDebugMessage(LogLevel.Debug_2, "Getting InvoiceSummary member names");

					var invoice_member_names = typeof(Blackbaud.SkyApi.AccountsPayable.InvoiceSummary).GetProperties().Select(member => member.Name).OrderBy(name => name);

					if (e.Context.FormTools.ShowChooseFromListForm("Invoice Summary Properties", "Select a Property", invoice_member_names, null, true, out var chosen_member_names, "", e.Context.OwnerWindow) == ActionResult.Success)
					{
						var concat_members = chosen_member_names.Select(name => "{" + name + "}");
						// += adds to the setting's existing text with no separator before the new
						// tokens.
						e.NewValue += string.Join("||", concat_members);
					}
					else
					{
						e.Cancel = true;
					}
				}
			}
			catch (Exception ex)
			{
				e.Context.LogException(LogLevel.Critical, ex, false);
				e.Context.LogUserErrorMessage($"OnBrowseKfiFieldSetting Ex: {ex.Message}");
				e.Cancel = true;
			}
		}

		public ActionResult FieldReturnsHiddenData(IContext context, ISettings connection_settings, ISettings kfi_field_settings, out bool returns_hidden_data)
		{
			// Any non-empty hidden format, even one with no tokens, counts as returning hidden
			// data.
			returns_hidden_data = !string.IsNullOrEmpty(kfi_field_settings[HIDDEN_VALUE_FORMAT].Value);
			return ActionResult.Success;
		}

		public ActionResult GetKfiFieldType(IContext context, ISettings connection_settings, ISettings kfi_field_settings, out KfiFieldTypes field_type)
		{
			field_type = KfiFieldTypes.Button;
			return ActionResult.Success;
		}

		/// <summary>
		/// Validation failures return before the output lists are touched; an exception from the
		/// search or formatting is logged, shown to the user and turned into Failure.
		/// </summary>
		public ActionResult GetFieldValues(IContext context, ISettings connection_settings, ISettings kfi_field_settings, List<string> display_values, List<string> hidden_values)
		{
			try
			{
				// Get search settings
				var vendor_id = context.ReplacePlaceholders(kfi_field_settings[VENDOR_ID].Value);
				var invoice_number = context.ReplacePlaceholders(kfi_field_settings[INVOICE_NUMBER].Value);
				var display_value_format = kfi_field_settings[DISPLAY_VALUE_FORMAT].Value;
				var hidden_value_format = kfi_field_settings[HIDDEN_VALUE_FORMAT].Value;

				// Vendor ID must parse as an int after placeholder replacement: "42" passes as 42,
				// while "" or "V42" fails here.
				if (string.IsNullOrEmpty(vendor_id) || !int.TryParse(vendor_id, out var v_id))
				{
					context.LogDebugMessage(LogLevel.Debug_1, $"A valid Vendor ID is required to lookup invoices");
					context.LogUserErrorMessage($"A valid Vendor ID is required to lookup invoices");
					return ActionResult.Failure;
				}

				if (string.IsNullOrEmpty(invoice_number))
				{
					context.LogDebugMessage(LogLevel.Debug_1, $"A valid Invoice Number is required to lookup invoices");
					context.LogUserErrorMessage($"A valid Invoice Number is required to lookup invoices");
					return ActionResult.Failure;
				}

				context.LogDebugMessage(LogLevel.Debug_2, $"Searching for invoices with Vendor ID {v_id} and Invoice Number '{invoice_number}'");

				// Search for invoices
				var invoices = FindInvoicesAsync(context, connection_settings, v_id, invoice_number).GetAwaiter().GetResult();

				context.LogDebugMessage(LogLevel.Debug_3, "Formatting invoice results");

				// Map invoices to invoice lookup items
				var lookup_items = GetLookupItemsFromCollection(context, invoices, display_value_format, hidden_value_format);

				// Turn lookup items into displayed and hidden outputs
				PopulateFieldValuesWithLookupItems(display_values, hidden_values, lookup_items);

				// SUCCESS
				return ActionResult.Success;
			}
			catch (Exception ex)
			{
				context.LogException(LogLevel.Critical, ex, false);
				context.LogUserErrorMessage($"GetFieldValues Ex: {ex.Message}");
				return ActionResult.Failure;
			}
		}

		public ActionResult ShowBrowseDialog(IContext context, ISettings connection_settings, ISettings kfi_field_settings, List<string> display_values, List<string> hidden_values)
		{
			throw new NotSupportedException();
		}

		internal static void PopulateFieldValuesWithLookupItems(List<string> display_values, List<string> hidden_values, IEnumerable<LookupItem> lookup_items)
		{
			// Both lists are filled from one sorted sequence, so display_values[i] and
			// hidden_values[i] describe the same invoice; clearing first drops any values the
			// caller passed in.
			lookup_items = lookup_items.OrderBy(i => i.DisplayValue, new NaturalComparer());
			display_values.Clear();
			display_values.AddRange(lookup_items.Select(item => item.DisplayValue));
			hidden_values.Clear();
			hidden_values.AddRange(lookup_items.Select(item => item.HiddenValue));
		}

		private async Task<List<Blackbaud.SkyApi.AccountsPayable.InvoiceSummary>> FindInvoicesAsync(IContext context, ISettings connection_settings, int vendor_id, string invoice_number)
		{
			// Create AccountsPayableClient api wrapper class
			using (var client = _connector.CreateAccountsPayableClient(context, connection_settings))
			{
				// Look up the vendor name
				context.LogDebugMessage(LogLevel.Debug_2, $"Looking up vendor by id {vendor_id} to resolve name");
				// The invoice search filters by vendor name, so the ID is first turned into the
				// vendor's name.
				var vendor = await client.GetVendorAsync(vendor_id).ConfigureAwait(false);
				var vendor_name = vendor.VendorName;

				// Search for invoices
				var invoices = await CollectionUtil.GetAllAsync(async (offset, limit) =>
				{
					var results = await client.ListInvoicesAsync(offset,limit,vendorName: vendor_name,invoiceNumber: invoice_number).ConfigureAwait(false);
					return new PageResult<Blackbaud.SkyApi.AccountsPayable.InvoiceSummary>(results.Count, results.Value);
				}).ConfigureAwait(false);

				context.LogDebugMessage(LogLevel.Debug_2, $"Found {invoices.Count()} invoice results, checking for exact matches");

				// Get exact matching invoices
				var exact_matches = invoices.Where(invoice => invoice.VendorId == vendor_id && string.Equals(invoice.InvoiceNumber, invoice_number, StringComparison.CurrentCultureIgnoreCase)).ToList();
				context.LogDebugMessage(LogLevel.Debug_2, $"Found {exact_matches.Count} exact invoice matches");

				// SUCCESS
				return exact_matches;
			}
		}

		/// <summary>
		/// Maps each item passed through NonNull to a LookupItem; the Select is lazy, so formatting
		/// runs when the result is enumerated.
		/// </summary>
		internal static IEnumerable<LookupItem> GetLookupItemsFromCollection<T>(IContext context, IEnumerable<T> collection, string display_value_format, string hidden_value_format)
		{
			return collection.NonNull().Select(item => new LookupItem
			{
				DisplayValue = ReplaceValueFormatPlaceholders(context, display_value_format, item),
				HiddenValue = ReplaceValueFormatPlaceholders(context, hidden_value_format, item)
			});
		}

		private static string ReplaceValueFormatPlaceholders(IContext context, string value_format, object query_object)
		{
			// A null format yields an empty string rather than an ArgumentNullException from
			// Regex.Replace.
			var format_string = value_format ?? "";

			string MatchEvaluator(Match match) => GetObjectPropertyValueString(context, query_object, match.Groups[1].Value);

			// Each {Name} token with at least one character between braces is replaced by that
			// property of query_object; "{InvoiceNumber} ({InvoiceId})" with number "A1" and ID 9
			// becomes "A1 (9)". Text outside braces is kept, and "{}" is left as is.
			return Regex.Replace(format_string, @"\{([^\}]+)\}", MatchEvaluator, RegexOptions.IgnoreCase);
		}

		private static string GetObjectPropertyValueString(IContext context, object input_object, string property_name)
		{
			object result = null;

			try
			{
				// A failing lookup is logged and treated as a missing value rather than aborting
				// the whole lookup.
				result = CommonFunctions.GetPropertyValue(input_object, property_name, new[] { '/' });
			}
			catch (Exception e)
			{
				context.LogException(LogLevel.Critical, e, false);
			}

			// A null value, or one whose lookup threw, returns null to the evaluator instead of
			// text.
			if (result == null) return null;

			return result.ToString();
		}

		/// <summary>
		/// Pairs the text shown to the user with the value returned for the same invoice.
		/// </summary>
		internal class LookupItem
		{
			public string DisplayValue { get; set; }
			public string HiddenValue { get; set; }
		}
	}
}
