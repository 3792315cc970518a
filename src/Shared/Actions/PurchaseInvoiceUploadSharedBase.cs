using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Blackbaud.SkyApi.AccountsPayable;
using PriraTor.Connectors.FinancialEdgeNxt.SkyApi;
using PriraTor.Connectors.Sdk.Core;

namespace PriraTor.Connectors.FinancialEdgeNxt.Shared.Actions
{
    /// <summary>
    /// What the client and service invoice uploads share: the upload field types, the attachment
    /// type choices and the vendor's default 1099 box numbers.
    /// </summary>
    internal abstract class PurchaseInvoiceUploadSharedBase
    {
        protected const string STRING = "String";
        protected const string CURRENCY = "Currency";
        // Also the name of a custom field's date field.
        protected const string DATE = "Date";
        protected const string INTEGER = "Integer";
        protected const string BOOLEAN = "Boolean";
        protected const string DECIMAL = "Decimal";

        protected static readonly string[] STRING_FIELD_TYPES = { STRING };
        protected static readonly string[] CURRENCY_FIELD_TYPES = { CURRENCY };
        protected static readonly string[] DATE_FIELD_TYPES = { DATE };
        protected static readonly string[] INTEGER_FIELD_TYPES = { INTEGER };
        protected static readonly string[] BOOLEAN_FIELD_TYPES = { BOOLEAN };
        protected static readonly string[] DECIMAL_FIELD_TYPES = { DECIMAL };
        protected static readonly string[] ALL_FIELD_TYPES = { STRING, CURRENCY, DATE, INTEGER, BOOLEAN, DECIMAL };

        // The choices of the attachment Type field.
        protected const string LINK_ATTACHMENT_TYPE = "Link";
        protected const string PHYSICAL_ATTACHMENT_TYPE = "Physical";

        /// <summary>
        /// A link attachment carries a URL; a physical one carries the scanned document as a file.
        /// </summary>
        protected static AttachmentType AttachmentTypeFromName(string name)
        {
            if (string.Equals(name, LINK_ATTACHMENT_TYPE, StringComparison.OrdinalIgnoreCase)) return AttachmentType.Link;
            if (string.Equals(name, PHYSICAL_ATTACHMENT_TYPE, StringComparison.OrdinalIgnoreCase)) return AttachmentType.File;
            throw new ArgumentException($"Attachment Type '{name}' is not valid, it must be '{LINK_ATTACHMENT_TYPE}' or '{PHYSICAL_ATTACHMENT_TYPE}'");
        }

        /// <summary>
        /// One box number per vendor default, each with its percent of the invoice amount, rounded
        /// to cents.
        /// </summary>
        protected static async Task<List<InvoiceBoxNumber>> GetVendorDefaultBoxNumbersAndDistributeInvoiceAmount(ILogger logger, AccountsPayableClient client, int vendor_id, double invoice_amount)
        {
            logger.LogDebugMessage(LogLevel.Debug, $"Getting default 1099 box numbers of vendor {vendor_id}");

            var vendor_info = await client.Get1099InfoSingleVendorAsync(vendor_id).ConfigureAwait(false);

            return (vendor_info.DefaultBoxNumbers ?? new List<VendorDefaultBoxNumber>()).Select(box_number => new InvoiceBoxNumber
            {
                Number = box_number.Number,
                State = box_number.State,
                Amount = Math.Round(invoice_amount * box_number.Percent / 100, 2, MidpointRounding.AwayFromZero)
            }).ToList();
        }
    }
}
