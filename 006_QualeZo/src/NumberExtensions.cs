/*
 * Inclusive tolerance checks: 7.InRangeOf(10, 3) is true because 7 lies within 7..13, while 6 is
 * not.
 */
namespace QualeZo
{
    public static class NumberExtensions
    {
        public static bool InRangeOf(this int ownValue, int otherValue, int range)
        {
            return ownValue >= (otherValue - range) && ownValue <= (otherValue + range);
        }
        
        public static bool InRangeOf(this decimal ownValue, decimal otherValue, decimal range)
        {
            return ownValue >= (otherValue - range) && ownValue <= (otherValue + range);
        }
    }
}
