// Stand-in for the Financial Edge NXT (SKY API) model library: plain classes and enums with the
// members the connector uses; the connector's own API clients turn them into snake_case JSON.
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace Blackbaud.SkyApi
{
    /// <summary>A request the API answered with a failed HTTP status.</summary>
    public class HttpClientException : Exception
    {
        public int StatusCode { get; }

        public HttpClientException(int status_code, string message) : base(message)
        {
            StatusCode = status_code;
        }
    }

    /// <summary>The answer to a create request.</summary>
    public class PostResponse
    {
        public int? RecordId { get; set; }
    }

    /// <summary>One page of a list and the count of the whole list.</summary>
    public class ListResult<T>
    {
        public int Count { get; set; }
        public List<T> Value { get; set; } = new List<T>();
    }
}

namespace Blackbaud.SkyApi.AccountsPayable
{
    public class Vendor
    {
        public int VendorId { get; set; }
        public string VendorName { get; set; }
        public string UiDefinedId { get; set; }
        public string CustomerNumber { get; set; }
        public double BalanceDue { get; set; }
    }

    public class VendorSummary
    {
        public int VendorId { get; set; }
        public string VendorName { get; set; }
        public string CustomerNumber { get; set; }
        public string UiDefinedId { get; set; }
        public double BalanceDue { get; set; }
    }

    public class CreateVendor
    {
        public string VendorName { get; set; }
        public string UiDefinedId { get; set; }
        public string CustomerNumber { get; set; }
    }

    public class VendorAddress
    {
        public int AddressId { get; set; }
        public int VendorId { get; set; }
        public string AddressLines { get; set; }
        public string City { get; set; }
        public string State { get; set; }
        public string PostCode { get; set; }
        public string Country { get; set; }
        public bool DefaultAddress { get; set; }
    }

    public class Vendor1099Info
    {
        public int VendorId { get; set; }
        public List<VendorDefaultBoxNumber> DefaultBoxNumbers { get; set; }
    }

    public class VendorDefaultBoxNumber
    {
        public string Number { get; set; }
        public string State { get; set; }
        public double Percent { get; set; }
    }

    public class InvoiceSummary
    {
        public int InvoiceId { get; set; }
        public int VendorId { get; set; }
        public string VendorName { get; set; }
        public string InvoiceNumber { get; set; }
        public DateTime? InvoiceDate { get; set; }
        public DateTime? DueDate { get; set; }
        public double Amount { get; set; }
        public double Balance { get; set; }
        public string Description { get; set; }
    }

    public class CreateInvoice
    {
        public int VendorId { get; set; }
        public string InvoiceNumber { get; set; }
        public DateTime? InvoiceDate { get; set; }
        public DateTime? DueDate { get; set; }
        public DateTime? PostDate { get; set; }
        public CreateInvoicePostStatus PostStatus { get; set; }
        public CreateInvoiceApprovalStatus ApprovalStatus { get; set; }
        public double Amount { get; set; }
        public string Description { get; set; }
        public CreateInvoicePaymentDetails PaymentDetails { get; set; }
        public List<CreateDistribution> Distributions { get; set; }
        public List<CreateCustomField> CustomFields { get; set; }
        public List<InvoiceBoxNumber> Form1099BoxNumbers { get; set; }
    }

    public enum CreateInvoiceApprovalStatus
    {
        [Description("True")] True,
        [Description("False")] False,
        [Description("Pending")] Pending
    }

    public enum CreateInvoicePostStatus
    {
        [Description("Posted")] Posted,
        [Description("Not yet posted")] NotPosted,
        [Description("Do not post")] DoNotPost,
        [Description("Adjustment")] Adjustment
    }

    public class CreateInvoicePaymentDetails
    {
        public RemitToAddressId RemitTo { get; set; }
        public CreateInvoicePaymentDetailsPaymentMethod? PaymentMethod { get; set; }
        public string PaidFrom { get; set; }
        public bool? HoldPayment { get; set; }
        public bool? CreateSeparatePayment { get; set; }
    }

    public enum CreateInvoicePaymentDetailsPaymentMethod
    {
        [Description("Check")] Check,
        [Description("EFT")] Eft,
        [Description("Credit card")] CreditCard,
        [Description("Bank draft")] BankDraft
    }

    public class RemitToAddressId
    {
        public int AddressId { get; set; }
    }

    public enum DistributionTypeCode
    {
        [Description("None")] None,
        [Description("Invoice")] Invoice,
        [Description("Credit memo")] CreditMemo,
        [Description("Discount")] Discount
    }

    public enum CreateDistributionTypeCode
    {
        [Description("None")] None,
        [Description("Invoice")] Invoice,
        [Description("Credit memo")] CreditMemo,
        [Description("Discount")] Discount
    }

    public class CreateDistribution
    {
        public string AccountNumber { get; set; }
        public double Amount { get; set; }
        public string Description { get; set; }
        public CreateDistributionTypeCode TypeCode { get; set; }
        public List<DistributionSplit> DistributionSplits { get; set; }
        public List<CreateCustomField> CustomFields { get; set; }
    }

    public class DistributionSplit
    {
        public string AccountClass { get; set; }
        public double Amount { get; set; }
        public double Percent { get; set; }
        public string UiProjectId { get; set; }
        public List<TransactionCodeValue> TransactionCodeValues { get; set; }
    }

    public class TransactionCodeValue
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string Value { get; set; }
    }

    public class CreateCustomField
    {
        public string FieldName { get; set; }
        public string Value { get; set; }
        public string Comments { get; set; }
        public DateTime? Date { get; set; }
    }

    public class InvoiceBoxNumber
    {
        public string Number { get; set; }
        public string State { get; set; }
        public double Amount { get; set; }
    }

    public class TransactionCode
    {
        public int? TransactionCodeId { get; set; }
        public string Name { get; set; }
    }

    public class TransactionCodeTableValue
    {
        public int Id { get; set; }
        public string Value { get; set; }
    }

    public enum CustomFieldOptionsType
    {
        Text,
        Number,
        Date,
        Table
    }

    public class CustomFieldOptions
    {
        public string Name { get; set; }
        public CustomFieldOptionsType Type { get; set; }
        public List<string> TableValues { get; set; }
    }

    public class MediaType
    {
        public int Id { get; set; }
        public string Value { get; set; }
    }

    public class MediaTypeCollection
    {
        public List<MediaType> Results { get; set; }
    }

    public enum AttachmentType
    {
        Link,
        File
    }

    public class Attachment
    {
        public int ParentId { get; set; }
        public AttachmentType Type { get; set; }
        public string Name { get; set; }
        public string MediaType { get; set; }
        public string Url { get; set; }
        public AttachmentFileInfo File { get; set; }
    }

    public class AttachmentFileInfo
    {
        public string FileName { get; set; }
        public string ContentType { get; set; }
        public int ContentLength { get; set; }
    }
}

namespace Blackbaud.SkyApi.GeneralLedger
{
    public class Account
    {
        public int AccountId { get; set; }
        public string AccountNumber { get; set; }
        public string Description { get; set; }
    }

    public class Project
    {
        public int ProjectId { get; set; }
        public string UiDefinedId { get; set; }
        public string Description { get; set; }
        public string Department { get; set; }
        public string Location { get; set; }
        public string Status { get; set; }
    }
}
