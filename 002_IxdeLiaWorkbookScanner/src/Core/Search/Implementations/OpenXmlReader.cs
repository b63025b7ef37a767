using System;
using System.Linq;
using IxdeLia.Domain.Models.Documents;
using IxdeLia.OpenXml.Interfaces;
using IxdeLia.WorkbookScanner.Core.Logging.Interfaces;
using IxdeLia.WorkbookScanner.Core.Search.Interfaces;
using IxdeLia.WorkbookScanner.Models.Search;
using ILogger = IxdeLia.WorkbookScanner.Core.Logging.Interfaces.ILogger;

namespace IxdeLia.WorkbookScanner.Core.Search.Implementations
{
    public class OpenXmlReader : IWorkbookReader
    {
        private IOpenXmlOperations OpenXmlOperations { get; }

        public OpenXmlReader(IOpenXmlOperations openXmlOperations)
        {
            OpenXmlOperations = openXmlOperations;
        }

        public IxdeLiaWorkbook Read(string path)
        {
            // Data is stored in either the custom XML (https://ixdelia) or the hidden sheet (DS_INTERNAL_DOCUMENT_STORAGE).
            // We'll first search in the custom XML. If it doesn't find anything, we'll search in the hidden sheet.
            IxdeLiaWorkbook ixdeLiaWorkbook = null;
            try
            {
                var customXml = OpenXmlOperations.GetSpecificCustomXml(path, "http://ixdelia");

                if (customXml != null)
                {
                    var customXmlDocumentsMetadata = CustomXmlDataTransformer.Transform(customXml);

                    // Custom XML with no "file" elements counts as no data and falls through to
                    // the hidden sheet.
                    if (customXmlDocumentsMetadata.Any())
                    {
                        ixdeLiaWorkbook = new IxdeLiaWorkbook(isIxdeLiaWorkbook: true, isWorkbookInaccessible: false, customXmlDocumentsMetadata, path);
                        return ixdeLiaWorkbook;
                    }
                }

                // If we didn't find anything in the custom XML, we'll search in the hidden sheet.
                var hiddenSheetData = OpenXmlOperations.GetSpecificSheetData(path, "DS_INTERNAL_DOCUMENT_STORAGE");

                // A present hidden sheet marks the workbook as IxdeLia even if it yields no
                // records.
                if (hiddenSheetData != null)
                {
                    var hiddenSheetDocumentsMetadata = HiddenSheetDataTransformer.Transform(hiddenSheetData);
                    ixdeLiaWorkbook = new IxdeLiaWorkbook(isIxdeLiaWorkbook: true, isWorkbookInaccessible: false, hiddenSheetDocumentsMetadata, path);
                }
            }
            catch (Exception)
            {
                ixdeLiaWorkbook = new IxdeLiaWorkbook(isIxdeLiaWorkbook: false, isWorkbookInaccessible: true, Enumerable.Empty<DocumentMetadataDao>(), path);
            }

            // Return a workbook without data if no data was found.
            return ixdeLiaWorkbook ?? new IxdeLiaWorkbook(isIxdeLiaWorkbook: false, isWorkbookInaccessible: false, Enumerable.Empty<DocumentMetadataDao>(), path);
        }
    }
}
