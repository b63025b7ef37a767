/*
 * Internal answer to whether a word joins a sentence: prepend, append, or no.
 */
namespace IxdeLia.Index.Processor.Utils
{
    internal enum WordCanBeAddedToSentenceState
    {
        PREPEND,
        APPEND,
        NO
    }
}
