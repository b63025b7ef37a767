/*
 * Gives the outcome of a read: OK, no text, cancelled or error.
 */
namespace QualeZo.Models
{
    public enum ReadResult
    {
        OK,
        NoText,
        Cancel,
        Error
    }
}
