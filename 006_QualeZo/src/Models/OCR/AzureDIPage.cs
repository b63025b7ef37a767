/*
 * Read-only OCR page result with a page number, words grouped into lines, the tables found on the
 * page, and an optional angle. Apart from the tables it carries the same data as AzurePage.
 */
using IxdeLia.Index.Processor.Interfaces;
using System.Collections.Generic;

namespace QualeZo.Models.OCR
{
    public class AzureDIPage : IAzureDIPage
    {
        public List<IAzureTable> TablesOnPage { get; }
        public int PageNumber { get; }
        public List<List<IWord>> Lines { get; }

        /// <summary>
        /// Null when no angle was supplied to the constructor.
        /// </summary>
        public float? Angle { get; }

        public AzureDIPage(int pageNumber, List<List<IWord>> lines, List<IAzureTable> tablesOnPage, float? angle)
        {
            PageNumber = pageNumber;
            Lines = lines;
            TablesOnPage = tablesOnPage;
            Angle = angle;
        }
    }
}
