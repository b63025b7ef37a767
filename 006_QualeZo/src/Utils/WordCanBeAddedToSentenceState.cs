/*
 * Tells whether a word joins a sentence at its start, at its end, or not at all.
 */
namespace QualeZo.Utils {
  enum WordCanBeAddedToSentenceState {
    PREPEND,
    APPEND,
    NO
  }
}
