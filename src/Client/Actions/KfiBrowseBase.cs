/*
 * Shared base for browse fields over item type T. Each subclass supplies a default display format.
 * The base adds the Display and Hidden value format settings and hooks their browse button to a
 * chooser over T's property names. GetFieldValues asks the subclass for items through GetItems and
 * formats them. Dialog-based subclasses instead override ShowBrowseDialog and pass the chosen item
 * to ReturnSelection. Run wraps each action, so an exception is logged, shown as a user error and
 * returned as Failure.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using PriraTor.Connectors.Sdk.Client;
using PriraTor.Connectors.Sdk.Client.Actions;
using PriraTor.Connectors.Sdk.Core;

namespace PriraTor.Connectors.FinancialEdgeNxt.Client.Actions
{
	/// <summary>
	/// The parts the browse actions share: the Display/Hidden value format settings and their
	/// property chooser over <typeparamref name="T"/>, user errors, and formatting the items with
	/// VendorInvoiceLookup's helpers.
	/// </summary>
	internal abstract class KfiBrowseBase<T> : IKfiBrowse, IActionProvider
	{
		protected const string DISPLAY_VALUE_FORMAT = "DisplayValueFormat";
		protected const string HIDDEN_VALUE_FORMAT = "HiddenValueFormat";

		protected readonly Connector _connector;
		private readonly string _displayValueFormat;

		protected KfiBrowseBase(Connector connector, string display_value_format)
		{
			_connector = connector;
			_displayValueFormat = display_value_format;
		}

		/// <summary>SearchListBox fields are filled by GetFieldValues; Dialog fields by ShowBrowseDialog.</summary>
		protected virtual KfiFieldTypes FieldType => KfiFieldTypes.SearchListBox;

		public virtual bool SettingDefinitions(IContext context, ISettings kfi_field_settings)
		{
			// The subclass's format appears as the example in both descriptions, but only the
			// display setting is given it as an argument.
			kfi_field_settings.AddBrowseSetting(DISPLAY_VALUE_FORMAT, "Display Value Format", $"Specify the format to use for the display value returned from the selected item (ie. \"{_displayValueFormat}\")", default(ConnectorBrowseButtons), default(ConnectorEditModes), _displayValueFormat, "", "");
			kfi_field_settings.AddBrowseSetting(HIDDEN_VALUE_FORMAT, "Hidden Value Format", $"Specify the format to use for the output value returned from the selected item (ie. \"{_displayValueFormat}\")");

			// The handler reacts only to the two format settings. Browsing any other setting on
			// the same settings object passes through untouched.
			kfi_field_settings.SettingBrowsing += OnBrowseKfiFieldSetting;

			return true;
		}

		void OnBrowseKfiFieldSetting(object sender, SettingBrowsingEventArgs e)
		{
			try
			{
				var setting_id = e.CurrentSetting.Id;

				if (setting_id == DISPLAY_VALUE_FORMAT || setting_id == HIDDEN_VALUE_FORMAT)
				{
					// The chooser lists T's public property names, sorted alphabetically.
					var member_names = typeof(T).GetProperties().Select(member => member.Name).OrderBy(name => name);

					if (e.Context.FormTools.ShowChooseFromListForm($"{typeof(T).Name} Properties", "Select a Property", member_names, null, true, out var chosen_member_names, "", e.Context.OwnerWindow) == ActionResult.Success)
					{
						// Chosen names are wrapped in braces, joined with "||" and appended to
						// e.NewValue. Example: choosing VendorId and VendorName appends
						// "{VendorId}||{VendorName}".
						e.NewValue += string.Join("||", chosen_member_names.Select(name => "{" + name + "}"));
					}
					else
					{
						// Any chooser result other than Success cancels the browse.
						e.Cancel = true;
					}
				}
			}
			catch (Exception ex)
			{
				// Exceptions are logged and shown here rather than left to escape into the code
				// that raised the event.
				e.Context.LogException(LogLevel.Critical, ex, false);
				e.Context.LogUserErrorMessage($"OnBrowseKfiFieldSetting Ex: {ex.Message}");
				e.Cancel = true;
			}
		}

		public ActionResult FieldReturnsHiddenData(IContext context, ISettings connection_settings, ISettings kfi_field_settings, out bool returns_hidden_data)
		{
			// A null or empty hidden format means the field returns no hidden data.
			returns_hidden_data = !string.IsNullOrEmpty(kfi_field_settings[HIDDEN_VALUE_FORMAT].Value);
			return ActionResult.Success;
		}

		public ActionResult GetKfiFieldType(IContext context, ISettings connection_settings, ISettings kfi_field_settings, out KfiFieldTypes field_type)
		{
			field_type = FieldType;
			return ActionResult.Success;
		}

		public virtual ActionResult GetFieldValues(IContext context, ISettings connection_settings, ISettings kfi_field_settings, List<string> display_values, List<string> hidden_values)
		{
			return Run(context, "GetFieldValues", () =>
			{
				// Null means a user error has been reported.
				var items = GetItems(context, connection_settings, kfi_field_settings);
				// An empty list is still Success, just with no values; only null counts as
				// failure.
				if (items == null) return ActionResult.Failure;

				PopulateFieldValues(context, kfi_field_settings, items, display_values, hidden_values);
				return ActionResult.Success;
			});
		}

		public virtual ActionResult ShowBrowseDialog(IContext context, ISettings connection_settings, ISettings kfi_field_settings, List<string> display_values, List<string> hidden_values)
		{
			// Only the dialog-based subclasses override this.
			throw new NotSupportedException();
		}

		/// <summary>The items to list, or null after reporting a user error.</summary>
		protected virtual IEnumerable<T> GetItems(IContext context, ISettings connection_settings, ISettings kfi_field_settings)
		{
			// Every list-based subclass overrides this; the dialog-based ones never reach it.
			throw new NotSupportedException();
		}

		/// <summary>
		/// The name prefixes the user message. Example: "GetFieldValues Ex: " followed by the
		/// exception message, with the result turned into Failure.
		/// </summary>
		protected static ActionResult Run(IContext context, string name, Func<ActionResult> action)
		{
			try
			{
				return action();
			}
			catch (Exception ex)
			{
				context.LogException(LogLevel.Critical, ex, false);
				context.LogUserErrorMessage($"{name} Ex: {ex.Message}");
				return ActionResult.Failure;
			}
		}

		protected static IEnumerable<T> UserError(IContext context, string message)
		{
			// Returning null typed as IEnumerable<T> lets GetItems end with "return
			// UserError(...)", and GetFieldValues reads that null as failure.
			context.LogDebugMessage(LogLevel.Debug_1, message);
			context.LogUserErrorMessage(message);
			return null;
		}

		/// <summary>OK gives the selected item's display and hidden value; anything else is a cancel.</summary>
		protected static ActionResult ReturnSelection(IContext context, ISettings kfi_field_settings, DialogResult dialog_result, T selection, List<string> display_values, List<string> hidden_values)
		{
			// Any dialog result other than OK returns Cancel and leaves both lists untouched.
			if (dialog_result != DialogResult.OK) return ActionResult.Cancel;

			// The single selection is wrapped in an array so it is formatted the same way as a
			// list of items.
			PopulateFieldValues(context, kfi_field_settings, new[] { selection }, display_values, hidden_values);
			return ActionResult.Success;
		}

		protected static void PopulateFieldValues(IContext context, ISettings kfi_field_settings, IEnumerable<T> items, List<string> display_values, List<string> hidden_values)
		{
			// Both formats are read when the values are produced, so a format changed after
			// SettingDefinitions still applies.
			var lookup_items = VendorInvoiceLookup.GetLookupItemsFromCollection(context, items, kfi_field_settings[DISPLAY_VALUE_FORMAT].Value, kfi_field_settings[HIDDEN_VALUE_FORMAT].Value);
			VendorInvoiceLookup.PopulateFieldValuesWithLookupItems(display_values, hidden_values, lookup_items);
		}
	}
}
