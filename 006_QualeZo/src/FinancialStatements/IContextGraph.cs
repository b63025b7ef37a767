/*
 * Declares the context graph. Its amount contexts can be looked up by indexed location or by table
 * cell, and are grouped by equal amount, alongside tables by page and sums by table. It also
 * carries the detected years, note detector and statement detector as settable members.
 */
using System.Collections.Concurrent;
using IxdeLia.Index.Processor.Models;
using QualeZo.FinancialStatements.Context;
using QualeZo.FinancialStatements.Context.Detectors.Notes;
using QualeZo.FinancialStatements.Context.Detectors;
using QualeZo.FinancialStatements.MathematicalAccuracy;
using QualeZo.Models;
using QualeZo.Models.FinancialStatements.Detectors;
using System.Collections.Generic;

namespace QualeZo.FinancialStatements
{
    public interface IContextGraph
    {
        Dictionary<IndexedLocation, AmountContext> Nodes { get; }
        DetectedYears DetectedYears { get; set; }
        INoteDetector NoteDetector { get; set; }
        StatementDetector StatementDetector { get; set; }
        Dictionary<AmountCell, AmountContext> CellsToContext { get; }
        Dictionary<decimal, List<AmountContext>> SameAmountContextGroups { get; }
        Dictionary<int, List<Table>> TablesByPage { get; }
        /// <summary>
        /// Unlike the other maps, sums by table are a ConcurrentDictionary, which allows entries to
        /// be added from several threads at once.
        /// </summary>
        ConcurrentDictionary<Table, List<Sum>> SumsByTable { get; }

        AmountContext GetContext(IndexedLocation location);

        AmountContext GetContext(AmountCell cell);

        IEnumerable<AmountContext> GetAllNodes();
    }
}
