using System.Collections.Generic;

namespace IxdeLia.Index.Processor.Interfaces
{
    /// <summary>
    /// Interface for a word on a main document page
    /// A word is built up from a collection of <see cref="IPdfCharacter"/>  which are merged to a <see cref="IOrientedRectangle"/> alongside the words text
    /// Note: This interface is bound to the respective PDF services which were used to create the indexes
    /// </summary>
    public interface IPdfWord
    {
        IOrientedRectangle Rectangle { get; }
        string Text { get; }
        List<IPdfCharacter> Characters { get; }
    }
}
