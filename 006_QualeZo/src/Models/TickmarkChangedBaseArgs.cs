/*
 * Holds the change kind and changed property names shared by tickmark events; a null property list
 * is stored as an empty array.
 */
namespace QualeZo.Models;

public abstract class TickmarkChangedBaseArgs
{
    public ItemChange Change { get; protected set; }
    public string[] Properties { get; protected set; }

    protected TickmarkChangedBaseArgs(ItemChange change, string[]? properties = null)
    {
        Change = change;
        Properties = properties ?? new string[0];
    }
}
