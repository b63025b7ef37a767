using System.Collections.Generic;

namespace IxdeLia.Index.Processor.Interfaces
{
    /// <summary>
    /// Interface for a main documents page.
    /// A Page has a rotation, the width and height of the page and a collection of words that are found on a page
    /// Note: This interface is bound to the respective PDF services which were used to create the indexes
    /// </summary>
    public interface IPage
    {
        int Rotate { get; }
        double Width { get; }
        double Height { get; }
        List<IPdfWord> Words { get; }
        int PageNumber { get; }
    }
}
