/*
 * The outcome of inspecting one workbook file: whether it was recognized, whether it could be
 * read, the document metadata found in it, and its full path.
 */
using IxdeLia.Domain.Models.Documents;
using System.Collections.Generic;
using System.Linq;

namespace IxdeLia.WorkbookScanner.Models.Search
{
    public class IxdeLiaWorkbook
    {
        public bool IsIxdeLiaWorkbook { get; }
        public bool IsWorkbookInaccessible { get; }
        public IEnumerable<DocumentMetadataDao> DocumentsMetadata { get; }
        /// <summary>
        /// Enumerates DocumentsMetadata on every read; an empty sequence means no documents.
        /// </summary>
        public bool HasDocuments => DocumentsMetadata.Any();
        public string Path { get; }

        public IxdeLiaWorkbook(bool isIxdeLiaWorkbook, bool isWorkbookInaccessible, IEnumerable<DocumentMetadataDao> documentsMetadata, string path)
        {
            IsIxdeLiaWorkbook = isIxdeLiaWorkbook;
            IsWorkbookInaccessible = isWorkbookInaccessible;
            DocumentsMetadata = documentsMetadata;
            Path = path;
        }
    }
}
