/*
 * Immutable IPdfCharacter holding one character's oriented rectangle and its Unicode text, both
 * set once by the internal constructor.
 */
using IxdeLia.Index.Processor.Interfaces;

namespace QualeZo.Indexes;

internal class IndexableCharacter : IPdfCharacter
{
    internal IndexableCharacter(IOrientedRectangle rectangle, string unicodeData)
    {
        Rectangle = rectangle;
        UnicodeData = unicodeData;
    }

    public IOrientedRectangle Rectangle { get; }

    public string UnicodeData { get; }
}
