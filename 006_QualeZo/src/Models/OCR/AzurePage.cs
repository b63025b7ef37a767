/*
 * Read-only OCR page made of words grouped into lines, with a page number and an optional angle.
 * Because the constructor is internal, only this assembly creates instances.
 */
using IxdeLia.Index.Processor.Interfaces;
using System.Collections.Generic;

namespace QualeZo.Models.OCR
{
    public class AzurePage : IAzurePage
    {
        public int PageNumber { get; }
        public List<List<IWord>> Lines { get; }

        public float? Angle { get; }
        internal AzurePage(int pageNumber, List<List<IWord>> lines, float? angle)
        {
            PageNumber = pageNumber;
            Lines = lines;
            Angle = angle;
        }
    }
}
