/*
 * Declares and serves a search-list field that fetches a vendor's 1099 info through the accounts
 * payable client and turns each default box-number entry into a display string and a hidden
 * string. SettingDefinitions declares the field's settings and hooks OnSettingBrowsing, which lets
 * the user append "{Name}" placeholders built from VendorDefaultBoxNumber's property names.
 * GetFieldValues resolves and parses the vendor id, fetches the vendor's 1099 info, optionally
 * narrows it to one entry by 1-based position, and fills both lists.
 * ReplaceValueFormatPlaceholders swaps each placeholder for the named property's value on that
 * entry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Blackbaud.SkyApi.AccountsPayable;
using PriraTor.Connectors.Sdk.Client;
using PriraTor.Connectors.Sdk.Client.Actions;
using PriraTor.Connectors.Sdk.Core;
using PriraTor.Connectors.Sdk.Extensions;

namespace PriraTor.Connectors.FinancialEdgeNxt.Client.Actions
{
    [ActionDescriptor("VendorDefaultBoxNumbersLookup", "Lookup Vendor Default 1099 Box Numbers")]
    internal class VendorDefaultBoxNumbersLookup : IKfiBrowse
    {
        private const string VENDOR_ID = "VendorId";
        private const string SELECT_ITEM = "SelectItem";
        private const string DISPLAY_VALUE_FORMAT = "DisplayValueFormat";
        private const string HIDDEN_VALUE_FORMAT = "HiddenValueFormat";
        /// <summary>
        /// Used to create a new accounts payable client on each GetFieldValues call.
        /// </summary>
        private readonly Connector _connector;

        public VendorDefaultBoxNumbersLookup(Connector connector)
        {
            _connector = connector;
        }

        public bool SettingDefinitions(IContext context, ISettings kfi_field_settings)
        {
            kfi_field_settings.AddTextSetting(VENDOR_ID, "Vendor Id", "Id of the vendor to query for 1099 info");
            kfi_field_settings.AddTextSetting(SELECT_ITEM, "Select Item", "Select default box number at position (e.g. 1 for the first entry)");
            kfi_field_settings.AddBrowseSetting(DISPLAY_VALUE_FORMAT, "Display Value Format", "Specify the format to use for the display value returned from the selected item (ie. \"{Number}\")", value: "{Number} - {State} - {Percent}");
            kfi_field_settings.AddBrowseSetting(HIDDEN_VALUE_FORMAT, "Output Value Format", "Specify the format to use for the output value returned from the selected item (ie. \"{Number}\")");

            // Without this subscription, the browse button on the two format settings would not
            // open the property chooser.
            kfi_field_settings.SettingBrowsing += OnSettingBrowsing;

            return true;
        }

        private void OnSettingBrowsing(object sender, SettingBrowsingEventArgs e)
        {
            try
            {
                var id = e.CurrentSetting.Id;

                // Only the two format settings get the chooser, and browse events for any other
                // setting do nothing.
                if (id == DISPLAY_VALUE_FORMAT || id == HIDDEN_VALUE_FORMAT)
                {
                    // These names match what GetObjectPropertyValueString resolves later, so each
                    // chosen placeholder finds a property on the entry.
                    var properties = typeof(VendorDefaultBoxNumber).GetProperties().Select(p => p.Name).ToArray();

                    if (e.Context.FormTools.ShowChooseFromListForm("Box Number Properties", "", properties, null, true, out var selected, null, e.Context.OwnerWindow) == ActionResult.Success)
                    {
                        var replacements = selected.Select(n => "{" + n + "}");

                        // Appends rather than replaces. If NewValue already holds "{Number}",
                        // picking State and Percent gives "{Number}{State} {Percent}", with no
                        // space where the two join.
                        e.NewValue += string.Join(" ", replacements);
                    }
                }
            }
            catch (Exception ex)
            {
                // The exception is logged and not rethrown, so a failed chooser leaves NewValue
                // unchanged and the error stays inside the handler.
                e.Context.LogException(LogLevel.Error, ex);
            }
        }

        public ActionResult FieldReturnsHiddenData(IContext context, ISettings connection_settings, ISettings kfi_field_settings, out bool returns_hidden_data)
        {
            // Hidden data is reported only when an output format is set, and an empty format means
            // display values only.
            returns_hidden_data = !string.IsNullOrEmpty(kfi_field_settings[HIDDEN_VALUE_FORMAT].Value);

            return ActionResult.Success;
        }

        public ActionResult GetKfiFieldType(IContext context, ISettings connection_settings, ISettings kfi_field_settings, out KfiFieldTypes field_type)
        {
            field_type = KfiFieldTypes.SearchListBox;

            return ActionResult.Success;
        }

        public ActionResult GetFieldValues(IContext context, ISettings connection_settings, ISettings kfi_field_settings, List<string> display_values, List<string> hidden_values)
        {
            try
            {
                // Placeholders are resolved before parsing, so the vendor id can come from the
                // current context and not only from a literal.
                var vendor_inarg = context.ReplacePlaceholders(kfi_field_settings[VENDOR_ID].Value);
                // A 1-based position, and zero or below keeps every entry (see below).
                var select_idx = kfi_field_settings[SELECT_ITEM].ValueAsInt32();

                // The resolved text must parse as an int. For example "12a" fails and returns
                // Error without touching either list.
                if (string.IsNullOrEmpty(vendor_inarg) || !int.TryParse(vendor_inarg, out var vendor_id))
                {
                    context.LogDebugMessage(LogLevel.Warning, "A valid Vendor ID is required to lookup memberships");
                    context.LogUserErrorMessage("A valid Vendor ID is required to lookup memberships");

                    return ActionResult.Error;
                }

                using (var client = _connector.CreateAccountsPayableClient(context, connection_settings))
                {
                    context.LogDebugMessage(LogLevel.DataDump, "Getting Alias Types list");

                    // Task.Run plus GetResult blocks this synchronous method until the async call
                    // finishes, without the continuation needing the caller's synchronization
                    // context. Any failure surfaces as the original exception and reaches the
                    // catch below.
                    var vendor_info = Task.Run(() => client.Get1099InfoSingleVendorAsync(vendor_id)).GetAwaiter().GetResult();

                    context.LogDebugMessage(LogLevel.DataDump, $"Lookup returned {vendor_info.DefaultBoxNumbers?.Count ?? 0} results");

                    // Both lists are cleared only after a successful fetch, so earlier failures
                    // leave the caller's lists as they were.
                    display_values.Clear();
                    hidden_values.Clear();

                    if (vendor_info.DefaultBoxNumbers != null)
                    {
                        var box_numbers = vendor_info.DefaultBoxNumbers;

                        if (select_idx > 0)
                        {
                            // For a select_idx of 2 with three entries, only the second is kept.
                            // For 5 with three entries, the list is empty and the call still
                            // succeeds with no values.
                            box_numbers = box_numbers.Skip(select_idx - 1).Take(1).ToList();
                        }

                        foreach (var item in box_numbers)
                        {
                            // Each entry adds exactly one display and one hidden value, so the two
                            // lists stay parallel by index.
                            display_values.Add(ReplaceValueFormatPlaceholders(context, kfi_field_settings[DISPLAY_VALUE_FORMAT].Value, item));
                            // When no output format is set, an empty string is still added so the
                            // indexes keep lining up.
                            hidden_values.Add(ReplaceValueFormatPlaceholders(context, kfi_field_settings[HIDDEN_VALUE_FORMAT].Value, item));
                        }
                    }

                    // Also reached when DefaultBoxNumbers is null, and then the result is Success
                    // with both lists empty.
                    return ActionResult.Success;
                }
            }
            catch (Exception ex)
            {
                context.LogException(LogLevel.Error, ex);
                // The raw exception message is what the user sees.
                context.LogUserErrorMessage(ex.Message);

                return ActionResult.Error;
            }
        }

        public ActionResult ShowBrowseDialog(IContext context, ISettings connection_settings, ISettings kfi_field_settings, List<string> display_values, List<string> hidden_values)
        {
            throw new NotSupportedException();
        }

        private static string ReplaceValueFormatPlaceholders(IContext context, string value_format, object query_object)
        {
            // A null format becomes empty so that Regex.Replace always gets non-null input and
            // returns "".
            value_format = value_format ?? "";

            MatchEvaluator me = (match) => GetObjectPropertyValueString(context, query_object, match.Groups[1].Value);

            // Each "{...}" holding no closing brace is replaced. For example, "{Number} - {State}"
            // becomes the entry's Number and State values joined by " - ".
            return Regex.Replace(value_format, @"\{([^\}]+)\}", me, RegexOptions.IgnoreCase);
        }

        private static string GetObjectPropertyValueString(IContext context, object input_object, string property_name)
        {
            object prop_value = null;

            try
            {
                // The '/' argument is passed as is to the SDK helper, and a lookup failure is
                // logged with prop_value left null.
                prop_value = PriraTor.Connectors.Sdk.Common.CommonFunctions.GetPropertyValue(input_object, property_name, '/');
            }
            catch (Exception ex)
            {
                context.LogException(LogLevel.Error, ex);
            }

            // A missing or null property yields null rather than throwing.
            return prop_value?.ToString();
        }
    }
}
