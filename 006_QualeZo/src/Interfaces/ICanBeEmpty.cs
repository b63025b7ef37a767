/*
 * Internal contract for types that can report whether they hold no content.
 */
namespace QualeZo.Interfaces
{
    internal interface ICanBeEmpty
    {
        bool IsEmpty();
    }
}
