/*
 * Sets how often a form extraction field matches: once per document, once per page, or as line
 * items.
 */
namespace QualeZo.Models
{
    public enum FormExtractionMatchFrequency
    {
        ONCE_PER_DOCUMENT,
        ONCE_PER_PAGE,
        LINE_ITEM
    }
}
