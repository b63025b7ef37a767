/*
 * String helpers. SafeTrim turns null into an empty string. A one-character subject equal to
 * character satisfies StartsAndEndsWith.
 */
using System;

namespace QualeZo.Extensions
{
    public static class StringExtensions
    {
        public static string SafeTrim(this string value)
        {
            return value == null ? string.Empty : value.Trim();
        }

        public static bool StartsAndEndsWith(this string subject, string character)
        {
            return subject.StartsWith(character) && subject.EndsWith(character);
        }
    }
}
