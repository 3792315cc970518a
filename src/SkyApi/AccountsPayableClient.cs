using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Blackbaud.SkyApi;
using Blackbaud.SkyApi.AccountsPayable;
using Newtonsoft.Json;

namespace PriraTor.Connectors.FinancialEdgeNxt.SkyApi
{
/// <summary>
/// The accounts payable part of the API: vendors, invoices and their attachments, and the lists
/// invoices take values from.
/// </summary>
public class AccountsPayableClient : ApiClientBase {
	private AccountsPayableClient(ISession session) : base(session, "accountspayable/v1/") {
	}

	public static AccountsPayableClient CreateFromSession(ISession session) => new AccountsPayableClient(session);

	public Task<Vendor> GetVendorAsync(int vendor_id, CancellationToken cancellation_token = default)
		=> GetAsync<Vendor>($"vendors/{vendor_id}", cancellation_token);

	public Task<ListResult<VendorSummary>> ListVendorsAsync(int? top = null, string searchtext = null, string uiDefinedId = null, CancellationToken cancellation_token = default)
		=> GetAsync<ListResult<VendorSummary>>("vendors", cancellation_token, ("limit", top), ("search_text", searchtext), ("ui_defined_id", uiDefinedId));

	public Task<PostResponse> CreateVendorAsync(CreateVendor vendor, CancellationToken cancellation_token = default)
		=> PostAsync<PostResponse>("vendors", vendor, cancellation_token);

	public Task<ListResult<VendorAddress>> ListVendorAddressesAsync(int vendor_id, CancellationToken cancellation_token = default)
		=> GetAsync<ListResult<VendorAddress>>($"vendors/{vendor_id}/addresses", cancellation_token);

	public Task<Vendor1099Info> Get1099InfoSingleVendorAsync(int vendor_id, CancellationToken cancellation_token = default)
		=> GetAsync<Vendor1099Info>($"vendors/{vendor_id}/1099information", cancellation_token);

	public Task<ListResult<InvoiceSummary>> ListInvoicesAsync(int? offset = null, int? limit = null, string vendorName = null, string invoiceNumber = null, CancellationToken cancellation_token = default)
		=> GetAsync<ListResult<InvoiceSummary>>("invoices", cancellation_token, ("offset", offset), ("limit", limit), ("vendor_name", vendorName), ("invoice_number", invoiceNumber));

	public Task<PostResponse> CreateInvoiceAsync(CreateInvoice invoice, CancellationToken cancellation_token = default)
		=> PostAsync<PostResponse>("invoices", invoice, cancellation_token);

	/// <summary>Posts the attachment, with the file's bytes when a stream is given.</summary>
	public Task<PostResponse> CreateInvoiceAttachmentAsync(Attachment attachment, Stream file, CancellationToken cancellation_token = default) {
		var content = new MultipartFormDataContent {
			{ new StringContent(JsonConvert.SerializeObject(attachment, JSON_SETTINGS), Encoding.UTF8, "application/json"), "attachment" }
		};
		if (file != null) {
			var file_content = new StreamContent(file);
			file_content.Headers.ContentType = MediaTypeHeaderValue.Parse(attachment.File?.ContentType ?? "application/octet-stream");
			content.Add(file_content, "file", attachment.File?.FileName ?? "file");
		}
		return PostAsync<PostResponse>("invoices/attachments", content, cancellation_token);
	}

	public Task<MediaTypeCollection> ListAccountsPayableMediaTypesAsync(CancellationToken cancellation_token = default)
		=> GetAsync<MediaTypeCollection>("attachmentmediatypes", cancellation_token);

	public async Task<List<TransactionCode>> ListTransactionCodesAsync(CancellationToken cancellation_token = default)
		=> (await GetAsync<ListResult<TransactionCode>>("transactioncodes", cancellation_token).ConfigureAwait(false)).Value;

	public async Task<List<TransactionCodeTableValue>> ListTransactionCodeValuesAsync(int transaction_code_id, CancellationToken cancellation_token = default)
		=> (await GetAsync<ListResult<TransactionCodeTableValue>>($"transactioncodes/{transaction_code_id}/values", cancellation_token).ConfigureAwait(false)).Value;

	public async Task<List<CustomFieldOptions>> ListInvoiceCustomFieldsAsync(CancellationToken cancellation_token = default)
		=> (await GetAsync<ListResult<CustomFieldOptions>>("invoices/customfields", cancellation_token).ConfigureAwait(false)).Value;
}
}
