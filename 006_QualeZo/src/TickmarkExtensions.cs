/*
 * Flattens tickmarks one level deep. Each GroupedTickmark is replaced in place by its items, and
 * other tickmarks pass through; groups nested inside those items are not expanded further.
 */
using System.Collections.Generic;
using System.Linq;
using QualeZo.FinancialStatements.Context;
using QualeZo.Models;

namespace QualeZo
{
    public static class TickmarkExtensions
    {
        public static IEnumerable<ITickmark> FlattenTickmarks(this IEnumerable<ITickmark> tickmarks)
        {
            return tickmarks.SelectMany(tickmark =>
            {
                if (tickmark is not GroupedTickmark grouped)
                {
                    return new List<ITickmark>() { tickmark };
                }

                return grouped.Items.Cast<ITickmark>();
            });
        }
    }
}
