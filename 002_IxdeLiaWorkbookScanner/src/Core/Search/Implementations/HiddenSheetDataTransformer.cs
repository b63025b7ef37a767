/*
 * Rebuilds document metadata from the hidden storage sheet's raw cell grid: users are read from
 * the grid first, then an OperationsProcessor applies the records to the Guid-keyed dictionary it
 * was given, whose values become the result.
 */
using System.Collections.Generic;
using System.Linq;
using IxdeLia.Domain.Models.DataStorage;
using IxdeLia.Domain.Models.Documents;
using IxdeLia.Storage.Sheets;

namespace IxdeLia.WorkbookScanner.Core.Search.Implementations
{
    /// <summary>
    /// Helper class to transform the data in the hidden sheet DS_INTERNAL_DOCUMENT_STORAGE into a list 
    /// of DocumentMetadataDao objects.
    /// </summary>
    public static class HiddenSheetDataTransformer
    {
        public static List<DocumentMetadataDao> Transform(object[,] worksheetData)
        {
            var users = StorageSheetUserHelper.GetUsersFromWorksheet(worksheetData, out _);
            var documentsMetadata = new Dictionary<System.Guid, DocumentMetadataDao>();
            var operationsProcessor = new OperationsProcessor<DocumentMetadataDao>(null, null, null, documentsMetadata);

            var isCorruptDataFormat = false;
            // The corrupt-format flag is set by reference but not read afterwards, so a corrupt
            // sheet still returns whatever records were built.
            operationsProcessor.SetDataRecordsFromWorksheetData(users, worksheetData, ref isCorruptDataFormat);
            return documentsMetadata.Select(dataRecord => dataRecord.Value).ToList();
        }
    }
}
