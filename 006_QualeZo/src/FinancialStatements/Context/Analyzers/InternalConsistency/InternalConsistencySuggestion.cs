/*
 * Pairs an amount context with the note locations found for it and records whether they matched.
 */
using QualeZo.Models;
using System.Collections.Generic;
using IxdeLia.Index.Processor.Models;

namespace QualeZo.FinancialStatements.Context.Analyzers.InternalConsistency
{
    public class InternalConsistencySuggestion
    {
        public AmountContext Context { get; set; }
        public List<IndexedLocation> Indexes { get; set; }
        public bool Correct { get; set; }
    }
}
