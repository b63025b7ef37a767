/*
 * Gives a review direction, with None as the zero default.
 */
namespace QualeZo.Models
{
    public enum ReviewOrientation
    {
        None,
        Up,
        Left,
        Down,
        Right,
    }
}
