using QualeZo.Models;

namespace QualeZo.Extensions
{
    /// <summary>
    /// Helpers for the four review orientations: rotating, reversing, reading direction and angle.
    /// </summary>
    public static class ReviewOrientationExtensions
    {
        /// <summary>
        /// Turns Up to Left, Left to Down, Down to Right and Right to Up. Any other value is
        /// returned unchanged. Each step lowers GetRotation by 90 modulo 360, so Up (0) becomes
        /// Left (270).
        /// </summary>
        public static ReviewOrientation RotateCounterClockwise(this ReviewOrientation orientation)
        {
            return orientation switch
            {
                ReviewOrientation.Up => ReviewOrientation.Left,
                ReviewOrientation.Left => ReviewOrientation.Down,
                ReviewOrientation.Down => ReviewOrientation.Right,
                ReviewOrientation.Right => ReviewOrientation.Up,
                _ => orientation,
            };
        }

        public static bool IsVertical(this ReviewOrientation orientation)
        {
            return orientation == ReviewOrientation.Up || orientation == ReviewOrientation.Down;
        }

        /// <summary>
        /// Swaps each direction with its opposite, unlike RotateCounterClockwise, which returns
        /// unknown values unchanged; any other value becomes None.
        /// </summary>
        public static ReviewOrientation Reverse(this ReviewOrientation orientation)
        {
            return orientation switch
            {
                ReviewOrientation.Up => ReviewOrientation.Down,
                ReviewOrientation.Down => ReviewOrientation.Up,
                ReviewOrientation.Left => ReviewOrientation.Right,
                ReviewOrientation.Right => ReviewOrientation.Left,
                _ => ReviewOrientation.None,
            };
        }

        /// <summary>
        /// Returns true for Down or Right, false otherwise (none does not count).
        /// </summary>
        public static bool IsReadingDirection(this ReviewOrientation orientation)
        {
            return orientation switch
            {
                ReviewOrientation.Up => false,
                ReviewOrientation.Down => true,
                ReviewOrientation.Left => false,
                ReviewOrientation.Right => true,
                _ => false,
            };
        }

        /// <summary>
        /// Get the up defining rotation, in degrees.
        /// </summary>
        public static int GetRotation(this ReviewOrientation orientation)
        {
            // Right gives 90, Down 180 and Left 270. Up and every other value give 0.
            return orientation switch
            {
                ReviewOrientation.Left => 270,
                ReviewOrientation.Down => 180,
                ReviewOrientation.Right => 90,
                _ => 0,
            };
        }
    }
}
