using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Blackbaud.SkyApi.AccountsPayable;
using PriraTor.Connectors.FinancialEdgeNxt.SkyApi;
using PriraTor.Connectors.Sdk.Cache;

namespace PriraTor.Connectors.FinancialEdgeNxt.Shared
{
    /// <summary>
    /// Lists that uploads and browsing look up again and again, kept in the session's cache and
    /// fetched from the API on a miss.
    /// </summary>
    internal static class CachedLookups
    {
        public static IEnumerable<TransactionCode> GetTransactionCodes(AccountsPayableClient client)
        {
            return GetCached(client, "TransactionCodes", () => client.ListTransactionCodesAsync());
        }

        public static IEnumerable<TransactionCodeTableValue> GetTransactionCodeValues(int transaction_code_id, AccountsPayableClient client)
        {
            return GetCached(client, $"TransactionCodeValues:{transaction_code_id}", () => client.ListTransactionCodeValuesAsync(transaction_code_id));
        }

        public static IEnumerable<CustomFieldOptions> GetInvoiceCustomFields(AccountsPayableClient client)
        {
            return GetCached(client, "InvoiceCustomFields", () => client.ListInvoiceCustomFieldsAsync());
        }

        private static IEnumerable<T> GetCached<T>(AccountsPayableClient client, string key, Func<Task<List<T>>> fetch)
        {
            if (client.Session.Cache.Contains(key))
            {
                return client.Session.Cache.GetItems<T>(key);
            }

            var items = Task.Run(fetch).GetAwaiter().GetResult();
            // Added only after a successful fetch, so a failed request is tried again next time.
            client.Session.Cache.Add(key, new MemoryCache<T>
            {
                CacheLifetime = TimeSpan.Zero,
                Items = items
            });

            return items;
        }
    }
}
