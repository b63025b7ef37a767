/*
 * Builds the DocumentMatchingData that a matching run works on from a match template, documents
 * sorted into groups, and an index controller, then fills in test rows.
 * CreateDocumentMatchingBaseData builds lookups by file name, keeps only usable parameters and
 * counts inputs, outputs and groups. PrepareAlgorithms then creates one BM25 algorithm per
 * document group, using token counts read from the full-string index. FillWithManualData and
 * CreateTestRow turn rows of input strings into DocumentMatchingRow objects, with one parameter
 * slot for each kept parameter.
 */
using System.Collections.Generic;
using System.Linq;
using IxdeLia.Index.Processor.Models;
using QualeZo.DocumentMatching.BM25;
using QualeZo.Indexes;
using QualeZo.Extensions;
using QualeZo.DocumentMatching.Models;
using QualeZo.Models;

namespace QualeZo.DocumentMatching
{
    public static class DocumentMatchingPreparer
    {
        public static DocumentMatchingData CreateDocumentMatchingBaseData(MatchTemplate matchTemplate, Dictionary<DocumentGroup, List<Document>> documentsByGroup, IIndexController indexController, bool sizeRelativeMatching = false, int maxIterations = 50000)
        {
            // File names are the keys, so a name that appears in two groups ends up mapped to the
            // group processed last.
            var filenameToGroup = new Dictionary<string, DocumentGroup>();
            var filenameToDoc = new Dictionary<string, Document>();
            var groupToDocs = new Dictionary<DocumentGroup, HashSet<Document>>();

            foreach (var (group, docs) in documentsByGroup)
            {
                foreach (var document in docs)
                {
                    filenameToGroup[document.FileName] = group;
                    filenameToDoc[document.FileName] = document;
                }

                groupToDocs[group] = docs.ToHashSet();
            }

            // Only parameters with at least one output column that has a FirstCell are kept. Test
            // rows and manual input columns line up with this filtered list, not with the
            // template's full list.
            var parameters = matchTemplate.Parameters
                .Where(param => param.OutputColumns.Count > 0 && param.OutputColumns.Any(o => o.FirstCell != null))
                .ToList();

            var data = new DocumentMatchingData
            {
                IndexController = indexController,
                Parameters = parameters,
                MaxIterations = maxIterations,

                FilenameToGroup = filenameToGroup,
                DocumentsByGroup = groupToDocs,
                DocumentsByFileName = filenameToDoc,

                ShouldContinue = false,

                TargetsNewSheet = matchTemplate.TargetsNewSheet,
                HeadersIncluded = matchTemplate.HeadersIncluded,
                SizeRelativeMatching = sizeRelativeMatching
            };

            data.CountMatchInputsOutputsAndGroups();

            PrepareAlgorithms(data);

            return data;
        }

        public static void FillWithManualData(DocumentMatchingData data, List<List<string>> inputData)
        {
            var testRows = new List<DocumentMatchingRow>();
            for (int i = 0; i < inputData.Count; i++)
            {
                // Offset is 1-based, so the first input row gets offset 1.
                var newRow = CreateTestRow(data.Parameters, i + 1);

                // Values are matched to parameters by position. A row with fewer values leaves the
                // later InputValue entries unset, and a row with more values throws
                // ArgumentOutOfRangeException from the list indexer.
                for (int j = 0; j < inputData[i].Count; j++)
                {
                    newRow.TestParameters[j].InputValue = inputData[i][j];
                }

                testRows.Add(newRow);
            }

            data.TestRows = testRows.ToArray();
        }

        public static DocumentMatchingRow CreateTestRow(List<MatchParameter> parameters, int offset)
        {
            return new DocumentMatchingRow()
            {
                TestParameters = parameters
                    .Select(parameter =>
                        new DocumentMatchingParameter()
                        {
                            Parameter = parameter
                        })
                    .ToList(),
                Offset = offset
            };
        }

        private static void PrepareAlgorithms(DocumentMatchingData testRunData)
        {
            var filenameToTotalTokenCount = new Dictionary<Document, int>();
            // Each location in the full-string index counts as one token for its document.
            // Locations in documents that are not among the grouped input are ignored.
            foreach (var locations in testRunData.IndexController.FullStringIndex.Values)
            {
                foreach (var location in locations)
                {
                    if (testRunData.FilenameToGroup.ContainsKey(location.Document.FileName) && testRunData.DocumentsByFileName.TryGetValue(location.Document.FileName, out var document))
                    {
                        if (filenameToTotalTokenCount.ContainsKey(document))
                        {
                            filenameToTotalTokenCount[document]++;
                        }
                        else
                        {
                            filenameToTotalTokenCount.Add(document, 1);
                        }
                    }
                }
            }

            testRunData.AlgorithmsByGroup = new Dictionary<DocumentGroup, IAutomationAlgorithm>();

            foreach (var group in testRunData.DocumentsByGroup.Keys)
            {
                long groupCount = 0;
                var groupTotalTokenCounts = new Dictionary<Document, int>();

                foreach (var document in filenameToTotalTokenCount.Keys)
                {
                    // The all-documents group takes every counted document, whatever group that
                    // document belongs to.
                    if (document.Group == group || group == DocumentGroup.AllDocumentsGroup)
                    {
                        groupTotalTokenCounts[document] = filenameToTotalTokenCount[document];
                        groupCount += filenameToTotalTokenCount[document];
                    }
                }

                // The average is the group's total tokens divided by its counted documents. For
                // example, documents with 3 and 5 tokens give 8 / 2 = 4, and a group with no
                // counted documents gets 0.
                double averageTokenCount = groupTotalTokenCounts.Keys.Count > 0 ? groupCount / groupTotalTokenCounts.Keys.Count : 0L;

                // AlgorithmsByGroup was replaced by a new dictionary at the start of this step, so
                // algorithms from any earlier run are discarded.
                testRunData.AlgorithmsByGroup[group] =
                    new BM25Algorithm(testRunData.DocumentsByGroup[group].ToList(), filenameToTotalTokenCount,
                        averageTokenCount);
            }
        }
    }
}
