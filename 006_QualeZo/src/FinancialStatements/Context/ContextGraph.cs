using System.Collections.Concurrent;
using System.Collections.Generic;
using IxdeLia.Index.Processor.Models;
using QualeZo.FinancialStatements.MathematicalAccuracy;
using QualeZo.FinancialStatements.Context.Detectors.Notes;
using QualeZo.Models.FinancialStatements.Detectors;
using QualeZo.Models;
using QualeZo.FinancialStatements.Context.Detectors;
using System.Linq;

namespace QualeZo.FinancialStatements.Context
{
    public class ContextGraph: IContextGraph
    {
        /// <summary>
        /// Keyed by document location. Only the first context added for a location is kept.
        /// </summary>
        public Dictionary<IndexedLocation, AmountContext> Nodes { get; } =
            new Dictionary<IndexedLocation, AmountContext>();

        /// <summary>
        /// Groups all amounts (AmountContext) that share same amount by this amount value
        /// </summary>
        public Dictionary<decimal, List<AmountContext>> SameAmountContextGroups { get; } =
            new Dictionary<decimal, List<AmountContext>>();

        public Dictionary<AmountCell, AmountContext> CellsToContext { get; } =
            new Dictionary<AmountCell, AmountContext>();
        
        public INoteDetector NoteDetector { get; set; }

        public Dictionary<int, List<Table>> TablesByPage { get; } =
            new Dictionary<int, List<Table>>();

        /// <summary>
        /// Concurrent because the builder fills it from a Parallel.ForEach over the tables.
        /// </summary>
        public ConcurrentDictionary<Table, List<Sum>> SumsByTable { get; private set; } =
            new ConcurrentDictionary<Table, List<Sum>>();

        public StatementDetector StatementDetector { get; set; }
        
        public DetectedYears DetectedYears { get; set; }

        /// <summary>
        /// Retrieves the AmountContext object for a given location in document
        /// </summary>
        /// <param name="location">Location in document</param>
        /// <returns>AmountContext object that represents the amount found at the given location</returns>
        public AmountContext GetContext(IndexedLocation location) =>
            location == null ? null : 
                Nodes.ContainsKey(location) ? Nodes[location] : null;

        /// <summary>
        /// Retrieve the AmountContext object for a given AmountCell
        /// </summary>
        /// <param name="cell">AmountCell</param>
        /// <returns>AmountContext object that represents the amount found at the given AmountCell in the table</returns>
        public AmountContext GetContext(AmountCell cell) =>
            cell == null ? null : 
                CellsToContext.ContainsKey(cell) ? CellsToContext[cell] : null;

        /// <summary>
        /// Retrieves all AmountContexts from all document locations
        /// </summary>
        /// <returns></returns>
        public IEnumerable<AmountContext> GetAllNodes() => Nodes.Values;
    }
}
