/*
 * Uploads the captured document as an attachment to an existing invoice, identified by an integer
 * Record Id field. GetBuiltinUploadFields adds that required field ahead of the attachment fields
 * from the shared base, and no custom fields are offered. UploadDocument converts the Record Id
 * and opens an accounts payable client. It posts the file with a MIME type found from its
 * extension, then records the id as a Record reference. Exceptions while browsing or uploading are
 * logged, shown to the user and returned as Ex.
 */
using System;
using System.IO;
using PriraTor.Connectors.Sdk.Client;
using PriraTor.Connectors.Sdk.Client.Actions;
using PriraTor.Connectors.Sdk.Client.Actions.Upload;
using PriraTor.Connectors.Sdk.Common;
using PriraTor.Connectors.Sdk.Core;

namespace PriraTor.Connectors.FinancialEdgeNxt.Client.Actions
{
    /// <summary>
    /// Attaches the scanned document, or a link, to an invoice that already exists.
    /// </summary>
    [ActionDescriptor("PurchaseInvoiceAttachmentUpload", "Upload Purchase Invoice Attachment", Description = "Attach the document or a link to an existing purchase invoice.")]
    internal class PurchaseInvoiceAttachmentUpload : PurchaseInvoiceUploadBase, IUploadDocument, IActionProvider
    {
        private const string RECORD_ID = "Record Id";

        public PurchaseInvoiceAttachmentUpload(Connector connector) : base(connector)
        { }

        public ActionResult BrowseStaticFieldValue(IContext context, ISettings connection_settings, ISettings upload_settings, IFieldSet current_field_set, string field_name, ref string field_value)
        {
            try
            {
                // Browsing a static value is handled entirely by the shared attachment helper.
                return BrowseAttachmentStaticFields(context, connection_settings, upload_settings, current_field_set, field_name, ref field_value);
            }
            catch (Exception ex)
            {
                context.LogException(LogLevel.Error, ex);
                context.LogUserErrorMessage("Browse static value error - " + ex.Message);
                return ActionResult.Ex;
            }
        }

        public ActionResult GetBuiltinUploadFields(IContext context, ISettings connection_settings, ISettings upload_settings, IFieldSetDefinition upload_field_set)
        {
            // Arbitrary field names are turned off, so only the fields defined here and by the
            // base can be mapped.
            upload_field_set.AvailableFieldTypes = ALL_FIELD_TYPES;
            upload_field_set.AllowArbitraryFieldNameEntry = false;

            // Record Id comes first, is an integer and must have a value.
            upload_field_set.AddField(RECORD_ID, "", false, INTEGER_FIELD_TYPES, INTEGER, fixed_length: 0, max_length: 0, required: ValueRequiredTypes.MustHaveValue);
            GetAttachmentBuiltinUploadFields(context, connection_settings, upload_settings, upload_field_set);

            return ActionResult.OK;
        }

        public ActionResult GetCustomUploadFields(IContext context, ISettings connection_settings, ISettings upload_settings, IFieldSet current_field_set, ICustomFields custom_fields)
        {
            // This action offers no custom fields, so the request always returns Cancel.
            return ActionResult.Cancel;
        }

        public ActionResult UploadDocument(IContext context, ISettings connection_settings, ISettings upload_settings, IFieldSet upload_field_set, string document_path, string index_file_path, IDocumentReferenceCollection document_references, IDocumentInfo document_info)
        {
            try
            {
                // The record id is read and converted before any client is opened.
                var record_id = StringConverter.ConvertToInteger(upload_field_set.Fields[RECORD_ID].Value);

                using (var client = _connector.CreateAccountsPayableClient(context, connection_settings))
                {
                    var file_info = new FileInfo(document_path);
                    // The extension includes its dot, for example ".pdf", and the host's document
                    // tools map it to a MIME type.
                    var content_type = context.DocumentTools.ExtensionToMimeType(file_info.Extension);
                    // The async post is waited on here, so its exceptions reach the catch below.
                    PostAttachmentAsync(context, client, upload_field_set, file_info, content_type, record_id).GetAwaiter().GetResult();
                }

                // The reference is added only after the post has returned. The id's text fills
                // each of the three value arguments, for example "1234" for record 1234.
                document_references.Add("RECORDID", "Record ID", record_id.ToString(), record_id.ToString(), record_id.ToString(), DocumentReferenceTypes.Record);

                return ActionResult.OK;
            }
            catch (Exception ex)
            {
                // Failures are logged, shown to the user and returned as Ex, so no reference is
                // added.
                context.LogException(LogLevel.Error, ex);
                context.LogUserErrorMessage("UploadDocument Ex: " + ex.Message);
                return ActionResult.Ex;
            }
        }
    }
}
