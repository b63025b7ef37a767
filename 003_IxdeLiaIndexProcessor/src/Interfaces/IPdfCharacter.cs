namespace IxdeLia.Index.Processor.Interfaces
{
    /// <summary>
    /// Interface for a character that is on a main document page
    /// A character contains a <see cref="IOrientedRectangle"/> and the unicode value of the character
    /// Note: This interface is bound to the respective PDF services which were used to create the indexes
    /// </summary>
    public interface IPdfCharacter
    {
        IOrientedRectangle Rectangle { get; }
        string UnicodeData { get; }
    }
}
