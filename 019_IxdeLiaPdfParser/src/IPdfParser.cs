using System;
using System.Collections.Generic;
using IxdeLia.Pdf.Parser.Models;

namespace IxdeLia.Pdf.Parser
{
    /// <summary>
    /// Reads the words of a PDF's text layer, page by page.
    /// </summary>
    public interface IPdfParser : IDisposable
    {
        /// <summary>
        /// One item per page, in page order; a page without text yields an empty word list.
        /// </summary>
        IEnumerable<PageWords> EnumerateWordsByPage();
    }
}
