using System;
using System.Collections.Generic;
using PriraTor.Connectors.Sdk.Core;

namespace PriraTor.Connectors.FinancialEdgeNxt.Service.Extensions
{
    internal static class IFieldSetExtensions
    {
        /// <summary>
        /// The service's field sets are the client's type, so the client's reader serves both.
        /// </summary>
        public static List<TObject> ReadAsObjectCollection<TObject>(this IFieldSet source, ILogger logger, string template_name, Func<ILogger, IFieldSet, TObject> parser)
        {
            return Client.Extensions.IFieldSetExtensions.ReadAsObjectCollection(source, logger, template_name, parser);
        }
    }
}
