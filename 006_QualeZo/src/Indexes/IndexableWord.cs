/*
 * Read-only IPdfWord carrying its text, oriented rectangle and character list from the primary
 * constructor; Characters is the caller's own List instance.
 */
using System.Collections.Generic;

using IxdeLia.Index.Processor.Interfaces;

namespace QualeZo.Indexes;

public class IndexableWord(List<IPdfCharacter> characters, IOrientedRectangle rectangle, string text) : IPdfWord
{
    public List<IPdfCharacter> Characters { get; } = characters;

    public IOrientedRectangle Rectangle { get; } = rectangle;

    public string Text { get; } = text;
}
