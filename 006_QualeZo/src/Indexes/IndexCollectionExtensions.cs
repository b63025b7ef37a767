/*
 * Extension methods that treat the five indexes of an IndexCollection (amount without partials,
 * amount, string, date, IBAN) as one: one passes a single predicate to each index's FilterIndexes,
 * the other reads every stored location out of all of them.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using IxdeLia.Index.Processor.Models;

namespace QualeZo.Indexes;

internal static class IndexCollectionExtensions
{
    public static void ApplyFilterToAllIndexes(this IndexCollection indexCollection, Func<IndexedLocation, bool> predicate)
    {
        indexCollection.AmountIndex.NoPartialsIndex.FilterIndexes(predicate);
        indexCollection.AmountIndex.Index.FilterIndexes(predicate);
        indexCollection.StringIndex.Index.FilterIndexes(predicate);
        indexCollection.DateIndex.Index.FilterIndexes(predicate);
        indexCollection.IbanIndex.Index.FilterIndexes(predicate);
    }

    public static IEnumerable<IndexedLocation> GetAllLocations(this IndexCollection indexCollection)
    {
        // Concat keeps duplicates, so a location held by several indexes appears once per index;
        // the chain is lazy and reads the indexes only when enumerated.
        return indexCollection.IbanIndex.Index.SelectMany(kvp => kvp.Value)
            .Concat(indexCollection.DateIndex.Index.SelectMany(kvp => kvp.Value))
            .Concat(indexCollection.StringIndex.Index.SelectMany(kvp => kvp.Value))
            .Concat(indexCollection.AmountIndex.NoPartialsIndex.SelectMany(kvp => kvp.Value))
            .Concat(indexCollection.AmountIndex.Index.SelectMany(kvp => kvp.Value));
    }
}
