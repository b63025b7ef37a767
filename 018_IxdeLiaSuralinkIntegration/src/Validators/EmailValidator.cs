/*
 * Checks whether a string looks like an email address, as an extension method on string that
 * combines an empty check with a regular expression test.
 */
using System.Text.RegularExpressions;

namespace IxdeLia.SuralinkIntegration.Validators
{
    /// <summary>
    /// Verify the string is in the email format
    /// </summary>
    internal static class EmailValidator
    {
        /// <summary>
        /// The local part is word characters and the listed symbols, split into dot-separated
        /// segments with no empty segment. The domain is either dotted labels ending in two or more
        /// letters, or four dot-separated groups of one to three digits.
        /// </summary>
        private static readonly Regex emailRegex = new Regex(@"^[\w!#$%&'*+\-/=?\^_`{|}~]+(\.[\w!#$%&'*+\-/=?\^_`{|}~]+)*@((([\-\w]+\.)+[a-zA-Z]{2,})|(([0-9]{1,3}\.){3}[0-9]{1,3}))$");

        public static bool IsValidEmailAddress(this string email)
        {
            // The null and blank check lets callers use this on a null string and get false
            // instead of an exception.
            if (string.IsNullOrWhiteSpace(email))
            {
                return false;
            }

            return emailRegex.IsMatch(email);
        }
    }
}
