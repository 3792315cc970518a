/*
 * Implements an upload action that turns a filled-in field tree into an accounts-payable invoice
 * and, optionally, an attachment that carries the scanned document. GetBuiltinUploadFieldsAsync
 * declares the tree: header fields, fixed Attachment and Payment sets, and templated sets for
 * custom fields, distributions (with nested splits and transaction code values) and Form 1099 box
 * numbers. GetCustomUploadFieldsAsync adds numbered Distribution and Split instances from those
 * templates. UploadDocumentAsync walks the same tree and hands each nested set to a static
 * builder; it may reject duplicates, then creates the invoice and posts the attachment against the
 * returned record id. The field, set and template names are the contract between declaring and
 * reading, so they must stay identical in both places.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using Blackbaud.SkyApi.AccountsPayable;

using PriraTor.Connectors.FinancialEdgeNxt.Service.Extensions;
using PriraTor.Connectors.FinancialEdgeNxt.Shared;
using PriraTor.Connectors.FinancialEdgeNxt.Shared.Actions;
using PriraTor.Connectors.FinancialEdgeNxt.SkyApi;
using PriraTor.Connectors.Sdk.Common;
using PriraTor.Connectors.Sdk.Core;
using PriraTor.Connectors.Sdk.Service;
using PriraTor.Connectors.Sdk.Service.Actions;
using PriraTor.Connectors.Sdk.Service.Actions.Upload;
using PriraTor.Connectors.Sdk.Service.Authorisation;

using static System.String;

namespace PriraTor.Connectors.FinancialEdgeNxt.Service.Actions
{
    /// <summary>
    /// The unqualified constants used below (ALL_FIELD_TYPES, STRING, DATE, CURRENCY_FIELD_TYPES
    /// and similar) and GetVendorDefaultBoxNumbersAndDistributeInvoiceAmount are not declared in
    /// this class, so they come from PurchaseInvoiceUploadSharedBase or its ancestors.
    /// </summary>
    [ActionDescriptor("PurchaseInvoice", "Upload Purchase Invoice", Description = "Upload a purchase invoice.")]
    internal class PurchaseInvoiceUpload : PurchaseInvoiceUploadSharedBase, IUpload, IActionProvider
    {
        /// <summary>
        /// Setting key shared by SettingDefinitions, which registers the checkbox, and
        /// UploadDocumentAsync, which reads upload_settings[FAIL_ON_DUPLICATE].Checked; both must
        /// use this one constant for the flag to be seen.
        /// </summary>
        private const string FAIL_ON_DUPLICATE = "FailOnDuplicate";


        /// <summary>
        /// Source of AccountsPayableClient instances; the upload and the attachment post each
        /// create their own client from it and dispose it at the end of their using block.
        /// </summary>
        private readonly Connector _connector;


        public PurchaseInvoiceUpload(Connector connector)
        {
            _connector = connector;
        }


        /// <summary>
        /// Returns true after adding the single setting this action defines.
        /// </summary>
        public bool SettingDefinitions(IContext context, ISettings upload_settings)
        {
            // Registered under FAIL_ON_DUPLICATE; UploadDocumentAsync runs the vendor invoice
            // search only when this box is checked.
            upload_settings.AddCheckBoxSetting(FAIL_ON_DUPLICATE,
                                               "Fail on Duplicate",
                                               "Fail the Upload if a duplicate Invoice exists", "true", "false", false);

            return true;
        }

        /// <summary>
        /// Get the built-in fields.
        /// </summary>
        public async Task<ActionResult> GetBuiltinUploadFieldsAsync(IContext context, ISettings connection_settings, ClientAuthorisation client_authorisation, ISettings upload_settings, IFieldSetDefinition upload_field_set, CancellationToken cancellation_token)
        {
            upload_field_set.AvailableFieldTypes = ALL_FIELD_TYPES;
            // With arbitrary names disabled, the switch statements in UploadDocumentAsync and the
            // builders only ever see names declared in this method and its templates, so every
            // case label must match a name added here.
            upload_field_set.AllowArbitraryFieldNameEntry = false;

            //
            // Header
            //
            upload_field_set.AddField("Amount", Empty, false, CURRENCY_FIELD_TYPES, CURRENCY, 0, 0, ValueRequiredTypes.Edit);
            // The default is the enum description, which UploadDocumentAsync turns back into a
            // value with GetValue<CreateInvoiceApprovalStatus>(), so the default must be a
            // description that GetValue can map back.
            upload_field_set.AddField("Approval Status", CreateInvoiceApprovalStatus.Pending.GetDescription(), false, STRING_FIELD_TYPES, STRING, 0, 0, ValueRequiredTypes.Edit);
            // Description has no ValueRequiredTypes argument, unlike most header fields; Use
            // Default Box Numbers and every field inside the nested sets are declared the same
            // way.
            upload_field_set.AddField("Description", Empty, false, STRING_FIELD_TYPES, STRING, 0, 0);
            upload_field_set.AddField("Due Date", Empty, false, DATE_FIELD_TYPES, DATE, 0, 0, ValueRequiredTypes.Edit);
            upload_field_set.AddField("Invoice Date", Empty, false, DATE_FIELD_TYPES, DATE, 0, 0, ValueRequiredTypes.Edit);
            upload_field_set.AddField("Invoice Number", Empty, false, STRING_FIELD_TYPES, STRING, 0, 0, ValueRequiredTypes.Edit);
            upload_field_set.AddField("Post Date", Empty, false, DATE_FIELD_TYPES, DATE, 0, 0, ValueRequiredTypes.Edit);
            // Defaults to the Posted description, read back with
            // GetValue<CreateInvoicePostStatus>() during upload.
            upload_field_set.AddField("Post Status", CreateInvoicePostStatus.Posted.GetDescription(), false, STRING_FIELD_TYPES, STRING, 0, 0, ValueRequiredTypes.Edit);
            // Vendor Id feeds the duplicate check, the default 1099 box lookup and the request
            // itself, all through UploadHelper.ExtractAndParseVendorId.
            upload_field_set.AddField("Vendor Id", Empty, false, INTEGER_FIELD_TYPES, INTEGER, 0, 0, ValueRequiredTypes.Edit);
            // This value is not sent to the API; UploadDocumentAsync reads it into a local flag
            // that decides whether vendor default box numbers are put at the front of the 1099
            // list.
            upload_field_set.AddField("Use Default Box Numbers", Empty, false, BOOLEAN_FIELD_TYPES, BOOLEAN, 0, 0);

            //
            // Attachment
            //
            var attachment_fields = upload_field_set.AddFieldSet("Attachment", ALL_FIELD_TYPES, false);

            // Fixed, non-templated set. PostAttachmentAsync reads "Type" by name first, then loops
            // over these fields and keeps Link URL only for link attachments.
            attachment_fields.AddField("Name", Empty, false, STRING_FIELD_TYPES, STRING, 0, 0);
            attachment_fields.AddField("Type", Empty, false, STRING_FIELD_TYPES, STRING, 0, 0);
            attachment_fields.AddField("Link URL", Empty, false, STRING_FIELD_TYPES, STRING, 0, 0);
            attachment_fields.AddField("Media Type", Empty, false, STRING_FIELD_TYPES, STRING, 0, 0);

            //
            // Custom Fields
            //
            var custom_fields = upload_field_set.AddFieldSet("Custom Fields", ALL_FIELD_TYPES, true);

            // Sets created with true are the ones given templates. This "Custom Field" template is
            // also reused inside each distribution, so both levels share one layout and one
            // builder.
            AddCustomFieldTemplate(custom_fields.Templates);

            //
            // Distributions
            //
            var dists = upload_field_set.AddFieldSet("Distributions", ALL_FIELD_TYPES, true, ValueRequiredTypes.Edit);

            // "Distribution", the template name added here, is the key GetCustomUploadFieldsAsync
            // looks up in Templates.FieldSets and the name UploadDocumentAsync passes to
            // ReadAsObjectCollection, so all three must match.
            AddDistributionTemplate(dists.Templates);

            //
            // Payment
            //
            var payment_fields = upload_field_set.AddFieldSet("Payment", ALL_FIELD_TYPES, false);

            // Remit To holds an integer address id; PaymentDetailsFromFields wraps it in a
            // RemitToAddressId.
            payment_fields.AddField("Remit To", Empty, false, INTEGER_FIELD_TYPES, INTEGER, 0, 0, ValueRequiredTypes.Edit);
            payment_fields.AddField("Payment Method", Empty, false, STRING_FIELD_TYPES, STRING, 0, 0);
            payment_fields.AddField("Paid From", Empty, false, STRING_FIELD_TYPES, STRING, 0, 0);
            payment_fields.AddField("Hold Payment", Empty, false, BOOLEAN_FIELD_TYPES, BOOLEAN, 0, 0);
            payment_fields.AddField("Create Separate Payment", Empty, false, BOOLEAN_FIELD_TYPES, BOOLEAN, 0, 0);

            //
            // Form 1099 Box Numbers
            //
            var form1099_boxnumbers = upload_field_set.AddFieldSet("Form 1099 Box Numbers", ALL_FIELD_TYPES, true);

            // The template name "Form 1099 Box Numbers" is the same as the set name, and
            // UploadDocumentAsync passes that string unchanged to ReadAsObjectCollection.
            AddForm1099BoxNumberTemplate(form1099_boxnumbers.Templates);

            // The method has no await and no try block, so an exception from the field API reaches
            // the caller through the returned task rather than as a Fail result.
            return new ActionResult();
        }

        /// <summary>
        /// Adds the Custom Field template to the given collection and returns it; called for
        /// invoice-level and distribution-level custom fields, both read by CustomFieldFromFields.
        /// </summary>
        private IFieldSetDefinition AddCustomFieldTemplate(IFieldTemplates templates)
        {
            var custom_field_fields = templates.AddFieldSet("Custom Field", ALL_FIELD_TYPES, false);

            custom_field_fields.AddField("Field Name", Empty, false, STRING_FIELD_TYPES, STRING, 0, 0);
            custom_field_fields.AddField("Value", Empty, false, STRING_FIELD_TYPES, STRING, 0, 0);
            custom_field_fields.AddField("Comments", Empty, false, STRING_FIELD_TYPES, STRING, 0, 0);
            // DATE serves as both this field's name and the case label in CustomFieldFromFields,
            // which keeps the two in step.
            custom_field_fields.AddField(DATE, Empty, false, DATE_FIELD_TYPES, DATE, 0, 0);

            return custom_field_fields;
        }

        /// <summary>
        /// Builds the Distribution template, which nests a templated Splits set and its own Custom
        /// Fields set; DistributionFromFields reads the same layers in the same shape.
        /// </summary>
        private IFieldSetDefinition AddDistributionTemplate(IFieldTemplates templates)
        {
            var dist_fields = templates.AddFieldSet("Distribution", ALL_FIELD_TYPES, false);

            dist_fields.AddField("Account Number", Empty, false, STRING_FIELD_TYPES, STRING, 0, 0);
            dist_fields.AddField("Amount", Empty, false, CURRENCY_FIELD_TYPES, CURRENCY, 0, 0);
            dist_fields.AddField("Description", Empty, false, STRING_FIELD_TYPES, STRING, 0, 0);
            // The default is the DistributionTypeCode.Invoice description, parsed during upload
            // with GetValue<CreateDistributionTypeCode>().
            dist_fields.AddField("Type Code", DistributionTypeCode.Invoice.GetDescription(), false, STRING_FIELD_TYPES, STRING, 0, 0);

            // GetCustomUploadFieldsAsync adds a split to a Splits set only when its parent set's
            // template name is "Distribution", which is the set created here.
            var dist_splits = dist_fields.AddFieldSet("Splits", ALL_FIELD_TYPES, true, ValueRequiredTypes.Edit);

            AddDistributionSplitTemplate(dist_splits.Templates);

            var dist_custom_fields = dist_fields.AddFieldSet("Custom Fields", ALL_FIELD_TYPES, true);

            AddCustomFieldTemplate(dist_custom_fields.Templates);

            return dist_fields;
        }


        /// <summary>
        /// Split template: account class, amount, percent and project, plus a nested templated set
        /// of transaction code values read by DistributionSplitFromFields.
        /// </summary>
        private IFieldSetDefinition AddDistributionSplitTemplate(IFieldTemplates templates)
        {
            var split_fields = templates.AddFieldSet("Split", ALL_FIELD_TYPES, false);

            split_fields.AddField("Account Class", Empty, false, STRING_FIELD_TYPES, STRING, 0, 0);
            split_fields.AddField("Amount", Empty, false, CURRENCY_FIELD_TYPES, CURRENCY, 0, 0);
            split_fields.AddField("Percent", Empty, false, DECIMAL_FIELD_TYPES, DECIMAL, 0, 0);
            split_fields.AddField("Project Id", Empty, false, STRING_FIELD_TYPES, STRING, 0, 0);

            // The set name "Transaction Code Values" and template name "Transaction Code Value"
            // are the strings DistributionSplitFromFields uses when reading.
            var tcv_set = split_fields.AddFieldSet("Transaction Code Values", ALL_FIELD_TYPES, true);

            AddTransactionCodeValueTemplate(tcv_set.Templates);

            return split_fields;
        }


        /// <summary>
        /// Name is matched against the client's transaction codes in TransactionCodeValueFromFields
        /// to fill the numeric Id; Value is sent as entered.
        /// </summary>
        private IFieldSetDefinition AddTransactionCodeValueTemplate(IFieldTemplates templates)
        {
            var tcv_fields = templates.AddFieldSet("Transaction Code Value", ALL_FIELD_TYPES, false);

            tcv_fields.AddField("Name", Empty, false, STRING_FIELD_TYPES, STRING, 0, 0);
            tcv_fields.AddField("Value", Empty, false, STRING_FIELD_TYPES, STRING, 0, 0);

            return tcv_fields;
        }


        /// <summary>
        /// The template's own name equals the parent set's name, and UploadDocumentAsync passes
        /// that same string to ReadAsObjectCollection.
        /// </summary>
        private IFieldSetDefinition AddForm1099BoxNumberTemplate(IFieldTemplates templates)
        {
            var boxnumber_fields = templates.AddFieldSet("Form 1099 Box Numbers", ALL_FIELD_TYPES, false);

            boxnumber_fields.AddField("Number", Empty, false, STRING_FIELD_TYPES, STRING, 0, 0);
            boxnumber_fields.AddField("State", Empty, false, STRING_FIELD_TYPES, STRING, 0, 0);
            // Declared as DECIMAL, unlike the CURRENCY amounts elsewhere;
            // Form1099BoxNumberFromFields reads it with ConvertToDecimal to match.
            boxnumber_fields.AddField("Amount", Empty, false, DECIMAL_FIELD_TYPES, DECIMAL, 0, 0);

            return boxnumber_fields;
        }

        /// <summary>
        /// For any custom field sets we determine how to generate a new field set.
        /// </summary>
        public async Task<ActionResult> GetCustomUploadFieldsAsync(IContext context, ISettings connection_settings, ClientAuthorisation client_authorisation, ISettings upload_settings, IFieldSet current_field_set, ICustomFields custom_fields, CancellationToken cancellation_token)
        {
            try
            {
                // Only the top-level Distributions set qualifies; the Parent == Root check rules
                // out any nested set that shares the name.
                if (current_field_set.Name == "Distributions" && current_field_set.Parent == current_field_set.Root)
                {
                    var definition    = custom_fields.Templates.FieldSets["Distribution"];
                    // Numbering is 1-based from the current instance count: with two distributions
                    // present, the new one is "Distribution[3]".
                    var dist_set_name = Format("Distribution[{0}]", current_field_set.Count + 1);

                    custom_fields.AddFieldSet(dist_set_name, definition);

                    return new ActionResult();
                }

                // Adds a numbered Split when the parent set came from the "Distribution" template;
                // with 0 splits the first new one is "Split[1]".
                if (current_field_set.Name == "Splits" && current_field_set.Parent.Definition.TemplateName == "Distribution")
                {
                    var definition   = custom_fields.Templates.FieldSets["Split"];
                    var split_name = Format("Split[{0}]", current_field_set.Count + 1);

                    custom_fields.AddFieldSet(split_name, definition);

                    return new ActionResult();
                }

                // Any other templated set, such as Custom Fields or Form 1099 Box Numbers, returns
                // success without adding anything here.
                return new ActionResult();
            }
            catch (Exception ex)
            {
                // Any exception is logged at Critical and returned as a Fail result that carries
                // its message.
                context.LogException(LogLevel.Critical, ex);

                return new ActionResult(StatusCodes.Fail, "GetCustomUploadFieldsAsync Ex: " + ex.Message);
            }
        }

        /// <summary>
        /// Action for uploading content
        /// </summary>
        /// <remarks>
        /// If the call to UploadDocument() fails, then the document will go
        /// to an error location and Prirator reports an error 
        /// (with the assumption that the action has sent the error
        /// to Prirator via the context).
        /// </remarks>
        public async Task<ActionResult> UploadDocumentAsync(IContext context, ISettings connection_settings, ClientAuthorisation client_authorisation, ISettings upload_settings, IFieldSet upload_field_set, string document_path, string index_file_path, IDocumentReferenceCollection document_references, CancellationToken cancellation_token)
        {
            try
            {
                // The client lives for the whole upload and is disposed when the using block ends,
                // including on the early duplicate return.
                using (var client = _connector.CreateAccountsPayableClient(context, connection_settings, client_authorisation))
                {
                    context.LogDebugMessage(LogLevel.Verbose9, "Processing header fields");

                    // PaymentDetails starts as an empty object, so the request carries one even
                    // when the Payment set is ignored.
                    var request = new CreateInvoice
                    {
                        PaymentDetails = new CreateInvoicePaymentDetails()
                    };

                    // Holds the Use Default Box Numbers value until the 1099 list is built after
                    // the other collections.
                    bool use_default_box_numbers = default;

                    foreach (var field in upload_field_set.Fields)
                    {
                        context.LogDebugMessage(LogLevel.Verbose9, field.Name + " = '" + field.Value + "'");

                        // Matches on the text after the last colon, so a qualified name such as
                        // "Header:Amount" becomes "Amount". With no colon, LastIndexOf returns -1
                        // and the whole name is used. Names not listed are ignored.
                        switch (field.Name.Substring(field.Name.LastIndexOf(":") + 1))
                        {
                            case "Amount":
                                // The converted currency value is cast to double for the request
                                // model.
                                request.Amount = (double)field.Value.ConvertToCurrency();
                                break;
                            case "Approval Status":
                                request.ApprovalStatus = field.Value.GetValue<CreateInvoiceApprovalStatus>();
                                break;
                            case "Description":
                                request.Description = field.Value;
                                break;
                            case "Due Date":
                                request.DueDate = field.Value.ConvertToDate();
                                break;
                            case "Invoice Date":
                                request.InvoiceDate = field.Value.ConvertToDate();
                                break;
                            case "Invoice Number":
                                request.InvoiceNumber = field.Value;
                                break;
                            case "Post Date":
                                request.PostDate = field.Value.ConvertToDate();
                                break;
                            case "Post Status":
                                request.PostStatus = field.Value.GetValue<CreateInvoicePostStatus>();
                                break;
                            case "Vendor Id":
                                request.VendorId = UploadHelper.ExtractAndParseVendorId(field.Value);
                                break;

                            case "Use Default Box Numbers":
                                use_default_box_numbers = field.Value.ConvertToBoolean();
                                break;
                        }
                    }

                    //
                    // Check flag using strongly typed settings interface.
                    //
                    if (upload_settings[FAIL_ON_DUPLICATE].Checked)
                    {
                        // Runs after the header loop because it needs VendorId and InvoiceNumber,
                        // and before the invoice is created, so a duplicate stops the upload
                        // before any write. The vendor is fetched only to get its name for the
                        // search filter.
                        var vendor = await client.GetVendorAsync(request.VendorId, default)
                                                 .ConfigureAwait(false);

                        // Search by the Vendor Name and the Invoice Number
                        var invoices_by_vendor = CollectionUtil.GetAll<InvoiceSummary>((offset, limit) =>
                        {
                            // CollectionUtil.GetAll calls this delegate with an offset and a limit
                            // and receives each page as a PageResult of count and items; 200 is
                            // the value passed as its last argument. The delegate is synchronous,
                            // so the async listing is waited on with GetAwaiter().GetResult().
                            var page = client.ListInvoicesAsync(offset,
                                                                limit,
                                                                vendorName: vendor.VendorName,
                                                                invoiceNumber: request.InvoiceNumber)
                                             .GetAwaiter()
                                             .GetResult();

                            return new PageResult<InvoiceSummary>(page.Count, page.Value);
                        }, 200);

                        // The listing is filtered by vendor name, so each result is checked again
                        // against the numeric VendorId and the exact InvoiceNumber. The is true
                        // pattern treats a null collection, or no match, as no duplicate.
                        if (invoices_by_vendor?.Any(x => x.VendorId == request.VendorId &&
                                                         x.InvoiceNumber == request.InvoiceNumber) is true)
                        {
                            context.LogDebugMessage(LogLevel.Verbose9, $"Aborting Upload as duplicate Invoice was found (VendorId: {request.VendorId}, InvoiceNumber: {request.InvoiceNumber})");

                            // The same message is logged and returned as a Fail result.
                            return new ActionResult(StatusCodes.Fail, $"Aborting Upload as duplicate Invoice was found (VendorId: {request.VendorId}, InvoiceNumber: {request.InvoiceNumber})");
                        }
                    }

                    // Payment fields
                    if (upload_field_set.FieldSets["Payment"].IsIgnored is false)
                    {
                        // Replaces the empty default only when the Payment set is not ignored.
                        request.PaymentDetails = PaymentDetailsFromFields(context, upload_field_set.FieldSets["Payment"]);
                    }

                    // Distributions
                    context.LogDebugMessage(LogLevel.Verbose9, "Processing distribution fields");

                    // Each Distribution instance is built by DistributionFromFields, which goes
                    // down into splits and transaction code values; the client is captured so
                    // transaction code names can be resolved to ids.
                    request.Distributions = upload_field_set.FieldSets["Distributions"]
                                                            .ReadAsObjectCollection(context,
                                                                                    "Distribution",
                                                                                    (log, source) => DistributionFromFields(log, client, source));

                    // Custom Fields
                    context.LogDebugMessage(LogLevel.Verbose9, "Processing custom fields");
                    // Invoice-level custom fields use the same builder as the distribution-level
                    // ones.
                    request.CustomFields = upload_field_set.FieldSets["Custom Fields"]
                                                           .ReadAsObjectCollection(context,
                                                                                   "Custom Field",
                                                                                   (log, source) => CustomFieldFromFields(log, source));

                    // Form 1099 Box Numbers
                    context.LogDebugMessage(LogLevel.Verbose9, "Processing form 1099 box number fields");

                    // Created before either source is added, so vendor defaults always come first
                    // and box numbers entered in fields follow them.
                    request.Form1099BoxNumbers = new();

                    if (use_default_box_numbers)
                    {
                        // Uses the vendor id and header Amount parsed in the loop above, which is
                        // why this step runs after it.
                        var default_box_numbers = await GetVendorDefaultBoxNumbersAndDistributeInvoiceAmount(context, client, request.VendorId, request.Amount)
                                                        .ConfigureAwait(false);

                        // A null or empty result leaves the list unchanged.
                        if (default_box_numbers is not null && default_box_numbers.Any())
                        {
                            request.Form1099BoxNumbers.AddRange(default_box_numbers);
                        }
                    }

                    // Box numbers entered in fields are appended after any defaults; a null or
                    // empty result adds nothing.
                    var box_numbers = upload_field_set.FieldSets["Form 1099 Box Numbers"]
                                                      .ReadAsObjectCollection(context,
                                                                              "Form 1099 Box Numbers",
                                                                              (log, source) => Form1099BoxNumberFromFields(log, source));
                    if (box_numbers is not null && box_numbers.Any())
                    {
                        request.Form1099BoxNumbers.AddRange(box_numbers);
                    }

                    context.LogDebugMessage(LogLevel.Verbose9, "Creating invoice");

                    // The invoice is created only after every nested collection is built, so a
                    // conversion or lookup error in any of them, such as an unknown transaction
                    // code, stops the upload before this call.
                    var response = await client.CreateInvoiceAsync(request, default)
                                               .ConfigureAwait(false);

                    // Attachment
                    var attachment_fields = upload_field_set.FieldSets["Attachment"];

                    // The attachment is handled after creation because it needs the new invoice's
                    // RecordId as its parent.
                    if (attachment_fields.IsIgnored)
                    {
                        context.LogDebugMessage(LogLevel.Verbose9, $"Skipping '{attachment_fields.Name}', field set is ignored");
                    }
                    else
                    {
                        await PostAttachmentAsync(context,
                                                  connection_settings,
                                                  client_authorisation,
                                                  attachment_fields,
                                                  document_path,
                                                  response.RecordId.Value).ConfigureAwait(false);
                    }

                    // Records the new invoice id as an Output reference, passing the same record
                    // id string in all three value positions.
                    document_references.Add("RECORDID",
                                            "Record ID",
                                            response.RecordId.ToString(),
                                            response.RecordId.ToString(),
                                            response.RecordId.ToString(),
                                            DocumentReferenceTypes.Output);

                    return new ActionResult(StatusCodes.Success);
                }
            }
            catch (Blackbaud.SkyApi.HttpClientException ex) when (ex.StatusCode == 401)
            {
                // A 401 is mapped to DisplayLogin. These filtered clauses must stay before catch
                // (Exception), because C# rejects a catch for a derived type placed after one that
                // already catches all exceptions.
                context.LogException(LogLevel.Critical, ex, true);

                return new ActionResult(StatusCodes.DisplayLogin, $"UploadDocumentAsync Ex: {ex.Message}");
            }
            catch (Blackbaud.SkyApi.HttpClientException ex) when (ex.StatusCode == 403)
            {
                // A 403 is mapped to NoUploadPermission rather than a generic failure.
                context.LogException(LogLevel.Critical, ex, true);

                return new ActionResult(StatusCodes.NoUploadPermission, $"UploadDocumentAsync Ex: {ex.Message}");
            }
            catch (Exception ex)
            {
                // Everything else is logged and returned as Fail with the exception message,
                // including conversion errors, a failed vendor lookup or a missing transaction
                // code.
                context.LogException(LogLevel.Critical, ex);

                return new ActionResult(StatusCodes.Fail, $"UploadDocumentAsync Ex: {ex.Message}");
            }
        }

        /// <summary>
        /// Builds one distribution in order: header fields by name suffix, then Splits through
        /// DistributionSplitFromFields, then Custom Fields through CustomFieldFromFields. Unlike
        /// the leaf builders, it does not skip empty values before converting them. The client is
        /// only passed down for transaction code lookup.
        /// </summary>
        private static CreateDistribution DistributionFromFields(ILogger logger, AccountsPayableClient client, IFieldSet distribution_fields)
        {
            //
            // Header
            //
            var dist = new CreateDistribution();

            foreach (var field in distribution_fields.Fields)
            {
                logger.LogDebugMessage(LogLevel.Verbose9, field.Name + " = '" + field.Value + "'");

                switch (field.Name.Substring(field.Name.LastIndexOf(":") + 1))
                {
                    case "Account Number":
                        dist.AccountNumber = UploadHelper.ExtractAccountNumber(field.Value);
                        break;
                    case "Amount":
                        dist.Amount = (double)field.Value.ConvertToCurrency();
                        break;
                    case "Description":
                        dist.Description = field.Value;
                        break;
                    case "Type Code":
                        dist.TypeCode = field.Value.GetValue<CreateDistributionTypeCode>();
                        break;
                }
            }

            //
            // Distribution Splits
            //
            logger.LogDebugMessage(LogLevel.Verbose9, "Processing distribution splits");

            // The "Splits" key and "Split" template name must match those declared in
            // AddDistributionTemplate and AddDistributionSplitTemplate.
            dist.DistributionSplits = distribution_fields.FieldSets["Splits"]
                                                         .ReadAsObjectCollection(logger,
                                                                                 "Split",
                                                                                 (log, source) => DistributionSplitFromFields(log, client, source));

            //
            // Custom Fields
            //
            logger.LogDebugMessage(LogLevel.Verbose9, "Processing custom fields");

            dist.CustomFields = distribution_fields.FieldSets["Custom Fields"]
                                                   .ReadAsObjectCollection(logger,
                                                                           "Custom Field",
                                                                           (log, source) => CustomFieldFromFields(log, source));

            return dist;
        }


        /// <summary>
        /// Builds one split by the same suffix matching; the client is only forwarded to
        /// TransactionCodeValueFromFields.
        /// </summary>
        private static DistributionSplit DistributionSplitFromFields(ILogger logger, AccountsPayableClient client, IFieldSet split_fields)
        {
            var split = new DistributionSplit();

            foreach (var field in split_fields.Fields)
            {
                logger.LogDebugMessage(LogLevel.Verbose9, field.Name + " = '" + field.Value + "'");

                switch (field.Name.Substring(field.Name.LastIndexOf(":") + 1))
                {
                    case "Account Class":
                        split.AccountClass = field.Value;
                        break;
                    case "Amount":
                        split.Amount = (double)field.Value.ConvertToCurrency();
                        break;
                    case "Percent":
                        // Percent goes through ConvertToDecimal and is cast to double, matching
                        // its DECIMAL declaration.
                        split.Percent = (double)field.Value.ConvertToDecimal();
                        break;
                    case "Project Id":
                        // The project value is stored on UiProjectId after
                        // UploadHelper.ExtractProjectNumber.
                        split.UiProjectId = UploadHelper.ExtractProjectNumber(field.Value);
                        break;
                }
            }

            //
            // Transaction Code Values
            //
            logger.LogDebugMessage(LogLevel.Verbose9, "Processing transaction code values");

            split.TransactionCodeValues = split_fields.FieldSets["Transaction Code Values"]
                                                      .ReadAsObjectCollection(logger,
                                                                              "Transaction Code Value",
                                                                              (log, source) => TransactionCodeValueFromFields(log, client, source));

            return split;
        }


        /// <summary>
        /// Reads Name and Value, then resolves Name to a numeric Id against
        /// client.GetTransactionCodes(). Fields are matched on their exact name, not the colon
        /// suffix used for header, distribution and split fields, and blank values are skipped.
        /// </summary>
        private static TransactionCodeValue TransactionCodeValueFromFields(ILogger logger, AccountsPayableClient client, IFieldSet source)
        {
            var result = new TransactionCodeValue();

            foreach (var field in source.Fields)
            {
                if (IsNullOrEmpty(field.Value))
                {
                    continue;
                }

                logger.LogDebugMessage(LogLevel.Verbose9, field.Name + " = '" + field.Value + "'");

                switch (field.Name)
                {
                    case "Name":
                        result.Name = field.Value;
                        break;
                    case "Value":
                        result.Value = field.Value;
                        break;
                }
            }

            // The comparison ignores case under the current culture, so "Fund" matches a code
            // named "FUND"; if several match, the first one wins.
            var tc = client.GetTransactionCodes()
                           .FirstOrDefault(i => string.Equals(i.Name, result.Name, System.StringComparison.CurrentCultureIgnoreCase));

            if (tc is null)
            {
                // An unmatched name throws rather than sending a value without an id; the message
                // quotes the name as entered.
                throw new System.Exception($"Could not find transaction code '{result.Name}'");
            }

            // A matched code whose TransactionCodeId is null yields Id 0 through
            // GetValueOrDefault.
            result.Id = tc.TransactionCodeId.GetValueOrDefault();

            return result;
        }


        /// <summary>
        /// Shared by invoice-level and distribution-level custom fields. Blank values are skipped,
        /// so an instance with every field empty yields a CreateCustomField with no properties set.
        /// </summary>
        private static CreateCustomField CustomFieldFromFields(ILogger logger, IFieldSet source)
        {
            var custom_field = new CreateCustomField();

            foreach (var field in source.Fields)
            {
                if (IsNullOrEmpty(field.Value))
                {
                    continue;
                }

                logger.LogDebugMessage(LogLevel.Verbose9, field.Name + " = '" + field.Value + "'");

                switch (field.Name)
                {
                    case "Comments":
                        custom_field.Comments = field.Value;
                        break;
                    case DATE:
                        custom_field.Date = field.Value.ConvertToDate();
                        break;
                    case "Field Name":
                        custom_field.FieldName = field.Value;
                        break;
                    case "Value":
                        custom_field.Value = field.Value;
                        break;
                }
            }

            return custom_field;
        }


        /// <summary>
        /// Only built-in fields with a non-empty value are read, so blank Payment fields leave the
        /// matching properties at their defaults; names are matched exactly.
        /// </summary>
        private static CreateInvoicePaymentDetails PaymentDetailsFromFields(IContext context, IFieldSet payment_fields)
        {
            var payment_details = new CreateInvoicePaymentDetails();

            foreach (var field in payment_fields.BuiltinFields.Where(i => !string.IsNullOrEmpty(i.Value)))
            {
                context.LogDebugMessage(LogLevel.Verbose9, field.Name + " = '" + field.Value + "'");

                switch (field.Name)
                {
                    case "Remit To":
                        // The integer is wrapped as the AddressId of a RemitToAddressId.
                        payment_details.RemitTo = new RemitToAddressId { AddressId = field.Value.ConvertToInteger() };
                        break;
                    case "Payment Method":
                        // The value is parsed into the payment method enum with GetValue, as the
                        // header status fields are.
                        payment_details.PaymentMethod = field.Value.GetValue<CreateInvoicePaymentDetailsPaymentMethod>();
                        break;
                    case "Paid From":
                        payment_details.PaidFrom = field.Value;
                        break;
                    case "Hold Payment":
                        payment_details.HoldPayment = field.Value.ConvertToBoolean();
                        break;
                    case "Create Separate Payment":
                        payment_details.CreateSeparatePayment = field.Value.ConvertToBoolean();
                        break;
                }
            }

            return payment_details;
        }


        /// <summary>
        /// Posts the attachment for an invoice that already exists, using a separate client;
        /// record_id is that invoice's RecordId.
        /// </summary>
        private async Task PostAttachmentAsync(IContext context, ISettings connection_settings, ClientAuthorisation client_authorisation, IFieldSet attachment_fields, string document_path, int record_id)
        {
            using (var client = _connector.CreateAccountsPayableClient(context, connection_settings, client_authorisation))
            {
                context.LogDebugMessage(LogLevel.Verbose9, $"Processing '{attachment_fields.Name}'");

                // Type is read by name before the loop, so the Link URL case can check it whatever
                // order the fields come in.
                var attachment = new Attachment
                {
                    ParentId = record_id,
                    Type     = AttachmentTypeFromName(attachment_fields.Fields["Type"].Value)
                };

                context.LogDebugMessage(LogLevel.Verbose9, $"Attachment Type = {attachment.Type}");

                foreach (var field in attachment_fields.Fields)
                {
                    context.LogDebugMessage(LogLevel.Verbose9, field.Name + " = '" + field.Value + "'");

                    switch (field.Name)
                    {
                        case "Name":
                            attachment.Name = field.Value;
                            break;
                        case "Media Type":
                            attachment.MediaType = field.Value;
                            break;
                        case "Link URL":
                            // Link URL is kept only for link attachments and ignored for every
                            // other type.
                            if (attachment.Type == AttachmentType.Link)
                            {
                                attachment.Url = field.Value;
                            }
                            break;
                    }
                }

                //
                // Attach the file if the attachment type is physical (a file).
                //
                Stream source = null;

                // Only file attachments send the scanned document file; for other types the
                // source stream stays null.
                if (attachment.Type == AttachmentType.File)
                {
                    // For file attachments, the file at document_path supplies the file name, a
                    // MIME type derived from its extension, and its length.
                    var source_file = new FileInfo(document_path);

                    // Convert.ToInt32 throws OverflowException for a file longer than
                    // Int32.MaxValue bytes, which UploadDocumentAsync's general catch turns into a
                    // Fail result.
                    attachment.File = new AttachmentFileInfo
                    {
                        FileName      = source_file.Name,
                        ContentType   = context.DocumentTools.ExtensionToMimeType(source_file.Extension),
                        ContentLength = Convert.ToInt32(source_file.Length)
                    };

                    // The stream is opened here and disposed by the using block below, after the
                    // upload call has used it.
                    source = source_file.OpenRead();
                }

                // using accepts a null resource, so the non-file path skips disposal without
                // error.
                using (source)
                {
                    context.LogDebugMessage(LogLevel.Verbose9, $"Uploading link attachment to invoice record number {record_id}");

                    // For types other than File, source is still null when passed here.
                    var response = await client.CreateInvoiceAttachmentAsync(attachment, source, default)
                                               .ConfigureAwait(false);

                    context.LogDebugMessage(LogLevel.Verbose9, $"Attachment link upload successful: Id={response.RecordId}");
                }
            }
        }


        /// <summary>
        /// Builds one box number: blank values are skipped and names matched exactly. Amount uses
        /// ConvertToDecimal to match its DECIMAL declaration and is cast to double.
        /// </summary>
        private static InvoiceBoxNumber Form1099BoxNumberFromFields(ILogger logger, IFieldSet source)
        {
            var box_number = new InvoiceBoxNumber();

            foreach (var field in source.Fields)
            {
                if (IsNullOrEmpty(field.Value))
                {
                    continue;
                }

                logger.LogDebugMessage(LogLevel.Verbose9, field.Name + " = '" + field.Value + "'");

                switch (field.Name)
                {
                    case "Amount":
                        box_number.Amount = (double)field.Value.ConvertToDecimal();
                        break;
                    case "Number":
                        box_number.Number = field.Value;
                        break;
                    case "State":
                        box_number.State = field.Value;
                        break;
                }
            }

            return box_number;
        }

    } // class PurchaseInvoiceUpload

} // namespace PriraTor.Connectors.FinancialEdgeNxt.Service.Actions
