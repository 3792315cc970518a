using System.Collections.Generic;
using Blackbaud.SkyApi.AccountsPayable;
using PriraTor.Connectors.FinancialEdgeNxt.Shared;
using PriraTor.Connectors.FinancialEdgeNxt.SkyApi;

namespace PriraTor.Connectors.FinancialEdgeNxt.Service.Extensions
{
    internal static class AccountsPayableClientExtensions
    {
        public static IEnumerable<TransactionCode> GetTransactionCodes(this AccountsPayableClient client)
        {
            return CachedLookups.GetTransactionCodes(client);
        }
    }
}
