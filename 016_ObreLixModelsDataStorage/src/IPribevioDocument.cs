using QualeZo.Models.Documents;
using ObreLix.Models.DataStorage.Interfaces;
using System;
using System.Globalization;
using QualeZo.FinancialStatements;
using QualeZo.Indexes;
using QualeZo.Models;
using ObreLix.Models.DataStorage.Enums;

namespace ObreLix.Models.DataStorage
{
    /// <summary>
    /// File storage storage document.
    /// </summary>
    public interface IPribevioDocument : IDocument, IxdeLia.Index.Processor.Interfaces.IDocument
    {
        /// <summary>
        /// Redeclared with new so both base interfaces resolve to one member.
        /// </summary>
        new string Id { get; set; }

        new IContextGraph ContextGraph { get; set; }

        /// <summary>
        /// Document index controller.
        /// </summary>
        new IndexController IndexController { get; set; }

        /// <summary>
        /// Does the document require ocr processing.
        /// </summary>
        bool RequireOCR { get; set; }

        /// <summary>
        /// Cached File Path
        /// </summary>

        string FilePath { get; set; }


        /// <summary>
        /// Document unique checksum.
        /// </summary>
        new string Checksum { get;}

        /// <summary>
        /// Name shown to the user, separate from the stored file path.
        /// </summary>
        string DisplayName { get; set; }

        /// <summary>
        /// Culture used when interpreting document values.
        /// </summary>
        CultureInfo UserCulture {
            get;
            set;
        }

        OcrType OcrType { get; set; }

        /// <summary>
        /// Opens the cached copy of the document.
        /// </summary>
        System.IO.Stream GetCachedStream();                
        
        /// <summary>
        /// Call after the document changes so stale cached data is not reused.
        /// </summary>
        void InvalidateCachedDocumentData();
        
    }
}
