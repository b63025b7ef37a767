/*
 * Names the kind of change made to an item: create, remove or update.
 */
namespace QualeZo.Models
{
    public enum ItemChange
    {
        Create,
        Remove,
        Update
    }
}
