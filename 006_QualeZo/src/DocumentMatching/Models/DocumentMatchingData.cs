using System.Collections.Generic;
using System.Linq;
using QualeZo.DocumentMatching.BM25;
using QualeZo.Indexes;
using QualeZo.Models;

namespace QualeZo.DocumentMatching.Models
{
    public class DocumentMatchingData
    {
        // Controls the given IIndexProcesser that is used to build or obtain a index from a document path.
        public IIndexController IndexController { set; get; }

        // The list of all match parameters
        public List<MatchParameter> Parameters { set; get; }

        public Dictionary<string, DocumentGroup> FilenameToGroup { set; get; }

        public Dictionary<string, Document> DocumentsByFileName { set; get; }

        public Dictionary<DocumentGroup, HashSet<Document>> DocumentsByGroup { set; get; }

        public Dictionary<DocumentGroup, IAutomationAlgorithm> AlgorithmsByGroup { set; get; }

        public DocumentMatchingRow[] TestRows { set; get; }

        public int MaxIterations { set; get; }

        public int AmountOfInputs { get; private set; }

        public int AmountOfOutputs { get; private set; }

        public int AmountOfGroups { get; private set; }

        public int AmountOfEmptyInputRows { get; set; }

        /// <summary>
        /// True if can continue, false if cancel
        /// </summary>
        public bool ShouldContinue { get; set; }

        public bool OverwriteExisting { get; set; } = false;

        public bool TargetsNewSheet
        {
            get;
            set;
        }

        public bool HeadersIncluded { get; set; }

        /// <summary>
        /// If set to true row offsets are set proportional
        /// </summary>
        public bool SizeRelativeMatching { get; set; }

        /// <summary>
        /// Provides the indexes of rows that shall not be processed. Will be checked in the Output Writer
        /// </summary>
        public Dictionary<int, bool> SkipOutputRows { get; set; } = new Dictionary<int, bool>();

        /// <summary>
        /// Only outputs with a FirstCell count as outputs. Groups are counted distinctly, so two
        /// outputs writing to one group add 1. A null Group is also counted as one group.
        /// </summary>
        public void CountMatchInputsOutputsAndGroups()
        {
            var amountOfInputs = 0;
            var amountOfOutputs = 0;
            var groups = new HashSet<DocumentGroup>();

            foreach (var param in Parameters)
            {
                if (param.InputColumn != null)
                {
                    amountOfInputs++;
                }

                foreach (var output in param.OutputColumns)
                {
                    if (output?.FirstCell != null)
                    {
                        amountOfOutputs++;
                        groups.Add(output.Group);
                    }
                }
            }

            AmountOfInputs = amountOfInputs;
            AmountOfOutputs = amountOfOutputs;
            AmountOfGroups = groups.Count;
        }

        /// <summary>
        /// Returns the processing order of the document groups,
        /// following the output columns of the first parameter.
        /// </summary>
        /// <returns></returns>
        public IEnumerable<DocumentGroup> GetProcessingOrder()
        {
            // Order by the output columns of the first parameter
            return Parameters.First().OutputColumns.Values.Select((o) => o.Group);
        }
    }
}
