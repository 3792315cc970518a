/*
 * Turns the child field sets of an upload field set into a list of typed objects. It walks the
 * children in NaturalComparer order by name, skips those marked ignored or whose definition's
 * template name differs from the requested one, logs each decision, and hands each remaining child
 * to the caller's parser.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PriraTor.Connectors.Sdk.Client.Actions.Upload;
using PriraTor.Connectors.Sdk.Common;
using PriraTor.Connectors.Sdk.Core;

namespace PriraTor.Connectors.FinancialEdgeNxt.Client.Extensions
{
    internal static class IFieldSetExtensions
    {
        public static List<TObject> ReadAsObjectCollection<TObject>(this IFieldSet source, ILogger logger, string template_name, Func<ILogger, IFieldSet, TObject> parser)
        {
            // Output order follows the sorted names, not the order of the source collection.
            var sorted = source.FieldSets.OrderBy(i => i.Name, new NaturalComparer());

            var objects = new List<TObject>();

            foreach (var item in sorted)
            {
                if (item.IsIgnored)
                {
                    logger.LogDebugMessage(LogLevel.DataDump, $"Skipping '{item.Name}', field set is ignored");

                    continue;
                }

                // The comparison is an exact, case-sensitive string match, and a mismatch is
                // logged as a warning rather than thrown.
                if (item.Definition.TemplateName != template_name)
                {
                    logger.LogDebugMessage(LogLevel.Warning, $"Skipping '{item.Name}', field set is not derived from template '{template_name}'");

                    continue;
                }

                logger.LogDebugMessage(LogLevel.DataDump, $"Processing '{item.Name}'");

                // Whatever the parser returns, null included, is added, and an exception from the
                // parser is not caught here.
                objects.Add(parser(logger, item));
            }

            return objects;
        }
    }
}
