/*
 * Read-only IPage whose number, rotation, width, height and word list come from the primary
 * constructor; Words is the caller's own List instance, not a copy.
 */
using System.Collections.Generic;

using IxdeLia.Index.Processor.Interfaces;

namespace QualeZo.Indexes;

public class IndexablePage(int pageNumber, List<IPdfWord> words, int rotate, double width, double height) : IPage
{
    public int PageNumber { get; } = pageNumber;

    public List<IPdfWord> Words { get; } = words;

    public int Rotate { get; } = rotate;

    public double Width { get; } = width;

    public double Height { get; } = height;
}
