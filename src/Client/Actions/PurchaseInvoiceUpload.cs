/*
 * Turns one mapped document into an accounts-payable invoice and uploads it, for a connector
 * action that also defines the mapping fields and the browse lists behind them.
 * GetBuiltinUploadFields builds the field-set tree, GetCustomUploadFields adds numbered
 * Distribution and Split entries to it, and BrowseStaticFieldValue fills pick lists from enum
 * descriptions or from lookups made through a client built from the connection settings.
 * UploadDocument runs UploadDocumentAsync, which reads the header fields and can check for a
 * duplicate invoice. It then turns the nested field sets into a CreateInvoice request through the
 * static *FromFields converters, creates the invoice, and posts the attachment. It records the new
 * record id last. The field-set and field names used while reading must match the ones used while
 * defining.
 */
using Blackbaud.SkyApi.AccountsPayable;
using PriraTor.Connectors.Sdk.Client;
using PriraTor.Connectors.Sdk.Client.Actions;
using PriraTor.Connectors.Sdk.Client.Actions.Upload;
using PriraTor.Connectors.Sdk.Common;
using PriraTor.Connectors.Sdk.Core;
using PriraTor.Connectors.FinancialEdgeNxt.Client.Extensions;
using PriraTor.Connectors.FinancialEdgeNxt.Shared;
using PriraTor.Connectors.FinancialEdgeNxt.SkyApi;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace PriraTor.Connectors.FinancialEdgeNxt.Client.Actions
{
    /// <summary>
    /// Registers the purchase-invoice upload action; the attachment handling and the shared
    /// field-type constants used throughout come from PurchaseInvoiceUploadBase.
    /// </summary>
    [ActionDescriptor("PurchaseInvoiceUpload", "Upload Purchase Invoice", Description = "Upload a purchase invoice.")]
    internal class PurchaseInvoiceUpload : PurchaseInvoiceUploadBase, IUploadDocument, IActionProvider
    {
        #region Constants...

        /// <summary>
        /// Key of the upload setting added in SettingDefinitions; UploadDocumentAsync reads the
        /// same key through upload_settings[FAIL_ON_DUPLICATE].Checked to decide whether to search
        /// for an existing invoice before creating one.
        /// </summary>
        const string FAIL_ON_DUPLICATE = "FailOnDuplicate";

        #endregion

        #region Constructors...

        public PurchaseInvoiceUpload(Connector connector) : base(connector)
        { }

        #endregion

        #region IAction Implementation...

        /// <summary>
        /// Adds the only action-specific setting, the duplicate-check checkbox, to the upload
        /// settings and reports success unconditionally.
        /// </summary>
        public override bool SettingDefinitions(IContext context, ISettings upload_settings)
        {
            // Add upload action specific settings...
            upload_settings.AddCheckBoxSetting(FAIL_ON_DUPLICATE, "Fail on Duplicate", "Fail the Upload if a duplicate Invoice exists", "true", "false", false);

            return true;
        }

        #endregion

        #region IActionProvider Implementation...

        /// <summary>
        /// Fills the pick list for a browsable field by choosing a branch from where
        /// current_field_set sits in the tree. A field set or field name that matches no branch
        /// falls through to Cancel. Any exception is logged and reported to the user, and the
        /// method returns Ex instead of throwing.
        /// </summary>
        public ActionResult BrowseStaticFieldValue(IContext context, ISettings connection_settings, ISettings upload_settings, IFieldSet current_field_set, string field_name, ref string field_value)
        {
            try
            {
                // Reference comparison with Root limits this branch to header fields; the only
                // browsable header field handled is Approval Status.
                if (current_field_set == current_field_set.Root)
                {
                    switch (field_name)
                    {
                        case "Approval Status":
                            // The list shows the description text of every
                            // CreateInvoiceApprovalStatus value; UploadDocumentAsync converts the
                            // chosen text back with EnumUtil.GetValue, so the choices must stay as
                            // descriptions.
                            string[] approval_statuses = EnumUtil.GetDescriptions(Enum.GetValues(typeof(CreateInvoiceApprovalStatus)) as CreateInvoiceApprovalStatus[]);
                            return context.FormTools.ShowChooseFromListForm("Approval Status", "", approval_statuses, field_value, out field_value, null, context.OwnerWindow);
                    }
                }
                else if (current_field_set.Name == "Attachment" && current_field_set.Parent == current_field_set.Root)
                {
                    // Only the Attachment set directly under the root is handed to the base
                    // class's browse logic.
                    return BrowseAttachmentStaticFields(context, connection_settings, upload_settings, current_field_set, field_name, ref field_value);
                }
                else if (current_field_set.Name == "Payment" && current_field_set.Parent == current_field_set.Root)
                {
                    switch (field_name)
                    {
                        case "Payment Method":
                            // Same description-based list as Approval Status, here for
                            // CreateInvoicePaymentDetailsPaymentMethod, matching the conversion in
                            // PaymentDetailsFromFields.
                            string[] payment_methods = EnumUtil.GetDescriptions(Enum.GetValues(typeof(CreateInvoicePaymentDetailsPaymentMethod)) as CreateInvoicePaymentDetailsPaymentMethod[]);
                            return context.FormTools.ShowChooseFromListForm("Payment Methods", "", payment_methods, field_value, out field_value, null, context.OwnerWindow);
                    }
                }
                else if (current_field_set.Definition.TemplateName == "Transaction Code Value")
                {
                    // Matched by template name instead of set name, so this covers every
                    // Transaction Code Value entry at any depth under a Split; the client is
                    // disposed when the browse returns.
                    using (var client = _connector.CreateAccountsPayableClient(context, connection_settings))
                    {
                        switch (field_name)
                        {
                            case "Name":
                                {
                                    context.LogDebugMessage(LogLevel.Debug, "Getting transaction codes");

                                    // Lists transaction code names in natural order, so for
                                    // example "Code 2" sorts before "Code 10". The call blocks
                                    // synchronously on the async client call.
                                    var transaction_codes = client.ListTransactionCodesAsync().GetAwaiter().GetResult().Select(i => i.Name).OrderBy(name => name, new NaturalComparer()).ToList();
                                    return context.FormTools.ShowChooseFromListForm("Transaction Codes", "", transaction_codes, field_value, out field_value, null, context.OwnerWindow);
                                }

                            case "Value":
                                {
                                    // Values depend on which transaction code is chosen, so the
                                    // sibling Name field in the same entry has to be filled first;
                                    // if it is empty, an error is shown and Ex is returned.
                                    var transaction_code_name = current_field_set.BuiltinFields["Name"].Value;
                                    if (string.IsNullOrEmpty(transaction_code_name))
                                    {
                                        context.LogDebugMessage(LogLevel.Warning, "Transaction Code Name is required to browse values.");
                                        context.LogUserErrorMessage("Transaction Code Name is required to browse values.");
                                        return ActionResult.Ex;
                                    }

                                    context.LogDebugMessage(LogLevel.Debug, "Getting transaction codes");

                                    // The name match ignores case under the current culture, so
                                    // "fund" finds a code named "Fund"; an unknown name is
                                    // reported to the user and the browse stops with Ex.
                                    var transaction_code = CachedLookups.GetTransactionCodes(client).FirstOrDefault(i => string.Equals(i.Name, transaction_code_name, StringComparison.CurrentCultureIgnoreCase));
                                    if (transaction_code == null)
                                    {
                                        context.LogDebugMessage(LogLevel.Warning, "Could not find Transaction Code '" + transaction_code_name + "'.");
                                        context.LogUserErrorMessage("Could not find Transaction Code '" + transaction_code_name + "'.");
                                        return ActionResult.Ex;
                                    }

                                    context.LogDebugMessage(LogLevel.Debug, $"Getting transaction code values: TransactionCodeId={transaction_code.TransactionCodeId}");

                                    // A missing TransactionCodeId falls back to 0 before the
                                    // values are looked up. The values are sorted with the same
                                    // natural comparer as the names.
                                    var transaction_code_values = CachedLookups.GetTransactionCodeValues(transaction_code.TransactionCodeId ?? 0, client).Select(i => i.Value).OrderBy(value => value, new NaturalComparer()).ToList();
                                    return context.FormTools.ShowChooseFromListForm("Transaction Code Names", "", transaction_code_values, field_value, out field_value, null, context.OwnerWindow);
                                }
                        }
                    }
                }
                else if (current_field_set.Definition.TemplateName == "Custom Field")
                {
                    // Matches the Custom Field template wherever it is used, both the header-level
                    // Custom Fields and the Custom Fields inside each Distribution.
                    using (var client = _connector.CreateAccountsPayableClient(context, connection_settings))
                    {
                        switch (field_name)
                        {
                            case "Field Name":
                                {
                                    context.LogDebugMessage(LogLevel.Debug, "Getting custom fields");

                                    // Custom field names come from the cached invoice custom-field
                                    // lookup, sorted naturally.
                                    var custom_field_names = CachedLookups.GetInvoiceCustomFields(client).Select(i => i.Name).OrderBy(name => name, new NaturalComparer()).ToList();
                                    return context.FormTools.ShowChooseFromListForm("Custom Fields", "", custom_field_names, field_value, out field_value, null, context.OwnerWindow);
                                }

                            case "Value":
                                {
                                    // Browsing a value needs the sibling Field Name, because the
                                    // allowed values belong to one specific custom field.
                                    var custom_field_name = current_field_set.BuiltinFields["Field Name"].Value;
                                    if (string.IsNullOrEmpty(custom_field_name))
                                    {
                                        context.LogDebugMessage(LogLevel.Warning, "Custom Field Name is required to browse values.");
                                        context.LogUserErrorMessage("Custom Field Name is required to browse values.");
                                        return ActionResult.Ex;
                                    }

                                    context.LogDebugMessage(LogLevel.Debug, "Getting custom fields");

                                    // Case-insensitive name match, the same rule used for
                                    // transaction codes above.
                                    var custom_field_options = CachedLookups.GetInvoiceCustomFields(client).FirstOrDefault(i => string.Equals(i.Name, custom_field_name, StringComparison.CurrentCultureIgnoreCase));
                                    if (custom_field_options == null)
                                    {
                                        context.LogDebugMessage(LogLevel.Warning, "Could not find Custom Field '" + custom_field_name + "'.");
                                        context.LogUserErrorMessage("Could not find Custom Field '" + custom_field_name + "'.");
                                        return ActionResult.Ex;
                                    }

                                    // Only custom fields of type Table carry a fixed list of
                                    // allowed values; any other type is reported as an error
                                    // instead of showing an empty list.
                                    if (custom_field_options.Type != CustomFieldOptionsType.Table)
                                    {
                                        context.LogDebugMessage(LogLevel.Warning, $"Custom Field does not support table values. Type={custom_field_options.Type}");
                                        context.LogUserErrorMessage($"Custom Field does not support table values. Type={custom_field_options.Type}");
                                        return ActionResult.Ex;
                                    }

                                    context.LogDebugMessage(LogLevel.Debug, "Getting custom field table values: CustomField=" + custom_field_options.Name);

                                    // The table values are offered as they are, only sorted
                                    // naturally; nothing here checks them for blanks or
                                    // duplicates.
                                    var custom_field_table_values = custom_field_options.TableValues.OrderBy(value => value, new NaturalComparer()).ToList();
                                    return context.FormTools.ShowChooseFromListForm("Custom Field Values", "", custom_field_table_values, field_value, out field_value, null, context.OwnerWindow);
                                }
                        }
                    }
                }
                // Reached when the field set or field name matched no branch, so the caller sees
                // Cancel rather than an error.
                return ActionResult.Cancel;
            }
            catch (Exception ex)
            {
                // Errors from the client, the lookups or the form are logged in full and shown to
                // the user with the message text only.
                context.LogException(LogLevel.Error, ex);
                context.LogUserErrorMessage("Browse static value error - " + ex.Message);
                return ActionResult.Ex;
            }
        }

        /// <summary>
        /// Declares the mapping tree the upload reads back. Under the root are the header fields, a
        /// single Attachment, repeatable Custom Fields, required repeatable Distributions and a
        /// single Payment. Each Distribution holds required Splits and its own Custom Fields, and
        /// each Split holds Transaction Code Values. The root also holds repeatable Form 1099 Box
        /// Numbers. The set names added here are the keys UploadDocumentAsync passes to
        /// FieldSets[...].
        /// </summary>
        public ActionResult GetBuiltinUploadFields(IContext context, ISettings connection_settings, ISettings upload_settings, IFieldSetDefinition upload_field_set)
        {
            // Define the target fields sets.
            upload_field_set.AvailableFieldTypes = ALL_FIELD_TYPES;
            // Users can only map the fields declared here; UploadDocumentAsync's switch ignores
            // any other field name anyway.
            upload_field_set.AllowArbitraryFieldNameEntry = false;

            upload_field_set.AddField("Amount", "", false, CURRENCY_FIELD_TYPES, CURRENCY, fixed_length: 0, max_length: 0, required: ValueRequiredTypes.MustHaveValue);
            // Defaults to the description of CreateInvoiceApprovalStatus.True and is browsable,
            // which links it to the Approval Status branch of BrowseStaticFieldValue.
            upload_field_set.AddField("Approval Status", EnumUtil.GetDescription(CreateInvoiceApprovalStatus.True), false, STRING_FIELD_TYPES, STRING, fixed_length: 0, max_length: 0, required: ValueRequiredTypes.MustHaveValue, browsable: true);
            upload_field_set.AddField("Description", "", false, STRING_FIELD_TYPES, STRING);
            upload_field_set.AddField("Due Date", "", false, DATE_FIELD_TYPES, DATE, fixed_length: 0, max_length: 0, required: ValueRequiredTypes.MustHaveValue);
            upload_field_set.AddField("Invoice Date", "", false, DATE_FIELD_TYPES, DATE, fixed_length: 0, max_length: 0, required: ValueRequiredTypes.MustHaveValue);
            upload_field_set.AddField("Invoice Number", "", false, STRING_FIELD_TYPES, STRING, fixed_length: 0, max_length: 0, required: ValueRequiredTypes.MustHaveValue);
            upload_field_set.AddField("Post Date", "", false, DATE_FIELD_TYPES, DATE, fixed_length: 0, max_length: 0, required: ValueRequiredTypes.MustHaveValue);
            // Defaults to the description of CreateInvoicePostStatus.Adjustment; unlike Approval
            // Status it has no browse list, so the text must match a description for
            // EnumUtil.GetValue.
            upload_field_set.AddField("Post Status", EnumUtil.GetDescription(CreateInvoicePostStatus.Adjustment), false, STRING_FIELD_TYPES, STRING, fixed_length: 0, max_length: 0, required: ValueRequiredTypes.MustHaveValue);
            upload_field_set.AddField("Vendor Id", "", false, INTEGER_FIELD_TYPES, INTEGER, fixed_length: 0, max_length: 0, required: ValueRequiredTypes.MustHaveValue);
            upload_field_set.AddField("Use Default Box Numbers", "", false, BOOLEAN_FIELD_TYPES, BOOLEAN);

            // Single optional set; if it is left ignored, UploadDocumentAsync skips posting the
            // document file as an attachment.
            IFieldSetDefinition attachment_fields = upload_field_set.AddFieldSet("Attachment", ALL_FIELD_TYPES, multiple: false, required: ValueRequiredTypes.Normal);
            GetAttachmentBuiltinUploadFields(context, connection_settings, upload_settings, attachment_fields);

            // Each entry uses the Custom Field template, and the same template is used again
            // inside every Distribution.
            IFieldSetDefinition custom_fields = upload_field_set.AddFieldSet("Custom Fields", ALL_FIELD_TYPES, multiple: true, required: ValueRequiredTypes.Normal);
            AddCustomFieldTemplate(custom_fields.Templates);

            // Marked MustHaveValue, so the mapping expects at least one Distribution;
            // GetCustomUploadFields adds the numbered entries.
            IFieldSetDefinition distribution_fields = upload_field_set.AddFieldSet("Distributions", ALL_FIELD_TYPES, multiple: true, required: ValueRequiredTypes.MustHaveValue);
            AddDistributionTemplate(distribution_fields.Templates);

            // Single optional set read by PaymentDetailsFromFields; within it, Remit To is the
            // only field that must have a value.
            IFieldSetDefinition payment_fields = upload_field_set.AddFieldSet("Payment", ALL_FIELD_TYPES, multiple: false, required: ValueRequiredTypes.Normal);
            payment_fields.AddField("Remit To", "", false, INTEGER_FIELD_TYPES, INTEGER, fixed_length: 0, max_length: 0, required: ValueRequiredTypes.MustHaveValue);
            payment_fields.AddField("Payment Method", "", false, STRING_FIELD_TYPES, STRING, fixed_length: 0, max_length: 0, required: ValueRequiredTypes.Normal, browsable: true);
            payment_fields.AddField("Paid From", "", false, STRING_FIELD_TYPES, STRING, fixed_length: 0, max_length: 0, required: ValueRequiredTypes.Normal);
            payment_fields.AddField("Hold Payment", "", false, BOOLEAN_FIELD_TYPES, BOOLEAN, fixed_length: 0, max_length: 0, required: ValueRequiredTypes.Normal);
            payment_fields.AddField("Create Separate Payment", "", false, BOOLEAN_FIELD_TYPES, BOOLEAN, fixed_length: 0, max_length: 0, required: ValueRequiredTypes.Normal);

            // Entries here are added after any vendor default box numbers when UploadDocumentAsync
            // builds Form1099BoxNumbers.
            IFieldSetDefinition form_1099_box_numbers_fields = upload_field_set.AddFieldSet("Form 1099 Box Numbers", ALL_FIELD_TYPES, multiple: true, required: ValueRequiredTypes.Normal);
            AddForm1099BoxNumberTemplate(form_1099_box_numbers_fields.Templates);

            return ActionResult.OK;
        }

        /// <summary>
        /// Template shared by invoice-level and distribution-level custom fields; both browse
        /// branches for it key on the template name "Custom Field".
        /// </summary>
        IFieldSetDefinition AddCustomFieldTemplate(IFieldTemplates templates)
        {
            IFieldSetDefinition fields = templates.AddFieldSet("Custom Field", ALL_FIELD_TYPES, multiple: false, required: ValueRequiredTypes.Normal);
            fields.AddField("Field Name", "", false, STRING_FIELD_TYPES, STRING, fixed_length: 0, max_length: 0, required: ValueRequiredTypes.Normal, browsable: true);
            fields.AddField("Value", "", false, STRING_FIELD_TYPES, STRING, fixed_length: 0, max_length: 0, required: ValueRequiredTypes.Normal, browsable: true);
            fields.AddField("Comments", "", false, STRING_FIELD_TYPES, STRING, fixed_length: 0, max_length: 0, required: ValueRequiredTypes.Normal);
            // The field is named by the DATE constant, and CustomFieldFromFields matches on that
            // same constant, so the name and the parser stay in step.
            fields.AddField(DATE, "", false, DATE_FIELD_TYPES, DATE, fixed_length: 0, max_length: 0, required: ValueRequiredTypes.Normal);
            return fields;
        }

        /// <summary>
        /// Template for one distribution line, which nests its own Splits and Custom Fields; the
        /// template name "Distribution" is what GetCustomUploadFields looks up.
        /// </summary>
        IFieldSetDefinition AddDistributionTemplate(IFieldTemplates templates)
        {
            IFieldSetDefinition fields = templates.AddFieldSet("Distribution", ALL_FIELD_TYPES, false, ValueRequiredTypes.Normal);
            fields.AddField("Account Number", "", false, STRING_FIELD_TYPES, STRING, fixed_length: 0, max_length: 0, required: ValueRequiredTypes.Normal);
            fields.AddField("Amount", "", false, CURRENCY_FIELD_TYPES, CURRENCY, fixed_length: 0, max_length: 0, required: ValueRequiredTypes.Normal);
            fields.AddField("Description", "", false, STRING_FIELD_TYPES, STRING, fixed_length: 0, max_length: 0, required: ValueRequiredTypes.Normal);
            // Default is the description of DistributionTypeCode.None; DistributionFromFields
            // parses whatever text is mapped with EnumUtil.GetValue.
            fields.AddField("Type Code", EnumUtil.GetDescription(DistributionTypeCode.None), false, STRING_FIELD_TYPES, STRING, fixed_length: 0, max_length: 0, required: ValueRequiredTypes.Normal);

            // Splits are required inside each distribution, and GetCustomUploadFields recognizes
            // them by a parent whose template is "Distribution".
            IFieldSetDefinition distribution_split_fields = fields.AddFieldSet("Splits", ALL_FIELD_TYPES, true, ValueRequiredTypes.MustHaveValue);
            AddDistributionSplitTemplate(distribution_split_fields.Templates);

            IFieldSetDefinition custom_fields = fields.AddFieldSet("Custom Fields", ALL_FIELD_TYPES, multiple: true, required: ValueRequiredTypes.Normal);
            AddCustomFieldTemplate(custom_fields.Templates);
            return fields;
        }

        /// <summary>
        /// Template for one split of a distribution line, with optional amount or percent, account
        /// class, project and nested transaction code values.
        /// </summary>
        IFieldSetDefinition AddDistributionSplitTemplate(IFieldTemplates templates)
        {
            IFieldSetDefinition fields = templates.AddFieldSet("Split", ALL_FIELD_TYPES, false, ValueRequiredTypes.Normal);
            fields.AddField("Account Class", "", false, STRING_FIELD_TYPES, STRING, fixed_length: 0, max_length: 0, required: ValueRequiredTypes.Normal);
            fields.AddField("Amount", "", false, CURRENCY_FIELD_TYPES, CURRENCY, fixed_length: 0, max_length: 0, required: ValueRequiredTypes.Normal);
            fields.AddField("Percent", "", false, DECIMAL_FIELD_TYPES, DECIMAL, fixed_length: 0, max_length: 0, required: ValueRequiredTypes.Normal);
            fields.AddField("Project Id", "", false, STRING_FIELD_TYPES, STRING, fixed_length: 0, max_length: 0, required: ValueRequiredTypes.Normal);

            // Each split may carry several transaction code name/value pairs, converted by
            // TransactionCodeValueFromFields.
            IFieldSetDefinition transaction_code_value_fields = fields.AddFieldSet("Transaction Code Values", ALL_FIELD_TYPES, multiple: true, required: ValueRequiredTypes.Normal);
            AddTransactionCodeValueTemplate(transaction_code_value_fields.Templates);

            return fields;
        }

        /// <summary>
        /// Both fields are browsable and served by the Transaction Code Value branch of
        /// BrowseStaticFieldValue; Value depends on Name being filled.
        /// </summary>
        IFieldSetDefinition AddTransactionCodeValueTemplate(IFieldTemplates templates)
        {
            IFieldSetDefinition fields = templates.AddFieldSet("Transaction Code Value", ALL_FIELD_TYPES, false, ValueRequiredTypes.Normal);
            fields.AddField("Name", "", false, STRING_FIELD_TYPES, STRING, fixed_length: 0, max_length: 0 , required: ValueRequiredTypes.Normal, browsable: true);
            fields.AddField("Value", "", false, STRING_FIELD_TYPES, STRING, fixed_length: 0, max_length: 0, required: ValueRequiredTypes.Normal, browsable: true);
            return fields;
        }

        /// <summary>
        /// The template and its parent set share the name "Form 1099 Box Numbers";
        /// UploadDocumentAsync passes that name when reading the entries.
        /// </summary>
        IFieldSetDefinition AddForm1099BoxNumberTemplate(IFieldTemplates templates)
        {
            IFieldSetDefinition fields = templates.AddFieldSet("Form 1099 Box Numbers", ALL_FIELD_TYPES, false, ValueRequiredTypes.Normal);
            fields.AddField("Number", "", false, STRING_FIELD_TYPES, STRING, fixed_length: 0, max_length: 0, required: ValueRequiredTypes.Normal);
            fields.AddField("State", "", false, STRING_FIELD_TYPES, STRING, fixed_length: 0, max_length: 0, required: ValueRequiredTypes.Normal);
            fields.AddField("Amount", "", false, DECIMAL_FIELD_TYPES, DECIMAL, fixed_length: 0, max_length: 0, required: ValueRequiredTypes.Normal);
            return fields;
        }

        /// <summary>
        /// Adds one numbered entry from a stored template when the user asks for another
        /// Distribution or Split; any other field set returns Cancel. Exceptions are logged and
        /// give Ex.
        /// </summary>
        public ActionResult GetCustomUploadFields(IContext context, ISettings connection_settings, ISettings upload_settings, IFieldSet current_field_set, ICustomFields custom_fields)
        {
            try
            {
                // Only the top-level Distributions set gets new Distribution entries.
                if (current_field_set.Name == "Distributions" && current_field_set.Parent == current_field_set.Root)
                {
                    var distribution_template = custom_fields.Templates.FieldSets["Distribution"];
                    // Numbering follows the current entry count, so with two distributions present
                    // the new set is named "Distribution[3]".
                    var new_distribution = $"Distribution[{current_field_set.Count + 1}]";
                    custom_fields.AddFieldSet(new_distribution, distribution_template, ValueRequiredTypes.Normal);
                    return ActionResult.OK;
                }
                else if (current_field_set.Name == "Splits" && current_field_set.Parent.Definition.TemplateName == "Distribution")
                {
                    // Same numbering rule for splits, for example "Split[1]" when the Splits set
                    // is still empty.
                    var split_template = custom_fields.Templates.FieldSets["Split"];
                    var new_split = $"Split[{current_field_set.Count + 1}]";
                    custom_fields.AddFieldSet(new_split, split_template, ValueRequiredTypes.Normal);
                    return ActionResult.OK;
                }
                // Neither Distributions nor Splits matched, so nothing is added.
                return ActionResult.Cancel;
            }
            catch (Exception ex)
            {
                context.LogException(LogLevel.Error, ex);
                context.LogUserErrorMessage("GetCustomUploadFields Ex: " + ex.Message);
                return ActionResult.Ex;
            }
        }

        /// <summary>
        /// Synchronous entry point required by the interface; it blocks on the async upload and
        /// turns any exception into a logged user error and Ex.
        /// </summary>
        public ActionResult UploadDocument(IContext context, ISettings connection_settings, ISettings upload_settings, IFieldSet upload_field_set, string document_path, string index_file_path, IDocumentReferenceCollection document_references, IDocumentInfo document_info)
        {
            try
            {
                // GetAwaiter().GetResult() rethrows the original exception rather than an
                // AggregateException, so the message shown to the user is the real one.
                return UploadDocumentAsync(context, connection_settings, upload_settings, upload_field_set, document_path, index_file_path, document_references, document_info).GetAwaiter().GetResult();
            }
            catch (Exception ex)
            {
                context.LogException(LogLevel.Error, ex);
                context.LogUserErrorMessage("UploadDocument Ex: " + ex.Message);
                return ActionResult.Ex;
            }
        }

        /// <summary>
        /// Builds and sends the invoice in a fixed order. Header fields are read first, because
        /// VendorId and InvoiceNumber drive the duplicate check, and VendorId and Amount drive the
        /// default box numbers. Payment, distributions, custom fields and box numbers follow, then
        /// the invoice is created. The attachment goes last, since it needs the new RecordId.
        /// Exceptions are not caught here; they reach UploadDocument.
        /// </summary>
        public async Task<ActionResult> UploadDocumentAsync(IContext context, ISettings connection_settings, ISettings upload_settings, IFieldSet upload_field_set, string document_path, string index_file_path, IDocumentReferenceCollection document_references, IDocumentInfo document_info)
        {
            using (var client = _connector.CreateAccountsPayableClient(context, connection_settings))
            {
                context.LogDebugMessage(LogLevel.Debug, "Processing header fields");

                // PaymentDetails starts as an empty object, so it is never null even when the
                // Payment set is ignored.
                var request = new CreateInvoice();
                request.PaymentDetails = new CreateInvoicePaymentDetails();

                // Held aside because the vendor default box numbers can only be requested once
                // VendorId and Amount have been read as well.
                bool use_default_box_numbers = false;

                foreach (var field in upload_field_set.Fields)
                {
                    context.LogDebugMessage(LogLevel.Debug, field.Name + " = '" + field.Value + "'");

                    // Drops any prefix up to the last colon, so "Invoice:Amount" becomes "Amount".
                    // With no colon, LastIndexOf gives -1 and the whole name is used. Unmatched
                    // names are ignored.
                    switch (field.Name.Substring(field.Name.LastIndexOf(":") + 1))
                    {
                        case "Amount":
                            // The currency value is converted and then cast to double, the type
                            // the request's Amount uses.
                            request.Amount = (double)StringConverter.ConvertToCurrency(field.Value);
                            break;
                        case "Approval Status":
                            request.ApprovalStatus = EnumUtil.GetValue<CreateInvoiceApprovalStatus>(field.Value);
                            break;
                        case "Description":
                            request.Description = field.Value;
                            break;
                        case "Due Date":
                            request.DueDate = StringConverter.ConvertToDate(field.Value);
                            break;
                        case "Invoice Date":
                            request.InvoiceDate = StringConverter.ConvertToDate(field.Value);
                            break;
                        case "Invoice Number":
                            request.InvoiceNumber = field.Value;
                            break;
                        case "Post Date":
                            request.PostDate = StringConverter.ConvertToDate(field.Value);
                            break;
                        case "Post Status":
                            request.PostStatus = EnumUtil.GetValue<CreateInvoicePostStatus>(field.Value);
                            break;
                        case "Vendor Id":
                            // UploadHelper extracts the numeric vendor id from the mapped text
                            // before it is used both in the request and in the duplicate check.
                            request.VendorId = UploadHelper.ExtractAndParseVendorId(field.Value);
                            break;
                        case "Use Default Box Numbers":
                            use_default_box_numbers = StringConverter.ConvertToBoolean(field.Value);
                            break;
                    }
                }

                // Runs only when the Fail on Duplicate checkbox is ticked; a duplicate stops the
                // upload before anything is created.
                if (upload_settings[FAIL_ON_DUPLICATE].Checked)
                {
                    // The vendor record is fetched only to get its name, because the invoice
                    // search below filters by vendor name and invoice number.
                    var vendor = await client.GetVendorAsync(request.VendorId).ConfigureAwait(false);
                    // CollectionUtil.GetAll collects the search results page by page. Each call of
                    // the lambda fetches one page for the given offset and limit and wraps the
                    // server's count and items in a PageResult. The value 200 is passed to GetAll
                    // alongside the lambda.
                    var all_vendor_invoices = CollectionUtil.GetAll((int offset, int limit) =>
                    {
                        var invoices = client.ListInvoicesAsync(offset, limit, vendorName: vendor.VendorName, invoiceNumber: request.InvoiceNumber).GetAwaiter().GetResult();
                        return new PageResult<InvoiceSummary>(invoices.Count, invoices.Value);
                    }, 200);
                    // Results are checked again locally, and a match needs both the exact VendorId
                    // and the exact InvoiceNumber, so an invoice from another vendor with the same
                    // name does not count. A null result counts as no duplicate.
                    if ((all_vendor_invoices != null) && all_vendor_invoices.Any(x => x.VendorId == request.VendorId && x.InvoiceNumber == request.InvoiceNumber) == true)
                    {
                        context.LogDebugMessage(LogLevel.Debug, $"Aborting Upload as duplicate Invoice was found (VendorId: {request.VendorId}, InvoiceNumber: {request.InvoiceNumber})");
                        context.LogUserErrorMessage($"Aborting Upload as duplicate Invoice was found (VendorId: {request.VendorId}, InvoiceNumber: {request.InvoiceNumber})");
                        return ActionResult.Ex;
                    }
                }

                // An ignored Payment set leaves the empty details object created above.
                if (!upload_field_set.FieldSets["Payment"].IsIgnored)
                {
                    request.PaymentDetails = PaymentDetailsFromFields(context, upload_field_set.FieldSets["Payment"]);
                }

                context.LogDebugMessage(LogLevel.Debug, "Processing distribution fields");
                // Each Distribution entry becomes a CreateDistribution, and its splits and
                // transaction code lookups happen inside. An unknown transaction code throws here,
                // before any invoice is created.
                request.Distributions = upload_field_set.FieldSets["Distributions"].ReadAsObjectCollection(context, "Distribution", (log, source) => DistributionFromFields(log, client, source));

                context.LogDebugMessage(LogLevel.Debug, "Processing custom fields");
                // Header-level custom fields use the same converter as those inside distributions.
                request.CustomFields = upload_field_set.FieldSets["Custom Fields"].ReadAsObjectCollection(context, "Custom Field", (log, source) => CustomFieldFromFields(log, source));

                // Besides the header-defined box numbers, there can be optional default box numbers from
                // the vendor.  Retrieve, them, if defined.
                context.LogDebugMessage(LogLevel.Debug, "Processing form 1099 box number fields");
                // A fresh list is created so that both sources below can append to it; vendor
                // defaults come first, then mapped entries.
                request.Form1099BoxNumbers = new List<InvoiceBoxNumber>();
                if (use_default_box_numbers == true)
                {
                    // The invoice Amount is passed so the vendor's default box numbers can be
                    // paired with amounts from it; an empty or null result adds nothing.
                    var invoice_separated_box_numbers = await GetVendorDefaultBoxNumbersAndDistributeInvoiceAmount(context, client, request.VendorId, request.Amount).ConfigureAwait(false);
                    if (invoice_separated_box_numbers != null && invoice_separated_box_numbers.Any() == true)
                    {
                        request.Form1099BoxNumbers.AddRange(invoice_separated_box_numbers);
                    }
                }

                // Mapped box numbers are appended after any vendor defaults, and nothing here
                // merges or removes duplicates between the two sources.
                var upload_form_1099_box_numbers = upload_field_set.FieldSets["Form 1099 Box Numbers"].ReadAsObjectCollection(context, "Form 1099 Box Numbers", (log, source) => Form1099BoxNumberFromFields(log, source));
                if (upload_form_1099_box_numbers != null && upload_form_1099_box_numbers.Any() == true)
                {
                    request.Form1099BoxNumbers.AddRange(upload_form_1099_box_numbers);
                }

                context.LogDebugMessage(LogLevel.Debug, "Creating invoice");
                // The invoice exists from this point, so a failure in the attachment step below
                // leaves it created without its attachment.
                var response = await client.CreateInvoiceAsync(request).ConfigureAwait(false);

                // The document file is attached only when the Attachment set is mapped.
                var attachment_field_set = upload_field_set.FieldSets["Attachment"];
                if (attachment_field_set.IsIgnored)
                {
                    context.LogDebugMessage(LogLevel.Debug, $"Skipping '{attachment_field_set.Name}', field set is ignored");
                }
                else
                {
                    // The MIME type is derived from the document's file extension, for example
                    // ".pdf".
                    var file_info = new FileInfo(document_path);
                    var content_type = context.DocumentTools.ExtensionToMimeType(file_info.Extension);
                    // RecordId.Value assumes the create response carries a record id; the
                    // attachment is posted against it.
                    await PostAttachmentAsync(context, client, attachment_field_set, file_info, content_type, response.RecordId.Value).ConfigureAwait(false);
                }

                // Stores the new invoice's record id as a Record reference, in the same string
                // form in all three value slots.
                document_references.Add("RECORDID", "Record ID", response.RecordId.ToString(), response.RecordId.ToString(), response.RecordId.ToString(), DocumentReferenceTypes.Record);

                return ActionResult.OK;
            }
        }

        #endregion

        #region Local Methods...

        // Convert the fields collection to an Object
        static CreateDistribution DistributionFromFields(ILogger logger, AccountsPayableClient client, IFieldSet distribution_fields)
        {
            // Builds one distribution line: its own fields first, then its nested Splits and
            // Custom Fields. The client is passed down only because the split conversion needs
            // transaction code lookups.
            var distribution = new CreateDistribution();

            foreach (var field in distribution_fields.Fields)
            {
                logger.LogDebugMessage(LogLevel.Debug, field.Name + " = '" + field.Value + "'");

                // Uses the same last-colon stripping as the header fields, so names with prefixes
                // still match; unmatched names are skipped.
                switch (field.Name.Substring(field.Name.LastIndexOf(":") + 1))
                {
                    case "Account Number":
                        distribution.AccountNumber = UploadHelper.ExtractAccountNumber(field.Value);
                        break;
                    case "Amount":
                        distribution.Amount = (double)StringConverter.ConvertToCurrency(field.Value);
                        break;
                    case "Description":
                        distribution.Description = field.Value;
                        break;
                    case "Type Code":
                        distribution.TypeCode = EnumUtil.GetValue<CreateDistributionTypeCode>(field.Value);
                        break;
                }
            }

            logger.LogDebugMessage(LogLevel.Debug, "Processing distribution splits");
            // Each Split entry is converted by DistributionSplitFromFields; an unknown transaction
            // code inside one of them throws and aborts the whole upload.
            distribution.DistributionSplits = distribution_fields.FieldSets["Splits"].ReadAsObjectCollection(logger, "Split", (log, source) => DistributionSplitFromFields(log, client, source));

            logger.LogDebugMessage(LogLevel.Debug, "Processing custom fields");
            // Distribution-level custom fields use the shared CustomFieldFromFields converter.
            distribution.CustomFields = distribution_fields.FieldSets["Custom Fields"].ReadAsObjectCollection(logger, "Custom Field", (log, source) => CustomFieldFromFields(log, source));

            return distribution;
        }

        // Convert the fields collection to an Object
        static DistributionSplit DistributionSplitFromFields(ILogger logger, AccountsPayableClient client, IFieldSet split_fields)
        {
            // Builds one split; Amount and Percent are both read when mapped and are not checked
            // against each other here.
            var distribution_split = new DistributionSplit();

            foreach (var field in split_fields.Fields)
            {
                logger.LogDebugMessage(LogLevel.Debug, field.Name + " = '" + field.Value + "'");

                switch (field.Name.Substring(field.Name.LastIndexOf(":") + 1))
                {
                    case "Account Class":
                        distribution_split.AccountClass = field.Value;
                        break;
                    case "Amount":
                        distribution_split.Amount = (double)StringConverter.ConvertToCurrency(field.Value);
                        break;
                    case "Percent":
                        distribution_split.Percent = (double)StringConverter.ConvertToDecimal(field.Value);
                        break;
                    case "Project Id":
                        // UploadHelper extracts the project number from the mapped text into
                        // UiProjectId.
                        distribution_split.UiProjectId = UploadHelper.ExtractProjectNumber(field.Value);
                        break;
                }
            }

            logger.LogDebugMessage(LogLevel.Debug, "Processing transaction code values");
            // Transaction code pairs need the client so each name can be resolved to an id.
            distribution_split.TransactionCodeValues = split_fields.FieldSets["Transaction Code Values"].ReadAsObjectCollection(logger, "Transaction Code Value", (log, source) => TransactionCodeValueFromFields(log, client, source));

            return distribution_split;
        }

        // Convert the fields collection to an Object
        static TransactionCodeValue TransactionCodeValueFromFields(ILogger logger, AccountsPayableClient client, IFieldSet source)
        {
            // Reads the Name/Value pair and then resolves Name to a transaction code id through
            // the cached lookup.
            var transaction_code_value = new TransactionCodeValue();

            foreach (var field in source.Fields)
            {
                logger.LogDebugMessage(LogLevel.Debug, field.Name + " = '" + field.Value + "'");

                switch (field.Name.Substring(field.Name.LastIndexOf(":") + 1))
                {
                    case "Name":
                        transaction_code_value.Name = field.Value;
                        break;
                    case "Value":
                        transaction_code_value.Value = field.Value;
                        break;
                }
            }

            // Case-insensitive current-culture match, the same rule used when browsing values.
            var transaction_code = CachedLookups.GetTransactionCodes(client).FirstOrDefault(i => string.Equals(i.Name, transaction_code_value.Name, StringComparison.CurrentCultureIgnoreCase));
            if (transaction_code == null)
            {
                // Thrown rather than returned so that ReadAsObjectCollection and
                // UploadDocumentAsync unwind, and UploadDocument reports the message.
                throw new Exception("Could not find transaction code '" + transaction_code_value.Name + "'");
            }

            // A code with no TransactionCodeId gets Id 0.
            transaction_code_value.Id = transaction_code.TransactionCodeId ?? 0;
            return transaction_code_value;
        }

        /// <summary>
        /// Fields with empty values are skipped, so their properties keep their defaults. Names are
        /// matched exactly, with no colon-prefix stripping.
        /// </summary>
        static CreateCustomField CustomFieldFromFields(ILogger logger, IFieldSet source)
        {
            var custom_field = new CreateCustomField();
            foreach (var field in source.Fields)
            {
                // Skipping empty values also keeps empty text out of ConvertToDate for the date
                // field.
                if (!string.IsNullOrEmpty(field.Value))
                {
                    logger.LogDebugMessage(LogLevel.Debug, field.Name + " = '" + field.Value + "'");

                    switch (field.Name)
                    {
                        case "Comments": custom_field.Comments = field.Value; break;
                        // DATE is the constant used as the field name in AddCustomFieldTemplate.
                        case DATE: custom_field.Date = StringConverter.ConvertToDate(field.Value); break;
                        case "Field Name": custom_field.FieldName = field.Value; break;
                        case "Value": custom_field.Value = field.Value; break;
                    }
                }
            }
            return custom_field;
        }

        /// <summary>
        /// Reads only the Payment set's builtin fields, skipping empty values; Remit To becomes a
        /// RemitToAddressId wrapping the parsed integer address id.
        /// </summary>
        static CreateInvoicePaymentDetails PaymentDetailsFromFields(IContext context, IFieldSet payment_fields)
        {
            var invoice_payment_details = new CreateInvoicePaymentDetails();
            foreach (var field in payment_fields.BuiltinFields)
            {
                if (!string.IsNullOrEmpty(field.Value) == true)
                {
                    context.LogDebugMessage(LogLevel.Debug, field.Name + " = '" + field.Value + "'");

                    switch (field.Name)
                    {
                        case "Remit To":
                            // RemitTo is an object holding the address id, not a plain integer.
                            invoice_payment_details.RemitTo = new RemitToAddressId
                            {
                                AddressId = StringConverter.ConvertToInteger(field.Value)
                            };
                            break;
                        case "Payment Method":
                            invoice_payment_details.PaymentMethod = EnumUtil.GetValue<CreateInvoicePaymentDetailsPaymentMethod>(field.Value);
                            break;
                        case "Paid From":
                            invoice_payment_details.PaidFrom = field.Value;
                            break;
                        case "Hold Payment":
                            invoice_payment_details.HoldPayment = StringConverter.ConvertToBoolean(field.Value);
                            break;
                        case "Create Separate Payment":
                            invoice_payment_details.CreateSeparatePayment = StringConverter.ConvertToBoolean(field.Value);
                            break;
                    }
                }
            }
            return invoice_payment_details;
        }

        /// <summary>
        /// Builds one 1099 box number entry from non-empty Amount, Number and State values, matched
        /// by exact field name.
        /// </summary>
        static InvoiceBoxNumber Form1099BoxNumberFromFields(ILogger logger, IFieldSet source)
        {
            var invoice_box_number = new InvoiceBoxNumber();
            foreach (var field in source.Fields)
            {
                if (!string.IsNullOrEmpty(field.Value) == true)
                {
                    logger.LogDebugMessage(LogLevel.Debug, field.Name + " = '" + field.Value + "'");

                    switch (field.Name)
                    {
                        // Amount is read as a decimal and cast to double, matching the other
                        // amount conversions in this class.
                        case "Amount": invoice_box_number.Amount = (double)StringConverter.ConvertToDecimal(field.Value); break;
                        case "Number": invoice_box_number.Number = field.Value; break;
                        case "State": invoice_box_number.State = field.Value; break;
                    }
                }
            }
            return invoice_box_number;
        }

        #endregion
    }
}
