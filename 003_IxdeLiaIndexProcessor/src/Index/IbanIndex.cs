/*
 * Finds IBANs in sentence text, checks each one against the expected length for its country code
 * and against the mod-97 check digits, and indexes the valid ones. Dashes and dots count as
 * interpunction throughout: they are skipped when counting or checking characters but stay inside
 * the range a location covers. The index key is the IBAN with them removed. The static helpers are
 * public, so other code can validate or trim IBAN strings without indexing.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using IxdeLia.Index.Processor.Models;
using IxdeLia.Index.Processor.Utils;

namespace IxdeLia.Index.Processor.Index
{
    public sealed class IbanIndex : BaseIndex
    {
        public Dictionary<string, List<IndexedLocation>> Index { get; }

        internal IbanIndex(IndexCollection indexCollection) : base("iban", indexCollection)
        {
            Index = new Dictionary<string, List<IndexedLocation>>();
            NeedsDigits = 10;
            MinLength = 16;
        }

        /// <summary>
        /// Dashes and dots are the only separators the regex allows between IBAN characters.
        /// </summary>
        private static bool CharIsInterpunction(char c)
        {
            return c == '-' || c == '.';
        }

        public static string RemoveInterpunction(string s) //Removes dashes and dots from an IBAN.
        {
            var builder = new StringBuilder(s.Length);
            foreach (var c in s)
            {
                if (CharIsInterpunction(c))
                    continue;
                builder.Append(c);
            }
            return builder.ToString();
        }

        public static int NonInterpunctionLength(string potentialIban)
        {
            var length = 0;
            // Counts characters other than dashes and dots, so "NL91-ABNA" gives 8.
            foreach (var c in potentialIban)
            {
                if (!CharIsInterpunction(c))
                    length++;
            }
            return length;
        }

        /// <summary>
        /// Returns the shortest prefix that holds length non-interpunction characters, keeping
        /// separators inside it: "NL91-ABNA" cut to 5 is "NL91-A". A string with fewer such
        /// characters comes back whole.
        /// </summary>
        public static string CutIbanToLength(string potentialIban, int length)
        {
            var currentLength = 0;
            for (var i = 0; i < potentialIban.Length; i++)
            {
                var c = potentialIban[i];
                if (!CharIsInterpunction(c))
                {
                    if (++currentLength == length)
                        return potentialIban.Substring(0, i + 1);
                }
            }
            return potentialIban;
        }

        /// <summary>
        /// Total IBAN length without separators, by two-letter country code; codes that are not
        /// listed are rejected.
        /// </summary>
        static Dictionary<string, int> lengthByCountry = new Dictionary<string, int>() { { "AL", 28 }, { "AD", 24 }, { "AO", 25 }, { "AT", 20 }, { "AZ", 28 }, { "BF", 28 }, { "BH", 22 }, { "BI", 16 }, { "BJ", 28 }, { "BY", 28 }, { "BE", 16 }, { "BA", 20 }, { "BR", 29 }, { "BG", 22 }, { "CG", 27 }, { "CM", 27 }, { "CR", 22 }, { "HR", 21 }, { "CI", 28 }, { "CF", 27 }, { "CV", 25 }, { "CY", 28 }, { "CZ", 24 }, { "DK", 18 }, { "DJ", 27 }, { "DO", 28 }, { "DZ", 26 }, { "EG", 29 }, { "SV", 28 }, { "EE", 20 }, { "FO", 18 }, { "FI", 18 }, { "FR", 27 }, { "GA", 27 }, { "GE", 22 }, { "GW", 25 }, { "DE", 22 }, { "GI", 23 }, { "GQ", 27 }, { "GR", 27 }, { "GL", 18 }, { "GT", 28 }, { "VA", 22 }, { "HN", 28 }, { "HU", 28 }, { "IS", 26 }, { "IQ", 23 }, { "IE", 22 }, { "IL", 23 }, { "IR", 26 }, { "IT", 27 }, { "JO", 30 }, { "KM", 27 }, { "KZ", 20 }, { "XK", 20 }, { "KW", 30 }, { "LV", 21 }, { "LB", 28 }, { "LI", 21 }, { "LT", 20 }, { "LU", 20 }, { "MA", 28 }, { "MT", 31 }, { "MR", 27 }, { "MU", 30 }, { "MD", 24 }, { "MC", 27 }, { "MG", 27 }, { "ML", 28 }, { "ME", 22 }, { "NL", 18 }, { "MK", 19 }, { "MZ", 25 }, { "NE", 28 }, { "NI", 32 }, { "NO", 15 }, { "PK", 24 }, { "PS", 29 }, { "PL", 28 }, { "PT", 25 }, { "QA", 29 }, { "RO", 24 }, { "LC", 32 }, { "SM", 27 }, { "SN", 28 }, { "ST", 25 }, { "SA", 24 }, { "TD", 27 }, { "RS", 22 }, { "SC", 31 }, { "SK", 24 }, { "SI", 19 }, { "ES", 24 }, { "SE", 24 }, { "CH", 21 }, { "TG", 28 }, { "TL", 23 }, { "TN", 24 }, { "TR", 26 }, { "UA", 29 }, { "AE", 23 }, { "GB", 22 }, { "VG", 24 } };
        /// <summary>
        /// Matches two uppercase letters, two digits, then 11 to 40 letters or digits, each
        /// optionally followed by one dash or dot. The greedy tail can run past the IBAN, and
        /// ValidateIban trims it.
        /// </summary>
        private static Regex IbanRegex = new Regex(@"([A-Z]{2}[.-]?[0-9]{2}[.-]?(?:[A-Z0-9][.-]?){11,40})");

        /// <summary>
        /// validatedBankAccount receives the IBAN cut to its country length with separators kept,
        /// or "" when the IBAN is invalid.
        /// </summary>
        public static bool ValidateIban(string bankAccount, ref string validatedBankAccount)
        {
            try
            {
                validatedBankAccount = "";
                // The shortest length in the table is 15, so anything shorter cannot pass.
                if (bankAccount.Length < 15)
                    return false;
                var countryCode = bankAccount.Substring(0, 2).ToUpper();
                if (!lengthByCountry.ContainsKey(countryCode))
                    return false;
                var currentLength = lengthByCountry[countryCode];
                var noInterpunctionLength = NonInterpunctionLength(bankAccount);
                if (noInterpunctionLength < currentLength)
                    return false;
                // Extra trailing characters are cut off, so a match that ran into the following
                // text can still validate.
                if (noInterpunctionLength > currentLength)
                    bankAccount = CutIbanToLength(bankAccount, currentLength);
                // Move the first four characters to the end...
                var firstFour = CutIbanToLength(bankAccount, 4);
                // firstFour may contain separators; its own length is used so the remainder starts
                // right after the fourth real character.
                var reorderedBankAccount = $"{bankAccount.Substring(firstFour.Length)}{firstFour}";

                // 'A' is 65, so subtracting 55 maps A to 10 through Z to 35, as the check-digit
                // calculation requires.
                const int chrA = 55;
                var number = new StringBuilder();

                foreach (var c in reorderedBankAccount)
                {
                    if (CharIsInterpunction(c))
                        continue;
                    int value;
                    // Convert the value.
                    if (char.IsLetter(c))
                        value = c - chrA;
                    else value = int.Parse(c.ToString(), CultureInfo.InvariantCulture);

                    // Appending the int writes one digit for a digit and two for a letter.
                    number.Append(value);
                }

                var strNumber = number.ToString();

                // calculate the mod97 of the integer value
                // Because the new value maybe a 30 plus digit number, we have to
                // resort to breaking it into parts and get the remainer of each part.
                // We know that 1,234,567,890 % 7 = 6 (the remainder). Now if we add a digit to
                // make this number 12,345,678,905, using the mod 7 process above, we will find
                // (6 * 10) + 5 % 7 = 65 % 7 = 2 which matches the check number for the number.
                // We can repeat this process for each digit to get the mod97 of the number.

                var checkSum = int.Parse(strNumber.Substring(0, 1), CultureInfo.InvariantCulture);

                // Each step keeps checkSum below 97, so it cannot overflow however long strNumber
                // is.
                for (var i = 1; i < strNumber.Length; i++)
                {
                    var workPart = int.Parse(strNumber.Substring(i, 1), CultureInfo.InvariantCulture);
                    checkSum *= 10;
                    checkSum += workPart;
                    checkSum %= 97;
                }

                // A valid IBAN leaves a remainder of 1.
                if (checkSum != 1)
                    return false;
                validatedBankAccount = bankAccount;
                return true;
            }
            catch (System.Exception)
            {
                // Any exception during validation counts as an invalid IBAN.
                validatedBankAccount = "";
                return false;
            }
        }

        internal override void IndexSentence(ref string joinedWithSpace, ref string joinedWithoutSpace, BaseIndexContext context)
        {
            context.SetIndexType(IndexType.Iban);
            // Matches run on the space-free text, so match.Index serves directly as the range
            // start.
            foreach (Match match in IbanRegex.Matches(joinedWithoutSpace))
            {
                var iban = match.Captures[0].ToString();
                var x = match.Index;
                string extractedCleanIban = null;
                if (ValidateIban(iban, ref extractedCleanIban))
                {
                    // The range length includes separators because the sentence characters do. The
                    // key has them removed, so "NL91-ABNA…" and "NL91ABNA…" share one key.
                    context.SetStringRange(x, extractedCleanIban.Length);
                    var indexedLocation = context.CreateIndexedLocation();
                    if (!context.TextIsInMainRotation)
                    {
                        IndexCollection.NotInMainOrientation.Add(indexedLocation);
                    }
                    Index.UpsertElement(RemoveInterpunction(extractedCleanIban), indexedLocation);
                }
            }
        }

        public override bool IsEmpty()
        {
            return Index.Keys.Count == 0;
        }
    }
}
