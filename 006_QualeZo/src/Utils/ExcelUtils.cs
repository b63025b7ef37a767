using System;
using System.Linq;
using System.Text.RegularExpressions;

namespace QualeZo.Utils
{
    public static class ExcelUtils
    {
        private static Regex excelAddressRegex = new Regex("(((\\[\\S+\\])?(?# Workbook name without space)[a-zA-Z0-9]+!(?# sheetName without space))|(\\'(\\[.+\\])?(?# Workbook name with space)[a-zA-Z0-9 ]+\\'!(?# sheetName with space)))?\\$?[A-Z]{1,3}(?# Column)\\$?\\d+(?# Row)");

        /// <summary>
        /// Takes an excel address, or a part of an excel address and returns its constituent parts, or a zero tuple if it's not a valid Excel address.
        /// </summary>
        public static (string?, string, int) ParseAddressParts(string address)
        {
            // Text that is not a valid address yields (null, null, 0).
            if (!IsValidAddress(address))
            {
                return default((string?, string, int));
            }

            string? sheetName = null;
            string? column = null;
            int row = 0;

            int lastIndex = address.IndexOf("!");
            if (lastIndex != -1)
            {
                // The first "!" is the one used here, so a sheet name containing "!" would be
                // split at that point.
                sheetName = address.Substring(0, lastIndex);
                address = address.Substring(lastIndex + 1);
            }

            if (sheetName != null)
            {
                // remove any file path
                if (sheetName.Contains("]"))
                {
                    sheetName = sheetName.Substring(sheetName.IndexOf("]") + 1);
                }

                // remove any quotes
                sheetName = sheetName.Trim('\'', ' ');
            }

            // Letters and digits are collected from anywhere in the text, so "$" signs are
            // dropped. For example, "$AB$12" gives the column "AB" and the row 12.
            column = new string(address.Where(c => char.IsLetter(c)).ToArray());
            _ = int.TryParse(new string(address.Where(c => char.IsDigit(c)).ToArray()), out row);

            return (sheetName, column, row);
        }

        /// <summary>
        /// Checks whether the given text matches a valid excel address pattern.
        /// </summary>
        public static bool IsValidAddress(string address)
        {
            if (string.IsNullOrEmpty(address))
            {
                return false;
            }

            var match = excelAddressRegex.Match(address);
            // The whole text must match, not only a part of it.
            return match.Success && match.Value.Length == address.Length;
        }

        /// <summary>
        /// Returns true if the given formula contains any kind of range
        /// </summary>
        /// <param name="formula"></param>
        /// <returns></returns>
        public static bool FormulaContainsAnyRowRange(string formula)
        {
            if (formula.Contains("!"))
            {
                // remove any external sheet references
                var index = formula.IndexOf("!");
                formula = formula.Substring(index + 1);
            }

            // True when some comma-separated argument has no letters at all, such as "3:5".
            return formula.Split(',').Any(i => !i.Any(k => char.IsLetter(k)));
        }
    }
}
