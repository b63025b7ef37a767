using IxdeLia.Index.Processor.Interfaces;
using QualeZo.FinancialStatements;
using QualeZo.Indexes;
using QualeZo.Models;
using QualeZo.Models.Documents;
using System;
using System.Globalization;
using System.IO;
using IDocument = QualeZo.Models.Documents.IDocument;

namespace ObreLix.Models
{
    /// <summary>
    /// Document for PRIBEVIO
    /// </summary>
    public class PRIBEVIODocument : Document, DataStorage.IPribevioDocument, IDocument, IxdeLia.Index.Processor.Interfaces.IDocument
    {
        /// <summary>
        /// Document Id
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        /// Document context graph
        /// </summary>
        public IContextGraph ContextGraph { get; set; }

        /// <summary>
        /// Document indexes controller
        /// </summary>
        public IndexController IndexController { get; set; }

        /// <summary>
        /// Indicates if the document requires OCR
        /// </summary>
        public bool RequireOCR { get; set; }

        /// <summary>
        /// Display name of the document
        /// </summary>
        public string DisplayName { get; set; }

        /// <summary>
        /// User culture
        /// </summary>
        public CultureInfo UserCulture { get; set; }

        /// <summary>
        /// OCR type this document was read with
        /// </summary>
        public DataStorage.Enums.OcrType OcrType { get; set; }
        /// <summary>
        /// These explicit implementations expose the protected base members through the storage
        /// interface only, so callers holding an PRIBEVIODocument directly cannot reach them without
        /// casting.
        /// </summary>
        Stream DataStorage.IPribevioDocument.GetCachedStream() => base.GetCachedStream();
        /// <summary>
        /// Lets storage code drop the cached data through the interface; the base class decides
        /// what is cleared.
        /// </summary>
        void DataStorage.IPribevioDocument.InvalidateCachedDocumentData() => base.InvalidateCachedDocumentData();
    }
}
