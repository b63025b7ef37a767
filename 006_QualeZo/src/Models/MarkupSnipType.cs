/*
 * Lists the markup kinds for a snip, with None as the zero default.
 */
namespace QualeZo.Models
{
    public enum MarkupSnipType
    {
        None,
        Text,
        Arrow,
        Check,
        Cross
    }
}
