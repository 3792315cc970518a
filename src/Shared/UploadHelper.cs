using System;

namespace PriraTor.Connectors.FinancialEdgeNxt.Shared
{
    /// <summary>
    /// Takes ids from upload field values that a browse action filled as "id - text".
    /// </summary>
    internal static class UploadHelper
    {
        public static string ExtractAccountNumber(string value)
        {
            return ExtractId(value);
        }

        public static string ExtractProjectNumber(string value)
        {
            return ExtractId(value);
        }

        public static int ExtractAndParseVendorId(string value)
        {
            if (!int.TryParse(ExtractId(value), out var vendor_id))
            {
                throw new FormatException($"Vendor Id '{value}' is not a valid vendor id");
            }

            return vendor_id;
        }

        /// <summary>
        /// The text before the first " - ", or the value whole when it has none.
        /// </summary>
        private static string ExtractId(string value)
        {
            var index = value?.IndexOf(" - ", StringComparison.Ordinal) ?? -1;

            return (index < 0 ? value : value.Substring(0, index))?.Trim();
        }
    }
}
