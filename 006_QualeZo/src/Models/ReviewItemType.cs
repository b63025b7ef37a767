/*
 * Sorts review items into suggestions, findings or context.
 */
namespace QualeZo.Models
{
    public enum ReviewItemType
    {
        Suggestions,
        Findings,
        Context
    }
}
